/*
 * Immutable records describe local chat memory compaction. A document carries a schema label, an
 * update time, a record cap and a list of compaction records. Each compaction record names the
 * prompt hash, profile and memory root it ran against, holds counts and per-source entries, and
 * carries five permission flags. The final record pairs output JSON with the schema JSON it is
 * checked against. Every constructor replaces null strings and lists with empty values, so readers
 * see empty rather than null unless an initializer sets null.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// One input source within a compaction, identified by its kind and relative path; Included and
/// Compacted are separate flags, so a source may carry either, both or neither.
/// </summary>
public sealed record LocalChatMemoryCompactionSourceRecord
{
    [Display(Name = "Kind")]
    public LocalChatPromptAssemblySourceKind Kind
    {
        get;
        init;
    }

    [Display(Name = "Relative Path")]
    public string RelativePath
    {
        get;
        init;
    }

    [Display(Name = "Required Status")]
    public string RequiredStatus
    {
        get;
        init;
    }

    [Display(Name = "SHA 256")]
    public string Sha256
    {
        get;
        init;
    }

    [Display(Name = "Character Count")]
    public int CharacterCount
    {
        get;
        init;
    }

    [Display(Name = "Included")]
    public bool Included
    {
        get;
        init;
    }

    [Display(Name = "Compacted")]
    public bool Compacted
    {
        get;
        init;
    }

    /// <summary>
    /// Record equality compares this list by reference, so two sources with equal keywords in
    /// different list instances are not equal.
    /// </summary>
    [Display(Name = "Semantic Keywords")]
    public IReadOnlyList<string> SemanticKeywords
    {
        get;
        init;
    }

    /// <summary>
    /// Kind keeps its enum's zero value and CharacterCount stays 0 unless an initializer sets them.
    /// </summary>
    public LocalChatMemoryCompactionSourceRecord()
    {
        RelativePath = string.Empty;
        RequiredStatus = string.Empty;
        Sha256 = string.Empty;
        SemanticKeywords = Array.Empty<string>();
    }
}

public sealed record LocalChatMemoryCompactionRecord
{
    [Display(Name = "Compaction ID")]
    public string CompactionId
    {
        get;
        init;
    }

    [Display(Name = "Generated UTC")]
    public DateTimeOffset GeneratedUtc
    {
        get;
        init;
    }

    [Display(Name = "Outcome")]
    public LocalChatTurnOutcome Outcome
    {
        get;
        init;
    }

    [Display(Name = "Prompt SHA 256")]
    public string PromptSha256
    {
        get;
        init;
    }

    [Display(Name = "Loaded SOLVELIA Profile ID")]
    public string LoadedSolveliaProfileId
    {
        get;
        init;
    }

    [Display(Name = "Loaded SOLVELIA Load Session ID")]
    public string LoadedSolveliaLoadSessionId
    {
        get;
        init;
    }

    [Display(Name = "Long Term Memory Root ID")]
    public string LongTermMemoryRootId
    {
        get;
        init;
    }

    [Display(Name = "Long Term Memory Root Relative Path")]
    public string LongTermMemoryRootRelativePath
    {
        get;
        init;
    }

    /// <summary>
    /// These counts are stored apart from Sources and nothing here derives them, so whoever builds
    /// the record must keep them in step; three sources with two included and one compacted gives
    /// 3, 2 and 1.
    /// </summary>
    [Display(Name = "Source Count")]
    public int SourceCount
    {
        get;
        init;
    }

    [Display(Name = "Included Source Count")]
    public int IncludedSourceCount
    {
        get;
        init;
    }

    [Display(Name = "Compacted Source Count")]
    public int CompactedSourceCount
    {
        get;
        init;
    }

    [Display(Name = "Semantic Keywords")]
    public IReadOnlyList<string> SemanticKeywords
    {
        get;
        init;
    }

    [Display(Name = "Sources")]
    public IReadOnlyList<LocalChatMemoryCompactionSourceRecord> Sources
    {
        get;
        init;
    }

    /// <summary>
    /// The five permission flags below are not set by the constructor, so each stays false unless
    /// an initializer sets it.
    /// </summary>
    [Display(Name = "Memory Can Override Policy")]
    public bool MemoryCanOverridePolicy
    {
        get;
        init;
    }

    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed
    {
        get;
        init;
    }

    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed
    {
        get;
        init;
    }

    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed
    {
        get;
        init;
    }

    [Display(Name = "Website Prompt Intake Allowed")]
    public bool WebsitePromptIntakeAllowed
    {
        get;
        init;
    }

    /// <summary>
    /// DateTimeOffset and the outcome keep their default values when no initializer supplies them.
    /// </summary>
    public LocalChatMemoryCompactionRecord()
    {
        CompactionId = string.Empty;
        PromptSha256 = string.Empty;
        LoadedSolveliaProfileId = string.Empty;
        LoadedSolveliaLoadSessionId = string.Empty;
        LongTermMemoryRootId = string.Empty;
        LongTermMemoryRootRelativePath = string.Empty;
        SemanticKeywords = Array.Empty<string>();
        Sources = Array.Empty<LocalChatMemoryCompactionSourceRecord>();
    }
}

public sealed record LocalChatMemoryCompactionDocument
{
    [Display(Name = "Schema")]
    public string Schema
    {
        get;
        init;
    }

    [Display(Name = "Updated UTC")]
    public DateTimeOffset UpdatedUtc
    {
        get;
        init;
    }

    [Display(Name = "Maximum Record Count")]
    public int MaximumRecordCount
    {
        get;
        init;
    }

    [Display(Name = "Records")]
    public IReadOnlyList<LocalChatMemoryCompactionRecord> Records
    {
        get;
        init;
    }

    public LocalChatMemoryCompactionDocument()
    {
        // The schema label defaults to a fixed identifier for this document shape, and the cap
        // defaults to 500; nothing here trims Records to that cap.
        Schema = "galdevo.local-chat-memory-compaction.v1";
        MaximumRecordCount = 500;
        Records = Array.Empty<LocalChatMemoryCompactionRecord>();
    }
}

public sealed record LocalStructuredOutputValidationRequest
{
    [Display(Name = "Output JSON")]
    public string OutputJson
    {
        get;
        init;
    }

    [Display(Name = "Schema JSON")]
    public string SchemaJson
    {
        get;
        init;
    }

    /// <summary>
    /// Both JSON strings start empty, so a request built without initializers holds no output and
    /// no schema.
    /// </summary>
    public LocalStructuredOutputValidationRequest()
    {
        OutputJson = string.Empty;
        SchemaJson = string.Empty;
    }
}
