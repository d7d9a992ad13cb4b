/*
 * Validates the registry entry chosen as the active model for a GGUF smoke check, and records the
 * normalized values with any findings. Create trims the text inputs and lowercases the hash. It
 * then applies the entry, name, format, hash and size rules, and accepts only when no finding was
 * raised. The normalized values are stored whether or not the evidence is accepted.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalGgufSmokeActiveModelEvidence
{
    public bool IsAccepted { get; init; }

    public string ActiveEntryId { get; init; } = string.Empty;

    public string ModelName { get; init; } = string.Empty;

    public LocalModelArtifactFormat ModelFormat { get; init; }

    public string ArtifactSha256 { get; init; } = string.Empty;

    public long ArtifactByteCount { get; init; }

    /// <summary>
    /// A fixed label carried on every instance; Create leaves it at this default.
    /// </summary>
    public string RequiredFor { get; init; } = "Required For Active GGUF Model Smoke Evidence";

    public IReadOnlyList<string> Findings { get; init; } = [];

    public static LocalGgufSmokeActiveModelEvidence Create(
        string activeEntryId,
        string modelName,
        LocalModelArtifactFormat modelFormat,
        string artifactSha256,
        long artifactByteCount,
        string findingPrefix)
    {
        var findings = new List<string>();
        // Null or whitespace-only inputs become empty strings, so the stored fields are never null
        // and the checks below see blanks in the same way.
        var normalizedActiveEntryId = string.IsNullOrWhiteSpace(activeEntryId)
            ? string.Empty
            : activeEntryId.Trim();
        var normalizedModelName = string.IsNullOrWhiteSpace(modelName)
            ? string.Empty
            : modelName.Trim();
        // Trimming and lowercasing happen before validation, so " AB12..." and "ab12..." are
        // checked and stored as the same value.
        var normalizedSha256 = string.IsNullOrWhiteSpace(artifactSha256)
            ? string.Empty
            : artifactSha256.Trim().ToLowerInvariant();

        if (string.IsNullOrWhiteSpace(normalizedActiveEntryId))
        {
            findings.Add($"{findingPrefix}: active model registry entry identifier is required.");
        }

        if (string.IsNullOrWhiteSpace(normalizedModelName))
        {
            findings.Add($"{findingPrefix}: active model name is required.");
        }

        // Any format other than Gguf adds a finding, though the other fields are still validated
        // and recorded.
        if (modelFormat != LocalModelArtifactFormat.Gguf)
        {
            findings.Add($"{findingPrefix}: active model artifact format must be GGUF.");
        }

        LocalWorkerProtocolEvidenceRules.ValidateSha256(
            normalizedSha256,
            "active GGUF model artifact",
            findingPrefix,
            findings);
        // Zero and negative sizes are both rejected, while a 1-byte artifact passes this check.
        if (artifactByteCount <= 0)
        {
            findings.Add($"{findingPrefix}: active GGUF model artifact byte count must be greater than zero.");
        }

        // Unlike the session context evidence, these findings are not deduplicated before they are
        // stored.
        return new LocalGgufSmokeActiveModelEvidence
        {
            IsAccepted = findings.Count == 0,
            ActiveEntryId = normalizedActiveEntryId,
            ModelName = normalizedModelName,
            ModelFormat = modelFormat,
            ArtifactSha256 = normalizedSha256,
            ArtifactByteCount = artifactByteCount,
            Findings = findings
        };
    }
}
