/*
 * Defines immutable settings and report records for a local chat feature: a boundary of allowed
 * capabilities and size limits, sampling settings, context-token figures, and one entry per source
 * gathered into a prompt. Each property is init-only, with a default where one is set, and carries
 * a Display name for presentation. No behavior lives here, so callers must fill in and check every
 * value themselves.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// None of the boolean flags has an initializer, so a default instance has every capability
/// switched off and caps prompts at 32000 characters and structured schemas at 16000.
/// </summary>
public sealed record LocalChatBoundary
{
    [Display(Name = "Prompt Egress Enabled By Default")]
    public bool PromptEgressEnabledByDefault { get; init; }
    [Display(Name = "Website Prompt Intake Allowed")]
    public bool WebsitePromptIntakeAllowed { get; init; }
    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }
    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }
    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }
    [Display(Name = "Telemetry Enabled By Default")]
    public bool TelemetryEnabledByDefault { get; init; }
    [Display(Name = "Maximum Prompt Characters")]
    public int MaximumPromptCharacters { get; init; } = 32000;
    [Display(Name = "Maximum Structured Schema Characters")]
    public int MaximumStructuredSchemaCharacters { get; init; } = 16000;
}

/// <summary>
/// A `with` expression can override one setting while the remaining defaults stay in place.
/// </summary>
public sealed record LocalChatSamplingOptions
{
    [Display(Name = "Temperature")]
    public double Temperature { get; init; } = 0.7d;
    [Display(Name = "Top P")]
    public double TopP { get; init; } = 0.9d;
    [Display(Name = "Top K")]
    public int TopK { get; init; } = 40;
    [Display(Name = "Maximum Output Tokens")]
    public int MaximumOutputTokens { get; init; } = 512;
    [Display(Name = "Repeat Penalty")]
    public double RepeatPenalty { get; init; } = 1.1d;
}

/// <summary>
/// Only the window size has a default. The other three counts start at zero, and nothing here
/// derives the remaining count from the others, so whoever builds this record must keep them
/// consistent.
/// </summary>
public sealed record LocalChatContextTracking
{
    [Display(Name = "Context Window Tokens")]
    public int ContextWindowTokens { get; init; } = 4096;
    [Display(Name = "Estimated Prompt Tokens")]
    public int EstimatedPromptTokens { get; init; }
    [Display(Name = "Reserved Output Tokens")]
    public int ReservedOutputTokens { get; init; }
    [Display(Name = "Remaining Context Tokens")]
    public int RemainingContextTokens { get; init; }
}

/// <summary>
/// Strings default to empty and the lists to empty arrays, so readers of a default instance never
/// see null unless a caller assigns it.
/// </summary>
public sealed record LocalChatPromptAssemblySource
{
    [Display(Name = "Kind")]
    public LocalChatPromptAssemblySourceKind Kind { get; init; }
    [Display(Name = "Label")]
    public string Label { get; init; } = string.Empty;
    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;
    [Display(Name = "Required Status")]
    public string RequiredStatus { get; init; } = string.Empty;
    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;
    [Display(Name = "Character Count")]
    public int CharacterCount { get; init; }
    [Display(Name = "Included")]
    public bool Included { get; init; }
    [Display(Name = "Compacted")]
    public bool Compacted { get; init; }
    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
    [Display(Name = "Semantic Keywords")]
    public IReadOnlyList<string> SemanticKeywords { get; init; } = Array.Empty<string>();
}
