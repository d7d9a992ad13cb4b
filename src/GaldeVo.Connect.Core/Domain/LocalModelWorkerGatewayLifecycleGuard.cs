/*
 * Records what a local model worker left behind when its stream ended, as flags and counts that
 * can go into an audit log. The privacy evidence record turns four flags into findings and an
 * accepted verdict; these flags say whether the registry or the terminal record claims to have
 * persisted prompt or generated text. The receipt record holds one such evidence object beside the
 * stream counts, a session-id presence flag and a worker contract string. Its Create method clamps
 * the counts and fills in missing evidence. Both ToAuditDetails methods write lowercase invariant
 * booleans and invariant numbers, so audit output does not vary by culture, and the receipt merges
 * the evidence entries into its own flat dictionary.
 */
using System.Globalization;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelWorkerTerminalArtifactPrivacyEvidence
{
    /// <summary>
    /// A fixed statement string; neither ToAuditDetails method adds it to the entries it returns.
    /// </summary>
    public const string AuditRedactionStatus = "No prompt text, generated text, credentials, provider endpoints, or absolute paths persisted in this audit event.";

    /// <summary>
    /// Stores values exactly as given, with no check that IsAccepted matches Findings; Create is
    /// the path that derives acceptance from the flags.
    /// </summary>
    public LocalModelWorkerTerminalArtifactPrivacyEvidence(
        bool IsAccepted,
        bool RegistryPromptTextPersisted,
        bool RegistryGeneratedTextPersisted,
        bool TerminalRecordPromptTextPersisted,
        bool TerminalRecordGeneratedTextPersisted,
        IReadOnlyList<string> Findings)
    {
        this.IsAccepted = IsAccepted;
        this.RegistryPromptTextPersisted = RegistryPromptTextPersisted;
        this.RegistryGeneratedTextPersisted = RegistryGeneratedTextPersisted;
        this.TerminalRecordPromptTextPersisted = TerminalRecordPromptTextPersisted;
        this.TerminalRecordGeneratedTextPersisted = TerminalRecordGeneratedTextPersisted;
        this.Findings = Findings;
    }

    public bool IsAccepted { get; init; }

    public bool RegistryPromptTextPersisted { get; init; }

    public bool RegistryGeneratedTextPersisted { get; init; }

    public bool TerminalRecordPromptTextPersisted { get; init; }

    public bool TerminalRecordGeneratedTextPersisted { get; init; }

    public IReadOnlyList<string> Findings { get; init; }

    /// <summary>
    /// With all four flags false, Create adds no findings, so the result is accepted with an empty
    /// list; the receipt's Create uses this when it is given no evidence.
    /// </summary>
    public static LocalModelWorkerTerminalArtifactPrivacyEvidence Closed()
    {
        return Create(false, false, false, false, "Local worker terminal privacy evidence");
    }

    /// <summary>
    /// Each true flag adds one finding, and IsAccepted is true only when there are none. For
    /// example, registry prompt true and terminal generated true yield two findings and IsAccepted
    /// false.
    /// </summary>
    public static LocalModelWorkerTerminalArtifactPrivacyEvidence Create(
        bool registryPromptTextPersisted,
        bool registryGeneratedTextPersisted,
        bool terminalRecordPromptTextPersisted,
        bool terminalRecordGeneratedTextPersisted,
        string findingPrefix)
    {
        List<string> findings = [];
        // A null or blank prefix falls back to the default label; any other prefix is trimmed, so
        // "  Gate " becomes "Gate".
        string prefix = string.IsNullOrWhiteSpace(findingPrefix)
            ? "Local worker terminal privacy evidence"
            : findingPrefix.Trim();

        if (registryPromptTextPersisted)
        {
            findings.Add($"{prefix}: registry claims prompt text persistence.");
        }

        if (registryGeneratedTextPersisted)
        {
            findings.Add($"{prefix}: registry claims generated text persistence.");
        }

        if (terminalRecordPromptTextPersisted)
        {
            findings.Add($"{prefix}: terminal record claims prompt text persistence.");
        }

        if (terminalRecordGeneratedTextPersisted)
        {
            findings.Add($"{prefix}: terminal record claims generated text persistence.");
        }

        // Acceptance is read from the count before deduplication; the four messages differ in
        // wording, so the list keeps one entry per true flag.
        return new LocalModelWorkerTerminalArtifactPrivacyEvidence(
            findings.Count == 0,
            registryPromptTextPersisted,
            registryGeneratedTextPersisted,
            terminalRecordPromptTextPersisted,
            terminalRecordGeneratedTextPersisted,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }

    /// <summary>
    /// bool.ToString gives "True"/"False", which is lowercased with the invariant culture to
    /// "true"/"false". Only the number of findings is emitted, not their text, and keys are matched
    /// case-insensitively.
    /// </summary>
    public IReadOnlyDictionary<string, string> ToAuditDetails()
    {
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["registryPromptTextPersisted"] = RegistryPromptTextPersisted.ToString().ToLower(CultureInfo.InvariantCulture),
            ["registryGeneratedTextPersisted"] = RegistryGeneratedTextPersisted.ToString().ToLower(CultureInfo.InvariantCulture),
            ["terminalRecordPromptTextPersisted"] = TerminalRecordPromptTextPersisted.ToString().ToLower(CultureInfo.InvariantCulture),
            ["terminalRecordGeneratedTextPersisted"] = TerminalRecordGeneratedTextPersisted.ToString().ToLower(CultureInfo.InvariantCulture),
            ["terminalArtifactPrivacyAccepted"] = IsAccepted.ToString().ToLower(CultureInfo.InvariantCulture),
            ["terminalArtifactPrivacyFindingCount"] = Findings.Count.ToString(CultureInfo.InvariantCulture),
        };
    }

    /// <summary>
    /// Follows the constructor's parameter order, so positional deconstruction such as var
    /// (accepted, a, b, c, d, findings) = evidence lines up.
    /// </summary>
    public void Deconstruct(
        out bool IsAccepted,
        out bool RegistryPromptTextPersisted,
        out bool RegistryGeneratedTextPersisted,
        out bool TerminalRecordPromptTextPersisted,
        out bool TerminalRecordGeneratedTextPersisted,
        out IReadOnlyList<string> Findings)
    {
        IsAccepted = this.IsAccepted;
        RegistryPromptTextPersisted = this.RegistryPromptTextPersisted;
        RegistryGeneratedTextPersisted = this.RegistryGeneratedTextPersisted;
        TerminalRecordPromptTextPersisted = this.TerminalRecordPromptTextPersisted;
        TerminalRecordGeneratedTextPersisted = this.TerminalRecordGeneratedTextPersisted;
        Findings = this.Findings;
    }
}

/// <summary>
/// Summary of one finished worker stream: which terminal kind ended it, how much was streamed, and
/// the privacy evidence for what was persisted.
/// </summary>
public sealed record LocalModelWorkerTerminalArtifactReceipt
{
    /// <summary>
    /// Assigns values unchanged; the clamping and null handling live in Create.
    /// </summary>
    public LocalModelWorkerTerminalArtifactReceipt(
        LocalModelWorkerStreamEventKind TerminalKind,
        bool SessionIdPresent,
        string WorkerContract,
        int TerminalFindingCount,
        int GeneratedTokenCount,
        int TokenEventCount,
        int StreamedContentCharacterCount,
        int TerminalEventCount,
        LocalModelWorkerTerminalArtifactPrivacyEvidence PrivacyEvidence)
    {
        this.TerminalKind = TerminalKind;
        this.SessionIdPresent = SessionIdPresent;
        this.WorkerContract = WorkerContract;
        this.TerminalFindingCount = TerminalFindingCount;
        this.GeneratedTokenCount = GeneratedTokenCount;
        this.TokenEventCount = TokenEventCount;
        this.StreamedContentCharacterCount = StreamedContentCharacterCount;
        this.TerminalEventCount = TerminalEventCount;
        this.PrivacyEvidence = PrivacyEvidence;
    }

    public LocalModelWorkerStreamEventKind TerminalKind { get; init; }

    public bool SessionIdPresent { get; init; }

    public string WorkerContract { get; init; }

    public int TerminalFindingCount { get; init; }

    public int GeneratedTokenCount { get; init; }

    public int TokenEventCount { get; init; }

    public int StreamedContentCharacterCount { get; init; }

    public int TerminalEventCount { get; init; }

    public LocalModelWorkerTerminalArtifactPrivacyEvidence PrivacyEvidence { get; init; }

    /// <summary>
    /// These pass-throughs read the embedded PrivacyEvidence, so they always agree with that
    /// object's flags.
    /// </summary>
    public bool RegistryPromptTextPersisted => PrivacyEvidence.RegistryPromptTextPersisted;

    public bool RegistryGeneratedTextPersisted => PrivacyEvidence.RegistryGeneratedTextPersisted;

    public bool TerminalRecordPromptTextPersisted => PrivacyEvidence.TerminalRecordPromptTextPersisted;

    public bool TerminalRecordGeneratedTextPersisted => PrivacyEvidence.TerminalRecordGeneratedTextPersisted;

    /// <summary>
    /// The session id is reduced to a presence flag, so the id itself never enters the receipt. A
    /// null contract becomes empty and any other contract is trimmed. Negative counts clamp to 0,
    /// while the terminal event count has a floor of 1, so 0 or -3 become 1 and 2 stays 2. Null
    /// evidence becomes Closed(), which is accepted.
    /// </summary>
    public static LocalModelWorkerTerminalArtifactReceipt Create(
        LocalModelWorkerStreamEventKind terminalKind,
        string? sessionId,
        string? workerContract,
        int terminalFindingCount,
        int generatedTokenCount,
        int tokenEventCount,
        int streamedContentCharacterCount,
        int terminalEventCount,
        LocalModelWorkerTerminalArtifactPrivacyEvidence? privacyEvidence = null)
    {
        return new LocalModelWorkerTerminalArtifactReceipt(
            terminalKind,
            !string.IsNullOrWhiteSpace(sessionId),
            workerContract?.Trim() ?? string.Empty,
            Math.Max(terminalFindingCount, 0),
            Math.Max(generatedTokenCount, 0),
            Math.Max(tokenEventCount, 0),
            Math.Max(streamedContentCharacterCount, 0),
            Math.Max(terminalEventCount, 1),
            privacyEvidence ?? LocalModelWorkerTerminalArtifactPrivacyEvidence.Closed());
    }

    /// <summary>
    /// TerminalKind is written as its enum name, while booleans and numbers use the same invariant
    /// formatting as the evidence entries.
    /// </summary>
    public Dictionary<string, string> ToAuditDetails()
    {
        Dictionary<string, string> details = new(StringComparer.OrdinalIgnoreCase)
        {
            ["terminalKind"] = TerminalKind.ToString(),
            ["sessionIdPresent"] = SessionIdPresent.ToString().ToLower(CultureInfo.InvariantCulture),
            ["workerContract"] = WorkerContract,
            ["terminalFindingCount"] = TerminalFindingCount.ToString(CultureInfo.InvariantCulture),
            ["generatedTokenCount"] = GeneratedTokenCount.ToString(CultureInfo.InvariantCulture),
            ["tokenEventCount"] = TokenEventCount.ToString(CultureInfo.InvariantCulture),
            ["streamedContentCharacterCount"] = StreamedContentCharacterCount.ToString(CultureInfo.InvariantCulture),
            ["terminalEventCount"] = TerminalEventCount.ToString(CultureInfo.InvariantCulture),
        };

        // Copies the evidence entries through the indexer, so a key that collides, ignoring case,
        // overwrites the earlier value instead of throwing.
        foreach ((string key, string value) in PrivacyEvidence.ToAuditDetails())
        {
            details[key] = value;
        }

        return details;
    }

    /// <summary>
    /// Parameter order matches the constructor, so positional deconstruction returns the fields in
    /// declaration order.
    /// </summary>
    public void Deconstruct(
        out LocalModelWorkerStreamEventKind TerminalKind,
        out bool SessionIdPresent,
        out string WorkerContract,
        out int TerminalFindingCount,
        out int GeneratedTokenCount,
        out int TokenEventCount,
        out int StreamedContentCharacterCount,
        out int TerminalEventCount,
        out LocalModelWorkerTerminalArtifactPrivacyEvidence PrivacyEvidence)
    {
        TerminalKind = this.TerminalKind;
        SessionIdPresent = this.SessionIdPresent;
        WorkerContract = this.WorkerContract;
        TerminalFindingCount = this.TerminalFindingCount;
        GeneratedTokenCount = this.GeneratedTokenCount;
        TokenEventCount = this.TokenEventCount;
        StreamedContentCharacterCount = this.StreamedContentCharacterCount;
        TerminalEventCount = this.TerminalEventCount;
        PrivacyEvidence = this.PrivacyEvidence;
    }
}
