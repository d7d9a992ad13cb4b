/*
 * Checks persisted AppSettings for the command execution preference and returns an evidence record
 * carrying a corrected copy plus findings for each correction. Create compares the stored status
 * and boundary strings against the constants here, then derives the gate fields from the
 * capability flag. When the capability is disabled, the gate is cleared. When it is enabled, a
 * scoped gate survives only if the gate flag, a load session, a wiki root and a receipt from
 * CommandExecutionGateBindingEvidence.CreateReceiptSha256 all agree; otherwise the gate drops to
 * the scope-required state.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record CommandExecutionCapabilityPreferenceEvidence
{
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public CommandExecutionCapabilityPreferenceEvidence()
    {
    }

    /// <summary>
    /// EnabledStatus serves both as the capability status and as CommandExecutionStatus for an
    /// enabled capability without a scoped gate; DisabledStatus fills the capability, execution and
    /// gate status fields when the capability is off.
    /// </summary>
    public const string EnabledStatus = "Enabled For Owner-Scoped Local Sessions";
    public const string DisabledStatus = "Disabled By Local Settings";
    public const string ScopeRequiredGateStatus = "Scope Required";
    public const string ScopedGateStatus = "Enabled For Scoped Local Session";
    /// <summary>
    /// Persisted boundary text must equal this string exactly (ordinal); any difference is
    /// overwritten in the enforced copy and reported as a finding.
    /// </summary>
    public const string BoundaryStatement =
        "Command execution capability is enabled by default for owner-scoped local .solvelia load sessions and selected " +
        "wiki memory roots; dispatch remains unavailable to public-site control, cloud relay, provider APIs, network " +
        "dispatch, credential collection, protected-anchor mutation, and package-granted authority.";
    public const string GateBoundaryStatement =
        "Command execution dispatch requires the enabled local capability, explicit owner approval, a named .solvelia " +
        "load session, a selected wiki memory root, and app-local audit evidence.";

    [Display(Name = "Is Accepted")]
    public required bool IsAccepted { get; init; }

    /// <summary>
    /// Defaults to the owner-local policy, which Create also sets explicitly; the boolean
    /// properties below only read through to it.
    /// </summary>
    [Display(Name = "Authority Policy")]
    public LocalDesktopControlAuthorityPolicy Policy { get; init; } =
        LocalDesktopControlAuthorityPolicy.OwnerLocalDefault;

    [Display(Name = "Settings")]
    public AppSettings Settings { get; init; } = new();

    [Display(Name = "Enabled By Default")]
    public bool EnabledByDefault => Policy.EnabledByDefault;

    [Display(Name = "Disable Available")]
    public bool DisableAvailable => Policy.DisableAvailable;

    [Display(Name = "Scoped Load Required")]
    public bool ScopedLoadRequired => Policy.CommandDispatchScopeRequired;

    [Display(Name = "Public Site Dispatch Allowed")]
    public bool PublicSiteDispatchAllowed => Policy.PublicSiteDispatchAllowed;

    [Display(Name = "Provider API Authority Allowed")]
    public bool ProviderApiAuthorityAllowed => Policy.ProviderApiAuthorityAllowed;

    [Display(Name = "SOLVELIA Authority Grants Allowed")]
    public bool SolveliaAuthorityGrantsAllowed => Policy.SolveliaAuthorityGrantsAllowed;

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } =
        "Required For Local Command Execution Capability Preference Persistence";

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// True when Findings holds any correction message, that is, anything other than the acceptance
    /// message.
    /// </summary>
    [Display(Name = "Normalization Applied")]
    public bool NormalizationApplied { get; init; }

    public static CommandExecutionCapabilityPreferenceEvidence Create(AppSettings? settings)
    {
        // A null input is treated as default settings and then checked against the constants like
        // any stored value.
        var normalized = settings ?? new AppSettings();
        var findings = new List<string>();
        var expectedStatus = normalized.CommandExecutionCapabilityEnabled
            ? EnabledStatus
            : DisabledStatus;
        // Each comparison only records whether the stored value already matched; the enforced copy
        // below is built regardless, so these flags drive findings and IsAccepted.
        var boundaryAccepted = string.Equals(
            normalized.CommandExecutionCapabilityStatus,
            expectedStatus,
            StringComparison.Ordinal);
        var boundaryStatementAccepted = string.Equals(
            normalized.CommandExecutionCapabilityBoundary,
            BoundaryStatement,
            StringComparison.Ordinal);
        var gateBoundaryAccepted = string.Equals(
            normalized.CommandExecutionGateBoundary,
            GateBoundaryStatement,
            StringComparison.Ordinal);
        // Computed on the untrimmed stored values: whitespace-only identifiers count as missing,
        // while padded ones pass and are trimmed below.
        var hasScopedGate = HasScopedGate(normalized);
        // A with-expression copy, so every later step edits this copy rather than the caller's
        // settings record.
        var enforced = normalized with
        {
            CommandExecutionCapabilityStatus = expectedStatus,
            CommandExecutionCapabilityBoundary = BoundaryStatement,
            CommandExecutionGateBoundary = GateBoundaryStatement
        };

        if (normalized.CommandExecutionCapabilityEnabled)
        {
            // The scoped case keeps the trimmed identifiers and sets both status fields to
            // ScopedGateStatus. The unscoped case switches the gate off, clears the identifiers
            // and receipt, and uses EnabledStatus and ScopeRequiredGateStatus.
            enforced = hasScopedGate
                ? enforced with
                {
                    CommandExecutionStatus = ScopedGateStatus,
                    CommandExecutionGateEnabled = true,
                    CommandExecutionGateStatus = ScopedGateStatus,
                    CommandExecutionGateLoadSessionId = normalized.CommandExecutionGateLoadSessionId.Trim(),
                    CommandExecutionGateWikiRootId = normalized.CommandExecutionGateWikiRootId.Trim()
                }
                : enforced with
                {
                    CommandExecutionStatus = EnabledStatus,
                    CommandExecutionGateEnabled = false,
                    CommandExecutionGateStatus = ScopeRequiredGateStatus,
                    CommandExecutionGateLoadSessionId = string.Empty,
                    CommandExecutionGateWikiRootId = string.Empty,
                    CommandExecutionGateReceiptSha256 = string.Empty
                };
            if (hasScopedGate)
            {
                // Hashed from the enforced copy, so the receipt covers the trimmed identifiers,
                // ScopedGateStatus and the stored gate timestamp.
                var expectedReceipt = CommandExecutionGateBindingEvidence.CreateReceiptSha256(enforced);
                // Ordinal comparison, so only the exact lowercase hex from CreateReceiptSha256
                // keeps the gate. Any other value, including empty or uppercase hex, falls back to
                // the same state as a missing scope.
                enforced = string.Equals(
                    normalized.CommandExecutionGateReceiptSha256,
                    expectedReceipt,
                    StringComparison.Ordinal)
                    ? enforced with { CommandExecutionGateReceiptSha256 = expectedReceipt }
                    : enforced with
                    {
                        CommandExecutionStatus = EnabledStatus,
                        CommandExecutionGateEnabled = false,
                        CommandExecutionGateStatus = ScopeRequiredGateStatus,
                        CommandExecutionGateLoadSessionId = string.Empty,
                        CommandExecutionGateWikiRootId = string.Empty,
                        CommandExecutionGateReceiptSha256 = string.Empty
                    };
            }
        }
        else
        {
            enforced = enforced with
            {
                CommandExecutionStatus = DisabledStatus,
                CommandExecutionGateEnabled = false,
                CommandExecutionGateStatus = DisabledStatus,
                CommandExecutionGateLoadSessionId = string.Empty,
                CommandExecutionGateWikiRootId = string.Empty,
                CommandExecutionGateReceiptSha256 = string.Empty
            };
        }

        // Each gate field is compared between the stored and enforced values, so any trimming or
        // clearing done above shows up here as a mismatch.
        var executionStatusAccepted = string.Equals(
            normalized.CommandExecutionStatus,
            enforced.CommandExecutionStatus,
            StringComparison.Ordinal);
        var gateAccepted = normalized.CommandExecutionGateEnabled == enforced.CommandExecutionGateEnabled;
        var gateStatusAccepted = string.Equals(
            normalized.CommandExecutionGateStatus,
            enforced.CommandExecutionGateStatus,
            StringComparison.Ordinal);
        // Example: a stored session id of " s1 " becomes "s1" or empty in the enforced copy, so
        // this is false and the scoped gate state finding is added either way.
        var gateScopeAccepted =
            string.Equals(
                normalized.CommandExecutionGateLoadSessionId,
                enforced.CommandExecutionGateLoadSessionId,
                StringComparison.Ordinal) &&
            string.Equals(
                normalized.CommandExecutionGateWikiRootId,
                enforced.CommandExecutionGateWikiRootId,
                StringComparison.Ordinal);
        var gateReceiptAccepted = string.Equals(
            normalized.CommandExecutionGateReceiptSha256,
            enforced.CommandExecutionGateReceiptSha256,
            StringComparison.Ordinal);

        if (!boundaryAccepted)
        {
            findings.Add(
                "Command execution capability settings: status was normalized from the persisted enabled state.");
        }

        if (!boundaryStatementAccepted)
        {
            findings.Add(
                "Command execution capability settings: boundary statement was restored before persistence.");
        }

        if (!gateBoundaryAccepted)
        {
            findings.Add(
                "Command execution gate settings: boundary statement was restored before persistence.");
        }

        // Status, enabled flag, gate status and scope mismatches share one finding, so several
        // corrections can appear as a single message.
        if (!executionStatusAccepted || !gateAccepted || !gateStatusAccepted || !gateScopeAccepted)
        {
            findings.Add(
                "Command execution gate settings: scoped gate state was normalized before persistence.");
        }

        if (!gateReceiptAccepted)
        {
            findings.Add(
                "Command execution gate settings: scoped gate receipt was normalized before persistence.");
        }

        // The acceptance message is added only when nothing was corrected. NormalizationApplied
        // tells the two kinds of message apart by this wording, so editing either text changes
        // that flag.
        if (findings.Count == 0)
        {
            findings.Add("Command execution capability settings: preference accepted for persistence.");
        }

        var accepted = boundaryAccepted &&
                       boundaryStatementAccepted &&
                       gateBoundaryAccepted &&
                       executionStatusAccepted &&
                       gateAccepted &&
                       gateStatusAccepted &&
                       gateScopeAccepted &&
                       gateReceiptAccepted;

        // Returns the enforced copy even when not accepted, so callers can persist it directly.
        return new CommandExecutionCapabilityPreferenceEvidence
        {
            IsAccepted = accepted,
            Policy = LocalDesktopControlAuthorityPolicy.OwnerLocalDefault,
            Settings = enforced,
            NormalizationApplied = findings.Any(finding =>
                !finding.Contains("accepted for persistence", StringComparison.Ordinal)),
            Findings = findings
        };
    }

    /// <summary>
    /// Requires the gate flag plus non-blank load session and wiki root identifiers; the receipt is
    /// checked separately in Create.
    /// </summary>
    private static bool HasScopedGate(AppSettings settings)
    {
        return settings.CommandExecutionGateEnabled &&
               !string.IsNullOrWhiteSpace(settings.CommandExecutionGateLoadSessionId) &&
               !string.IsNullOrWhiteSpace(settings.CommandExecutionGateWikiRootId);
    }
}
