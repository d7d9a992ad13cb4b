/*
 * Builds the texts and download flag that a selection panel shows for one catalog entry or for no
 * selection. Create asks the download readiness projection first, so readiness text and the
 * download flag are set even for a null entry. For an entry it fills summary, decision, action,
 * evidence and identity text from the entry's stored selection summary. When none is stored, it
 * uses a fallback computed from license, hash, size, hardware fit, runtime compatibility and
 * local-use permission. Blank summary fields are replaced with fixed wording.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Default property values describe the empty state; for a null entry Create overrides only
/// readiness text and the download flag.
/// </summary>
public sealed record LocalModelCatalogEntrySelectionDisplayProjection
{
    public const string NoSelectionSummary = "No model selected yet. Choose a local-ready GGUF result below.";
    public const string NoSelectionDecision = "Select a model result to see if it is ready for local download.";

    [Display(Name = "Summary Text")]
    public string SummaryText { get; init; } = NoSelectionSummary;

    [Display(Name = "Decision Text")]
    public string DecisionText { get; init; } = NoSelectionDecision;

    [Display(Name = "Primary Action Text")]
    public string PrimaryActionText { get; init; } = "Choose a model";

    [Display(Name = "Download Readiness Text")]
    public string DownloadReadinessText { get; init; } = string.Empty;

    [Display(Name = "Evidence Text")]
    public string EvidenceText { get; init; } = "Selection evidence appears after choosing a model.";

    [Display(Name = "Advanced Identity Text")]
    public string AdvancedIdentityText { get; init; } = string.Empty;

    [Display(Name = "Can Download Catalog Entry")]
    public bool CanDownloadCatalogEntry { get; init; }

    public static LocalModelCatalogEntrySelectionDisplayProjection Create(
        LocalModelCatalogEntry? entry,
        bool userApprovedDownload)
    {
        // Computed before the null check because both branches need its status text and download
        // flag.
        var downloadProjection = LocalModelCatalogDownloadReadinessProjection.Create(entry, userApprovedDownload);
        if (entry is null)
        {
            return new LocalModelCatalogEntrySelectionDisplayProjection
            {
                DownloadReadinessText = downloadProjection.StatusText,
                CanDownloadCatalogEntry = downloadProjection.CanDownloadCatalogEntry
            };
        }

        var selectionSummary = CreateSelectionSummary(entry);
        return new LocalModelCatalogEntrySelectionDisplayProjection
        {
            SummaryText = CreateSummaryText(entry),
            DecisionText = string.IsNullOrWhiteSpace(selectionSummary.StatusText)
                ? "Review local selection evidence before download."
                : selectionSummary.StatusText,
            PrimaryActionText = string.IsNullOrWhiteSpace(selectionSummary.PrimaryActionLabel)
                ? "Review Local Evidence"
                : selectionSummary.PrimaryActionLabel,
            DownloadReadinessText = downloadProjection.StatusText,
            EvidenceText = string.IsNullOrWhiteSpace(selectionSummary.EvidenceText)
                ? "No selection evidence was recorded for this catalog entry."
                : selectionSummary.EvidenceText,
            AdvancedIdentityText = CreateAdvancedIdentityText(entry),
            CanDownloadCatalogEntry = downloadProjection.CanDownloadCatalogEntry
        };
    }

    public static LocalModelHubCatalogCandidateSelectionSummary CreateSelectionSummary(LocalModelCatalogEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // A stored summary wins, and the fallback is computed only when none exists, so browse
        // readiness and the decision text read the same source.
        return entry.SelectionSummary ?? CreateFallbackSelectionSummary(entry);
    }

    private static LocalModelHubCatalogCandidateSelectionSummary CreateFallbackSelectionSummary(
        LocalModelCatalogEntry entry)
    {
        // The runtime check is given the display name, or the entry id when the name is blank.
        var managedRuntime = LocalModelHubManagedRuntimeCompatibilityPolicy.Evaluate(
            FirstNonEmpty(entry.DisplayName, entry.EntryId),
            entry.FileName,
            entry.SizeBytes);
        return LocalModelHubCatalogCandidateSelectionSummary.Create(
            entry.LicenseId,
            entry.Sha256,
            entry.SizeBytes,
            entry.HardwareFit,
            managedRuntime,
            entry.LocalUseAllowed);
    }

    private static string CreateSummaryText(LocalModelCatalogEntry entry)
    {
        // The title falls back from display name to file name to a fixed label. Example: format
        // "gguf", license "apache-2.0", 2147483648 bytes and a blank hardware fit give "Name -
        // GGUF | apache-2.0 | 2 GiB".
        var title = FirstNonEmpty(entry.DisplayName, entry.FileName, "Selected local GGUF model");
        var parts = new List<string>();
        AddIfPresent(parts, entry.Format.ToUpperInvariant());
        AddIfPresent(parts, entry.LicenseId);
        AddIfPresent(parts, FormatByteCount(entry.SizeBytes));
        // A blank hardware fit yields an empty string, which AddIfPresent drops, so no bare
        // "hardware" label appears.
        AddIfPresent(parts, string.IsNullOrWhiteSpace(entry.HardwareFit)
            ? string.Empty
            : "hardware " + entry.HardwareFit.Trim());

        return parts.Count == 0 ? title : title + " - " + string.Join(" | ", parts);
    }

    private static string CreateAdvancedIdentityText(LocalModelCatalogEntry entry)
    {
        var values = new List<string>();
        // Each label makes its part non-blank, so all four labelled parts are added; Notes is
        // added only when non-blank.
        AddIfPresent(values, "Entry ID: " + entry.EntryId);
        AddIfPresent(values, "File: " + entry.FileName);
        AddIfPresent(values, "SHA-256: " + entry.Sha256);
        AddIfPresent(values, "Revision: " + entry.Revision);
        AddIfPresent(values, entry.Notes);
        return string.Join(" | ", values);
    }

    /// <summary>
    /// Returns the first non-blank value trimmed, or an empty string when every value is null or
    /// whitespace.
    /// </summary>
    private static string FirstNonEmpty(params string[] values)
    {
        foreach (var value in values)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Null, empty and whitespace-only values are skipped; the others are stored trimmed.
    /// </summary>
    private static void AddIfPresent(List<string> values, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            values.Add(value.Trim());
        }
    }

    private static string FormatByteCount(long bytes)
    {
        // Uses binary units with at most one decimal, in invariant culture. Example: 1536 bytes
        // gives "1.5 KiB", 1023 gives "1023 bytes", and zero or a negative count gives "size
        // unknown".
        return bytes switch
        {
            <= 0 => "size unknown",
            < 1024 => bytes.ToString(CultureInfo.InvariantCulture) + " bytes",
            < 1024 * 1024 => (bytes / 1024m).ToString("0.#", CultureInfo.InvariantCulture) + " KiB",
            < 1024 * 1024 * 1024 => (bytes / (1024m * 1024m)).ToString("0.#", CultureInfo.InvariantCulture) + " MiB",
            _ => (bytes / (1024m * 1024m * 1024m)).ToString("0.#", CultureInfo.InvariantCulture) + " GiB"
        };
    }
}
