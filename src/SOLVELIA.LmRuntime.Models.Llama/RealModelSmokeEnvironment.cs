/*
 * Builds smoke options from environment variables. It requires a model path and accepts an
 * optional byte limit, allowed root, prompt and expected-evidence paths. The returned options
 * always demand the environment gate, which RealModelSmokeExecution.Create checks before the model
 * is touched.
 */
using System.Globalization;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Reads the real-model smoke options from environment variables supplied by the local operator.
/// </summary>
public static class RealModelSmokeEnvironment
{
    public static RealModelSmokeOptions Load(
        RealModelSmokeStage stage = RealModelSmokeStage.OneToken)
    {
        var modelPath = Environment.GetEnvironmentVariable("UAI_LLM_REAL_GGUF_PATH");
        if(string.IsNullOrWhiteSpace(modelPath)){
            throw new InvalidOperationException(
                "UAI_LLM_REAL_GGUF_PATH must identify an explicitly supplied local GGUF file.");
        }

        // Zero stays in place when the variable is unset or blank and means no size limit; a
        // negative value parses here but is rejected later by RealModelPathPolicy.Resolve.
        var maximumBytes = 0L;
        var rawMaximumBytes = Environment.GetEnvironmentVariable("UAI_LLM_REAL_MAX_BYTES");
        if(!string.IsNullOrWhiteSpace(rawMaximumBytes)
            && !long.TryParse(rawMaximumBytes, NumberStyles.Integer,
                CultureInfo.InvariantCulture, out maximumBytes)){
            throw new InvalidOperationException(
                "UAI_LLM_REAL_MAX_BYTES must be an invariant-culture integer.");
        }

        // An unset prompt variable falls back to Hello, while a variable that is set but empty is
        // passed through unchanged.
        return new RealModelSmokeOptions
        {
            ModelPath = modelPath,
            AllowedRoot = Environment.GetEnvironmentVariable("UAI_LLM_REAL_ALLOWED_ROOT"),
            MaximumFileByteCount = maximumBytes,
            Stage = stage,
            Prompt = Environment.GetEnvironmentVariable("UAI_LLM_REAL_PROMPT") ?? "Hello",
            ExpectedTokenIdsPath = Environment.GetEnvironmentVariable(
                "UAI_LLM_REAL_EXPECTED_TOKEN_IDS_PATH"),
            ExpectedOneTokenPath = Environment.GetEnvironmentVariable(
                "UAI_LLM_REAL_EXPECTED_ONE_TOKEN_PATH"),
            RequireEnvironmentGate = true
        };
    }
}
