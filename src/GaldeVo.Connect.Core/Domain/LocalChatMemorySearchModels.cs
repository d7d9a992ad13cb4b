/*
 * Describes the stored form of a semantic memory index. The document holds a schema tag, an update
 * time, a cap that defaults to 1000, and a list of entries. Each entry describes one indexed
 * source with its path, hash, size, keywords, timestamps and permission flags.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Describes one indexed source. Every string defaults to empty and the keyword list to an empty
/// array, so a freshly built entry has no null members.
/// </summary>
public sealed record LocalChatSemanticMemoryIndexEntry
{
    [Display(Name = "Semantic Key")]
    public string SemanticKey { get; init; } = string.Empty;

    [Display(Name = "Kind")]
    public LocalChatPromptAssemblySourceKind Kind { get; init; }

    [Display(Name = "Label")]
    public string Label { get; init; } = string.Empty;

    [Display(Name = "Relative Path")]
    public string RelativePath { get; init; } = string.Empty;

    [Display(Name = "Required Status")]
    public string RequiredStatus { get; init; } = string.Empty;

    /// <summary>
    /// The hash is kept as text, and this record neither computes it nor checks it against the
    /// content.
    /// </summary>
    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Character Count")]
    public int CharacterCount { get; init; }

    /// <summary>
    /// Together with Last Indexed UTC, this records when the entry was first and most recently
    /// indexed, and nothing here enforces their order.
    /// </summary>
    [Display(Name = "First Indexed UTC")]
    public DateTimeOffset FirstIndexedUtc { get; init; }

    [Display(Name = "Last Indexed UTC")]
    public DateTimeOffset LastIndexedUtc { get; init; }

    [Display(Name = "Semantic Keywords")]
    public IReadOnlyList<string> SemanticKeywords { get; init; } = Array.Empty<string>();

    [Display(Name = "Loaded SOLVELIA Profile ID")]
    public string LoadedSolveliaProfileId { get; init; } = string.Empty;

    [Display(Name = "Loaded SOLVELIA Load Session ID")]
    public string LoadedSolveliaLoadSessionId { get; init; } = string.Empty;

    [Display(Name = "Long Term Memory Root ID")]
    public string LongTermMemoryRootId { get; init; } = string.Empty;

    [Display(Name = "Long Term Memory Root Relative Path")]
    public string LongTermMemoryRootRelativePath { get; init; } = string.Empty;

    /// <summary>
    /// These five flags all default to false, so an entry grants none of these capabilities unless
    /// one is set explicitly.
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
}

public sealed record LocalChatSemanticMemoryIndexDocument
{
    [Display(Name = "Schema")]
    public string Schema { get; init; } = "galdevo.local-chat-semantic-memory-index.v1";

    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc { get; init; }

    /// <summary>
    /// This is a stored cap only, and nothing in this record limits the size of Entries.
    /// </summary>
    [Display(Name = "Maximum Entry Count")]
    public int MaximumEntryCount { get; init; } = 1000;

    [Display(Name = "Entries")]
    public IReadOnlyList<LocalChatSemanticMemoryIndexEntry> Entries { get; init; } = [];
}
