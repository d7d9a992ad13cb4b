/*
 * Describes the local owner's desktop control authority boundary as a set of flags plus a label.
 * Only the enabled-by-default, disable-available and command-dispatch-scope flags default to true.
 * Every other permission defaults to false, and nothing in the record enforces them.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalDesktopControlAuthorityPolicy
{
    [Display(Name = "Enabled By Default")]
    public bool EnabledByDefault { get; init; } = true;

    [Display(Name = "Disable Available")]
    public bool DisableAvailable { get; init; } = true;

    [Display(Name = "Command Dispatch Scope Required")]
    public bool CommandDispatchScopeRequired { get; init; } = true;

    [Display(Name = "Public Site Dispatch Allowed")]
    public bool PublicSiteDispatchAllowed { get; init; }

    [Display(Name = "Provider API Authority Allowed")]
    public bool ProviderApiAuthorityAllowed { get; init; }

    [Display(Name = "Network Dispatch Allowed")]
    public bool NetworkDispatchAllowed { get; init; }

    [Display(Name = "SOLVELIA Authority Grants Allowed")]
    public bool SolveliaAuthorityGrantsAllowed { get; init; }

    [Display(Name = "Arbitrary Command Execution Allowed")]
    public bool ArbitraryCommandExecutionAllowed { get; init; }

    [Display(Name = "Protected Anchor Mutation Allowed")]
    public bool ProtectedAnchorMutationAllowed { get; init; }

    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Local Owner-Controlled Desktop Authority Boundary";

    /// <summary>
    /// A shared instance created once with all defaults. Because the properties are init-only, a
    /// variant can be derived from it with a with expression without altering it.
    /// </summary>
    public static LocalDesktopControlAuthorityPolicy OwnerLocalDefault { get; } = new();
}
