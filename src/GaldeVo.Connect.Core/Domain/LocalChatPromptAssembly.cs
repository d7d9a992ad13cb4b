/*
 * Holds a description of one assembled chat prompt as an immutable sealed record with init-only
 * properties: its text, size figures, flags for what was included and what is allowed, and lists
 * of sources and findings. Every string defaults to empty, every list to an empty array and every
 * flag to false, so no member is null unless an initializer assigns null. Display names give each
 * property a label.
 */
namespace GaldeVo.Connect.Core.Domain;

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

public sealed record LocalChatPromptAssembly
{
    /// <summary>
    /// JsonIgnore keeps the prompt text out of System.Text.Json output, while the other members,
    /// including the hash and character count, are still serialized.
    /// </summary>
    [JsonIgnore]
    [Display(Name = "Assembled Prompt Text")]
    public string AssembledPromptText { get; init; } = string.Empty;

    [Display(Name = "Assembled Prompt SHA 256")]
    public string AssembledPromptSha256 { get; init; } = string.Empty;

    [Display(Name = "Assembled Prompt Character Count")]
    public int AssembledPromptCharacterCount { get; init; }

    [Display(Name = "Budget Characters")]
    public int BudgetCharacters { get; init; }

    /// <summary>
    /// The record does not check that SourceCount, IncludedSourceCount or CompactedSourceCount
    /// agree with each other or with the length of Sources; whoever builds it must keep them
    /// consistent.
    /// </summary>
    [Display(Name = "Source Count")]
    public int SourceCount { get; init; }

    [Display(Name = "Included Source Count")]
    public int IncludedSourceCount { get; init; }

    [Display(Name = "Compacted Source Count")]
    public int CompactedSourceCount { get; init; }

    [Display(Name = "Loaded SOLVELIA Profile Present")]
    public bool LoadedSolveliaProfilePresent { get; init; }

    [Display(Name = "Required Persona Included")]
    public bool RequiredPersonaIncluded { get; init; }

    [Display(Name = "Long Term Wiki Included")]
    public bool LongTermWikiIncluded { get; init; }

    [Display(Name = "Registered File Context Included")]
    public bool RegisteredFileContextIncluded { get; init; }

    [Display(Name = "Loaded SOLVELIA Profile ID")]
    public string LoadedSolveliaProfileId { get; init; } = string.Empty;

    [Display(Name = "Loaded SOLVELIA Profile Display Name")]
    public string LoadedSolveliaProfileDisplayName { get; init; } = string.Empty;

    [Display(Name = "Loaded SOLVELIA Load Session ID")]
    public string LoadedSolveliaLoadSessionId { get; init; } = string.Empty;

    [Display(Name = "Long Term Memory Root ID")]
    public string LongTermMemoryRootId { get; init; } = string.Empty;

    [Display(Name = "Long Term Memory Root Relative Path")]
    public string LongTermMemoryRootRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to a new instance, so SolveliaRuntimeContext is not null unless an initializer sets it
    /// so.
    /// </summary>
    [Display(Name = "SOLVELIA Runtime Context")]
    public LocalChatSolveliaRuntimeContext SolveliaRuntimeContext { get; init; } = new();

    /// <summary>
    /// These permission flags all default to false, so a record built without setting them reports
    /// each capability as not allowed.
    /// </summary>
    [Display(Name = "Memory Can Override Policy")]
    public bool MemoryCanOverridePolicy { get; init; }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [Display(Name = "Website Prompt Intake Allowed")]
    public bool WebsitePromptIntakeAllowed { get; init; }

    /// <summary>
    /// Record equality compares Sources and Findings by reference, so two records holding equal but
    /// separate lists are not equal.
    /// </summary>
    [Display(Name = "Sources")]
    public IReadOnlyList<LocalChatPromptAssemblySource> Sources { get; init; } =
        Array.Empty<LocalChatPromptAssemblySource>();

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();
}
