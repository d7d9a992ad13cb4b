/*
 * Records what a downloaded local model artifact and its license and inventory sidecar files are
 * expected to contain, then checks the files on disk against that record before intake. Create
 * builds the expected record from the download request, the computed hash and size, and the
 * hardware fit result. ValidateAsync then checks the artifact, reads each sidecar, runs the shared
 * content policy on it and compares it field by field with the expected record. Every failure
 * appends a message to one findings list instead of throwing, so a single run reports every
 * mismatch it finds. An empty list yields Accepted and anything else yields Blocked.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Paths are kept alongside bare file names so that finding messages name only the file, never the
/// full directory path.
/// </summary>
internal sealed record LocalModelCatalogIntakeHandoffExpectation(
    string ArtifactPath,
    string ArtifactFileName,
    string LicenseSidecarPath,
    string LicenseSidecarFileName,
    string InventorySidecarPath,
    string InventorySidecarFileName,
    string ExpectedArtifactSha256,
    long ExpectedSizeBytes,
    LocalModelArtifactFormat ExpectedArtifactFormat,
    LocalModelLicenseSidecarDocument ExpectedLicenseSidecar,
    LocalModelInventorySidecarDocument ExpectedInventorySidecar)
{
    /// <summary>
    /// Sidecar paths are derived from the artifact path, so the validator looks beside the artifact
    /// for both sidecars. License id and revision are trimmed here, so a sidecar on disk passes
    /// only if it holds the trimmed text. License Source and inventory SourceType are not set, so
    /// they keep the document types' defaults, and the later comparisons check the sidecars against
    /// those defaults.
    /// </summary>
    public static LocalModelCatalogIntakeHandoffExpectation Create(
        string artifactPath,
        LocalModelDownloadRequest request,
        string format,
        string artifactSha256,
        long artifactSizeBytes,
        LocalModelHardwareFitResult hardwareFit)
    {
        var licenseSidecarPath = LocalModelSidecarPaths.GetLicenseSidecarPath(artifactPath);
        var inventorySidecarPath = LocalModelSidecarPaths.GetInventorySidecarPath(artifactPath);
        var expectedLicenseSidecar = new LocalModelLicenseSidecarDocument
        {
            LicenseId = request.LicenseId.Trim(),
            LocalUseAllowed = request.LocalUseAllowed
        };
        var expectedInventorySidecar = new LocalModelInventorySidecarDocument
        {
            Sha256 = artifactSha256,
            Revision = request.Revision.Trim(),
            HardwareFit = hardwareFit.HardwareFitStatus,
            HardwareFitFindings = hardwareFit.Findings,
            RequiredCpuThreads = hardwareFit.Requirements.RequiredCpuThreads,
            RequiredMemoryBytes = hardwareFit.Requirements.RequiredMemoryBytes,
            RequiredDiskBytes = hardwareFit.Requirements.RequiredDiskBytes,
            RequiredGpuMemoryBytes = hardwareFit.Requirements.RequiredGpuMemoryBytes,
            LocalCpuThreads = hardwareFit.Profile.CpuThreads,
            LocalAvailableMemoryBytes = hardwareFit.Profile.AvailableMemoryBytes,
            LocalAvailableDiskBytes = hardwareFit.Profile.AvailableDiskBytes,
            LocalGpuMemoryBytes = hardwareFit.Profile.GpuMemoryBytes,
            HardwareProfileSource = hardwareFit.Profile.ProfileSource,
            Format = format,
            SizeBytes = artifactSizeBytes
        };

        // The raw format string goes into the expected inventory document for the string
        // comparison. It is also mapped to the enum, which the inventory content policy uses to
        // check the declared format.
        return new LocalModelCatalogIntakeHandoffExpectation(
            artifactPath,
            Path.GetFileName(artifactPath),
            licenseSidecarPath,
            Path.GetFileName(licenseSidecarPath),
            inventorySidecarPath,
            Path.GetFileName(inventorySidecarPath),
            artifactSha256,
            artifactSizeBytes,
            ToArtifactFormat(format),
            expectedLicenseSidecar,
            expectedInventorySidecar);
    }

    /// <summary>
    /// The artifact is checked first, then the license sidecar, then the inventory sidecar. A
    /// failure in one step does not skip the later steps. A sidecar's field comparison runs only
    /// when that sidecar could be read and deserialized; otherwise the read step has already
    /// recorded why.
    /// </summary>
    public async Task<LocalModelCatalogIntakeHandoffValidation> ValidateAsync(IFileSystem fileSystem, CancellationToken cancellationToken)
    {
        // A null file system throws before any findings are gathered, rather than being reported
        // as a blocked handoff.
        ArgumentNullException.ThrowIfNull(fileSystem);

        var findings = new List<string>();
        await ValidateArtifactAsync(fileSystem, findings, cancellationToken).ConfigureAwait(false);

        var licenseSidecar = await TryReadLicenseSidecarAsync(fileSystem, findings, cancellationToken).ConfigureAwait(false);
        if (licenseSidecar is not null)
        {
            ValidateLicenseSidecar(licenseSidecar, findings);
        }

        var inventorySidecar = await TryReadInventorySidecarAsync(fileSystem, findings, cancellationToken).ConfigureAwait(false);
        if (inventorySidecar is not null)
        {
            ValidateInventorySidecar(inventorySidecar, findings);
        }

        return findings.Count == 0
            ? LocalModelCatalogIntakeHandoffValidation.Accepted([
                "Intake handoff verified: artifact SHA-256, byte count, license sidecar, and inventory sidecar match catalog evidence before processing."
            ])
            : LocalModelCatalogIntakeHandoffValidation.Blocked(findings);
    }

    /// <summary>
    /// A missing artifact returns at once, because neither size nor hash can be checked without it.
    /// A size mismatch does not stop hashing: an artifact expected at 1,024 bytes that is 1,000
    /// bytes still gets hashed, so it can produce both a byte-count finding and a SHA-256 finding.
    /// </summary>
    private async Task ValidateArtifactAsync(IFileSystem fileSystem, ICollection<string> findings, CancellationToken cancellationToken)
    {
        if (!fileSystem.FileExists(ArtifactPath))
        {
            findings.Add($"Download blocked: intake handoff artifact was missing: {ArtifactFileName}.");
            return;
        }

        FileInfo info;
        try
        {
            info = fileSystem.GetFileInfo(ArtifactPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            findings.Add($"Download blocked: intake handoff artifact metadata could not be read for {ArtifactFileName}.");
            return;
        }

        if (info.Length != ExpectedSizeBytes)
        {
            findings.Add($"Download blocked: intake handoff artifact byte count did not match verified catalog bytes for {ArtifactFileName}.");
        }

        var actualSha = await TryComputeSha256Async(fileSystem, ArtifactPath, ArtifactFileName, findings, cancellationToken).ConfigureAwait(false);
        // A blank hash means TryComputeSha256Async already recorded its own finding, so no second
        // mismatch finding is added. The comparison ignores case, so an expected hash in
        // upper-case hex still matches the lower-case computed value.
        if (!string.IsNullOrWhiteSpace(actualSha) && !string.Equals(actualSha, ExpectedArtifactSha256, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"Download blocked: intake handoff artifact SHA-256 did not match verified catalog bytes for {ArtifactFileName}.");
        }
    }

    /// <summary>
    /// The raw JSON goes through the content policy first, which may add its own findings, and is
    /// then deserialized whatever the policy reported. Policy findings and field comparisons can
    /// therefore both appear for the same sidecar. Malformed JSON or a read failure becomes a
    /// single "could not be read" finding and returns null.
    /// </summary>
    private async Task<LocalModelLicenseSidecarDocument?> TryReadLicenseSidecarAsync(IFileSystem fileSystem, ICollection<string> findings, CancellationToken cancellationToken)
    {
        if (!fileSystem.FileExists(LicenseSidecarPath))
        {
            findings.Add($"Download blocked: intake handoff license sidecar was missing: {LicenseSidecarFileName}.");
            return null;
        }

        try
        {
            await using var stream = fileSystem.OpenRead(LicenseSidecarPath);
            using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);

            // The three finding texts cover a missing license identifier, an absent local-use
            // permission and a denied local-use permission. They are added to the same shared list
            // as every other finding.
            LocalModelSidecarContentPolicy.ValidateLicense(
                document.RootElement,
                findings,
                new LocalModelLicenseSidecarFindingText(
                    "Download blocked: intake handoff license sidecar must include licenseId, license, or spdxId.",
                    "Download blocked: intake handoff license sidecar must explicitly allow local use.",
                    "Download blocked: intake handoff license sidecar does not allow local use."),
                "license sidecar",
                "Download blocked: intake handoff ");

            // The parsed root is re-serialized to text and deserialized through the
            // source-generated JSON context. A JSON null root gives null here, and the caller then
            // skips the field comparison.
            return JsonSerializer.Deserialize(document.RootElement.GetRawText(), GaldeVoJsonContext.Default.LocalModelLicenseSidecarDocument);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            findings.Add($"Download blocked: intake handoff license sidecar could not be read: {LicenseSidecarFileName}.");
            return null;
        }
    }

    private async Task<LocalModelInventorySidecarDocument?> TryReadInventorySidecarAsync(IFileSystem fileSystem, ICollection<string> findings, CancellationToken cancellationToken)
    {
        if (!fileSystem.FileExists(InventorySidecarPath))
        {
            findings.Add($"Download blocked: intake handoff inventory sidecar was missing: {InventorySidecarFileName}.");
            return null;
        }

        try
        {
            // This follows the same sequence as the license sidecar: existence check, content
            // policy on the raw JSON, then typed deserialization. Here the policy also receives
            // the expected format enum.
            await using var stream = fileSystem.OpenRead(InventorySidecarPath);
            using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);

            // The expected format comes from ToArtifactFormat. An unrecognised catalog format
            // reaches the policy as Unknown, and the policy then judges the sidecar's declared
            // format against that value.
            LocalModelSidecarContentPolicy.ValidateInventory(
                document.RootElement,
                ExpectedArtifactFormat,
                findings,
                new LocalModelInventorySidecarFindingText(
                    "Download blocked: intake handoff inventory sidecar must declare an accepted model format.",
                    declaredFormat => $"Download blocked: intake handoff inventory sidecar declares unsupported model format {declaredFormat}.",
                    "Download blocked: intake handoff inventory sidecar format does not match catalog metadata.",
                    "Download blocked: intake handoff inventory sidecar must pin a revision.",
                    "Download blocked: intake handoff inventory sidecar must declare compatible hardware fit.",
                    "Download blocked: intake handoff inventory sidecar declares a runtime, network, provider API, telemetry, command, Python, or conversion requirement.",
                    declaration => $"Download blocked: intake handoff inventory sidecar source type is blocked from direct local model intake: {declaration}."),
                "inventory sidecar",
                "Download blocked: intake handoff ");

            // Deserialization happens after the policy runs, so a sidecar that breaks policy rules
            // is still compared field by field when it deserializes.
            return JsonSerializer.Deserialize(document.RootElement.GetRawText(), GaldeVoJsonContext.Default.LocalModelInventorySidecarDocument);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException or NotSupportedException)
        {
            findings.Add($"Download blocked: intake handoff inventory sidecar could not be read: {InventorySidecarFileName}.");
            return null;
        }
    }

    /// <summary>
    /// The license id is compared with exact, case-sensitive ordinal matching. A sidecar holding
    /// "mit" against an expected "MIT" is blocked here, although inventory string fields would
    /// accept that difference.
    /// </summary>
    private void ValidateLicenseSidecar(LocalModelLicenseSidecarDocument actual, ICollection<string> findings)
    {
        if (!string.Equals(actual.LicenseId, ExpectedLicenseSidecar.LicenseId, StringComparison.Ordinal))
        {
            findings.Add("Download blocked: intake handoff license sidecar license id did not match catalog metadata.");
        }

        if (actual.LocalUseAllowed != ExpectedLicenseSidecar.LocalUseAllowed)
        {
            findings.Add("Download blocked: intake handoff license sidecar local-use flag did not match catalog metadata.");
        }

        if (!string.Equals(actual.Source, ExpectedLicenseSidecar.Source, StringComparison.Ordinal))
        {
            findings.Add("Download blocked: intake handoff license sidecar source did not match catalog metadata.");
        }
    }

    /// <summary>
    /// Each field is checked separately, so a sidecar with a wrong revision and a wrong size
    /// produces two findings. Every field is checked even after an earlier one has failed.
    /// </summary>
    private void ValidateInventorySidecar(LocalModelInventorySidecarDocument actual, ICollection<string> findings)
    {
        AddStringFinding(findings, actual.Sha256, ExpectedInventorySidecar.Sha256, "inventory sidecar SHA-256");
        AddStringFinding(findings, actual.Revision, ExpectedInventorySidecar.Revision, "inventory sidecar revision");
        AddStringFinding(findings, actual.HardwareFit, ExpectedInventorySidecar.HardwareFit, "inventory sidecar hardware fit");
        AddLongFinding(findings, actual.RequiredCpuThreads, ExpectedInventorySidecar.RequiredCpuThreads, "inventory sidecar required CPU threads");
        AddLongFinding(findings, actual.RequiredMemoryBytes, ExpectedInventorySidecar.RequiredMemoryBytes, "inventory sidecar required memory bytes");
        AddLongFinding(findings, actual.RequiredDiskBytes, ExpectedInventorySidecar.RequiredDiskBytes, "inventory sidecar required disk bytes");
        AddLongFinding(findings, actual.RequiredGpuMemoryBytes, ExpectedInventorySidecar.RequiredGpuMemoryBytes, "inventory sidecar required GPU memory bytes");
        AddLongFinding(findings, actual.LocalCpuThreads, ExpectedInventorySidecar.LocalCpuThreads, "inventory sidecar local CPU threads");
        AddLongFinding(findings, actual.LocalAvailableMemoryBytes, ExpectedInventorySidecar.LocalAvailableMemoryBytes, "inventory sidecar local memory bytes");
        AddLongFinding(findings, actual.LocalAvailableDiskBytes, ExpectedInventorySidecar.LocalAvailableDiskBytes, "inventory sidecar local disk bytes");
        AddLongFinding(findings, actual.LocalGpuMemoryBytes, ExpectedInventorySidecar.LocalGpuMemoryBytes, "inventory sidecar local GPU memory bytes");
        AddStringFinding(findings, actual.HardwareProfileSource, ExpectedInventorySidecar.HardwareProfileSource, "inventory sidecar hardware profile source");
        AddStringFinding(findings, actual.Format, ExpectedInventorySidecar.Format, "inventory sidecar format");
        AddStringFinding(findings, actual.SourceType, ExpectedInventorySidecar.SourceType, "inventory sidecar source type");
        AddLongFinding(findings, actual.SizeBytes, ExpectedInventorySidecar.SizeBytes, "inventory sidecar size bytes");

        // The hardware fit findings must match in count and order, and each message must match
        // exactly with case-sensitive ordinal comparison. The same messages in a different order
        // are reported as a mismatch.
        if (!actual.HardwareFitFindings.SequenceEqual(ExpectedInventorySidecar.HardwareFitFindings, StringComparer.Ordinal))
        {
            findings.Add("Download blocked: intake handoff inventory sidecar hardware fit findings did not match catalog metadata.");
        }
    }

    /// <summary>
    /// The comparison is ordinal but ignores case, so "GGUF" matches "gguf". Two nulls are treated
    /// as equal.
    /// </summary>
    private static void AddStringFinding(ICollection<string> findings, string actual, string expected, string fieldName)
    {
        if (!string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"Download blocked: intake handoff {fieldName} did not match catalog metadata.");
        }
    }

    /// <summary>
    /// The comparison is exact with no tolerance, so a sidecar size one byte off from the expected
    /// value is blocked.
    /// </summary>
    private static void AddLongFinding(ICollection<string> findings, long actual, long expected, string fieldName)
    {
        if (actual != expected)
        {
            findings.Add($"Download blocked: intake handoff {fieldName} did not match catalog metadata.");
        }
    }

    /// <summary>
    /// The format string is normalized and then matched against three lowercase tokens. Any other
    /// result maps to Unknown rather than throwing.
    /// </summary>
    private static LocalModelArtifactFormat ToArtifactFormat(string format) =>
        LocalModelSidecarEvidence.NormalizeSidecarToken(format) switch
        {
            "gguf" => LocalModelArtifactFormat.Gguf,
            "onnx" => LocalModelArtifactFormat.Onnx,
            "safetensors" => LocalModelArtifactFormat.Safetensors,
            _ => LocalModelArtifactFormat.Unknown
        };

    /// <summary>
    /// The whole file is streamed through SHA-256 and returned as 64 lower-case hex characters. On
    /// a read failure it records its own finding and returns an empty string, which the caller
    /// treats as "no hash to compare."
    /// </summary>
    private static async Task<string> TryComputeSha256Async(IFileSystem fileSystem, string path, string fileName, ICollection<string> findings, CancellationToken cancellationToken)
    {
        try
        {
            await using var stream = fileSystem.OpenRead(path);
            var hash = await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false);
            return Convert.ToHexString(hash).ToLower(CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            findings.Add($"Download blocked: intake handoff SHA-256 could not be computed for {fileName}.");
            return string.Empty;
        }
    }
}
