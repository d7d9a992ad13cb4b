/*
 * Decides whether a hub GGUF artifact can run on the managed Llama runtime named by
 * RuntimeContract, using only its byte count and the lowercased text of its repository id and file
 * path. Evaluate applies three gates in order: size, then blocked architecture tokens, then
 * Llama-family tokens. It returns at the first failure, and every result carries the contract, the
 * byte floor, a ready flag, the token found or "unknown", and the findings.
 */
namespace GaldeVo.Connect.Core.Domain;

public static class LocalModelHubManagedRuntimeCompatibilityPolicy
{
    public const long MinimumRunnableGgufBytes = 67108864L;
    public const string RuntimeContract = "SOLVELIA.LmRuntime.Models.Llama";

    /// <summary>
    /// Order matters because FirstOrDefault takes the first match: the longer tokens precede
    /// "llama", so "x/TinyLlama-1.1B" reports "tinyllama", not "llama".
    /// </summary>
    private static readonly string[] LlamaFamilyTokens =
    [
        "tinyllama",
        "codellama",
        "llama"
    ];

    /// <summary>
    /// Matched as substrings, so a token anywhere in the id or path counts, not only as a whole
    /// word.
    /// </summary>
    private static readonly string[] UnsupportedArchitectureTokens =
    [
        "bert",
        "deepseek",
        "falcon",
        "gemma",
        "mistral",
        "mixtral",
        "phi",
        "qwen",
        "smollm",
        "starcoder"
    ];

    public static LocalModelHubManagedRuntimeCompatibility Evaluate(
        string repositoryId,
        string hubFilePath,
        long sizeBytes)
    {
        // Null arguments become empty text, and the space between id and path stops a token from
        // forming across their join.
        var evidenceText = $"{repositoryId ?? string.Empty} {hubFilePath ?? string.Empty}".ToLowerInvariant();
        // Begins with the requirement sentence; each exit appends exactly one outcome sentence.
        var findings = new List<string>
        {
            "Required For Managed Llama Runtime Compatibility: the current GaldeVo GGUF worker uses SOLVELIA.LmRuntime.Models.Llama, so Hub artifacts must identify as Llama-family GGUF and meet the runnable byte floor before catalog download/run."
        };
        // Size is checked first, so 67108863 bytes is blocked with family "unknown" even for a
        // Llama name, while exactly MinimumRunnableGgufBytes passes.
        if (sizeBytes < MinimumRunnableGgufBytes)
        {
            findings.Add(
                "Managed runtime compatibility blocked: artifact byte count is below " +
                MinimumRunnableGgufBytes.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                " bytes required for the current runnable GGUF gate.");
            return new LocalModelHubManagedRuntimeCompatibility
            {
                RuntimeContract = RuntimeContract,
                ArchitectureFamily = "unknown",
                MinimumRunnableGgufBytes = MinimumRunnableGgufBytes,
                ManagedRuntimeReady = false,
                Findings = findings
            };
        }

        // Checked before the Llama-family tokens, so a path containing both "llama" and "mistral"
        // is rejected and reports "mistral".
        var unsupportedToken = UnsupportedArchitectureTokens.FirstOrDefault(token =>
            evidenceText.Contains(token, StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrWhiteSpace(unsupportedToken))
        {
            findings.Add(
                "Managed runtime compatibility blocked: architecture token '" +
                unsupportedToken +
                "' requires a tested runtime adapter before download/run.");
            return new LocalModelHubManagedRuntimeCompatibility
            {
                RuntimeContract = RuntimeContract,
                ArchitectureFamily = unsupportedToken,
                MinimumRunnableGgufBytes = MinimumRunnableGgufBytes,
                ManagedRuntimeReady = false,
                Findings = findings
            };
        }

        var llamaFamilyToken = LlamaFamilyTokens.FirstOrDefault(token =>
            evidenceText.Contains(token, StringComparison.OrdinalIgnoreCase));
        // Reached only when no blocked token matched; text with neither kind of token ends here as
        // "unknown".
        if (string.IsNullOrWhiteSpace(llamaFamilyToken))
        {
            findings.Add("Managed runtime compatibility blocked: the Hub identity does not declare a Llama-family architecture for the currently wired runtime.");
            return new LocalModelHubManagedRuntimeCompatibility
            {
                RuntimeContract = RuntimeContract,
                ArchitectureFamily = "unknown",
                MinimumRunnableGgufBytes = MinimumRunnableGgufBytes,
                ManagedRuntimeReady = false,
                Findings = findings
            };
        }

        findings.Add("Managed runtime compatibility accepted: Hub identity is Llama-family and the artifact meets the runnable byte floor.");
        return new LocalModelHubManagedRuntimeCompatibility
        {
            RuntimeContract = RuntimeContract,
            ArchitectureFamily = llamaFamilyToken,
            MinimumRunnableGgufBytes = MinimumRunnableGgufBytes,
            ManagedRuntimeReady = true,
            Findings = findings
        };
    }
}
