using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Represents the machine-readable contract for a first-run demo flow.
/// </summary>
public sealed record FirstRunDemoSnapshot
{
    /// <summary>
    /// Demo identifier.
    /// </summary>
    [Display(Name = "Demo")]
    public string DemoId { get; init; } = string.Empty;

    /// <summary>
    /// App version.
    /// </summary>
    [Display(Name = "App Version")]
    public string AppVersion { get; init; } = "0.2.12.0";

    /// <summary>
    /// Generated timestamp.
    /// </summary>
    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc { get; init; }

    /// <summary>
    /// User-facing demo title.
    /// </summary>
    [Display(Name = "Title")]
    public string Title { get; init; } = "Try the 90-second GaldeVo Connect demo";

    /// <summary>
    /// User-facing demo summary sentence.
    /// </summary>
    [Display(Name = "Summary")]
    public string Summary { get; init; } = string.Empty;

    /// <summary>
    /// Default demo scenario slug.
    /// </summary>
    [Display(Name = "Demo Scenario Key")]
    public string DemoScenarioKey { get; init; } = "localhost-health-check";

    /// <summary>
    /// The current request ID if applicable.
    /// </summary>
    [Display(Name = "Current Request")]
    public string CurrentRequestId { get; init; } = string.Empty;

    /// <summary>
    /// Demonstration steps.
    /// </summary>
    [Display(Name = "Steps")]
    public IReadOnlyList<FirstRunDemoStep> Steps { get; init; } = [];

    /// <summary>
    /// Runtime effect phrase.
    /// </summary>
    [Display(Name = "Runtime Effect")]
    public string RuntimeEffect { get; init; } = "None. Preview request only.";

    /// <summary>
    /// Summary of boundaries this demonstration must respect.
    /// </summary>
    [Display(Name = "Safety Boundary Summary")]
    public string SafetyBoundarySummary { get; init; } =
        "No localhost fetch, filesystem read, command execution, MCP relay, tunnel, telemetry, or upload.";
}

/// <summary>
/// Step in the guided demonstration.
/// </summary>
public sealed record FirstRunDemoStep
{
    /// <summary>
    /// Step ID.
    /// </summary>
    [Display(Name = "Step")]
    public string StepId { get; init; } = string.Empty;

    /// <summary>
    /// The ordinal position of this step.
    /// </summary>
    [Display(Name = "Step Number")]
    public int StepNumber { get; init; }

    /// <summary>
    /// Title of the step.
    /// </summary>
    [Display(Name = "Title")]
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// Concise static copy for the step.
    /// </summary>
    [Display(Name = "Description")]
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Status of the step; defaults to "Ready".
    /// </summary>
    [Display(Name = "Status")]
    public string Status { get; init; } = "Ready";

    /// <summary>
    /// Next safe action instruction for the user.
    /// </summary>
    [Display(Name = "Next Safe Action")]
    public string NextSafeAction { get; init; } = string.Empty;
}
