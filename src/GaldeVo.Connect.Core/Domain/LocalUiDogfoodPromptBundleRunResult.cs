/*
 * An immutable record of one run of a UI dogfood prompt bundle: stored pass counts per lane, file
 * names, paths and SHA-256 values of the produced artifacts, plus lists of per-prompt results, fix
 * queue items, intake checks and route and lane scorecards. The remaining counts, flags and
 * summary sentences are computed on every read from those lists and stored counts, so they always
 * match the lists the instance holds. Display attributes supply labels, and the two JsonIgnore
 * hashes are left out of System.Text.Json output.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Being a record, instances compare by value, but the list properties compare by reference, so two
/// results with equal but separate lists are not equal.
/// </summary>
public sealed record LocalUiDogfoodPromptBundleRunResult
{
    [Display(Name = "Schema")]
    public string Schema { get; init; } = "galdevo.connect.ui-dogfood.prompt-bundle-run.v1";

    [Display(Name = "Prompt Bundle Id")]
    public string PromptBundleId { get; init; } = string.Empty;

    [Display(Name = "Run Id")]
    public string RunId { get; init; } = string.Empty;

    /// <summary>
    /// The "unknown" default is not a model-run kind, so IsFullLocalModelRun stays false, and the
    /// text appears as written in Summary.
    /// </summary>
    [Display(Name = "Run Kind")]
    public string RunKind { get; init; } = "unknown";

    [Display(Name = "Started Utc")]
    public DateTimeOffset StartedUtc { get; init; }

    [Display(Name = "Completed Utc")]
    public DateTimeOffset CompletedUtc { get; init; }

    /// <summary>
    /// Set independently of PromptResults.Count; nothing here keeps them equal. Summary uses it as
    /// the denominator for every lane, so zero prints as "0/0".
    /// </summary>
    [Display(Name = "Prompt Count")]
    public int PromptCount { get; init; }

    /// <summary>
    /// The five passed counts are stored values, not computed from PromptResults.
    /// </summary>
    [Display(Name = "Functionality Passed Count")]
    public int FunctionalityPassedCount { get; init; }

    [Display(Name = "Clarity Passed Count")]
    public int ClarityPassedCount { get; init; }

    [Display(Name = "Easy To Find Passed Count")]
    public int EasyToFindPassedCount { get; init; }

    [Display(Name = "Easy To Understand Passed Count")]
    public int EasyToUnderstandPassedCount { get; init; }

    [Display(Name = "Easy To Do Passed Count")]
    public int EasyToDoPassedCount { get; init; }

    /// <summary>
    /// Stored separately from FixItemCount, which is computed from FixQueue.
    /// </summary>
    [Display(Name = "Failed Prompt Count")]
    public int FailedPromptCount { get; init; }

    [Display(Name = "Report File Name")]
    public string ReportFileName { get; init; } = string.Empty;

    [Display(Name = "Report Path")]
    public string ReportPath { get; init; } = string.Empty;

    [Display(Name = "Report Sha256")]
    public string ReportSha256 { get; init; } = string.Empty;

    [Display(Name = "Result Json File Name")]
    public string ResultJsonFileName { get; init; } = string.Empty;

    [Display(Name = "Result Json Path")]
    public string ResultJsonPath { get; init; } = string.Empty;

    /// <summary>
    /// Left out of serialized JSON, so an instance read back from JSON keeps the empty default.
    /// </summary>
    [JsonIgnore]
    [Display(Name = "Result Json Sha256")]
    public string ResultJsonSha256 { get; init; } = string.Empty;

    [Display(Name = "Fix Handoff File Name")]
    public string FixHandoffFileName { get; init; } = string.Empty;

    [Display(Name = "Fix Handoff Path")]
    public string FixHandoffPath { get; init; } = string.Empty;

    [Display(Name = "Fix Handoff Sha256")]
    public string FixHandoffSha256 { get; init; } = string.Empty;

    [Display(Name = "Codex Intake Packet File Name")]
    public string CodexIntakePacketFileName { get; init; } = string.Empty;

    [Display(Name = "Codex Intake Packet Path")]
    public string CodexIntakePacketPath { get; init; } = string.Empty;

    /// <summary>
    /// Like ResultJsonSha256, this hash is not written to JSON and reads back as empty.
    /// </summary>
    [JsonIgnore]
    [Display(Name = "Codex Intake Packet Sha256")]
    public string CodexIntakePacketSha256 { get; init; } = string.Empty;

    /// <summary>
    /// Empty-array defaults mean the computed properties below see an empty list rather than null
    /// unless an initializer assigns null.
    /// </summary>
    [Display(Name = "Prompt Results")]
    public IReadOnlyList<LocalUiDogfoodPromptRunItemResult> PromptResults { get; init; } =
        Array.Empty<LocalUiDogfoodPromptRunItemResult>();

    [Display(Name = "Fix Queue")]
    public IReadOnlyList<LocalUiDogfoodFixQueueItem> FixQueue { get; init; } =
        Array.Empty<LocalUiDogfoodFixQueueItem>();

    [Display(Name = "Result Intake Checks")]
    public IReadOnlyList<LocalUiDogfoodPromptReadinessItem> ResultIntakeChecks { get; init; } =
        Array.Empty<LocalUiDogfoodPromptReadinessItem>();

    [Display(Name = "Route Scorecards")]
    public IReadOnlyList<LocalUiDogfoodRunRouteScorecardItem> RouteScorecards { get; init; } =
        Array.Empty<LocalUiDogfoodRunRouteScorecardItem>();

    [Display(Name = "Lane Scorecards")]
    public IReadOnlyList<LocalUiDogfoodRunLaneScorecardItem> LaneScorecards { get; init; } =
        Array.Empty<LocalUiDogfoodRunLaneScorecardItem>();

    /// <summary>
    /// Each computed count enumerates its list again on every access, and FixIntakeSummary reads
    /// several of them in a single call.
    /// </summary>
    [Display(Name = "Fix Item Count")]
    public int FixItemCount => FixQueue.Count;

    /// <summary>
    /// Lanes match case-insensitively against fixed names. With lanes "Clarity", "clarity" and
    /// "other", ClarityFixItemCount is 2 and FixItemCount is 3, since an item in no known lane
    /// still counts toward the total.
    /// </summary>
    [Display(Name = "Functionality Fix Item Count")]
    public int FunctionalityFixItemCount => FixQueue.Count(item => string.Equals(item.ResultLane, "functionality", StringComparison.OrdinalIgnoreCase));

    [Display(Name = "Clarity Fix Item Count")]
    public int ClarityFixItemCount => FixQueue.Count(item => string.Equals(item.ResultLane, "clarity", StringComparison.OrdinalIgnoreCase));

    [Display(Name = "Easy To Find Fix Item Count")]
    public int EasyToFindFixItemCount => FixQueue.Count(item => string.Equals(item.ResultLane, "easy-to-find", StringComparison.OrdinalIgnoreCase));

    [Display(Name = "Easy To Understand Fix Item Count")]
    public int EasyToUnderstandFixItemCount => FixQueue.Count(item =>
        string.Equals(item.ResultLane, "easy-to-understand", StringComparison.OrdinalIgnoreCase));

    [Display(Name = "Easy To Do Fix Item Count")]
    public int EasyToDoFixItemCount => FixQueue.Count(item =>
        string.Equals(item.ResultLane, "easy-to-do", StringComparison.OrdinalIgnoreCase));

    [Display(Name = "Result Intake Passed Count")]
    public int ResultIntakePassedCount => ResultIntakeChecks.Count(check => check.Passed);

    [Display(Name = "Infrastructure Failure Count")]
    public int InfrastructureFailureCount => PromptResults.Count(result => result.InfrastructureFailure);

    /// <summary>
    /// For example, 10 prompt results with 2 infrastructure failures give 8 model-scored prompts.
    /// </summary>
    [Display(Name = "Model Scored Prompt Count")]
    public int ModelScoredPromptCount => PromptResults.Count - InfrastructureFailureCount;

    [Display(Name = "Result Intake Check Count")]
    public int ResultIntakeCheckCount => ResultIntakeChecks.Count;

    /// <summary>
    /// The count guards are needed because All returns true on an empty list; without them a run
    /// with no results or no checks would read as ready.
    /// </summary>
    [Display(Name = "Is Ready For Codex Intake")]
    public bool IsReadyForCodexIntake => PromptResults.Count > 0
        && ResultIntakeCheckCount > 0
        && ResultIntakeChecks.All(check => check.Passed);

    /// <summary>
    /// Counts use the invariant culture so digits do not vary by locale. Four checks with three
    /// passing give "3/4 result-intake checks passed; fix returned-result gaps before handing this
    /// run to Codex."
    /// </summary>
    [Display(Name = "Result Intake Summary")]
    public string ResultIntakeSummary => ResultIntakeCheckCount == 0
        ? "Result intake has not been checked yet."
        : string.Concat(
            ResultIntakePassedCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            "/",
            ResultIntakeCheckCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            " result-intake checks passed; ",
            IsReadyForCodexIntake ? "Codex repair intake is ready." : "fix returned-result gaps before handing this run to Codex.");

    /// <summary>
    /// There are three branches. Infrastructure failures with no fix items, for example 2 and 0,
    /// give the provider/runtime message. No fix items and no failures give the regression rerun
    /// message. Otherwise the lane breakdown is listed, and the extra model-readiness sentence is
    /// added only when failures also exist; for example, 5 fix items and 1 failure get both.
    /// </summary>
    [Display(Name = "Fix Intake Summary")]
    public string FixIntakeSummary => InfrastructureFailureCount > 0 && FixItemCount == 0
        ? string.Concat(
            "Fix intake: ",
            InfrastructureFailureCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
            " provider/runtime failure result(s) returned; no UI fix items were created. Repair local model readiness and rerun the affected prompt bundle before treating any lane as UI findings.")
        : FixItemCount == 0
            ? "Fix intake: no failed lanes returned; rerun the full prompt bundle as regression coverage."
            : string.Concat(
                "Fix intake: ",
                FixItemCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                " UI fix item(s) from model-scored failed prompt(s): ",
                FunctionalityFixItemCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                " functionality, ",
                ClarityFixItemCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                " clarity, ",
                EasyToFindFixItemCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                " easy-to-find, ",
                EasyToUnderstandFixItemCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                " easy-to-understand, ",
                EasyToDoFixItemCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                " easy-to-do. Repair functionality first, then clarity/easy-to-find/easy-to-understand/easy-to-do, then build the failed-prompt rerun bundle and rerun the full prompt bundle.",
                InfrastructureFailureCount == 0
                    ? string.Empty
                    : string.Concat(
                        " Also repair local model readiness for ",
                        InfrastructureFailureCount.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        " provider/runtime failure result(s); those rows are not UI fix items."));

    /// <summary>
    /// Both the stored prompt count and the result list must be exactly 1000; 999 or 1001 in either
    /// makes this false.
    /// </summary>
    [Display(Name = "Is Full Bundle Run")]
    public bool IsFullBundleRun =>
        PromptCount == 1000
        && PromptResults.Count == 1000;

    /// <summary>
    /// Only "model-run" and "model-run-import" qualify, in any letter case; every other kind,
    /// including the "unknown" default, gives false.
    /// </summary>
    [Display(Name = "Is Full Local Model Run")]
    public bool IsFullLocalModelRun =>
        string.Equals(RunKind, "model-run", StringComparison.OrdinalIgnoreCase)
        || string.Equals(RunKind, "model-run-import", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// With PromptCount 10, RunKind "model-run" and 8 functionality passes, the text starts "10 UI
    /// dogfood AI prompts run via model-run; functionality 8/10". It ends with ReportFileName and a
    /// period, so an empty name yields "report .".
    /// </summary>
    [Display(Name = "Summary")]
    public string Summary =>
        PromptCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + " UI dogfood AI prompts run via " + RunKind
        + "; functionality " + FunctionalityPassedCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + "/" + PromptCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + ", clarity " + ClarityPassedCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + "/" + PromptCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + ", find " + EasyToFindPassedCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + "/" + PromptCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + ", understand " + EasyToUnderstandPassedCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + "/" + PromptCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + ", do " + EasyToDoPassedCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + "/" + PromptCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + ", fix items " + FixItemCount.ToString(System.Globalization.CultureInfo.InvariantCulture)
        + ", report " + ReportFileName + ".";
}
