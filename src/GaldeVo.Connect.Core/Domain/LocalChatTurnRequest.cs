/*
 * Defines the settings for one local chat turn and the evidence that decides whether that turn may
 * run on the runtime's active model. The request record carries the prompt, sampling, context and
 * budget sizes, memory and file-context switches, user approvals and runtime preferences, with
 * defaults set in the property initializers. The evidence type's Create compares a requested model
 * entry ID with the active entry reported by a LocalModelRuntimeReadiness, then records the
 * outcome as flags plus one finding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Properties are init-only, so callers set them in an object initializer. Anything left unset
/// takes its default: memory and file context inclusion and evidence persistence are on, while both
/// user approvals, structured output and cancellation are off.
/// </summary>
public sealed record LocalChatTurnRequest
{
    [Display(Name = "Prompt Text")]
    public string PromptText { get; init; } = string.Empty;

    [Display(Name = "Sampling Options")]
    public LocalChatSamplingOptions Sampling { get; init; } = new();

    [Display(Name = "Context Window Tokens")]
    public int ContextWindowTokens { get; init; } = 4096;

    [Display(Name = "Structured Output Required")]
    public bool StructuredOutputRequired { get; init; }

    /// <summary>
    /// Empty by default even when StructuredOutputRequired is true, because the record does not
    /// check that a schema accompanies the flag.
    /// </summary>
    [Display(Name = "Structured Output Schema JSON")]
    public string StructuredOutputSchemaJson { get; init; } = string.Empty;

    [Display(Name = "Include Loaded SOLVELIA Profile Memory")]
    public bool IncludeLoadedSolveliaProfileMemory { get; init; } = true;

    [Display(Name = "Include Long Term Wiki Memory")]
    public bool IncludeLongTermWikiMemory { get; init; } = true;

    [Display(Name = "Include Registered Local File Context")]
    public bool IncludeRegisteredLocalFileContext { get; init; } = true;

    [Display(Name = "Persist Prepared Turn Evidence")]
    public bool PersistPreparedTurnEvidence { get; init; } = true;

    [Display(Name = "Prompt Assembly Budget Characters")]
    public int PromptAssemblyBudgetCharacters { get; init; } = 32000;

    /// <summary>
    /// Left empty, this means no explicit selection, and Create then lets the turn use whatever
    /// active model readiness reports.
    /// </summary>
    [Display(Name = "Requested Model Entry ID")]
    public string RequestedModelEntryId { get; init; } = string.Empty;

    [Display(Name = "User Approved Runtime Start")]
    public bool UserApprovedRuntimeStart { get; init; }

    [Display(Name = "User Approved Local API")]
    public bool UserApprovedLocalApi { get; init; }

    [Display(Name = "Requested Local API Binding")]
    public LocalModelLocalApiBinding RequestedLocalApiBinding { get; init; }

    [Display(Name = "Runtime Offload Preference")]
    public LocalModelRuntimeOffloadPreference RuntimeOffloadPreference { get; init; }

    [Display(Name = "Runtime Preferred Backend ID")]
    public string RuntimePreferredBackendId { get; init; } = string.Empty;

    [Display(Name = "Runtime Preferred Device ID")]
    public string RuntimePreferredDeviceId { get; init; } = string.Empty;

    [Display(Name = "Cancellation Requested By User")]
    public bool CancellationRequestedByUser { get; init; }
}

/// <summary>
/// Built through Create, which keeps the flags and the single finding consistent with each other.
/// </summary>
public sealed record LocalChatModelSelectionEvidence
{
    [Display(Name = "Requested Model Entry ID")]
    public string RequestedModelEntryId { get; init; } = string.Empty;

    [Display(Name = "Active Model Entry ID")]
    public string ActiveModelEntryId { get; init; } = string.Empty;

    [Display(Name = "Active Model Name")]
    public string ActiveModelName { get; init; } = string.Empty;

    [Display(Name = "Requested Model Entry Present")]
    public bool RequestedModelEntryPresent { get; init; }

    [Display(Name = "Active Model Entry Present")]
    public bool ActiveModelEntryPresent { get; init; }

    [Display(Name = "Selection Matches Active Model")]
    public bool SelectionMatchesActiveModel { get; init; }

    [Display(Name = "Turn May Use Active Model")]
    public bool TurnMayUseActiveModel { get; init; }

    [Display(Name = "Findings")]
    public IReadOnlyList<string> Findings { get; init; } = Array.Empty<string>();

    public static LocalChatModelSelectionEvidence Create(
        string requestedModelEntryId,
        LocalModelRuntimeReadiness readiness)
    {
        // Readiness is required, but a null requested ID is accepted and treated as empty.
        ArgumentNullException.ThrowIfNull(readiness);
        // Trimming makes padded IDs compare equal and turns whitespace-only input into empty,
        // which then counts as not supplied.
        var normalizedRequested = (requestedModelEntryId ?? string.Empty).Trim();
        var normalizedActive = (readiness.ActiveEntryId ?? string.Empty).Trim();
        var requestedPresent = !string.IsNullOrWhiteSpace(normalizedRequested);
        var activePresent = !string.IsNullOrWhiteSpace(normalizedActive);
        // Comparison is ordinal and case-insensitive, so "Model-A" and " model-a " match after
        // trimming.
        var selectionMatches = requestedPresent &&
                               activePresent &&
                               string.Equals(normalizedRequested, normalizedActive, StringComparison.OrdinalIgnoreCase);
        // No active entry gives false. No request gives true. A request that differs from the
        // active entry gives false, and a matching request gives true.
        var mayUseActive = activePresent && (!requestedPresent || selectionMatches);
        var findings = new List<string>();
        // Each call adds exactly one finding, and the branches follow the same four cases that
        // decide mayUseActive.
        if (!activePresent)
        {
            findings.Add("Chat model selection blocked: runtime readiness did not provide an active model entry.");
        }
        else if (!requestedPresent)
        {
            findings.Add("No explicit chat model selection was supplied; the verified active runtime model is used.");
        }
        else if (!selectionMatches)
        {
            findings.Add("Chat model selection blocked: requested model entry does not match the verified active runtime model.");
        }
        else
        {
            findings.Add("Requested chat model entry matches the verified active runtime model.");
        }

        // Stores the trimmed IDs rather than the raw input, while ActiveModelName is copied from
        // readiness unchanged.
        return new LocalChatModelSelectionEvidence
        {
            RequestedModelEntryId = normalizedRequested,
            ActiveModelEntryId = normalizedActive,
            ActiveModelName = readiness.ModelName,
            RequestedModelEntryPresent = requestedPresent,
            ActiveModelEntryPresent = activePresent,
            SelectionMatchesActiveModel = selectionMatches,
            TurnMayUseActiveModel = mayUseActive,
            Findings = findings
        };
    }
}
