/*
 * Immutable record of a local-model dogfood prompt run's progress, holding prompt counts, queue
 * positions and per-prompt results. Remaining count, source-queue completion and summary text are
 * not stored but recomputed from the stored counts on every read. The checkpoint hash is left out
 * of JSON serialization.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalUiDogfoodPromptRunCheckpoint
{
    [Display(Name = "Schema")]
    public string Schema { get; init; } = "galdevo.connect.ui-dogfood.prompt-run-checkpoint.v2";

    [Display(Name = "Generated Utc")]
    public DateTimeOffset GeneratedUtc { get; init; }

    [Display(Name = "Prompt Bundle Id")]
    public string PromptBundleId { get; init; } = string.Empty;

    [Display(Name = "Prompt Contract Sha256")]
    public string PromptContractSha256 { get; init; } = string.Empty;

    [Display(Name = "App Version")]
    public string AppVersion { get; init; } = string.Empty;

    [Display(Name = "Run Kind")]
    public string RunKind { get; init; } = string.Empty;

    [Display(Name = "Source Prompt Count")]
    public int SourcePromptCount { get; init; }

    [Display(Name = "Run Target Count")]
    public int RunTargetCount { get; init; }

    [Display(Name = "Chunk Target Count")]
    public int ChunkTargetCount { get; init; }

    [Display(Name = "Chunk Completed Prompt Count")]
    public int ChunkCompletedPromptCount { get; init; }

    [Display(Name = "Completed Prompt Count")]
    public int CompletedPromptCount { get; init; }

    [Display(Name = "Remaining Prompt Count")]
    public int RemainingPromptCount => Math.Max(0, RunTargetCount - CompletedPromptCount);

    [Display(Name = "Last Prompt Id")]
    public string LastPromptId { get; init; } = string.Empty;

    [Display(Name = "Last Queue Position")]
    public int LastQueuePosition { get; init; }

    [Display(Name = "First Queue Position")]
    public int FirstQueuePosition { get; init; }

    [Display(Name = "First Missing Queue Position")]
    public int FirstMissingQueuePosition { get; init; }

    [Display(Name = "Contiguous Completed Prompt Count")]
    public int ContiguousCompletedPromptCount { get; init; }

    [Display(Name = "Is Source Queue Complete")]
    public bool IsSourceQueueComplete => CompletedPromptCount >= SourcePromptCount && FirstMissingQueuePosition == 0;

    [Display(Name = "Checkpoint Path")]
    public string CheckpointPath { get; init; } = string.Empty;

    /// <summary>
    /// JsonIgnore keeps this hash out of the serialized JSON.
    /// </summary>
    [JsonIgnore]
    [Display(Name = "Checkpoint Sha256")]
    public string CheckpointSha256 { get; init; } = string.Empty;

    [Display(Name = "Prompt Results")]
    public IReadOnlyList<LocalUiDogfoodPromptRunItemResult> PromptResults { get; init; } = [];

    [Display(Name = "Summary")]
    public string Summary =>
        CompletedPromptCount.ToString(System.Globalization.CultureInfo.InvariantCulture) +
        "/" +
        RunTargetCount.ToString(System.Globalization.CultureInfo.InvariantCulture) +
        " local-model dogfood prompt result(s) checkpointed; " +
        RemainingPromptCount.ToString(System.Globalization.CultureInfo.InvariantCulture) +
        " remaining.";
}
