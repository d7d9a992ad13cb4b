/// <summary>
/// Checks a generation request's sampling and prompt-assembly settings and records one blocking
/// message for each broken rule. The request is accepted only when no message was recorded. Every
/// rule is checked on its own, so several findings can come back together.
/// </summary>
internal sealed record GgufWorkerGenerationProtocolEvidence(
    bool IsAccepted,
    IReadOnlyList<string> Findings)
{
    public static GgufWorkerGenerationProtocolEvidence Create(
        double temperature,
        double topP,
        int maximumOutputTokens,
        int contextWindowTokens,
        int sourceCount,
        int compactedSourceCount)
    {
        var findings = new List<string>();
        // NaN and infinities fail IsFinite and are blocked; 0 and 2 themselves pass.
        if (!double.IsFinite(temperature) || temperature is < 0 or > 2)
        {
            findings.Add("GGUF worker adapter blocked: sampling temperature must be between 0 and 2.");
        }

        if (!double.IsFinite(topP) || topP is <= 0 or > 1)
        {
            findings.Add("GGUF worker adapter blocked: sampling top-p must be greater than 0 and less than or equal to 1.");
        }

        if (maximumOutputTokens <= 0)
        {
            findings.Add("GGUF worker adapter blocked: maximum output token count must be greater than 0.");
        }

        if (contextWindowTokens < 0)
        {
            findings.Add("GGUF worker adapter blocked: context window token count cannot be negative.");
        }

        // The excess check runs only when both counts are non-negative. For example, 3 sources
        // with 5 compacted gives the second message.
        if (sourceCount < 0 || compactedSourceCount < 0)
        {
            findings.Add("GGUF worker adapter blocked: prompt assembly counts cannot be negative.");
        }
        else if (compactedSourceCount > sourceCount)
        {
            findings.Add("GGUF worker adapter blocked: compacted prompt assembly count cannot exceed source count.");
        }

        return new GgufWorkerGenerationProtocolEvidence(findings.Count == 0, findings);
    }
}
