/*
 * Checks a fixture directory against its fixture-manifest.json and reports every problem as a
 * coded diagnostic instead of throwing. Verify stops early, returning only what it has learned so
 * far, when the directory, manifest, JSON, artifact_file entry or artifact file is missing, or
 * when the artifact path leaves the directory. Past those checks, length and SHA-256 mismatches
 * are recorded and checking continues. The model is then loaded and its tensor bindings are
 * inspected. A result counts as valid exactly when no diagnostics were collected.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.Json;

namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>Represents a single fixture manifest diagnostic.</summary>
public sealed class FixtureVerificationDiagnostic
{
    /// <summary>The value of this property.</summary>
    [Display(Name = "Code")] public string Code { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Message")] public string Message { get; init; } = string.Empty;
}

/// <summary>Represents external manifest, artifact, and metadata verification results.</summary>
public sealed class FixtureVerificationResult
{
    /// <summary>Whether is valid.</summary>
    [Display(Name = "Is Valid")] public bool IsValid => Diagnostics.Count == 0;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Fixture Directory")] public string FixtureDirectory { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Artifact Path")] public string ArtifactPath { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Artifact Sha256")] public string ArtifactSha256 { get; init; } = string.Empty;
    /// <summary>The value of this property.</summary>
    [Display(Name = "Diagnostics")] public IReadOnlyList<FixtureVerificationDiagnostic> Diagnostics { get; init; } =
        Array.Empty<FixtureVerificationDiagnostic>();
}

/// <summary>Verifies checksums and loads the LLaMA model described by external fixture metadata.</summary>
public sealed class FixtureDirectoryVerifier
{
    /// <summary>Verifies the complete fixture directory.</summary>
    /// <param name="fixtureDirectory">Fixture directory.</param>
    public FixtureVerificationResult Verify(string fixtureDirectory)
    {
        // Only a blank argument throws; every other problem becomes a diagnostic in the returned
        // result.
        ArgumentException.ThrowIfNullOrWhiteSpace(fixtureDirectory);
        string directory = Path.GetFullPath(fixtureDirectory);
        var diagnostics = new List<FixtureVerificationDiagnostic>();
        if (!Directory.Exists(directory))
        {
            diagnostics.Add(Diagnostic("directory_missing", $"Fixture directory '{directory}' does not exist."));
            return Result(directory, string.Empty, string.Empty, diagnostics);
        }
        string manifestPath = Path.Combine(directory, "fixture-manifest.json");
        if (!File.Exists(manifestPath))
        {
            diagnostics.Add(Diagnostic("manifest_missing", "fixture-manifest.json is missing."));
            return Result(directory, string.Empty, string.Empty, diagnostics);
        }
        string artifactFile = string.Empty;
        string expectedSha = string.Empty;
        long expectedLength = -1;
        try
        {
            // Only JSON syntax errors are turned into a diagnostic here, and missing properties
            // fall back to empty values or -1.
            using var document = JsonDocument.Parse(File.ReadAllText(manifestPath));
            JsonElement root = document.RootElement;
            artifactFile = root.TryGetProperty("artifact_file", out JsonElement file)
                ? file.GetString() ?? string.Empty
                : string.Empty;
            expectedSha = root.TryGetProperty("sha256", out JsonElement sha)
                ? sha.GetString() ?? string.Empty
                : string.Empty;
            // A missing or non-integer file_byte_length becomes -1, which the length check below
            // always reports as a mismatch.
            expectedLength = root.TryGetProperty("file_byte_length", out JsonElement length) &&
                             length.TryGetInt64(out long value)
                ? value
                : -1;
        }
        catch (JsonException exception)
        {
            diagnostics.Add(Diagnostic("manifest_invalid_json", exception.Message));
            return Result(directory, string.Empty, string.Empty, diagnostics);
        }
        if (string.IsNullOrWhiteSpace(artifactFile))
        {
            diagnostics.Add(Diagnostic("artifact_file_missing", "The fixture manifest does not define artifact_file."));
            return Result(directory, string.Empty, string.Empty, diagnostics);
        }
        // If artifact_file is an absolute path, Path.Combine returns it unchanged, and the prefix
        // check below catches it along with ".." segments.
        string artifactPath = Path.GetFullPath(Path.Combine(directory, artifactFile));
        // The trailing separator stops a sibling directory whose name merely begins with the
        // fixture directory's name from passing the prefix test. The test is ordinal, so it is
        // case-sensitive.
        string relativeRoot = directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) +
                              Path.DirectorySeparatorChar;
        if (!artifactPath.StartsWith(relativeRoot, StringComparison.Ordinal))
        {
            diagnostics.Add(Diagnostic("path_traversal", "The manifest artifact path escapes the fixture directory."));
            return Result(directory, artifactPath, string.Empty, diagnostics);
        }
        if (!File.Exists(artifactPath))
        {
            diagnostics.Add(Diagnostic("artifact_missing", $"Fixture artifact '{artifactFile}' is missing."));
            return Result(directory, artifactPath, string.Empty, diagnostics);
        }
        long actualLength = new FileInfo(artifactPath).Length;
        // Unlike the earlier checks, a length mismatch does not return, so the digest and model
        // load are still checked and reported.
        if (expectedLength < 0 || actualLength != expectedLength)
        {
            diagnostics.Add(Diagnostic("artifact_length_mismatch", $"Manifest length {expectedLength} does not match artifact length {actualLength}."));
        }
        string actualSha;
        using (FileStream stream = File.OpenRead(artifactPath))
        {
            // The digest is computed by streaming the file rather than loading it whole.
            actualSha = Convert.ToHexString(SHA256.HashData(stream)).ToLowerInvariant();
        }
        // The comparison ignores case, so uppercase hex in the manifest still matches. An absent
        // sha256 entry compares as empty and is always reported.
        if (!actualSha.Equals(expectedSha, StringComparison.OrdinalIgnoreCase))
        {
            diagnostics.Add(Diagnostic("artifact_digest_mismatch", $"Manifest SHA-256 '{expectedSha}' does not match '{actualSha}'."));
        }
        try
        {
            // The loaded model is disposed as soon as its binding count has been read.
            using var mapped = new LlamaMappedModelLoader().Load(artifactPath, null);
            if (mapped.BindingManifest.Bindings.Count == 0)
            {
                diagnostics.Add(Diagnostic("binding_empty", "The fixture loaded without semantic tensor bindings."));
            }
        }
        catch (Exception exception) when (
            exception is IOException or InvalidDataException or NotSupportedException or ArgumentException)
        {
            diagnostics.Add(Diagnostic("model_load_failed", exception.Message));
        }
        // ArtifactSha256 holds the digest actually computed, even when it differs from the
        // manifest.
        return Result(directory, artifactPath, actualSha, diagnostics);
    }

    private static FixtureVerificationResult Result(
        string directory,
        string artifactPath,
        string artifactSha,
        IReadOnlyList<FixtureVerificationDiagnostic> diagnostics) =>
        new()
        {
            FixtureDirectory = directory,
            ArtifactPath = artifactPath,
            ArtifactSha256 = artifactSha,
            Diagnostics = diagnostics
        };

    private static FixtureVerificationDiagnostic Diagnostic(string code, string message) =>
        new() { Code = code, Message = message };
}
