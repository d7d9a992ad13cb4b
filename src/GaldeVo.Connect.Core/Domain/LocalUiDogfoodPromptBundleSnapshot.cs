/*
 * An immutable record holding one generated bundle of queued UI dogfood prompts, together with its
 * readiness checks and its route and experience coverage lists. Callers set the init-only stored
 * properties once. Every count, pass tally, readiness flag and summary sentence is then recomputed
 * from PromptQueue, PromptReadinessChecks and the two coverage lists on each read. Nothing is
 * cached, so the order in which properties are read does not matter.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalUiDogfoodPromptBundleSnapshot
{
    [Display(Name = "Schema")]
    public string Schema { get; init; } = "galdevo.connect.ui-dogfood.prompt-bundle.v1";

    [Display(Name = "Prompt Bundle Id")]
    public string PromptBundleId { get; init; } = string.Empty;

    [Display(Name = "Prompt Contract Sha256")]
    public string PromptContractSha256 { get; init; } = string.Empty;

    [Display(Name = "Prompt Bundle Version")]
    public string PromptBundleVersion { get; init; } = "1.0";

    [Display(Name = "Rerunnable")]
    public bool Rerunnable { get; init; } = true;

    [Display(Name = "Bundle Kind")]
    public string BundleKind { get; init; } = "full-suite";

    [Display(Name = "Source Run Id")]
    public string SourceRunId { get; init; } = string.Empty;

    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Requested Prompt Count")]
    public int RequestedPromptCount { get; init; }

    [Display(Name = "Expected Route Count")]
    public int ExpectedRouteCount { get; init; }

    [Display(Name = "Prompt Queue")]
    public IReadOnlyList<LocalUiDogfoodPromptQueueItem> PromptQueue { get; init; } =
        Array.Empty<LocalUiDogfoodPromptQueueItem>();

    [Display(Name = "Prompt Readiness Checks")]
    public IReadOnlyList<LocalUiDogfoodPromptReadinessItem> PromptReadinessChecks { get; init; } =
        Array.Empty<LocalUiDogfoodPromptReadinessItem>();

    [Display(Name = "Prompt Route Coverage")]
    public IReadOnlyList<LocalUiDogfoodPromptCoverageItem> PromptRouteCoverage { get; init; } =
        Array.Empty<LocalUiDogfoodPromptCoverageItem>();

    [Display(Name = "Prompt Experience Coverage")]
    public IReadOnlyList<LocalUiDogfoodPromptCoverageItem> PromptExperienceCoverage { get; init; } =
        Array.Empty<LocalUiDogfoodPromptCoverageItem>();

    [Display(Name = "Result Report File Name")]
    public string ResultReportFileName { get; init; } = string.Empty;

    [Display(Name = "Prompt Count")]
    public int PromptCount => PromptQueue.Count;

    [Display(Name = "First Prompt Id")]
    public string FirstPromptId => PromptQueue.Count == 0 ? string.Empty : PromptQueue[0].PromptId;

    [Display(Name = "Functionality Passed Count")]
    public int FunctionalityPassedCount => PromptQueue.Count(static prompt => prompt.FunctionalityPassed);

    [Display(Name = "Clarity Passed Count")]
    public int ClarityPassedCount => PromptQueue.Count(static prompt => prompt.ClarityPassed);

    [Display(Name = "Easy To Find Passed Count")]
    public int EasyToFindPassedCount => PromptQueue.Count(static prompt => prompt.EasyToFindPassed);

    [Display(Name = "Easy To Understand Passed Count")]
    public int EasyToUnderstandPassedCount => PromptQueue.Count(static prompt => prompt.EasyToUnderstandPassed);

    [Display(Name = "Easy To Do Passed Count")]
    public int EasyToDoPassedCount => PromptQueue.Count(static prompt => prompt.EasyToDoPassed);

    [Display(Name = "Both Passed Count")]
    public int BothPassedCount => PromptQueue.Count(static prompt =>
        prompt.FunctionalityPassed &&
        prompt.ClarityPassed &&
        prompt.EasyToFindPassed &&
        prompt.EasyToUnderstandPassed &&
        prompt.EasyToDoPassed);

    [Display(Name = "Failed Count")]
    public int FailedCount => PromptQueue.Count(static prompt =>
        !prompt.FunctionalityPassed ||
        !prompt.ClarityPassed ||
        !prompt.EasyToFindPassed ||
        !prompt.EasyToUnderstandPassed ||
        !prompt.EasyToDoPassed);

    [Display(Name = "Covered Route Count")]
    public int CoveredRouteCount => PromptRouteCoverage.Count;

    [Display(Name = "Covered Experience Area Count")]
    public int CoveredExperienceAreaCount => PromptExperienceCoverage.Count;

    [Display(Name = "Prompt Readiness Passed Count")]
    public int PromptReadinessPassedCount => PromptReadinessChecks.Count(static check => check.Passed);

    [Display(Name = "Prompt Readiness Check Count")]
    public int PromptReadinessCheckCount => PromptReadinessChecks.Count;

    [Display(Name = "Is Ready For Prompt Run")]
    public bool IsReadyForPromptRun =>
        PromptCount > 0 &&
        PromptReadinessCheckCount > 0 &&
        PromptReadinessChecks.All(static check => check.Passed);

    [Display(Name = "Is Full Bundle")]
    public bool IsFullBundle =>
        PromptCount == 1000 &&
        string.Equals(BundleKind, "full-suite", StringComparison.Ordinal);

    [Display(Name = "Is Ready For Full Suite Run")]
    public bool IsReadyForFullSuiteRun => IsFullBundle && IsReadyForPromptRun;

    [Display(Name = "Is Failed Prompt Rerun")]
    public bool IsFailedPromptRerun =>
        string.Equals(BundleKind, "failed-prompt-rerun", StringComparison.Ordinal);

    [Display(Name = "Is Owner Feedback Intake")]
    public bool IsOwnerFeedbackIntake =>
        string.Equals(BundleKind, "owner-feedback-intake", StringComparison.Ordinal);

    [Display(Name = "Summary")]
    public string Summary =>
        PromptCount.ToString(CultureInfo.InvariantCulture) +
        " queued UI dogfood AI prompts in one rerunnable bundle; functionality " +
        FunctionalityPassedCount.ToString(CultureInfo.InvariantCulture) +
        "/" +
        PromptCount.ToString(CultureInfo.InvariantCulture) +
        ", clarity " +
        ClarityPassedCount.ToString(CultureInfo.InvariantCulture) +
        "/" +
        PromptCount.ToString(CultureInfo.InvariantCulture) +
        ", find " +
        EasyToFindPassedCount.ToString(CultureInfo.InvariantCulture) +
        "/" +
        PromptCount.ToString(CultureInfo.InvariantCulture) +
        ", understand " +
        EasyToUnderstandPassedCount.ToString(CultureInfo.InvariantCulture) +
        "/" +
        PromptCount.ToString(CultureInfo.InvariantCulture) +
        ", do " +
        EasyToDoPassedCount.ToString(CultureInfo.InvariantCulture) +
        "/" +
        PromptCount.ToString(CultureInfo.InvariantCulture) +
        ".";

    [Display(Name = "Prompt Coverage Summary")]
    public string PromptCoverageSummary =>
        PromptCount == 0
            ? "No prompt coverage generated yet."
            : CoveredRouteCount.ToString(CultureInfo.InvariantCulture) +
              " routes and " +
              CoveredExperienceAreaCount.ToString(CultureInfo.InvariantCulture) +
              " experience areas covered by " +
              PromptCount.ToString(CultureInfo.InvariantCulture) +
              " rerunnable AI prompts.";

    [Display(Name = "Prompt Readiness Summary")]
    public string PromptReadinessSummary =>
        PromptReadinessCheckCount == 0
            ? "Generate the prompt bundle to run readiness checks."
            : PromptReadinessPassedCount.ToString(CultureInfo.InvariantCulture) +
              "/" +
              PromptReadinessCheckCount.ToString(CultureInfo.InvariantCulture) +
              " readiness checks passed; " +
              (IsReadyForFullSuiteRun
                  ? "full 1000-prompt suite is ready for local chat preparation and verified full-model dogfood."
                  : IsReadyForPromptRun
                      ? "rerunnable prompt bundle is ready for local chat preparation and verified full-model dogfood."
                      : "fix readiness gaps before trusting a full-model dogfood run.");
}
