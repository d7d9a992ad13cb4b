/*
 * Holds one self-dogfood loop result as an immutable record whose properties can be set only in
 * object initializers. It also offers a factory for the case where the loop could not complete.
 * String members default to empty strings and list members to empty arrays, so none of them holds
 * null unless a caller assigns one.
 */
namespace GaldeVo.Connect.App.Services;

// The parent app and its launched child verification app exchange one concise loop result. The child writes
// a receipt with findings, scores, and recommendations; the parent reads it and records what it displayed.
public sealed record SelfDogfoodFeedback
{
    /// <summary>
    /// Blocked sets this to false; a true value can only come from another initializer.
    /// </summary>
    public bool IsAccepted { get; init; }

    public string FeedbackId { get; init; } = string.Empty;

    public DateTimeOffset GeneratedUtc { get; init; }

    public int ParentProcessId { get; init; }

    /// <summary>
    /// Remains 0 in a Blocked result because that factory never sets it, which matches having no
    /// accepted child receipt.
    /// </summary>
    public int ChildProcessId { get; init; }

    public string ProcessPath { get; init; } = string.Empty;

    public string ChildFeedbackPath { get; init; } = string.Empty;

    public string ChildWindowTitle { get; init; } = string.Empty;

    public string ChildProcessPath { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to false, and Blocked leaves it that way. Blocked also leaves
    /// ParentDisplayFeedbackPath and ParentDisplayedStatus empty, so a blocked result records no
    /// parent display.
    /// </summary>
    public bool ParentDisplayConfirmed { get; init; }

    public string ParentDisplayFeedbackPath { get; init; } = string.Empty;

    public string ParentDisplayedStatus { get; init; } = string.Empty;

    public string Summary { get; init; } = string.Empty;

    public string NextAction { get; init; } = string.Empty;

    /// <summary>
    /// Like the other lists, this starts as an empty array rather than null, so readers can
    /// enumerate it without a null check.
    /// </summary>
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> Recommendations { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> ClearerAndEasier { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> GoodToExpand { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> ConfusingOrNeedsFix { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> PlainLanguageScores { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> ScoreTrend { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Blocked fills this with a fixed needs-attention verdict; otherwise it stays empty until an
    /// initializer sets it.
    /// </summary>
    public string OverallVerdict { get; init; } = string.Empty;

    public IReadOnlyList<string> VerdictHistory { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> SpecificFixes { get; init; } = Array.Empty<string>();

    public IReadOnlyList<string> SpecificFixCompletion { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Builds a rejected result from the parent's side. It copies the timestamp, id, parent process
    /// id and both paths from the arguments. Every text and list field gets fixed blocked-state
    /// wording. Child id, window title, child path and display fields keep their defaults. The
    /// finding is trimmed, so "  port busy " becomes "port busy". A null, empty or whitespace-only
    /// finding is replaced by the generic blocked message, which keeps Findings at exactly one
    /// non-empty entry.
    /// </summary>
    public static SelfDogfoodFeedback Blocked(
        DateTimeOffset generatedUtc,
        string feedbackId,
        int parentProcessId,
        string processPath,
        string childFeedbackPath,
        string finding) =>
        new()
        {
            IsAccepted = false,
            FeedbackId = feedbackId,
            GeneratedUtc = generatedUtc,
            ParentProcessId = parentProcessId,
            ProcessPath = processPath,
            ChildFeedbackPath = childFeedbackPath,
            Summary = "Self-dogfood launch did not complete.",
            NextAction = "Fix the blocked self-dogfood launch before continuing the feedback loop.",
            Findings = new[] { string.IsNullOrWhiteSpace(finding) ? "Self-dogfood launch was blocked." : finding.Trim() },
            Recommendations = new[] { "Fix the blocked self-dogfood launch path before treating the app as self-verifying." },
            ClearerAndEasier = new[] { "Show a plain blocked state with the exact local step that failed." },
            GoodToExpand = new[] { "Keep the self-dogfood receipt as app-local evidence." },
            ConfusingOrNeedsFix = new[] { "The parent cannot complete a feedback loop until the child reports back." },
            PlainLanguageScores = new[]
            {
                "Next-action clarity: Blocked - the app cannot name a useful next action until child feedback arrives.",
                "Evidence usefulness: Blocked - no child receipt was accepted.",
                "Confusing details: Needs work - the operator only has a launch failure to inspect.",
            },
            ScoreTrend = new[]
            {
                "Score trend: unavailable because the current self-dogfood loop is blocked.",
            },
            OverallVerdict = "Needs attention - self-dogfood did not complete.",
            VerdictHistory = new[]
            {
                "Verdict history: unavailable because the current self-dogfood loop is blocked.",
            },
            SpecificFixes = new[]
            {
                "Fix self-dogfood launch first so the app can produce targeted usability fixes.",
            },
            SpecificFixCompletion = new[]
            {
                "Specific fix completion: unavailable because the current self-dogfood loop is blocked.",
            },
        };
}
