namespace GaldeVo.Connect.Core.Domain;

using System.ComponentModel.DataAnnotations;

/// <summary>
/// 実UI実測の目標カバレッジ文脈を表す読み取り専用レコードです。
/// </summary>
public sealed record LocalUiDogfoodGoalCoverageContext
{
    /// <summary>
    /// プロンプト束のスナップショットを取得または初期化します。
    /// </summary>
    [Display(Name = "Prompt Bundle")]
    public LocalUiDogfoodPromptBundleSnapshot PromptBundle { get; init; } = new();

    /// <summary>
    /// プロンプト束の実行結果を取得または初期化します。
    /// </summary>
    [Display(Name = "Run Result")]
    public LocalUiDogfoodPromptBundleRunResult RunResult { get; init; } = new();

    /// <summary>
    /// 担当者フィードバック受領の概要。
    /// </summary>
    [Display(Name = "Owner Feedback Intake Summary")]
    public string OwnerFeedbackIntakeSummary { get; init; } = string.Empty;

    /// <summary>
    /// 担当者フィードバックの経路キー。
    /// </summary>
    [Display(Name = "Owner Feedback Route Key")]
    public string OwnerFeedbackRouteKey { get; init; } = string.Empty;

    /// <summary>
    /// チャットゲートで準備済みのプロンプト数。
    /// </summary>
    [Display(Name = "Chat Gate Prepared Prompt Count")]
    public int ChatGatePreparedPromptCount { get; init; }

    /// <summary>
    /// 全体モデル実行を開始したプロンプト数。
    /// </summary>
    [Display(Name = "Full Model Started Prompt Count")]
    public int FullModelStartedPromptCount { get; init; }

    /// <summary>
    /// 全体モデル実行を完了したプロンプト数。
    /// </summary>
    [Display(Name = "Full Model Completed Prompt Count")]
    public int FullModelCompletedPromptCount { get; init; }

    /// <summary>
    /// 全体モデル実行で構造化出力が有効だったプロンプト数。
    /// </summary>
    [Display(Name = "Full Model Structured Valid Prompt Count")]
    public int FullModelStructuredValidPromptCount { get; init; }

    /// <summary>
    /// 全体モデル実行の対象プロンプト数。
    /// </summary>
    [Display(Name = "Full Model Prompt Run Target Count")]
    public int FullModelPromptRunTargetCount { get; init; }

    /// <summary>
    /// プロンプト束のチャットゲート概要。
    /// </summary>
    [Display(Name = "Prompt Bundle Chat Gate Summary")]
    public string PromptBundleChatGateSummary { get; init; } = string.Empty;

    /// <summary>
    /// プロンプト束の全体モデル実行状態を表す読み取り専用概要。
    /// </summary>
    [Display(Name = "Prompt Bundle Full Model Run Status")]
    public string PromptBundleFullModelRunStatus { get; init; } = string.Empty;

    /// <summary>
    /// 配布物アプリ内 UI から記録された実UI実測証跡が成功判定を満たすか。
    /// </summary>
    [Display(Name = "Installed App Ui Dogfood Evidence Passed")]
    public bool InstalledAppUiDogfoodEvidencePassed { get; init; }

    /// <summary>
    /// 配布物アプリ内 UI 実測証跡の概要。
    /// </summary>
    [Display(Name = "Installed App Ui Dogfood Evidence Summary")]
    public string InstalledAppUiDogfoodEvidenceSummary { get; init; } = string.Empty;
}

/// <summary>
/// 目標カバレッジの項目ごとの達成状態を表す読み取り専用レコードです。
/// </summary>
public sealed record LocalUiDogfoodGoalCoverageItem
{
    /// <summary>
    /// 目標上の要求または実測証跡名を取得または初期化します。
    /// </summary>
    [Display(Name = "Requirement")]
    public string Requirement { get; init; } = string.Empty;

    /// <summary>
    /// この実測証跡が要求を満たしているかを表す値を取得または初期化します。
    /// </summary>
    [Display(Name = "Passed")]
    public bool Passed { get; init; }

    /// <summary>
    /// 達成状態を裏づける証跡を取得または初期化します。
    /// </summary>
    [Display(Name = "Evidence")]
    public string Evidence { get; init; } = string.Empty;

    /// <summary>
    /// 自動化対象を取得または初期化します。
    /// </summary>
    [Display(Name = "Automation Target")]
    public string AutomationTarget { get; init; } = string.Empty;

    /// <summary>
    /// 次の一手を取得または初期化します。
    /// </summary>
    [Display(Name = "Next Action")]
    public string NextAction { get; init; } = string.Empty;
}

/// <summary>
/// 保存したプロンプト束のエクスポート結果を表す読み取り専用レコードです。
/// </summary>
public sealed record LocalUiDogfoodPromptBundleExportResult
{
    /// <summary>
    /// 保存したプロンプト束ファイルの絶対パスを取得または初期化します。
    /// </summary>
    [Display(Name = "Bundle Path")]
    public string BundlePath { get; init; } = string.Empty;

    /// <summary>
    /// 保存したプロンプト束ファイル名を取得または初期化します。
    /// </summary>
    [Display(Name = "Bundle File Name")]
    public string BundleFileName { get; init; } = string.Empty;

    /// <summary>
    /// 保存したプロンプト束の SHA-256 ハッシュを取得または初期化します。
    /// </summary>
    [Display(Name = "Bundle Sha256")]
    public string BundleSha256 { get; init; } = string.Empty;

    /// <summary>
    /// 保存したプロンプト束の実測スナップショットを取得または初期化します。
    /// </summary>
    [Display(Name = "Snapshot")]
    public LocalUiDogfoodPromptBundleSnapshot Snapshot { get; init; } = new();
}
