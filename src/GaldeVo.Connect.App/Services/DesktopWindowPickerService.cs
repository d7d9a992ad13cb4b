/*
 * Defines two UI-facing data types. The first is event arguments carrying a request id and a
 * scenario key for opening an agent inbox request. The second is an immutable desktop preview
 * result whose defaults describe the state before any capture.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.App.Services;

public sealed class AgentInboxRequestOpenRequestedEventArgs : EventArgs
{
    public AgentInboxRequestOpenRequestedEventArgs(string requestId, string scenarioKey)
    {
        RequestId = requestId;
        ScenarioKey = scenarioKey;
    }

    [Display(Name = "Request")]
    public string RequestId { get; }

    [Display(Name = "Scenario Key")]
    public string ScenarioKey { get; }
}

public sealed record DesktopObservationPreview
{
    public bool IsAccepted { get; init; }

    public DateTimeOffset GeneratedUtc { get; init; }

    public string ImagePath { get; init; } = string.Empty;

    public Microsoft.UI.Xaml.Media.ImageSource? ImageSource { get; init; }

    public int PixelWidth { get; init; }

    public int PixelHeight { get; init; }

    public string Summary { get; init; } = "No desktop preview has been captured.";

    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Builds a rejected preview with no image. A blank or whitespace finding falls back to generic
    /// text. Otherwise the trimmed finding is appended to the summary and also becomes the only
    /// entry in Findings.
    /// </summary>
    public static DesktopObservationPreview Blocked(DateTimeOffset generatedUtc, string finding) =>
        new()
        {
            IsAccepted = false,
            GeneratedUtc = generatedUtc,
            Summary = "Desktop preview unavailable. " + (string.IsNullOrWhiteSpace(finding)
                ? "Capture did not complete."
                : finding.Trim()),
            Findings = [string.IsNullOrWhiteSpace(finding) ? "Desktop preview capture did not complete." : finding.Trim()]
        };
}
