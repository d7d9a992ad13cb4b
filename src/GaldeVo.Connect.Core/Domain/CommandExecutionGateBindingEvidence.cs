/*
 * Decides whether a command request may bind to the active scoped gate, and computes the receipt
 * hash that ties a gate to its settings. Create first passes the settings through
 * CommandExecutionCapabilityPreferenceEvidence.Create, so only an enforced gate state is checked.
 * It then compares the request scope's session, wiki root and receipt against that gate, adding
 * one blocking finding per failed check. The preference check calls CreateReceiptSha256 as well,
 * so both sides agree on what a valid receipt is.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace GaldeVo.Connect.Core.Domain;

public sealed partial record CommandExecutionGateBindingEvidence
{
    [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
    public CommandExecutionGateBindingEvidence()
    {
    }

    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Command Execution Gate Binding";

    [Display(Name = "Is Accepted")]
    public required bool IsAccepted { get; init; }

    [Display(Name = "Settings")]
    public AppSettings Settings { get; init; } = new();

    [Display(Name = "Scope")]
    public CommandExecutionScope Scope { get; init; } = new();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static CommandExecutionGateBindingEvidence Create(AppSettings? settings, CommandExecutionScope? scope)
    {
        // Any gate the preference check would clear is already cleared here, so a stale or
        // unreceipted gate fails the active-gate check below.
        var normalized = CommandExecutionCapabilityPreferenceEvidence.Create(settings).Settings;
        var requestScope = scope ?? new CommandExecutionScope();
        var findings = new List<string>();
        if (!normalized.CommandExecutionCapabilityEnabled)
        {
            findings.Add("Command execution gate binding blocked: command execution capability is disabled by local settings.");
        }

        if (!normalized.CommandExecutionGateEnabled ||
            !string.Equals(
                normalized.CommandExecutionGateStatus,
                CommandExecutionCapabilityPreferenceEvidence.ScopedGateStatus,
                StringComparison.Ordinal) ||
            !string.Equals(
                normalized.CommandExecutionStatus,
                CommandExecutionCapabilityPreferenceEvidence.ScopedGateStatus,
                StringComparison.Ordinal))
        {
            findings.Add("Command execution gate binding blocked: scoped command execution gate is not active.");
        }

        // Compared exactly against the trimmed stored identifiers; request values are not trimmed,
        // so padding in the request blocks binding.
        if (!string.Equals(normalized.CommandExecutionGateLoadSessionId, requestScope.LoadSessionId, StringComparison.Ordinal))
        {
            findings.Add("Command execution gate binding blocked: request load session does not match the active gate.");
        }

        if (!string.Equals(normalized.CommandExecutionGateWikiRootId, requestScope.WikiRootId, StringComparison.Ordinal))
        {
            findings.Add("Command execution gate binding blocked: request wiki root does not match the active gate.");
        }

        var expectedReceipt = CreateReceiptSha256(normalized);
        // The stored receipt must be 64 hex characters and equal the recomputed hash, ignoring
        // case.
        if (!IsSha256(normalized.CommandExecutionGateReceiptSha256) ||
            !string.Equals(
                normalized.CommandExecutionGateReceiptSha256,
                expectedReceipt,
                StringComparison.OrdinalIgnoreCase))
        {
            findings.Add("Command execution gate binding blocked: command execution gate receipt is missing or does not match the active gate.");
        }

        if (!string.Equals(requestScope.GateReceiptSha256, expectedReceipt, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add("Command execution gate binding blocked: request scope does not carry the active gate receipt.");
        }

        // The request must ask for operator review; a scope with this set to false is blocked.
        if (!requestScope.OperatorReviewRequired)
        {
            findings.Add("Command execution gate binding blocked: operator review is required.");
        }

        if (string.IsNullOrWhiteSpace(requestScope.ActionId))
        {
            findings.Add("Command execution gate binding blocked: stable action identity is required.");
        }

        if (findings.Count == 0)
        {
            findings.Add("Command execution gate binding accepted for scoped approval envelope creation.");
        }

        // Accepted only when no blocking finding was added, which leaves the single acceptance
        // message; no blocking message contains "accepted".
        return new CommandExecutionGateBindingEvidence
        {
            IsAccepted = findings.Count == 1 &&
                         findings[0].Contains("accepted", StringComparison.Ordinal),
            Settings = normalized,
            Scope = requestScope,
            Findings = findings
        };
    }

    public static string CreateReceiptSha256(AppSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // Lines are joined in this fixed order, and a null update time adds an empty line.
        // Changing any value, the order or the fixed lines changes every receipt, so stored
        // receipts stop matching and gates fall back to scope required. The receipt field is
        // excluded, so settings that still hold an old receipt can be hashed.
        var material = string.Join(
            "\n",
            settings.CommandExecutionGateEnabled ? "enabled" : "disabled",
            settings.CommandExecutionGateStatus,
            settings.CommandExecutionGateLoadSessionId,
            settings.CommandExecutionGateWikiRootId,
            settings.CommandExecutionGateUpdatedUtc?.UtcDateTime.ToString("O") ?? string.Empty,
            "commandExecutionCapabilityEnabled=" + settings.CommandExecutionCapabilityEnabled.ToString().ToLowerInvariant(),
            "scopedGateRequired=true",
            "providerApisAllowed=false",
            "networkDispatchAllowed=false",
            "publicSiteDispatchAllowed=false");

        // Yields 64 lowercase hex characters.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(material))).ToLowerInvariant();
    }

    private static bool IsSha256(string value)
    {
        // Null is treated as empty, which fails the match.
        return Sha256Pattern().IsMatch(value ?? string.Empty);
    }

    [GeneratedRegex("^[a-fA-F0-9]{64}$")]
    private static partial Regex Sha256Pattern();
}
