/*
 * Defines immutable records for local model runtime evidence: a SHA-256 receipt check result, a
 * runtime policy boundary that defaults to off, and a preferred backend/device selection with its
 * validation result. Create normalizes selection values by trimming them and turning null into
 * empty. Validate runs that normalization again, checks each identifier, and packs the normalized
 * selection and its findings into an evidence record. Acceptance in both evidence records is
 * derived from flags or from the finding count rather than stored on its own.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimeEvidenceReceiptValidation(
    string ActualSha256,
    string ExpectedSha256,
    bool HasValidSha256Shape,
    bool MatchesExpectedSha256)
{
    /// <summary>
    /// Both flags must hold, so a well-shaped hash that differs from the expected one is rejected,
    /// and so is a match on a malformed value. The caller supplies both flags; nothing here
    /// computes them.
    /// </summary>
    public bool IsAccepted => HasValidSha256Shape && MatchesExpectedSha256;
}

/// <summary>
/// Every bool policy flag stays false unless an initializer sets it, so a default instance allows
/// no default runtime start, local API, network access, website runtime, telemetry or unverified
/// execution.
/// </summary>
public sealed record LocalModelRuntimeBoundary
{
    [Display(Name = "Runtime Start Enabled By Default")]
    public bool RuntimeStartEnabledByDefault { get; init; }

    [Display(Name = "Local API Enabled By Default")]
    public bool LocalApiEnabledByDefault { get; init; }

    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    [Display(Name = "Website Runtime Allowed")]
    public bool WebsiteRuntimeAllowed { get; init; }

    [Display(Name = "Telemetry Enabled By Default")]
    public bool TelemetryEnabledByDefault { get; init; }

    [Display(Name = "Unverified Model Execution Allowed")]
    public bool UnverifiedModelExecutionAllowed { get; init; }

    [Display(Name = "Allowed Local API Bindings")]
    public IReadOnlyList<string> AllowedLocalApiBindings { get; init; } =
        ["Disabled", "NamedPipe", "127.0.0.1"];

    [Display(Name = "Supported Runtime Formats")]
    public IReadOnlyList<string> SupportedRuntimeFormats { get; init; } =
        ["GGUF chat/instruct", "ONNX portable inference"];

    [Display(Name = "Safetensors Runtime Policy")]
    public string SafetensorsRuntimePolicy { get; init; } =
        "Safetensors artifacts can be imported with sidecars, but direct runtime execution requires a separate verified conversion snapshot.";
}

public sealed record LocalModelRuntimeBackendDeviceSelection
{
    public const int MaximumIdentifierLength = 128;

    /// <summary>
    /// Shared instance with both identifiers empty, so both Has properties report false.
    /// </summary>
    public static LocalModelRuntimeBackendDeviceSelection Empty { get; } = new();

    [Display(Name = "Preferred Backend ID")]
    public string PreferredBackendId { get; init; } = string.Empty;

    [Display(Name = "Preferred Device ID")]
    public string PreferredDeviceId { get; init; } = string.Empty;

    [Display(Name = "Has Backend Selection")]
    public bool HasBackendSelection => !string.IsNullOrWhiteSpace(PreferredBackendId);

    [Display(Name = "Has Device Selection")]
    public bool HasDeviceSelection => !string.IsNullOrWhiteSpace(PreferredDeviceId);

    public static LocalModelRuntimeBackendDeviceSelection Create(string? preferredBackendId, string? preferredDeviceId)
    {
        return new LocalModelRuntimeBackendDeviceSelection
        {
            PreferredBackendId = (preferredBackendId ?? string.Empty).Trim(),
            PreferredDeviceId = (preferredDeviceId ?? string.Empty).Trim()
        };
    }

    public LocalModelRuntimeBackendDeviceSelectionEvidence Validate(string findingPrefix)
    {
        // Normalizing again means values set directly through init, such as " cuda ", are trimmed
        // before checking. Whitespace-only values become empty and are skipped.
        var selection = Create(PreferredBackendId, PreferredDeviceId);
        var findings = new List<string>();

        ValidateIdentifier(selection.PreferredBackendId, "preferred backend ID", findingPrefix, findings);
        ValidateIdentifier(selection.PreferredDeviceId, "preferred device ID", findingPrefix, findings);

        // Example: an empty backend with device "gpu0" yields only this finding, so IsAccepted is
        // false; backend "cuda" with no device is accepted.
        if (selection.HasDeviceSelection && !selection.HasBackendSelection)
        {
            findings.Add($"{findingPrefix}: runtime backend/device selection requires a preferred backend ID before a preferred device ID can be used.");
        }

        return new LocalModelRuntimeBackendDeviceSelectionEvidence(
            findings.Count == 0,
            selection,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }

    private static void ValidateIdentifier(string? value, string label, string findingPrefix, ICollection<string> findings)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return;
        }

        // Example: a 129-character ID adds this finding, while one of 128 characters passes.
        if (value.Length > MaximumIdentifierLength)
        {
            findings.Add($"{findingPrefix}: runtime backend/device selection {label} must be {MaximumIdentifierLength.ToString(CultureInfo.InvariantCulture)} characters or fewer.");
        }

        if (value.Contains("://", StringComparison.Ordinal) ||
            value.Contains('\\', StringComparison.Ordinal) ||
            value.Contains('/', StringComparison.Ordinal) ||
            value.Any(char.IsControl))
        {
            findings.Add($"{findingPrefix}: runtime backend/device selection {label} must be a display-safe backend-local identifier.");
        }
    }
}

public sealed record LocalModelRuntimeBackendDeviceSelectionEvidence(
    bool IsAccepted,
    LocalModelRuntimeBackendDeviceSelection Selection,
    IReadOnlyList<string> Findings);
