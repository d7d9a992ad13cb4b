/*
 * Builds the JSONL stream events a local GGUF worker emits. ForSession binds a factory to one
 * session context, and the instance builders stamp that context's session ID on each event.
 * CreateProtocolTerminal is static and takes a raw session ID instead. Token and Progress make
 * non-terminal events, while Blocked, TerminalWithoutGeneratedOutput and RuntimeTerminal make
 * terminal ones, and only RuntimeTerminal attaches generated-output evidence.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// From this factory, terminal events always carry empty Content, and protocol terminals always use
/// Sequence 0.
/// </summary>
public sealed record LocalGgufWorkerJsonlEvent(
    string SessionId,
    LocalModelWorkerStreamEventKind Kind,
    int Sequence,
    string Content,
    bool Terminal,
    LocalModelWorkerGeneratedOutputEvidence? GeneratedOutputEvidence,
    IReadOnlyList<string> Findings);

public sealed class LocalGgufWorkerJsonlEventFactory
{
    private readonly LocalGgufSessionContext sessionContext;

    private LocalGgufWorkerJsonlEventFactory(LocalGgufSessionContext sessionContext)
    {
        this.sessionContext = sessionContext;
    }

    /// <summary>
    /// Instances come only from here, because the constructor is private and the context is
    /// null-checked first.
    /// </summary>
    public static LocalGgufWorkerJsonlEventFactory ForSession(LocalGgufSessionContext sessionContext)
    {
        ArgumentNullException.ThrowIfNull(sessionContext);
        return new LocalGgufWorkerJsonlEventFactory(sessionContext);
    }

    /// <summary>
    /// Unlike the instance builders, this needs no session context, so it can report a terminal
    /// state before a session is bound; " s1 " becomes "s1", and a blank ID becomes empty.
    /// </summary>
    public static LocalGgufWorkerJsonlEvent CreateProtocolTerminal(
        string sessionId,
        LocalModelWorkerStreamEventKind kind,
        IReadOnlyList<string> findings)
    {
        return new LocalGgufWorkerJsonlEvent(
            NormalizeSessionId(sessionId),
            kind,
            0,
            string.Empty,
            Terminal: true,
            GeneratedOutputEvidence: null,
            Findings: NormalizeFindings(findings));
    }

    public LocalGgufWorkerJsonlEvent Blocked(
        int sequence,
        IReadOnlyList<string> findings)
    {
        // A blocked event is a plain terminal event of kind Blocked with no evidence.
        return TerminalWithoutGeneratedOutput(LocalModelWorkerStreamEventKind.Blocked, sequence, findings);
    }

    public LocalGgufWorkerJsonlEvent Token(
        int sequence,
        string content)
    {
        // A negative sequence such as -3 is stored as 0, a null content is stored as empty, and
        // token events never carry findings.
        return new LocalGgufWorkerJsonlEvent(
            sessionContext.SessionId,
            LocalModelWorkerStreamEventKind.Token,
            Math.Max(0, sequence),
            content ?? string.Empty,
            Terminal: false,
            GeneratedOutputEvidence: null,
            Findings: Array.Empty<string>());
    }

    public LocalGgufWorkerJsonlEvent Progress(
        int sequence,
        string content,
        IReadOnlyList<string> findings)
    {
        return new LocalGgufWorkerJsonlEvent(
            sessionContext.SessionId,
            LocalModelWorkerStreamEventKind.Progress,
            Math.Max(0, sequence),
            content ?? string.Empty,
            Terminal: false,
            GeneratedOutputEvidence: null,
            Findings: NormalizeFindings(findings));
    }

    /// <summary>
    /// The only builder that attaches generated-output evidence; counts describe the run, not the
    /// text, since Content stays empty.
    /// </summary>
    public LocalGgufWorkerJsonlEvent RuntimeTerminal(
        LocalModelWorkerStreamEventKind kind,
        int sequence,
        int generatedTokenCount,
        int emittedTokenEventCount,
        int streamedContentCharacterCount,
        IReadOnlyList<string> findings,
        LocalModelRuntimeAdapterDeviceObservation? runtimeAdapterDeviceObservation = null)
    {
        return new LocalGgufWorkerJsonlEvent(
            sessionContext.SessionId,
            kind,
            Math.Max(0, sequence),
            string.Empty,
            Terminal: true,
            GeneratedOutputEvidence: CreateGeneratedOutputEvidence(
                kind,
                generatedTokenCount,
                emittedTokenEventCount,
                streamedContentCharacterCount,
                runtimeAdapterDeviceObservation),
            Findings: NormalizeFindings(findings));
    }

    public LocalGgufWorkerJsonlEvent TerminalWithoutGeneratedOutput(
        LocalModelWorkerStreamEventKind kind,
        int sequence,
        IReadOnlyList<string> findings)
    {
        return new LocalGgufWorkerJsonlEvent(
            sessionContext.SessionId,
            kind,
            Math.Max(0, sequence),
            string.Empty,
            Terminal: true,
            GeneratedOutputEvidence: null,
            Findings: NormalizeFindings(findings));
    }

    private LocalModelWorkerGeneratedOutputEvidence CreateGeneratedOutputEvidence(
        LocalModelWorkerStreamEventKind terminalKind,
        int generatedTokenCount,
        int emittedTokenEventCount,
        int streamedContentCharacterCount,
        LocalModelRuntimeAdapterDeviceObservation? runtimeAdapterDeviceObservation)
    {
        // TerminalEventCount is fixed at 1 and both persistence flags are false. Completed and
        // Cancelled follow from the kind, so a Failed-style kind sets neither. Counts below zero
        // become 0, and a missing device observation becomes an empty instance.
        return new LocalModelWorkerGeneratedOutputEvidence
        {
            SessionId = sessionContext.SessionId,
            TerminalKind = terminalKind,
            RuntimeEvidenceReceiptSha256 = sessionContext.RuntimeEvidenceReceiptSha256,
            GeneratedTokenCount = Math.Max(0, generatedTokenCount),
            EmittedTokenEventCount = Math.Max(0, emittedTokenEventCount),
            StreamedContentCharacterCount = Math.Max(0, streamedContentCharacterCount),
            TerminalEventCount = 1,
            Completed = terminalKind == LocalModelWorkerStreamEventKind.Completed,
            Cancelled = terminalKind == LocalModelWorkerStreamEventKind.Cancelled,
            PromptTextPersisted = false,
            GeneratedTextPersisted = false,
            RuntimeAdapterDeviceObservation = runtimeAdapterDeviceObservation ?? new LocalModelRuntimeAdapterDeviceObservation()
        };
    }

    private static string NormalizeSessionId(string? sessionId)
    {
        return string.IsNullOrWhiteSpace(sessionId)
            ? string.Empty
            : sessionId.Trim();
    }

    /// <summary>
    /// Blank entries are dropped, and exact ordinal duplicates collapse to their first occurrence,
    /// so ["a", " ", "a", "b"] yields ["a", "b"].
    /// </summary>
    private static IReadOnlyList<string> NormalizeFindings(IReadOnlyList<string>? findings)
    {
        return findings
            .Where(static finding => !string.IsNullOrWhiteSpace(finding))
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }
}
