using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// What the handoff archive audit may do: it reads a local archive only, and every other authority
/// stays closed.
/// </summary>
public sealed record SolveliaLmRuntimeHandoffBoundary
{
    [Display(Name = "Archive Fetch Allowed")]
    public bool ArchiveFetchAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Public Claim Promotion Allowed")]
    public bool PublicClaimPromotionAllowed { get; init; }
}
