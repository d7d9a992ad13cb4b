using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Summarizes whether any local native package lane is actionable for native GPU generation.
/// Lane rows are display-only and grant no worker launch, model slot, prompt tokenization, or provider authority.
/// </summary>
public sealed record LocalModelRuntimeNativeGenerationReadinessActionPlan
{
    /// <summary>Gets or initializes whether an accepted native package lane exists.</summary>
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }
    /// <summary>Gets or initializes the receipt required for actual native GPU generation.</summary>
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Actual Native GPU Generation";
    /// <summary>Total native GPU package lanes present in local runtime inventory.</summary>
    [Display(Name = "Native Package Lane Count")]
    public int NativePackageLaneCount { get; init; }
    /// <summary>Native package lanes that are accepted.</summary>
    [Display(Name = "Accepted Native Package Lane Count")]
    public int AcceptedNativePackageLaneCount { get; init; }
    /// <summary>Native package lanes that are not accepted.</summary>
    [Display(Name = "Blocked Native Package Lane Count")]
    public int BlockedNativePackageLaneCount { get; init; }
    /// <summary>Whether a Tesla K80 legacy package lane is present in local inventory.</summary>
    [Display(Name = "Tesla K80 Lane Present")]
    public bool TeslaK80LanePresent { get; init; }
    /// <summary>Whether the Tesla K80 lane is accepted.</summary>
    [Display(Name = "Tesla K80 Lane Accepted")]
    public bool TeslaK80LaneAccepted { get; init; }
    /// <summary>Whether worker launch is authorized by this action plan.</summary>
    [Display(Name = "Worker Launch Authority Granted")]
    public bool WorkerLaunchAuthorityGranted { get; init; }
    /// <summary>Whether model-session allocation is authorized by this action plan.</summary>
    [Display(Name = "Model Session Allocation Authority Granted")]
    public bool ModelSessionAllocationAuthorityGranted { get; init; }
    /// <summary>Whether prompt tokenization is authorized by this action plan.</summary>
    [Display(Name = "Prompt Tokenization Authority Granted")]
    public bool PromptTokenizationAuthorityGranted { get; init; }
    /// <summary>Whether a GPU inference claim is authorized by this action plan.</summary>
    [Display(Name = "GPU Inference Claim Authority Granted")]
    public bool GpuInferenceClaimAuthorityGranted { get; init; }
    /// <summary>Action rows for native GPU package lanes.</summary>
    [Display(Name = "Lanes")]
    public IReadOnlyList<LocalModelRuntimeNativeGenerationReadinessActionItem> Lanes { get; init; } = Array.Empty<LocalModelRuntimeNativeGenerationReadinessActionItem>();
    /// <summary>Non-actuating findings that explain why native package lanes are or are not actionable.</summary>
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>Creates a deterministic native package actionability plan from local runtime inventory.</summary>
    /// <param name="inventory">Local runtime-backend inventory.</param>
    /// <returns>A non-actuating readiness action plan.</returns>
    public static LocalModelRuntimeNativeGenerationReadinessActionPlan Create(LocalModelRuntimeBackendInventory inventory)
    {
        ArgumentNullException.ThrowIfNull(inventory);

        // Sorting puts the Tesla K80 lane ahead of all others, then orders by package id ignoring
        // case, so the same inventory always yields the same row order whatever order the backends
        // list their lanes in.
        var lanes = inventory.Backends
            .SelectMany(backend => backend.NativeAssetPackageLanes)
            .Select(LocalModelRuntimeNativeGenerationReadinessActionItem.Create)
            .OrderByDescending(item => item.IsTeslaK80Lane)
            .ThenBy(item => item.PackageId, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var acceptedCount = lanes.Count(item => item.IsAccepted);
        // If more than one lane is flagged as Tesla K80, only the first after sorting is used,
        // which is the one with the lowest package id.
        var k80Lane = lanes.FirstOrDefault(item => item.IsTeslaK80Lane);
        var findings = new List<string>
        {
            "Native generation action plan: package-lane evidence is display-only and grants no worker launch, model session, prompt tokenization, provider API, network, command execution, telemetry, or GPU inference claim authority."
        };

        // An empty inventory and an inventory where no lane is accepted get different findings,
        // and only one of the two is ever added.
        if (lanes.Count == 0)
        {
            findings.Add("Native generation action plan blocked: no native GPU package lanes are present in local runtime inventory.");
        }
        else if (acceptedCount == 0)
        {
            findings.Add("Native generation action plan blocked: no native GPU package lane has accepted reviewed binary and proof receipt evidence.");
        }

        // The K80 check runs apart from the overall count check, so an inventory with accepted
        // lanes but no accepted K80 lane still reports a blocking finding.
        if (k80Lane is null)
        {
            findings.Add("Native generation action plan blocked: Tesla K80 legacy package lane is not present.");
        }
        else if (!k80Lane.IsAccepted)
        {
            findings.Add("Native generation action plan blocked: Tesla K80 lane requires reviewed sm_37 native generation binary evidence and accepted proof receipt identity.");
        }

        // The four authority flags are always false whatever the lanes hold; an accepted lane only
        // changes the counts and IsAccepted, never grants any authority.
        return new LocalModelRuntimeNativeGenerationReadinessActionPlan
        {
            IsAccepted = acceptedCount > 0,
            NativePackageLaneCount = lanes.Count,
            AcceptedNativePackageLaneCount = acceptedCount,
            BlockedNativePackageLaneCount = lanes.Count - acceptedCount,
            TeslaK80LanePresent = k80Lane is not null,
            TeslaK80LaneAccepted = k80Lane?.IsAccepted == true,
            WorkerLaunchAuthorityGranted = false,
            ModelSessionAllocationAuthorityGranted = false,
            PromptTokenizationAuthorityGranted = false,
            GpuInferenceClaimAuthorityGranted = false,
            Lanes = lanes,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }
}
