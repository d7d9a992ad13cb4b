using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Whether a hub GGUF artifact can run on the managed Llama runtime; built by
/// LocalModelHubManagedRuntimeCompatibilityPolicy.Evaluate.
/// </summary>
public sealed record LocalModelHubManagedRuntimeCompatibility
{
    [Display(Name = "Runtime Contract")]
    public string RuntimeContract { get; init; } = string.Empty;

    [Display(Name = "Architecture Family")]
    public string ArchitectureFamily { get; init; } = "unknown";

    [Display(Name = "Minimum Runnable GGUF Bytes")]
    public long MinimumRunnableGgufBytes { get; init; }

    [Display(Name = "Managed Runtime Ready")]
    public bool ManagedRuntimeReady { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];
}
