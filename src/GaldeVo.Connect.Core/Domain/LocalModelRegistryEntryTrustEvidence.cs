/*
 * Records whether one registry entry passes the checks for either activation selection or runtime
 * readiness, along with the flags examined and the blocking findings. Each factory checks the
 * entry and adds integrity findings from its stored snapshot evidence. It then passes everything
 * to Create, which copies the entry's flags and removes repeated messages. Acceptance depends only
 * on the findings, and AddFindings lets a caller merge them into a larger report.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRegistryEntryTrustEvidence
{
    [Display(Name = "Operation")]
    public LocalModelPolicyOperation Operation { get; init; }

    [Display(Name = "Status Accepted")]
    public bool StatusAccepted { get; init; }

    [Display(Name = "Activation Allowed")]
    public bool ActivationAllowed { get; init; }

    [Display(Name = "Content Addressed")]
    public bool ContentAddressed { get; init; }

    [Display(Name = "Immutable Snapshot")]
    public bool ImmutableSnapshot { get; init; }

    [Display(Name = "Runtime Execution Preauthorized")]
    public bool RuntimeExecutionPreauthorized { get; init; }

    [Display(Name = "Stored Snapshot Evidence")]
    public LocalModelStoredSnapshotPolicyEvidence StoredSnapshotEvidence { get; init; } = new();

    /// <summary>
    /// True exactly when no finding was recorded. A default-constructed instance has empty Findings
    /// and so reports accepted.
    /// </summary>
    [Display(Name = "Accepted")]
    public bool IsAccepted => Findings.Count == 0;

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalModelRegistryEntryTrustEvidence ForActivationSelection(
        LocalModelRegistryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        var findings = new List<string>();
        // Either VerifiedStored or Active passes here, unlike runtime readiness, which requires
        // exactly Active.
        var statusAccepted = entry.Status.HasVerifiedStoredSnapshot();
        var storedSnapshotEvidence = LocalModelStoredSnapshotPolicyEvidence.FromEntry(entry);
        if (!statusAccepted)
        {
            findings.Add("Activation blocked: only verified stored artifacts can be activated.");
        }

        if (!entry.ActivationAllowed)
        {
            findings.Add("Activation blocked: registry entry is not approved for activation.");
        }

        if (!entry.ContentAddressed || !entry.ImmutableSnapshot)
        {
            findings.Add("Activation blocked: registry entry must point to immutable content-addressed storage.");
        }

        // This runs before the runtime pre-authorization check, so its messages come before that
        // one in Findings. ForRuntimeReadiness uses the reverse order.
        storedSnapshotEvidence.AddStoredSnapshotIntegrityFindings(findings, "Activation blocked");

        if (entry.RuntimeExecutionAllowed)
        {
            findings.Add("Activation blocked: activation selection must not pre-authorize runtime execution.");
        }

        return Create(
            LocalModelPolicyOperation.ActivationSelection,
            entry,
            statusAccepted,
            storedSnapshotEvidence,
            findings);
    }

    public static LocalModelRegistryEntryTrustEvidence ForRuntimeReadiness(
        LocalModelRegistryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        var findings = new List<string>();
        var storedSnapshotEvidence = LocalModelStoredSnapshotPolicyEvidence.FromEntry(entry);
        if (entry.Status != LocalModelRegistryStatus.Active)
        {
            findings.Add("Runtime blocked: active entry must have Active registry status.");
        }

        // If any one of the three flags is false, this single combined message is added.
        if (!entry.ActivationAllowed || !entry.ContentAddressed || !entry.ImmutableSnapshot)
        {
            findings.Add("Runtime blocked: active entry must be activated from immutable content-addressed storage.");
        }

        if (entry.RuntimeExecutionAllowed)
        {
            findings.Add("Runtime blocked: registry entries must not pre-authorize runtime execution.");
        }

        storedSnapshotEvidence.AddStoredSnapshotIntegrityFindings(findings, "Runtime blocked");

        // StatusAccepted here means the status is exactly Active, so a VerifiedStored entry
        // records false and also gets a blocking finding.
        return Create(
            LocalModelPolicyOperation.RuntimeReadiness,
            entry,
            entry.Status == LocalModelRegistryStatus.Active,
            storedSnapshotEvidence,
            findings);
    }

    /// <summary>
    /// Appends this instance's findings, in order, to the caller's collection without checking what
    /// it already holds. Throws when the collection is null.
    /// </summary>
    public void AddFindings(ICollection<string> findings)
    {
        ArgumentNullException.ThrowIfNull(findings);

        foreach (var finding in Findings)
        {
            findings.Add(finding);
        }
    }

    /// <summary>
    /// Ordinal Distinct drops only messages that match character for character, so a finding added
    /// twice is stored once.
    /// </summary>
    private static LocalModelRegistryEntryTrustEvidence Create(
        LocalModelPolicyOperation operation,
        LocalModelRegistryEntry entry,
        bool statusAccepted,
        LocalModelStoredSnapshotPolicyEvidence storedSnapshotEvidence,
        IReadOnlyList<string> findings)
    {
        return new LocalModelRegistryEntryTrustEvidence
        {
            Operation = operation,
            StatusAccepted = statusAccepted,
            ActivationAllowed = entry.ActivationAllowed,
            ContentAddressed = entry.ContentAddressed,
            ImmutableSnapshot = entry.ImmutableSnapshot,
            RuntimeExecutionPreauthorized = entry.RuntimeExecutionAllowed,
            StoredSnapshotEvidence = storedSnapshotEvidence,
            Findings = findings.Distinct(StringComparer.Ordinal).ToList()
        };
    }
}
