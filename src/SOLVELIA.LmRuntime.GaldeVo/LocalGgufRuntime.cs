/*
 * Checks local GGUF model files and optional associated artifacts against expected SHA-256 digests
 * and byte counts, and only then hands a model to a memory-mapped loader. Public entry points
 * funnel into VerifyLocalModelFileCore, which runs in order: argument checks, path-syntax checks,
 * normalization, extension and existence checks, allowed-root containment, optional reparse-point
 * rejection, and finally hashing of the current bytes. LoadVerifiedModelCore then verifies
 * artifacts, loads the file through the shared _loader, and cross-checks the loader's own digest
 * and length against the pre-load identity. The Scope fixed in the constructor is attached to
 * every model produced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Security;
using System.Security.Cryptography;
using SOLVELIA.LmRuntime.Models.Llama;

namespace SOLVELIA.LmRuntime.GaldeVo;

/// <summary>
/// An entry point whose constructor has no filesystem path, identity text, or model-source field.
/// Load only an independently verified local model to create a bounded stateless generator.
/// </summary>
public sealed class LocalGgufRuntime
{
    /// <summary>
    /// Upper bound, in UTF-16 code units, for each scope identifier checked by
    /// ValidateScopeIdentifier.
    /// </summary>
    private const int MaximumScopeIdentifierCharacters = 256;
    /// <summary>
    /// A single loader instance is held per runtime and reused by every LoadVerifiedModelCore call.
    /// </summary>
    private readonly LlamaMappedModelLoader _loader = new();

    /// <summary>
    /// Delegates to the scope constructor with a default scope, so the default identifiers go
    /// through the same ValidateScopeIdentifier checks.
    /// </summary>
    public LocalGgufRuntime()
        : this(new LocalGgufRuntimeScope())
    {
    }

    [Display(Name = "Capabilities")]
    public LocalGgufRuntimeCapabilities Capabilities { get; } = new();

    /// <summary>
    /// Both identifiers are validated before Scope is assigned, so a rejected identifier leaves no
    /// constructed runtime.
    /// </summary>
    public LocalGgufRuntime(LocalGgufRuntimeScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        ValidateScopeIdentifier(scope.ApplicationInstanceId, nameof(scope.ApplicationInstanceId));
        ValidateScopeIdentifier(scope.SolveliaPackageId, nameof(scope.SolveliaPackageId));
        Scope = scope;
    }

    [Display(Name = "Scope")]
    public LocalGgufRuntimeScope Scope { get; }

    /// <summary>
    /// Validates the supplied runtime context and returns its evidence; this method loads and
    /// executes no model file.
    /// </summary>
    public static LocalSolveliaRuntimeContextEvidence VerifySolveliaRuntimeContext(LocalSolveliaRuntimeContext context) =>
        LocalSolveliaRuntimeContextValidator.Validate(context);

    /// <summary>
    /// Verifies the current bytes against <paramref name="expectedSha256"/> and returns identity
    /// evidence without retaining a mapped stream.
    /// </summary>
    public LocalGgufFileIdentity VerifyLocalModelFile(
        string modelPath,
        string expectedSha256,
        LocalGgufModelLoadOptions? options = null)
        => VerifyLocalModelFileCore(modelPath, expectedSha256, expectedByteCount: null, options).Identity;

    /// <summary>
    /// Verifies every independently selected local model artifact before any model bytes are
    /// loaded. Relative paths resolve against the caller's current directory, symbolic links and
    /// reparse points are rejected when the options request it, and an absent policy root
    /// explicitly permits each direct local path. UNC, network-share, device, URI, and
    /// drive-relative spellings are never dialed or treated as containment evidence.
    /// Each role and file name pair must be unique and each absolute path may be selected only
    /// once. Returned evidence is ordered by role, leaf name, and lower-case SHA-256.
    /// </summary>
    public IReadOnlyList<LocalGgufAssociatedArtifactIdentity> VerifyAssociatedArtifacts(
        IReadOnlyList<LocalGgufAssociatedArtifactLoadInput> associatedArtifacts,
        LocalGgufModelLoadOptions? options = null)
    {
        // Options are defaulted and validated here because VerifyAssociatedArtifactsCore assumes
        // already-validated options and does not check them itself.
        ArgumentNullException.ThrowIfNull(associatedArtifacts);
        options ??= new LocalGgufModelLoadOptions();
        ValidateOptions(options);
        return VerifyAssociatedArtifactsCore(associatedArtifacts, options);
    }

    /// <summary>
    /// Verifies the same filesystem-bounded model file used by
    /// <see cref="LoadVerifiedModel(string,LocalGgufFileExpectation,LocalGgufModelLoadOptions?)"/>
    /// without constructing native memory mappings or tokenization state.
    /// Relative paths resolve against the caller's current directory. Symbolic links and reparse
    /// points are rejected when the options request it; an absent policy root explicitly
    /// permits a direct local path. UNC, network-share, device, URI, and drive-relative path
    /// syntaxes are never dialed as remote resources.
    /// </summary>
    public LocalGgufFileIdentity VerifyLocalModelFile(
        string modelPath,
        LocalGgufFileExpectation expectation,
        LocalGgufModelLoadOptions? options = null)
    {
        // The expectation is null-checked before its digest and byte count are read, so a missing
        // expectation fails as ArgumentNullException rather than NullReferenceException.
        ArgumentNullException.ThrowIfNull(expectation);
        return VerifyLocalModelFileCore(
                modelPath,
                expectation.ModelSha256,
                expectation.ModelByteCount,
                options)
            .Identity;
    }

    /// <summary>
    /// Verifies the local file bytes against <paramref name="expectedSha256"/> before creating a
    /// read-only memory mapping. Relative paths resolve against the caller's current directory.
    /// Symbolic links and reparse points are rejected when the options request it;
    /// an absent policy root explicitly permits a direct local path. UNC, network-share, device,
    /// URI, and drive-relative path syntaxes are never dialed as remote resources.
    /// </summary>
    public LocalGgufModel LoadVerifiedModel(
        string modelPath,
        string expectedSha256,
        LocalGgufModelLoadOptions? options = null)
        => LoadVerifiedModelCore(
            modelPath,
            expectedSha256,
            expectedByteCount: null,
            associatedArtifacts: null,
            options);

    /// <summary>
    /// Verifies the complete admitted byte count and digest before native loading. The accessor's
    /// accepted file size must equal <see cref="LocalGgufFileExpectation.ModelByteCount"/>.
    /// </summary>
    public LocalGgufModel LoadVerifiedModel(
        string modelPath,
        LocalGgufFileExpectation expectation,
        LocalGgufModelLoadOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(expectation);
        return LoadVerifiedModelCore(
            modelPath,
            expectation.ModelSha256,
            expectation.ModelByteCount,
            associatedArtifacts: null,
            options);
    }

    /// <summary>
    /// Verifies the local model file's complete admitted byte count and digest, then
    /// independently verifies every associated artifact. The returned evidence belongs to the
    /// returned model and is ordered by role, leaf name, and lower-case SHA-256.
    /// </summary>
    public LocalGgufModel LoadVerifiedModel(
        string modelPath,
        LocalGgufFileExpectation expectation,
        IReadOnlyList<LocalGgufAssociatedArtifactLoadInput> associatedArtifacts,
        LocalGgufModelLoadOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(expectation);
        ArgumentNullException.ThrowIfNull(associatedArtifacts);
        return LoadVerifiedModelCore(
            modelPath,
            expectation.ModelSha256,
            expectation.ModelByteCount,
            associatedArtifacts,
            options);
    }

    /// <summary>
    /// Runs the full verification first and only then creates native mappings; the mapped model is
    /// disposed on any failure until LocalGgufModel takes it over.
    /// </summary>
    private LocalGgufModel LoadVerifiedModelCore(
        string modelPath,
        string expectedSha256,
        long? expectedByteCount,
        IReadOnlyList<LocalGgufAssociatedArtifactLoadInput>? associatedArtifacts,
        LocalGgufModelLoadOptions? options)
    {
        // VerifyLocalModelFileCore also defaults options, but the defaulted instance is needed
        // here for artifact verification and loader settings.
        options ??= new LocalGgufModelLoadOptions();
        // The normalized full path is returned with the identity so the loader opens exactly the
        // path that was hashed, not the caller's original spelling.
        var (fullPath, identity) = VerifyLocalModelFileCore(modelPath, expectedSha256, expectedByteCount, options);
        // A null or empty artifact list skips verification and yields empty evidence; options were
        // already validated by the model check above.
        var associatedArtifactEvidence = associatedArtifacts is { Count: > 0 }
            ? VerifyAssociatedArtifactsCore(associatedArtifacts, options)
            : Array.Empty<LocalGgufAssociatedArtifactIdentity>();

        LlamaMappedModel mapped;
        try
        {
            // ComputeModelSha256 makes the loader hash what it actually mapped, which the checks
            // below compare with the pre-load identity to detect a file replaced between
            // verification and loading.
            mapped = _loader.Load(fullPath, new LlamaMappedModelLoadOptions
            {
                ParseOptions = options.ParseOptions,
                BindingOptions = options.BindingOptions,
                RuntimeMode = LlamaRuntimeMode.Defensive,
                MaximumReferenceMaterializationBytes = options.MaximumReferenceMaterializationBytes,
                ComputeModelSha256 = true
            });
        }
        catch (LocalGgufVerificationException)
        {
            // Verification exceptions from the loader propagate unchanged instead of being wrapped
            // by the filter below.
            throw;
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or SecurityException)
        {
            // The loader reported no length of its own, so both expected and observed byte counts
            // carry the already verified length.
            throw new LocalGgufVerificationException(
                "The verified local GGUF model could not be loaded from the approved local filesystem object.",
                identity.ModelSha256,
                cause: exception,
                expectedByteCount: identity.ModelByteCount,
                observedByteCount: identity.ModelByteCount);
        }

        // Every exit from this block other than the successful return disposes mapped.
        try
        {
            // identity.ModelSha256 is lower-case hex from VerifyCurrentFileBytes, and the
            // comparison is ordinal, so the loader's digest must match exactly.
            if (!string.Equals(
                    mapped.Manifest.ModelSha256,
                    identity.ModelSha256,
                    StringComparison.Ordinal))
            {
                throw new LocalGgufVerificationException(
                    "The mapped loader digest does not match the digest verified before loading.",
                    identity.ModelSha256,
                    mapped.Manifest.ModelSha256);
            }

            // Equal digests with different lengths still fail, so both properties of the mapped
            // bytes must agree with the identity.
            if (mapped.Manifest.ModelByteCount != identity.ModelByteCount)
            {
                throw new LocalGgufVerificationException(
                    "The mapped loader byte count does not match the length verified before loading.",
                    identity.ModelSha256,
                    mapped.Manifest.ModelSha256,
                    expectedByteCount: identity.ModelByteCount,
                    observedByteCount: mapped.Manifest.ModelByteCount);
            }

            // LocalGgufModel takes ownership only after every boundary check passes.
            return new LocalGgufModel(
                Scope,
                mapped,
                identity.ModelSha256,
                identity.ModelByteCount,
                associatedArtifactEvidence,
                options.ExecutionLimits);
        }
        catch
        {
            // Covers the mismatch exceptions above and any exception from the LocalGgufModel
            // constructor, so the mapping is released before rethrowing.
            mapped.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Validates every entry in list order and throws on the first failure, so callers never
    /// receive partial evidence.
    /// </summary>
    private static IReadOnlyList<LocalGgufAssociatedArtifactIdentity> VerifyAssociatedArtifactsCore(
        IReadOnlyList<LocalGgufAssociatedArtifactLoadInput> associatedArtifacts,
        LocalGgufModelLoadOptions options)
    {
        if (associatedArtifacts.Count == 0)
        {
            // Returning before NormalizeAllowedRoot means an empty list never touches the
            // filesystem.
            return [];
        }

        var allowedRoot = NormalizeAllowedRoot(options.AllowedRootDirectory);
        // Path duplicates are detected with the platform's file-name case rules; on Windows,
        // differently cased spellings of the same path collide.
        var uniquePaths = new HashSet<string>(
            OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        // The role and file-name key is always compared ordinally, independent of the platform's
        // path case rules.
        var uniqueRoleFiles = new HashSet<string>(StringComparer.Ordinal);
        var verified = new List<LocalGgufAssociatedArtifactIdentity>(associatedArtifacts.Count);

        for (var index = 0; index < associatedArtifacts.Count; index++)
        {
            var input = associatedArtifacts[index];
            if (input is null)
            {
                throw new ArgumentException(
                    "An associated artifact entry cannot be null.",
                    nameof(associatedArtifacts));
            }

            // Roles are capped at 128 code units and follow the shared evidence-text rules.
            var role = ValidateAssociatedArtifactText(
                input.Role,
                nameof(associatedArtifacts),
                "associated artifact role",
                128);
            var expectedFileName = ValidateAssociatedArtifactFileName(
                input.FileName,
                nameof(associatedArtifacts));
            // The digest is trimmed and lower-cased so it can be compared ordinally with the
            // computed hex later.
            var expectedSha256 = NormalizeSha256(input.ArtifactSha256, nameof(associatedArtifacts));
            ValidateExpectedAssociatedArtifactByteCount(
                input.ArtifactByteCount,
                nameof(associatedArtifacts));
            // Syntax is checked on the raw spelling and again on the normalized one, so a
            // forbidden form that only appears after GetFullPath is also refused.
            ValidateDirectLocalPath(input.ArtifactPath, nameof(associatedArtifacts));
            var fullPath = NormalizeLocalPath(input.ArtifactPath, nameof(associatedArtifacts));
            ValidateDirectLocalPath(fullPath, nameof(associatedArtifacts));
            // The declared file name must equal the actual leaf: for example, "tokenizer.json"
            // matches "/m/tokenizer.json", and on Windows "Tokenizer.JSON" matches too.
            if (!string.Equals(
                    Path.GetFileName(fullPath),
                    expectedFileName,
                    PathFileNameComparison()))
            {
                throw new LocalGgufVerificationException(
                    "The associated model artifact file name does not match the verified local file.",
                    expectedSha256,
                    expectedByteCount: input.ArtifactByteCount);
            }

            // The duplicate path check runs after the name check, so a mismatched name is reported
            // first.
            if (!uniquePaths.Add(fullPath))
            {
                throw new ArgumentException(
                    "An associated artifact path was supplied more than once.",
                    nameof(associatedArtifacts));
            }

            // A newline cannot appear in either part because Control characters are rejected, so
            // the key is unambiguous: role "a" with file "b" becomes "a\nb".
            var roleFileKey = role + "\n" + expectedFileName;
            if (!uniqueRoleFiles.Add(roleFileKey))
            {
                throw new ArgumentException(
                    "An associated artifact role and file name pair was supplied more than once.",
                    nameof(associatedArtifacts));
            }

            // The existence check comes before root containment, so a missing file reports
            // not-found even if it lies outside the allowed root.
            var file = new FileInfo(fullPath);
            if (!file.Exists)
            {
                throw new FileNotFoundException("The associated model artifact was not found.");
            }

            // Root existence is checked for each artifact, so a root removed during the loop fails
            // the next entry.
            ValidateAllowedRootDirectory(allowedRoot, expectedSha256);
            ValidateAssociatedArtifactContainment(fullPath, allowedRoot, expectedSha256);
            if (options.RejectReparsePoints)
            {
                ValidateNoAssociatedArtifactReparsePoints(file, allowedRoot, expectedSha256);
            }

            // Artifacts share the model's MaximumModelBytes limit, and their declared byte count
            // is mandatory here.
            verified.Add(VerifyCurrentAssociatedArtifactBytes(
                file,
                role,
                expectedFileName,
                expectedSha256,
                input.ArtifactByteCount,
                options.MaximumModelBytes));
        }

        // Ordinal sorting makes the evidence order independent of input order; the final key only
        // matters when role and name tie.
        return verified
            .OrderBy(identity => identity.Role, StringComparer.Ordinal)
            .ThenBy(identity => identity.FileName, StringComparer.Ordinal)
            .ThenBy(identity => identity.ArtifactSha256, StringComparer.Ordinal)
            .ToArray();
    }

    /// <summary>
    /// Argument and option checks all run before the filesystem is touched, so malformed input
    /// fails as an argument error without any I/O.
    /// </summary>
    private static (string FullPath, LocalGgufFileIdentity Identity) VerifyLocalModelFileCore(
        string modelPath,
        string expectedSha256,
        long? expectedByteCount,
        LocalGgufModelLoadOptions? options)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(modelPath);
        var normalizedSha256 = NormalizeSha256(expectedSha256, nameof(expectedSha256));
        options ??= new LocalGgufModelLoadOptions();
        ValidateOptions(options);
        ValidateExpectedByteCount(expectedByteCount);

        // Filesystem failures in this block become verification exceptions, except not-found,
        // which is handled separately below.
        try
        {
            ValidateDirectLocalPath(modelPath, nameof(modelPath));
            var fullPath = NormalizeLocalPath(modelPath, nameof(modelPath));
            ValidateDirectLocalPath(fullPath, nameof(modelPath));
            // The extension check ignores case, so ".GGUF" is accepted.
            if (!string.Equals(Path.GetExtension(fullPath), ".gguf", StringComparison.OrdinalIgnoreCase))
            {
                throw new LocalGgufVerificationException(
                    "The verified local model must use the .gguf extension.",
                    normalizedSha256);
            }

            var file = new FileInfo(fullPath);
            if (!file.Exists)
            {
                throw new FileNotFoundException("The verified local GGUF model was not found.");
            }

            // NormalizeAllowedRoot's syntax failures are ArgumentExceptions, which none of the
            // catch clauses below wrap.
            var allowedRoot = NormalizeAllowedRoot(options.AllowedRootDirectory);
            ValidateAllowedRootDirectory(allowedRoot, normalizedSha256);
            ValidateContainment(fullPath, allowedRoot, normalizedSha256);
            if (options.RejectReparsePoints)
            {
                ValidateNoReparsePoints(file, allowedRoot, normalizedSha256);
            }

            var identity = VerifyCurrentFileBytes(
                file,
                normalizedSha256,
                expectedByteCount,
                options.MaximumModelBytes);
            return (fullPath, identity);
        }
        catch (LocalGgufVerificationException)
        {
            // Verification failures pass through untouched rather than being re-wrapped by the
            // IOException filter.
            throw;
        }
        catch (FileNotFoundException)
        {
            // FileNotFoundException derives from IOException, so this clause must precede the
            // filter below; the rethrown exception has a fixed message and no inner exception.
            throw new FileNotFoundException("The verified local GGUF model was not found.");
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or SecurityException)
        {
            // The original exception is kept as the cause, and the expected byte count is carried
            // when one was supplied.
            throw new LocalGgufVerificationException(
                "The approved local GGUF filesystem object could not be inspected safely.",
                normalizedSha256,
                cause: exception,
                expectedByteCount: expectedByteCount);
        }
    }

    /// <summary>
    /// The file length is read from metadata and again from the open stream; the stream is hashed,
    /// the length is rechecked during and after hashing, and the digest is compared last, so a file
    /// that changed reports a change rather than a mismatch.
    /// </summary>
    private static LocalGgufFileIdentity VerifyCurrentFileBytes(
        FileInfo file,
        string expectedSha256,
        long? expectedByteCount,
        long maximumModelBytes)
    {
        // FileInfo caches attributes from the earlier Exists call, so Refresh forces a current
        // length.
        file.Refresh();
        var observedByteCount = file.Length;
        ValidateModelByteCount(observedByteCount, maximumModelBytes, expectedSha256);
        // An expected count is optional here; for example, an expectation of 4096 against an
        // observed 4095 throws before any hashing.
        if (expectedByteCount is { } required && observedByteCount != required)
        {
            throw new LocalGgufVerificationException(
                "The local GGUF model byte count does not match the required evidence.",
                expectedSha256,
                expectedByteCount: required,
                observedByteCount: observedByteCount);
        }

        string actualSha256;
        try
        {
            // FileShare.Read admits other readers but requests no write sharing while the stream
            // is open.
            using var stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
            var openedLength = stream.Length;
            // The range is rechecked on the opened stream because its length can differ from the
            // metadata read above.
            ValidateModelByteCount(openedLength, maximumModelBytes, expectedSha256);
            if (openedLength != observedByteCount)
            {
                throw new LocalGgufVerificationException(
                    "The local GGUF model length changed before SHA-256 verification began.",
                    expectedSha256);
            }

            // HashData reads from the fresh stream's start to its end, and lower-casing matches
            // NormalizeSha256 so the ordinal compare below works.
            actualSha256 = Convert.ToHexString(SHA256.HashData(stream))
                .ToLowerInvariant();
            if (stream.Length != openedLength)
            {
                throw new LocalGgufVerificationException(
                    "The local GGUF model length changed during SHA-256 verification.",
                    expectedSha256,
                    actualSha256);
            }
        }
        catch (Exception exception) when (
            exception is (IOException or UnauthorizedAccessException) and not LocalGgufVerificationException)
        {
            throw new LocalGgufVerificationException(
                "The local GGUF model could not be read for SHA-256 verification.",
                expectedSha256,
                cause: exception);
        }

        // This runs after the stream is closed, catching a deletion or resize that happened while
        // hashing.
        file.Refresh();
        if (!file.Exists || file.Length != observedByteCount)
        {
            throw new LocalGgufVerificationException(
                "The local GGUF model changed before SHA-256 verification completed.",
                expectedSha256,
                actualSha256);
        }

        // The digest is compared only after all change checks, so a changed file never reports a
        // plain mismatch.
        if (!string.Equals(actualSha256, expectedSha256, StringComparison.Ordinal))
        {
            throw new LocalGgufVerificationException(
                "The local GGUF model SHA-256 does not match the required digest.",
                expectedSha256,
                actualSha256);
        }

        // The identity uses the observed length, which equals any required count checked above.
        return new LocalGgufFileIdentity(actualSha256, observedByteCount);
    }

    /// <summary>
    /// Follows the same sequence as VerifyCurrentFileBytes, but the expected byte count is
    /// mandatory and every exception carries both counts where known.
    /// </summary>
    private static LocalGgufAssociatedArtifactIdentity VerifyCurrentAssociatedArtifactBytes(
        FileInfo file,
        string role,
        string fileName,
        string expectedSha256,
        long expectedByteCount,
        long maximumArtifactBytes)
    {
        file.Refresh();
        var observedByteCount = file.Length;
        ValidateAssociatedArtifactByteCount(
            observedByteCount,
            maximumArtifactBytes,
            expectedSha256);
        // Unlike the model path, the declared artifact length must always match exactly.
        if (observedByteCount != expectedByteCount)
        {
            throw new LocalGgufVerificationException(
                "The associated model artifact byte count does not match the required evidence.",
                expectedSha256,
                expectedByteCount: expectedByteCount,
                observedByteCount: observedByteCount);
        }

        string actualSha256;
        try
        {
            using var stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.Read);
            var openedLength = stream.Length;
            ValidateAssociatedArtifactByteCount(openedLength, maximumArtifactBytes, expectedSha256);
            if (openedLength != observedByteCount)
            {
                throw new LocalGgufVerificationException(
                    "The associated model artifact length changed before SHA-256 verification began.",
                    expectedSha256,
                    expectedByteCount: expectedByteCount,
                    observedByteCount: openedLength);
            }

            actualSha256 = Convert.ToHexString(SHA256.HashData(stream))
                .ToLowerInvariant();
            if (stream.Length != openedLength)
            {
                throw new LocalGgufVerificationException(
                    "The associated model artifact length changed during SHA-256 verification.",
                    expectedSha256,
                    actualSha256,
                    expectedByteCount: expectedByteCount,
                    observedByteCount: stream.Length);
            }
        }
        catch (Exception exception) when (
            exception is (IOException or UnauthorizedAccessException) and not LocalGgufVerificationException)
        {
            throw new LocalGgufVerificationException(
                "The associated model artifact could not be read for SHA-256 verification.",
                expectedSha256,
                cause: exception,
                expectedByteCount: expectedByteCount);
        }

        // observedByteCount is null when the file disappeared, since a missing file has no length
        // to report.
        file.Refresh();
        if (!file.Exists || file.Length != observedByteCount)
        {
            throw new LocalGgufVerificationException(
                "The associated model artifact changed before SHA-256 verification completed.",
                expectedSha256,
                actualSha256,
                expectedByteCount: expectedByteCount,
                observedByteCount: file.Exists ? file.Length : null);
        }

        if (!string.Equals(actualSha256, expectedSha256, StringComparison.Ordinal))
        {
            throw new LocalGgufVerificationException(
                "The associated model artifact SHA-256 does not match the required digest.",
                expectedSha256,
                actualSha256,
                expectedByteCount: expectedByteCount,
                observedByteCount: observedByteCount);
        }

        return new LocalGgufAssociatedArtifactIdentity(
            role,
            fileName,
            actualSha256,
            observedByteCount);
    }

    /// <summary>
    /// The accepted range is 1 to the limit inclusive: with a limit of 1024, lengths 0 and 1025
    /// fail and 1 and 1024 pass.
    /// </summary>
    private static void ValidateAssociatedArtifactByteCount(
        long observedByteCount,
        long maximumArtifactBytes,
        string expectedSha256)
    {
        if (observedByteCount <= 0 || observedByteCount > maximumArtifactBytes)
        {
            throw new LocalGgufVerificationException(
                $"The associated model artifact length {observedByteCount} is outside the accepted range 1..{maximumArtifactBytes} bytes.",
                expectedSha256);
        }
    }

    /// <summary>
    /// Checks the caller's declared length before any I/O, so a zero or negative declaration fails
    /// as an argument error.
    /// </summary>
    private static void ValidateExpectedAssociatedArtifactByteCount(
        long expectedByteCount,
        string parameterName)
    {
        if (expectedByteCount <= 0)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                "An associated artifact byte count must be positive.");
        }
    }

    /// <summary>
    /// Shared evidence-text rules: non-blank, at most maximumCharacters UTF-16 units, no
    /// surrounding whitespace, well-formed surrogates, and no line, paragraph, control or format
    /// characters. The value is returned unchanged.
    /// </summary>
    private static string ValidateAssociatedArtifactText(
        string? value,
        string parameterName,
        string label,
        int maximumCharacters)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(value, parameterName);
        if (value.Length > maximumCharacters)
        {
            throw new ArgumentException(
                $"The {label} cannot exceed {maximumCharacters} UTF-16 code units.",
                parameterName);
        }

        // Comparing with Trim() rejects values such as " vocab" without altering accepted values.
        if (!string.Equals(value, value.Trim(), StringComparison.Ordinal))
        {
            throw new ArgumentException(
                $"The {label} cannot contain leading or trailing whitespace.",
                parameterName);
        }

        // The index advances by code point rather than by char, so a valid pair is inspected once
        // as a whole.
        for (var index = 0; index < value.Length;)
        {
            var current = value[index];
            // A lone high or lone low surrogate fails this test and is rejected as invalid UTF-16.
            var isSurrogatePair = char.IsSurrogatePair(value, index);
            if (char.IsSurrogate(current) && !isSurrogatePair)
            {
                throw new ArgumentException(
                    "The " + label + " must contain valid UTF-16.",
                    parameterName);
            }

            // For a surrogate pair, the category of the combined code point is returned, not the
            // category of the surrogate half.
            var category = CharUnicodeInfo.GetUnicodeCategory(value, index);
            // A tab, for example, is in the Control category, so "a\tb" is rejected.
            if (category is UnicodeCategory.LineSeparator
                or UnicodeCategory.ParagraphSeparator
                or UnicodeCategory.Control
                or UnicodeCategory.Format)
            {
                throw new ArgumentException(
                    "The " + label + " contains a character that is not valid evidence text.",
                    parameterName);
            }

            index += isSurrogatePair ? 2 : 1;
        }

        return value;
    }

    /// <summary>
    /// File names are capped at 255 code units, and beyond the text rules the value must be a
    /// single path segment.
    /// </summary>
    private static string ValidateAssociatedArtifactFileName(
        string? fileName,
        string parameterName)
    {
        var normalized = ValidateAssociatedArtifactText(
            fileName,
            parameterName,
            "associated artifact file name",
            255);
        // "models/a.bin" fails the separator checks on every platform, and the final comparison
        // rejects any value that Path.GetFileName would shorten.
        if (normalized is "." or ".."
            || normalized.IndexOf(Path.DirectorySeparatorChar) >= 0
            || normalized.IndexOf(Path.AltDirectorySeparatorChar) >= 0
            || normalized.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || !string.Equals(Path.GetFileName(normalized), normalized, StringComparison.Ordinal))
        {
            throw new ArgumentException(
                "The associated artifact file name must be a leaf file name.",
                parameterName);
        }

        return normalized;
    }

    /// <summary>
    /// With no configured root, any location is accepted; otherwise the relative path from the root
    /// decides containment.
    /// </summary>
    private static void ValidateAssociatedArtifactContainment(
        string fullPath,
        string? allowedRoot,
        string expectedSha256)
    {
        if (allowedRoot is null)
        {
            return;
        }

        // Root "/srv/models" with path "/srv/other/a.bin" gives "../other/a.bin" and is rejected,
        // while "/srv/models/sub/a.bin" gives "sub/a.bin" and passes. A leaf such as "..x" is not
        // mistaken for a parent step.
        var relativePath = Path.GetRelativePath(allowedRoot, fullPath);
        // A rooted result occurs when the path cannot be expressed relative to the root, for
        // example on a different Windows drive.
        if (Path.IsPathRooted(relativePath)
            || string.Equals(relativePath, "..", StringComparison.Ordinal)
            || relativePath.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            || relativePath.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal))
        {
            throw new LocalGgufVerificationException(
                "The associated model artifact path is outside the configured allowed root.",
                expectedSha256);
        }
    }

    /// <summary>
    /// Checks the file itself, then each ancestor directory. The walk stops at the allowed root
    /// after checking the root itself, or runs up to the filesystem root when no root is set.
    /// </summary>
    private static void ValidateNoAssociatedArtifactReparsePoints(
        FileInfo file,
        string? allowedRoot,
        string expectedSha256)
    {
        if ((file.Attributes & FileAttributes.ReparsePoint) != 0)
        {
            throw new LocalGgufVerificationException(
                "Symbolic links and reparse points are not accepted for associated model artifacts.",
                expectedSha256);
        }

        var comparison = PathFileNameComparison();
        var directory = file.Directory;
        while (directory is not null)
        {
            if ((directory.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                throw new LocalGgufVerificationException(
                    "A symbolic link or reparse point exists in the associated model artifact path.",
                    expectedSha256);
            }

            // allowedRoot was trimmed by NormalizeAllowedRoot, so the directory name is trimmed
            // the same way before comparing.
            if (allowedRoot is not null
                && string.Equals(
                    Path.TrimEndingDirectorySeparator(directory.FullName),
                    allowedRoot,
                    comparison))
            {
                break;
            }

            directory = directory.Parent;
        }
    }

    /// <summary>
    /// Path comparisons ignore case on Windows and are exact on other platforms.
    /// </summary>
    private static StringComparison PathFileNameComparison()
        => OperatingSystem.IsWindows()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;

    /// <summary>
    /// A zero-length model is rejected as well as one above the configured maximum.
    /// </summary>
    private static void ValidateModelByteCount(
        long observedByteCount,
        long maximumModelBytes,
        string expectedSha256)
    {
        if (observedByteCount <= 0 || observedByteCount > maximumModelBytes)
        {
            throw new LocalGgufVerificationException(
                $"The local GGUF model length {observedByteCount} is outside the accepted range 1..{maximumModelBytes} bytes.",
                expectedSha256);
        }
    }

    /// <summary>
    /// A null expectation is allowed because the `is &lt;= 0` pattern never matches null.
    /// </summary>
    private static void ValidateExpectedByteCount(long? expectedByteCount)
    {
        if (expectedByteCount is <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(expectedByteCount),
                "An expected model byte count must be positive when supplied.");
        }
    }

    /// <summary>
    /// Input such as " ABCDEF..." is accepted and becomes lower-case hex; 64 characters corresponds
    /// to 32 digest bytes.
    /// </summary>
    private static string NormalizeSha256(string? value, string parameterName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(value, parameterName);
        var normalized = value.Trim().ToLowerInvariant();
        // Uri.IsHexDigit accepts both cases, but only digits and a–f can remain after
        // lower-casing.
        if (normalized.Length != 64 || normalized.Any(character => !Uri.IsHexDigit(character)))
        {
            throw new ArgumentException(
                "A SHA-256 value must contain exactly 64 hexadecimal characters.",
                parameterName);
        }

        return normalized;
    }

    /// <summary>
    /// GetFullPath resolves relative paths against the current directory; its failures become
    /// ArgumentException with no inner exception.
    /// </summary>
    private static string NormalizeLocalPath(string path, string parameterName)
    {
        try
        {
            return Path.GetFullPath(path);
        }
        catch (Exception exception) when (
            exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            throw new ArgumentException(
                "The direct local filesystem path could not be normalized.",
                parameterName);
        }
    }

    /// <summary>
    /// A null root means no containment or reparse-walk limit. Trimming the trailing separator lets
    /// "/srv/models/" compare equal to the trimmed directory names produced in the reparse walk.
    /// </summary>
    private static string? NormalizeAllowedRoot(string? allowedRootDirectory)
    {
        if (allowedRootDirectory is null)
        {
            return null;
        }

        ArgumentException.ThrowIfNullOrWhiteSpace(allowedRootDirectory);
        ValidateDirectLocalPath(allowedRootDirectory, nameof(allowedRootDirectory));
        var normalized = NormalizeLocalPath(allowedRootDirectory, nameof(allowedRootDirectory));
        ValidateDirectLocalPath(normalized, nameof(allowedRootDirectory));
        return Path.TrimEndingDirectorySeparator(normalized);
    }

    /// <summary>
    /// Rejects scheme-like prefixes, paths starting with two slashes or two backslashes, and NT
    /// object-manager prefixes; the two-slash checks also cover "\\?\" and "\\.\" forms.
    /// </summary>
    private static void ValidateDirectLocalPath(string path, string parameterName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path, parameterName);
        if (HasUriSchemePrefix(path)
            || path.StartsWith("//", StringComparison.Ordinal)
            || path.StartsWith(@"\\", StringComparison.Ordinal)
            || path.StartsWith(@"\??\", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith(@"\Device\", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException(
                "A direct local filesystem path is required; URI, drive-relative, UNC, network-share, and device paths are not accepted.",
                parameterName);
        }
    }

    /// <summary>
    /// Returns true when the text before the first colon looks like a URI scheme: an ASCII letter
    /// followed by letters, digits, '+', '-' or '.'.
    /// </summary>
    private static bool HasUriSchemePrefix(string path)
    {
        var separatorIndex = path.IndexOf(':');
        // No colon, a leading colon, or a non-letter first character means no scheme: "./a:b"
        // returns false.
        if (separatorIndex <= 0
            || !char.IsAsciiLetter(path[0]))
        {
            return false;
        }

        // A colon inside a single-letter root is a Windows drive separator, never a URI scheme.
        if (separatorIndex == 1
            && path.Length > 2
            && (path[2] == '/' || path[2] == '\\'))
        {
            return false;
        }

        for (var index = 1; index < separatorIndex; index++)
        {
            var current = path[index];
            if (!(char.IsAsciiLetterOrDigit(current)
                || current == '+'
                || current == '-'
                || current == '.'))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An existing file under a missing root is still refused, so a misconfigured root cannot pass
    /// silently.
    /// </summary>
    private static void ValidateAllowedRootDirectory(string? allowedRoot, string expectedSha256)
    {
        if (allowedRoot is not null && !Directory.Exists(allowedRoot))
        {
            throw new LocalGgufVerificationException(
                "The configured allowed root does not identify an existing local directory.",
                expectedSha256);
        }
    }

    /// <summary>
    /// Same relative-path containment rule as ValidateAssociatedArtifactContainment, reported with
    /// the model-specific message.
    /// </summary>
    private static void ValidateContainment(
        string fullPath,
        string? allowedRoot,
        string expectedSha256)
    {
        if (allowedRoot is null)
        {
            return;
        }

        var relative = Path.GetRelativePath(allowedRoot, fullPath);
        if (Path.IsPathRooted(relative)
            || string.Equals(relative, "..", StringComparison.Ordinal)
            || relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            || relative.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal))
        {
            throw new LocalGgufVerificationException(
                "The verified local GGUF path is outside the configured allowed root.",
                expectedSha256);
        }
    }

    /// <summary>
    /// Same upward walk as the associated-artifact version: the file and each ancestor are checked,
    /// stopping after the allowed root when one is configured.
    /// </summary>
    private static void ValidateNoReparsePoints(
        FileInfo file,
        string? allowedRoot,
        string expectedSha256)
    {
        if ((file.Attributes & FileAttributes.ReparsePoint) != 0)
        {
            throw new LocalGgufVerificationException(
                "Symbolic links and reparse points are not accepted for verified model loading.",
                expectedSha256);
        }

        // Matches PathFileNameComparison: case-insensitive on Windows, exact elsewhere.
        var comparison = OperatingSystem.IsWindows()
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;

        var directory = file.Directory;
        while (directory is not null)
        {
            if ((directory.Attributes & FileAttributes.ReparsePoint) != 0)
            {
                throw new LocalGgufVerificationException(
                    "A symbolic link or reparse point exists in the verified model path.",
                    expectedSha256);
            }

            if (allowedRoot is not null
                && string.Equals(
                    Path.TrimEndingDirectorySeparator(directory.FullName),
                    allowedRoot,
                    comparison))
            {
                break;
            }

            directory = directory.Parent;
        }
    }

    /// <summary>
    /// Checks only option values; filesystem state such as the root's existence is checked later
    /// during verification.
    /// </summary>
    private static void ValidateOptions(LocalGgufModelLoadOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(options.ParseOptions);
        ArgumentNullException.ThrowIfNull(options.BindingOptions);
        ArgumentNullException.ThrowIfNull(options.ExecutionLimits);

        // An empty or whitespace root is an error rather than being treated as absent; only null
        // disables containment.
        if (options.AllowedRootDirectory is not null)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(options.AllowedRootDirectory);
        }

        if (options.MaximumModelBytes <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(options),
                "MaximumModelBytes must be positive.");
        }

        if (options.MaximumReferenceMaterializationBytes <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(options),
                "MaximumReferenceMaterializationBytes must be positive.");
        }

        if (options.ExecutionLimits.MaximumPromptCharacters <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(options),
                "MaximumPromptCharacters must be positive.");
        }

        if (options.ExecutionLimits.MaximumGeneratedTokens <= 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(options),
                "MaximumGeneratedTokens must be positive.");
        }

        // Zero stop tokens is permitted, unlike the other limits, which must be positive.
        if (options.ExecutionLimits.MaximumStopTokenCount < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(options),
                "MaximumStopTokenCount cannot be negative.");
        }
    }

    /// <summary>
    /// Applies the same text rules as ValidateAssociatedArtifactText with the fixed 256-unit cap
    /// and messages worded for correlation identifiers.
    /// </summary>
    private static void ValidateScopeIdentifier(
        string value,
        string parameterName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(value, parameterName);
        if (value.Length > MaximumScopeIdentifierCharacters)
        {
            throw new ArgumentException(
                $"A runtime scope identifier cannot exceed {MaximumScopeIdentifierCharacters} UTF-16 code units.",
                parameterName);
        }

        if (!string.Equals(value, value.Trim(), StringComparison.Ordinal))
        {
            throw new ArgumentException(
                "A runtime scope identifier cannot contain leading or trailing whitespace.",
                parameterName);
        }

        for (var index = 0; index < value.Length;)
        {
            var current = value[index];
            var isSurrogatePair = char.IsSurrogatePair(value, index);
            if (char.IsSurrogate(current) && !isSurrogatePair)
            {
                throw new ArgumentException(
                    "A runtime scope identifier must contain valid UTF-16.",
                    parameterName);
            }

            var category = CharUnicodeInfo.GetUnicodeCategory(value, index);
            if (category is UnicodeCategory.LineSeparator
                or UnicodeCategory.ParagraphSeparator
                or UnicodeCategory.Control
                or UnicodeCategory.Format)
            {
                throw new ArgumentException(
                    "A runtime scope identifier contains a character that is not valid correlation text.",
                    parameterName);
            }

            index += isSurrogatePair ? 2 : 1;
        }
    }
}
