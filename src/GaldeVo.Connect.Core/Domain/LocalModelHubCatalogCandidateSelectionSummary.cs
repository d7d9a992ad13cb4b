using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Display summary of whether one catalog candidate is ready for local download; the defaults
/// describe a candidate that is not ready.
/// </summary>
public sealed record LocalModelHubCatalogCandidateSelectionSummary
{
    [Display(Name = "Ready For Local Download")]
    public bool ReadyForLocalDownload { get; init; }

    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    [Display(Name = "Primary Action Label")]
    public string PrimaryActionLabel { get; init; } = string.Empty;

    [Display(Name = "Evidence Text")]
    public string EvidenceText { get; init; } = string.Empty;

    /// <summary>
    /// Ready needs a license, a SHA-256, a positive size, managed runtime compatibility and local
    /// use allowed; each missing piece adds one line to the evidence text, in that order.
    /// </summary>
    public static LocalModelHubCatalogCandidateSelectionSummary Create(
        string licenseId,
        string sha256,
        long sizeBytes,
        string hardwareFit,
        LocalModelHubManagedRuntimeCompatibility managedRuntime,
        bool localUseAllowed)
    {
        var missing = new List<string>();
        if (string.IsNullOrWhiteSpace(licenseId)) missing.Add("license is not declared");
        if (!LocalModelRuntimeEvidenceReceipt.IsSha256(sha256 ?? string.Empty)) missing.Add("SHA-256 is not declared");
        if (sizeBytes <= 0) missing.Add("size is not declared");
        if (managedRuntime is null || !managedRuntime.ManagedRuntimeReady) missing.Add("managed runtime compatibility is blocked");
        if (!localUseAllowed) missing.Add("local use is not allowed");

        var ready = missing.Count == 0;
        var evidence = new List<string>
        {
            "License: " + (string.IsNullOrWhiteSpace(licenseId) ? "missing" : licenseId.Trim()),
            "Hardware fit: " + (string.IsNullOrWhiteSpace(hardwareFit) ? "unknown" : hardwareFit.Trim()),
            "Architecture: " + (managedRuntime?.ArchitectureFamily ?? "unknown"),
        };
        evidence.AddRange(missing.Select(item => "Blocked: " + item + "."));
        return new LocalModelHubCatalogCandidateSelectionSummary
        {
            ReadyForLocalDownload = ready,
            StatusText = ready
                ? "Ready for local download after owner approval."
                : "Not ready for local download: " + string.Join("; ", missing) + ".",
            PrimaryActionLabel = ready ? "Approve Download" : "Review Local Evidence",
            EvidenceText = string.Join(" ", evidence),
        };
    }
}
