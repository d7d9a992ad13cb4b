/*
 * Turns an optional registry entry into one line of evidence text for display. With no entry it
 * keeps the default "select an entry" prompt. Otherwise it joins the trimmed name, the three
 * stored paths, the status and the two allow flags, and adds filtered findings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRegistryEntryEvidenceDisplayProjection
{
    public const string NoSelectionStatus = "Select a registry entry to inspect stored evidence.";

    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = NoSelectionStatus;

    public static LocalModelRegistryEntryEvidenceDisplayProjection Create(
        LocalModelRegistryEntry? entry)
    {
        // A null entry yields an empty EntryId and NoSelectionStatus.
        if (entry is null)
        {
            return new LocalModelRegistryEntryEvidenceDisplayProjection();
        }

        // The enum status and the booleans are interpolated with ToString, so the flags show as
        // True or False.
        var statusText = $"Evidence for {FormatDisplayValue(entry.Name)}: artifact {FormatEvidenceRelativePath(entry.StoredArtifactRelativePath)}; " +
            $"license sidecar {FormatEvidenceRelativePath(entry.StoredLicenseSidecarRelativePath)}; " +
            $"inventory sidecar {FormatEvidenceRelativePath(entry.StoredInventorySidecarRelativePath)}; " +
            $"status {entry.Status}; activation allowed: {entry.ActivationAllowed}; runtime allowed: {entry.RuntimeExecutionAllowed}.";
        var findingsText = CreateFindingsText(entry.Findings);
        // The " Findings: " suffix is added only when at least one finding survives filtering.
        if (findingsText.Length > 0)
        {
            statusText += " Findings: " + findingsText;
        }

        return new LocalModelRegistryEntryEvidenceDisplayProjection
        {
            EntryId = entry.EntryId.Trim(),
            StatusText = statusText
        };
    }

    private static string FormatEvidenceRelativePath(string relativePath)
    {
        // Null, empty or whitespace paths become "missing". Any other path is trimmed.
        return string.IsNullOrWhiteSpace(relativePath)
            ? "missing"
            : FormatDisplayValue(relativePath);
    }

    private static string CreateFindingsText(IReadOnlyList<string> findings)
    {
        return string.Join(" ", findings
            .Select(FormatDisplayValue)
            .Where(finding => finding.Length > 0)
            .Where(IsDisplaySafeFinding));
    }

    private static string FormatDisplayValue(string value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : value.Trim();
    }

    private static bool IsDisplaySafeFinding(string finding)
    {
        return !finding.Contains("://", StringComparison.OrdinalIgnoreCase);
    }
}
