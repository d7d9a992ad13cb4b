/*
 * Turns a Hub catalog search result into short status strings for the app. Create counts the
 * catalog-ready candidates and trims the selected entry ID. It then builds two texts from the
 * scope and that count: a detailed status and a plainer beginner status. Only the BrowseSave
 * detailed status appends the result's findings, and any finding that contains a URI scheme
 * separator is dropped first. Both text builders throw on an unknown scope.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Display-safe counts for app-owned Hub catalog browsing.
/// </summary>
public sealed record LocalModelHubCatalogDisplayProjection
{
    /// <summary>
    /// A fixed message for the state before any browse. Create never produces it, so callers use it
    /// directly.
    /// </summary>
    public const string NoBrowseStatus =
        "No Hugging Face Hub local model browse has been run in this session.";
    public const string NoBrowseBeginnerStatus =
        "No models checked yet. Choose Browse Models to find local-ready GGUF options.";

    [Display(Name = "Catalog Ready Candidate Count")]
    public int CatalogReadyCandidateCount { get; init; }

    [Display(Name = "Selected Catalog Entry ID")]
    public string SelectedCatalogEntryId { get; init; } = string.Empty;

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to the no-browse beginner message, so a projection built without Create still shows
    /// guidance. StatusText, by contrast, defaults to empty.
    /// </summary>
    [Display(Name = "Beginner Status Text")]
    public string BeginnerStatusText { get; init; } = NoBrowseBeginnerStatus;

    public static LocalModelHubCatalogDisplayProjection Create(
        LocalModelHubCatalogSearchResult result,
        LocalModelHubCatalogDisplayScope scope,
        string selectedCatalogEntryId = "")
    {
        ArgumentNullException.ThrowIfNull(result);

        var readyCount = result.Candidates.Count(static candidate => candidate.CatalogReady);
        // Only result is null-checked; a null selectedCatalogEntryId fails here on Trim. For
        // example, " entry-1 " is stored as "entry-1".
        var normalizedSelectedCatalogEntryId = selectedCatalogEntryId.Trim();

        return new LocalModelHubCatalogDisplayProjection
        {
            CatalogReadyCandidateCount = readyCount,
            SelectedCatalogEntryId = normalizedSelectedCatalogEntryId,
            StatusText = CreateStatusText(result, scope, readyCount),
            BeginnerStatusText = CreateBeginnerStatusText(scope, readyCount),
        };
    }

    private static string CreateStatusText(
        LocalModelHubCatalogSearchResult result,
        LocalModelHubCatalogDisplayScope scope,
        int readyCount)
    {
        // The invariant culture keeps the number free of culture-specific digit grouping, such as
        // 1,000 versus 1.000.
        var readyCountText = readyCount.ToString(CultureInfo.InvariantCulture);
        // HubRun ignores result.Findings. For example, BrowseSave with readyCount 3 gives "Hugging
        // Face Hub browse saved 3 local-download-ready GGUF catalog entry record(s)." followed by
        // any findings that pass the filter.
        return scope switch
        {
            LocalModelHubCatalogDisplayScope.BrowseSave => AppendFindings(
                $"Hugging Face Hub browse saved {readyCountText} local-download-ready GGUF catalog entry record(s).",
                result.Findings),
            LocalModelHubCatalogDisplayScope.HubRun =>
                $"Hugging Face Hub run browse produced {readyCountText} local-download-ready GGUF candidate(s).",
            _ => throw new ArgumentOutOfRangeException(nameof(scope), scope, "Unknown Hub catalog display scope."),
        };
    }

    private static string CreateBeginnerStatusText(
        LocalModelHubCatalogDisplayScope scope,
        int readyCount)
    {
        var readyCountText = readyCount.ToString(CultureInfo.InvariantCulture);
        // Picks the singular only for exactly one; zero uses "models", but the zero cases below
        // return their own fixed messages anyway.
        var modelWord = readyCount == 1 ? "model" : "models";

        // The zero-count guards must come before the unguarded arm of the same scope, since switch
        // arms are tried in order.
        return scope switch
        {
            LocalModelHubCatalogDisplayScope.BrowseSave when readyCount == 0 =>
                "No local-ready GGUF models found yet. Try a different search or adjust advanced filters.",
            LocalModelHubCatalogDisplayScope.BrowseSave =>
                $"{readyCountText} local-ready GGUF {modelWord} found. Select one below, then download only after approval.",
            LocalModelHubCatalogDisplayScope.HubRun when readyCount == 0 =>
                "No local-ready GGUF model is ready for the local run yet.",
            LocalModelHubCatalogDisplayScope.HubRun =>
                $"{readyCountText} local-ready GGUF {modelWord} found for the local run. Download and activation still need approval before local execution.",
            _ => throw new ArgumentOutOfRangeException(nameof(scope), scope, "Unknown Hub catalog display scope."),
        };
    }

    /// <summary>
    /// Trims each finding, drops blank ones and those that fail IsDisplaySafeFinding, then joins
    /// the rest with single spaces. For example, ["  ", "Rate limited."] adds " Rate limited.", and
    /// an empty list returns statusText unchanged.
    /// </summary>
    private static string AppendFindings(string statusText, IReadOnlyList<string> findings)
    {
        // Finding text is not allowed to expose source or destination URIs in app copy.
        var safeFindings = findings
            .Select(static finding => finding.Trim())
            .Where(static finding => finding.Length > 0)
            .Where(IsDisplaySafeFinding)
            .ToArray();

        return safeFindings.Length == 0
            ? statusText
            : $"{statusText} {string.Join(" ", safeFindings)}";
    }

    private static bool IsDisplaySafeFinding(string finding)
    {
        // Rejects any text containing "://", which catches links of any scheme without parsing
        // them.
        return !finding.Contains("://", StringComparison.OrdinalIgnoreCase);
    }
}
