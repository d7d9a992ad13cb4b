/*
 * Builds a receipt recording which model entry, runtime, worker contract, artifact files and
 * license and inventory sidecars a local model run is expected to use, and hashes it. A receipt
 * can be built from a registry entry or from a readiness snapshot. Either way, the same fields go
 * into one newline-joined canonical payload, and the lowercase hex SHA-256 of that payload
 * identifies the receipt. Validate checks a supplied hash against it. The two expectation records
 * hold per-file name, path, hash and size values that are folded into the payload.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace GaldeVo.Connect.Core.Domain;

public sealed record LocalModelRuntimePrimaryArtifactExpectation
{
    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Format")]
    public LocalModelArtifactFormat Format { get; init; }

    [Display(Name = "Stored Relative Path")]
    public string StoredRelativePath { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Byte Count")]
    public long ByteCount { get; init; }
}

public sealed record LocalModelRuntimeAssociatedArtifactExpectation
{
    [Display(Name = "File Name")]
    public string FileName { get; init; } = string.Empty;

    [Display(Name = "Role")]
    public string Role { get; init; } = string.Empty;

    [Display(Name = "Stored Relative Path")]
    public string StoredRelativePath { get; init; } = string.Empty;

    [Display(Name = "SHA 256")]
    public string Sha256 { get; init; } = string.Empty;

    [Display(Name = "Byte Count")]
    public long ByteCount { get; init; }

    /// <summary>
    /// Defaults to GenerationParticipationRequired when not set. Its enum name is written into the
    /// payload, so changing this default changes the hash of receipts that leave it unset.
    /// </summary>
    [Display(Name = "Runtime Use")]
    public LocalModelAssociatedArtifactRuntimeUse RuntimeUse { get; init; } =
        LocalModelAssociatedArtifactRuntimeUse.GenerationParticipationRequired;
}

public sealed record LocalModelRuntimeEvidenceReceipt(
    string ModelEntryId,
    LocalModelArtifactFormat ModelFormat,
    LocalModelRuntimeKind RuntimeKind,
    string WorkerContract,
    LocalModelRuntimeArtifactExpectation ArtifactExpectation,
    string StoredLicenseSidecarRelativePath,
    string StoredLicenseSidecarSha256,
    string StoredInventorySidecarRelativePath,
    string StoredInventorySidecarSha256
)
{
    /// <summary>
    /// This is the first line of the payload, so editing it changes every receipt hash.
    /// </summary>
    public const string SchemaVersion = "galdevo.runtime-evidence-receipt.v3";

    /// <summary>
    /// Recomputed from the payload on every read; nothing is cached.
    /// </summary>
    public string Sha256 => ComputeSha256(CanonicalPayload);

    /// <summary>
    /// The field order here is part of the hash. Paths are normalized, so "models\a.gguf" and
    /// "models/a.gguf " hash the same, but ids and sidecar hashes go in as given, so a case
    /// difference in them yields a different hash. Enums are written by member name, so renaming a
    /// member also changes the hash.
    /// </summary>
    public string CanonicalPayload => string.Join(
        '\n',
        SchemaVersion,
        ModelEntryId,
        ModelFormat.ToString(),
        RuntimeKind.ToString(),
        WorkerContract,
        CreateArtifactExpectationPayload(ArtifactExpectation),
        NormalizeReceiptPath(StoredLicenseSidecarRelativePath),
        StoredLicenseSidecarSha256,
        NormalizeReceiptPath(StoredInventorySidecarRelativePath),
        StoredInventorySidecarSha256
    );

    public static LocalModelRuntimeEvidenceReceipt FromRegistryEntry(
        LocalModelRegistryEntry entry,
        LocalModelRuntimeKind runtimeKind,
        string workerContract)
    {
        return new LocalModelRuntimeEvidenceReceipt(
            ModelEntryId: entry.EntryId,
            ModelFormat: entry.Format,
            RuntimeKind: runtimeKind,
            WorkerContract: workerContract,
            ArtifactExpectation: LocalModelRuntimeArtifactExpectation.FromRegistryEntry(entry),
            StoredLicenseSidecarRelativePath: entry.StoredLicenseSidecarRelativePath,
            StoredLicenseSidecarSha256: entry.StoredLicenseSidecarSha256,
            StoredInventorySidecarRelativePath: entry.StoredInventorySidecarRelativePath,
            StoredInventorySidecarSha256: entry.StoredInventorySidecarSha256
        );
    }

    /// <summary>
    /// Uses ActiveEntryId as the model id, so a readiness snapshot and a registry entry with
    /// matching values give the same Sha256.
    /// </summary>
    public static LocalModelRuntimeEvidenceReceipt FromReadiness(LocalModelRuntimeReadiness readiness)
    {
        return new LocalModelRuntimeEvidenceReceipt(
            ModelEntryId: readiness.ActiveEntryId,
            ModelFormat: readiness.ModelFormat,
            RuntimeKind: readiness.RuntimeKind,
            WorkerContract: readiness.WorkerContract,
            ArtifactExpectation: LocalModelRuntimeArtifactExpectation.FromReadiness(readiness),
            StoredLicenseSidecarRelativePath: readiness.StoredLicenseSidecarRelativePath,
            StoredLicenseSidecarSha256: readiness.StoredLicenseSidecarSha256,
            StoredInventorySidecarRelativePath: readiness.StoredInventorySidecarRelativePath,
            StoredInventorySidecarSha256: readiness.StoredInventorySidecarSha256
        );
    }

    /// <summary>
    /// A null input becomes empty and fails the format check. The match is ordinal against the
    /// lowercase computed hash, so an uppercase copy of the correct hash is counted as a
    /// well-formed SHA-256 but not as a match.
    /// </summary>
    public LocalModelRuntimeEvidenceReceiptValidation Validate(string actualSha256)
    {
        var normalizedActual = actualSha256 ?? string.Empty;
        var computedExpected = Sha256;

        var nextActualIsSha256 = IsSha256(normalizedActual);
        return new LocalModelRuntimeEvidenceReceiptValidation(
            normalizedActual,
            computedExpected,
            nextActualIsSha256,
            nextActualIsSha256 && string.Equals(normalizedActual, computedExpected, StringComparison.Ordinal));
    }

    /// <summary>
    /// Accepts exactly 64 hex digits in either letter case.
    /// </summary>
    public static bool IsSha256(string value)
        => !string.IsNullOrWhiteSpace(value) && value.Length == 64 && value.All(Uri.IsHexDigit);

    /// <summary>
    /// Turns backslashes into forward slashes and trims surrounding whitespace; a null path becomes
    /// empty.
    /// </summary>
    private static string NormalizeReceiptPath(string value)
        => (value ?? string.Empty).Replace('\\', '/').Trim();

    private static string CreateArtifactExpectationPayload(LocalModelRuntimeArtifactExpectation expectation)
    {
        var primary = expectation.PrimaryArtifact;
        // The associated count is written ahead of the associated entries, so the number of
        // entries is fixed in the payload.
        var parts = new List<string>
        {
            "primary",
            primary.FileName ?? string.Empty,
            primary.Format.ToString(),
            NormalizeReceiptPath(primary.StoredRelativePath),
            primary.Sha256 ?? string.Empty,
            primary.ByteCount.ToString(CultureInfo.InvariantCulture),
            "associated-count",
            expectation.AssociatedArtifacts.Count.ToString(CultureInfo.InvariantCulture)
        };

        // Sorting by role, then file name, ignoring case, keeps the hash independent of input
        // order. OrderBy is stable, so entries that differ only by case keep their input order and
        // can still change the hash.
        foreach (var artifact in expectation.AssociatedArtifacts
                     .OrderBy(artifact => artifact.Role, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(artifact => artifact.FileName, StringComparer.OrdinalIgnoreCase))
        {
            parts.Add("associated");
            parts.Add(artifact.Role ?? string.Empty);
            parts.Add(artifact.FileName ?? string.Empty);
            parts.Add(NormalizeReceiptPath(artifact.StoredRelativePath));
            parts.Add(artifact.Sha256 ?? string.Empty);
            parts.Add(artifact.ByteCount.ToString(CultureInfo.InvariantCulture));
            parts.Add(artifact.RuntimeUse.ToString());
        }

        return string.Join('\n', parts);
    }

    /// <summary>
    /// Hashes the UTF-8 bytes and returns 64 lowercase hex characters.
    /// </summary>
    private static string ComputeSha256(string value)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
}
