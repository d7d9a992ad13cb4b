namespace GaldeVo.Connect.Core.Domain;

/// <summary>Represents a compact, non-raw-content episodic ledger entry for a bounded local chat turn.</summary>
public sealed record LocalChatEpisodicLedgerRecord
{
    [global::System.ComponentModel.DataAnnotations.Display(Name = "Record ID")]
    public string RecordId { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Generated UTC")]
    public global::System.DateTimeOffset GeneratedUtc { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Session ID")]
    public string SessionId { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Turn ID")]
    public string TurnId { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Outcome")]
    public LocalChatTurnOutcome Outcome { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Prompt SHA 256")]
    public string PromptSha256 { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Raw Prompt SHA 256")]
    public string RawPromptSha256 { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Prompt Character Count")]
    public int PromptCharacterCount { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Raw Prompt Character Count")]
    public int RawPromptCharacterCount { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Structured Output Required")]
    public bool StructuredOutputRequired { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Structured Output Schema SHA 256")]
    public string StructuredOutputSchemaSha256 { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Gate State")]
    public LocalModelRuntimeGateState RuntimeGateState { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Kind")]
    public LocalModelRuntimeKind RuntimeKind { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Model Entry ID")]
    public string ModelEntryId { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Requested Model Entry ID")]
    public string RequestedModelEntryId { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Model Selection Matches Active Model")]
    public bool ModelSelectionMatchesActiveModel { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Model Name")]
    public string ModelName { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Worker Contract")]
    public string WorkerContract { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Runtime Evidence Receipt SHA 256")]
    public string RuntimeEvidenceReceiptSha256 { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Streaming Enabled")]
    public bool StreamingEnabled { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Cancellation Enabled")]
    public bool CancellationEnabled { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Structured Output Validation Enabled")]
    public bool StructuredOutputValidationEnabled { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Loaded SOLVELIA Profile ID")]
    public string LoadedSolveliaProfileId { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Loaded SOLVELIA Profile Display Name")]
    public string LoadedSolveliaProfileDisplayName { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Loaded SOLVELIA Load Session ID")]
    public string LoadedSolveliaLoadSessionId { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Long Term Memory Root ID")]
    public string LongTermMemoryRootId { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Long Term Memory Root Relative Path")]
    public string LongTermMemoryRootRelativePath { get; init; } = string.Empty;

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Source Count")]
    public int SourceCount { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Included Source Count")]
    public int IncludedSourceCount { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Compacted Source Count")]
    public int CompactedSourceCount { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Required Persona Included")]
    public bool RequiredPersonaIncluded { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Long Term Wiki Included")]
    public bool LongTermWikiIncluded { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Registered File Context Included")]
    public bool RegisteredFileContextIncluded { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Memory Can Override Policy")]
    public bool MemoryCanOverridePolicy { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Website Prompt Intake Allowed")]
    public bool WebsitePromptIntakeAllowed { get; init; }

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Sources")]
    public global::System.Collections.Generic.IReadOnlyList<LocalChatEpisodicLedgerSourceRecord> Sources { get; init; } = System.Array.Empty<LocalChatEpisodicLedgerSourceRecord>();

    [global::System.ComponentModel.DataAnnotations.Display(Name = "Findings")]
    public global::System.Collections.Generic.IReadOnlyList<string> Findings { get; init; } = System.Array.Empty<string>();
}
