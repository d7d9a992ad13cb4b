/*
 * Holds one lane's prompt results as an immutable record and derives a pass flag and two display
 * strings from its counts. String fields default to empty, and the derived members are recomputed
 * from the stored values on each read.
 */
using System.ComponentModel.DataAnnotations;

using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalUiDogfoodRunLaneScorecardItem
{
    [Display(Name = "Lane Key")]
    public string LaneKey { get; init; } = "";

    [Display(Name = "Lane Name")]
    public string LaneName { get; init; } = "";

    [Display(Name = "Prompt Count")]
    public int PromptCount { get; init; }

    [Display(Name = "Passed Count")]
    public int PassedCount { get; init; }

    [Display(Name = "Failed Count")]
    public int FailedCount { get; init; }

    [Display(Name = "Fix Item Count")]
    public int FixItemCount { get; init; }

    [Display(Name = "First Failed Prompt Id")]
    public string FirstFailedPromptId { get; init; } = "";

    [Display(Name = "First Issue")]
    public string FirstIssue { get; init; } = "";

    /// <summary>
    /// A lane passes only with at least one prompt, zero failures and zero fix items, so a lane
    /// with no prompts never passes; PassedCount is not checked.
    /// </summary>
    [Display(Name = "Is Passing")]
    public bool IsPassing => PromptCount > 0 && FailedCount == 0 && FixItemCount == 0;

    /// <summary>
    /// Invariant culture keeps the digits fixed, e.g. 3 passed of 5 with 2 failed gives "3/5 pass;
    /// 2 fail".
    /// </summary>
    [Display(Name = "Pass Fail Summary")]
    public string PassFailSummary => PassedCount.ToString(CultureInfo.InvariantCulture) + "/" + PromptCount.ToString(CultureInfo.InvariantCulture) + " pass; " + FailedCount.ToString(CultureInfo.InvariantCulture) + " fail";

    /// <summary>
    /// When FirstIssue is blank the text ends with a period; otherwise it appends the prompt id and
    /// issue, e.g. "…, 1 fix item(s); first issue p7: timeout".
    /// </summary>
    [Display(Name = "Summary")]
    public string Summary => LaneName + ": " + PassedCount.ToString(CultureInfo.InvariantCulture) + "/" + PromptCount.ToString(CultureInfo.InvariantCulture) + " pass, " + FailedCount.ToString(CultureInfo.InvariantCulture) + " fail, " + FixItemCount.ToString(CultureInfo.InvariantCulture) + " fix item(s)" + (string.IsNullOrWhiteSpace(FirstIssue) ? "." : "; first issue " + FirstFailedPromptId + ": " + FirstIssue);
}
