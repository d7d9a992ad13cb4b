/*
 * After config.Validate(), hashes the config fields that shape the KV cache as one pipe-separated
 * UTF-8 string and returns the lowercase hex SHA-256. The two floating-point fields use round-trip
 * R format with the invariant culture, so they keep full precision and are written the same under
 * any culture.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Computes a stable lowercase hex SHA-256 fingerprint over the model configuration fields
/// that determine the KV-cache layout.
/// </summary>
public static class ReferenceKvCacheFingerprint
{
    public static string Create(LlamaModelConfig config)
    {
        ArgumentNullException.ThrowIfNull(config);
        config.Validate();

        var utf8 = string.Join(
            '|',
            config.Architecture,
            config.EmbeddingLength,
            config.BlockCount,
            config.AttentionHeadCount,
            config.AttentionKeyValueHeadCount,
            config.ContextLength,
            config.RopeDimensionCount,
            config.RopeFrequencyBase.ToString("R", CultureInfo.InvariantCulture),
            config.RmsNormEpsilon.ToString("R", CultureInfo.InvariantCulture));
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(utf8))).ToLowerInvariant();
    }
}
