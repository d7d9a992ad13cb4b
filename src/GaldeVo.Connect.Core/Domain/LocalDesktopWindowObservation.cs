/*
 * Records the result of observing how many desktop windows are visible, keeping only that count.
 * Create accepts any non-negative count and passes negative values to Blocked, which callers can
 * also use to report other failures. Both paths mark an attempt as made and set every
 * persisted-content flag to false, so titles, process paths, prompt text and generated text are
 * never reported as stored.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalDesktopWindowObservation
{
    [Display(Name = "Required For")]
    public string RequiredFor { get; init; } = "Required For Owner-Local Desktop Window Observation";
    [Display(Name = "Is Accepted")]
    public bool IsAccepted { get; init; }
    [Display(Name = "Observation Attempted")]
    public bool ObservationAttempted { get; init; }
    [Display(Name = "Visible Window Count Captured")]
    public bool VisibleWindowCountCaptured { get; init; }
    [Display(Name = "Window Titles Persisted")]
    public bool WindowTitlesPersisted { get; init; }
    [Display(Name = "Process Paths Persisted")]
    public bool ProcessPathsPersisted { get; init; }
    [Display(Name = "Prompt Text Persisted")]
    public bool PromptTextPersisted { get; init; }
    [Display(Name = "Generated Text Persisted")]
    public bool GeneratedTextPersisted { get; init; }
    [Display(Name = "Visible Window Count")]
    public int VisibleWindowCount { get; init; }
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = [];

    /// <summary>
    /// Zero is accepted: Create(0) gives IsAccepted true with VisibleWindowCount 0. Create(-1)
    /// returns the blocked record with count 0 and the negative-count finding.
    /// </summary>
    public static LocalDesktopWindowObservation Create(int visibleWindowCount)
    {
        if (visibleWindowCount < 0)
        {
            return Blocked("Owner-local desktop window observation blocked: visible window count cannot be negative.");
        }

        return new LocalDesktopWindowObservation
        {
            IsAccepted = true,
            ObservationAttempted = true,
            VisibleWindowCountCaptured = true,
            WindowTitlesPersisted = false,
            ProcessPathsPersisted = false,
            PromptTextPersisted = false,
            GeneratedTextPersisted = false,
            VisibleWindowCount = visibleWindowCount,
            Findings = ["Owner-local desktop window observation accepted with display-safe count only."]
        };
    }

    /// <summary>
    /// ObservationAttempted stays true even when blocked, and VisibleWindowCount is reset to 0. A
    /// null or whitespace finding is replaced by a generic message; any other text is trimmed, so "
    /// denied " becomes "denied".
    /// </summary>
    public static LocalDesktopWindowObservation Blocked(string finding)
    {
        return new LocalDesktopWindowObservation
        {
            IsAccepted = false,
            ObservationAttempted = true,
            VisibleWindowCountCaptured = false,
            WindowTitlesPersisted = false,
            ProcessPathsPersisted = false,
            PromptTextPersisted = false,
            GeneratedTextPersisted = false,
            VisibleWindowCount = 0,
            Findings = [string.IsNullOrWhiteSpace(finding) ? "Owner-local desktop window observation blocked." : finding.Trim()]
        };
    }
}
