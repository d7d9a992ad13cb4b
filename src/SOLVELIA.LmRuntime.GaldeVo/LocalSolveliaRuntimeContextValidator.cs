/*
 * Checks the runtime context that comes with a GaldeVo worker session and, if every check passes,
 * returns the validated values together with a SHA-256 digest over them. ValidateSessionContext
 * checks the session identifier and then hands the nested context to Validate. Validate first
 * checks the format of each field, then compares the three paths with the identifiers they must
 * embed, requires the Isolated memory mode, and requires every authority flag to be false. Each
 * check throws through Create as soon as it fails, so a caller gets one failure code and one field
 * name. The digest is computed only after every check has passed.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Globalization;
using System.Text;
using System.Text.Json.Serialization;

namespace SOLVELIA.LmRuntime.GaldeVo;

/// <summary>
/// Written to JSON as the member name. Validate rejects every value other than Isolated, including
/// numeric values that name no member.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum LocalSolveliaLongTermMemoryMode
{
    Isolated = 0
}

/// <summary>
/// ValidateIdentifier turns InvalidIdentifier into MissingValue when the input is blank.
/// InvalidWorkerSession is reported for both blank and malformed session identifiers.
/// </summary>
public enum LocalSolveliaRuntimeContextFailureCode
{
    MissingContext,
    ProfileNotLoaded,
    MissingValue,
    InvalidIdentifier,
    InvalidDisplayValue,
    InvalidRelativePath,
    ProfilePathMismatch,
    SessionPathMismatch,
    LongTermMemoryPathMismatch,
    UnsupportedLongTermMemoryMode,
    AuthorityEscalation,
    InvalidWorkerSession
}

internal static class LocalSolveliaRuntimeContextValidator
{
    /// <summary>
    /// Strict UTF-8 with no byte-order mark, so the same text always hashes to the same bytes. An
    /// unpaired surrogate would make GetBytes throw rather than be replaced, but
    /// ValidateCanonicalText rejects such text first.
    /// </summary>
    private static readonly UTF8Encoding CanonicalUtf8 = new(
        encoderShouldEmitUTF8Identifier: false,
        throwOnInvalidBytes: true);
    /// <summary>
    /// These limits count UTF-16 code units (string.Length), so a surrogate pair counts as two
    /// toward a limit.
    /// </summary>
    private const int MaximumIdentifierCharacters = 256;
    private const int MaximumDisplayNameCharacters = 256;
    private const int MaximumRelativePathCharacters = 1024;

    /// <summary>
    /// Validates the session identifier first, then the runtime context. The first failure throws a
    /// LocalSolveliaRuntimeContextException with a code and field name; nothing is returned on
    /// failure.
    /// </summary>
    internal static (string SessionId, LocalSolveliaRuntimeContextEvidence Evidence)
        ValidateSessionContext(LocalGgufSessionContext? context)
    {
        if (context is null)
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.MissingContext,
                nameof(LocalGgufSessionContext),
                "A GaldeVo worker session requires SOLVELIA runtime context metadata.");
        }

        // The session identifier is checked before the nested context. Because the code passed
        // here is not InvalidIdentifier, a blank session identifier reports InvalidWorkerSession
        // rather than MissingValue.
        var sessionId = ValidateIdentifier(
            context.SessionId,
            nameof(LocalGgufSessionContext.SessionId),
            LocalSolveliaRuntimeContextFailureCode.InvalidWorkerSession);

        // Validate also checks for null, so a missing nested context is reported as MissingContext
        // with the field name "solveliaRuntimeContext".
        var evidence = Validate(context.SolveliaRuntimeContext);
        return (sessionId, evidence);
    }

    /// <summary>
    /// Checks run in a fixed order: field formats, path cross-checks, mode, authority flags, then
    /// the digest. A context with several problems reports only the first one met in that order.
    /// The returned evidence is built only from the validated strings.
    /// </summary>
    internal static LocalSolveliaRuntimeContextEvidence Validate(LocalSolveliaRuntimeContext context)
    {
        if (context is null)
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.MissingContext,
                "solveliaRuntimeContext",
                "The required solveliaRuntimeContext object is missing.");
        }

        // This flag is checked before any value, so an unloaded profile is reported as
        // ProfileNotLoaded even when every other field is empty.
        if (!context.LoadedSolveliaProfilePresent)
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.ProfileNotLoaded,
                nameof(LocalSolveliaRuntimeContext.LoadedSolveliaProfilePresent),
                "A validated loaded SOLVELIA profile is required for this GaldeVo runtime request.");
        }

        var profileId = ValidateIdentifier(
            context.LoadedSolveliaProfileId,
            nameof(LocalSolveliaRuntimeContext.LoadedSolveliaProfileId),
            LocalSolveliaRuntimeContextFailureCode.InvalidIdentifier);

        var profileDisplayName = ValidateDisplayName(
            context.LoadedSolveliaProfileDisplayName,
            nameof(LocalSolveliaRuntimeContext.LoadedSolveliaProfileDisplayName));

        var loadSessionId = ValidateIdentifier(
            context.LoadedSolveliaLoadSessionId,
            nameof(LocalSolveliaRuntimeContext.LoadedSolveliaLoadSessionId),
            LocalSolveliaRuntimeContextFailureCode.InvalidIdentifier);

        var uaiPath = ValidateRelativePath(
            context.LoadedSolveliaUaiRelativePath,
            nameof(LocalSolveliaRuntimeContext.LoadedSolveliaUaiRelativePath));

        var sessionPath = ValidateRelativePath(
            context.LoadedSolveliaSessionRelativePath,
            nameof(LocalSolveliaRuntimeContext.LoadedSolveliaSessionRelativePath));

        var rootId = ValidateIdentifier(
            context.LongTermMemoryRootId,
            nameof(LocalSolveliaRuntimeContext.LongTermMemoryRootId),
            LocalSolveliaRuntimeContextFailureCode.InvalidIdentifier);

        var rootPath = ValidateRelativePath(
            context.LongTermMemoryRootRelativePath,
            nameof(LocalSolveliaRuntimeContext.LongTermMemoryRootRelativePath));

        // Example: profileId "alpha" requires exactly "Memories/Profiles/alpha/.uai". The
        // comparison is ordinal, so "memories/profiles/alpha/.uai" fails. Identifiers cannot
        // contain '/', so the id always fills exactly one segment.
        var expectedProfilePath = $"Memories/Profiles/{profileId}/.uai";
        if (!string.Equals(uaiPath, expectedProfilePath, StringComparison.Ordinal))
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.ProfilePathMismatch,
                nameof(LocalSolveliaRuntimeContext.LoadedSolveliaUaiRelativePath),
                "The loaded profile .uai relative path does not match the declared profile identifier.");
        }

        // Example: loadSessionId "run-7" requires exactly "Memories/Sessions/run-7.json".
        var expectedSessionPath = $"Memories/Sessions/{loadSessionId}.json";
        if (!string.Equals(sessionPath, expectedSessionPath, StringComparison.Ordinal))
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.SessionPathMismatch,
                nameof(LocalSolveliaRuntimeContext.LoadedSolveliaSessionRelativePath),
                "The load-session relative path does not match the declared load-session identifier.");
        }

        // This runs after the path checks, so a context with a wrong path and a wrong mode reports
        // the path mismatch.
        if (context.LongTermMemoryMode != LocalSolveliaLongTermMemoryMode.Isolated)
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.UnsupportedLongTermMemoryMode,
                nameof(LocalSolveliaRuntimeContext.LongTermMemoryMode),
                "The GaldeVo runtime integration requires isolated long-term memory routing.");
        }

        // This path has no "Memories/" prefix. Profile "alpha" requires exactly "Profiles/alpha".
        // The root identifier only has to be a well-formed identifier and is not part of this
        // comparison.
        var expectedRootPath = $"Profiles/{profileId}";
        if (!string.Equals(rootPath, expectedRootPath, StringComparison.Ordinal))
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.LongTermMemoryPathMismatch,
                nameof(LocalSolveliaRuntimeContext.LongTermMemoryRootRelativePath),
                "The long-term memory relative path does not match its declared mode and identity.");
        }

        // If this call returns, every authority flag is false, which is the state the digest
        // records as constants.
        ValidateClosedAuthorityBoundary(context);

        // The flags are not passed in because each is already known to be false. The digest writes
        // the literal "false" for each one instead.
        var digest = ComputeCanonicalSha256(
            profileId,
            profileDisplayName,
            loadSessionId,
            uaiPath,
            sessionPath,
            rootId,
            rootPath,
            context.LongTermMemoryMode);

        return new LocalSolveliaRuntimeContextEvidence(
            profileId,
            profileDisplayName,
            loadSessionId,
            uaiPath,
            sessionPath,
            rootId,
            rootPath,
            context.LongTermMemoryMode,
            digest);
    }

    /// <summary>
    /// Returns the input unchanged when it is non-blank, at most 256 code units long, has no
    /// leading or trailing whitespace, is not "." or "..", and contains only ASCII letters, digits,
    /// '-', '_' and '.'. Blank input reports MissingValue under the default code and otherwise the
    /// code passed in. Every other violation reports the code passed in.
    /// </summary>
    internal static string ValidateIdentifier(
        string? value,
        string fieldName,
        LocalSolveliaRuntimeContextFailureCode failureCode =
            LocalSolveliaRuntimeContextFailureCode.InvalidIdentifier)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw Create(
                failureCode == LocalSolveliaRuntimeContextFailureCode.InvalidIdentifier
                    ? LocalSolveliaRuntimeContextFailureCode.MissingValue
                    : failureCode,
                fieldName,
                $"{fieldName} is required.");
        }

        if (value.Length > MaximumIdentifierCharacters ||
            !string.Equals(value, value.Trim(), StringComparison.Ordinal))
        {
            throw Create(
                failureCode,
                fieldName,
                $"{fieldName} is outside the portable identifier limit.");
        }

        // "." and ".." would pass the character loop, so they are rejected here. Other dot-only
        // names such as "..." are accepted.
        if (value is "." or "..")
        {
            throw Create(
                failureCode,
                fieldName,
                $"{fieldName} is not a valid portable identifier.");
        }

        // Checks each UTF-16 unit, so any non-ASCII character or interior space fails. Example: "a
        // b" fails at the space.
        foreach (var character in value)
        {
            var acceptable =
                character is >= 'A' and <= 'Z' or >= 'a' and <= 'z' or >= '0' and <= '9'
                    or '-' or '_' or '.';
            if (!acceptable)
            {
                throw Create(
                    failureCode,
                    fieldName,
                    $"{fieldName} contains an unsupported character.");
            }
        }

        return value;
    }

    /// <summary>
    /// Accepts any Unicode text that is non-blank, at most 256 code units, unpadded, and free of
    /// unpaired surrogates and control, format or separator characters. Every failure except blank
    /// input reports InvalidDisplayValue.
    /// </summary>
    private static string ValidateDisplayName(string? value, string fieldName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.MissingValue,
                fieldName,
                $"{fieldName} is required.");
        }

        if (value.Length > MaximumDisplayNameCharacters ||
            !string.Equals(value, value.Trim(), StringComparison.Ordinal))
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.InvalidDisplayValue,
                fieldName,
                $"{fieldName} is outside the display-safe limit.");
        }

        ValidateCanonicalText(
            value,
            fieldName,
            LocalSolveliaRuntimeContextFailureCode.InvalidDisplayValue,
            "display-safe text");

        return value;
    }

    private static string ValidateRelativePath(string? value, string fieldName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.MissingValue,
                fieldName,
                $"{fieldName} is required.");
        }

        // Rejects a leading or trailing slash, backslashes, colons and doubled slashes. Example:
        // "Profiles/alpha/" fails here because of its trailing slash.
        if (value.Length > MaximumRelativePathCharacters ||
            !string.Equals(value, value.Trim(), StringComparison.Ordinal) ||
            value.StartsWith("/", StringComparison.Ordinal) ||
            value.EndsWith("/", StringComparison.Ordinal) ||
            value.Contains('\\') ||
            value.Contains(':') ||
            value.Contains("//", StringComparison.Ordinal))
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.InvalidRelativePath,
                fieldName,
                $"{fieldName} is not a portable forward-slash relative path.");
        }

        ValidateCanonicalText(
            value,
            fieldName,
            LocalSolveliaRuntimeContextFailureCode.InvalidRelativePath,
            "portable relative path");

        // Splitting on '/' rejects "." and ".." in any position. Example: "Memories/../x" and
        // "Memories/./x" both fail here.
        if (value.Split('/').Any(segment => segment.Length == 0 ||
                                             segment is "." or ".."))
        {
            throw Create(
                LocalSolveliaRuntimeContextFailureCode.InvalidRelativePath,
                fieldName,
                $"{fieldName} contains an empty or traversing segment.");
        }

        return value;
    }

    /// <summary>
    /// Walks the string one code point at a time. A valid surrogate pair is classified as a single
    /// character, because GetUnicodeCategory(string, int) reads both halves at its index.
    /// </summary>
    private static void ValidateCanonicalText(
        string value,
        string fieldName,
        LocalSolveliaRuntimeContextFailureCode failureCode,
        string contractName)
    {
        for (var index = 0; index < value.Length; index++)
        {
            var character = value[index];
            // This is true only when a high surrogate at index is followed by a low one. A lone
            // low surrogate, or a high surrogate at the end of the string, is treated as
            // malformed.
            var surrogatePair = char.IsSurrogatePair(value, index);
            if (char.IsSurrogate(character) && !surrogatePair)
            {
                throw Create(
                    failureCode,
                    fieldName,
                    $"{fieldName} contains malformed UTF-16 and is not valid {contractName}.");
            }

            var category = CharUnicodeInfo.GetUnicodeCategory(value, index);
            // Control covers NUL, tab, CR and LF. Format covers invisible marks such as zero-width
            // and bidirectional characters. Both are rejected even though they may not show on
            // screen.
            if (category is UnicodeCategory.LineSeparator or
                UnicodeCategory.ParagraphSeparator or
                UnicodeCategory.Control or
                UnicodeCategory.Format)
            {
                throw Create(
                    failureCode,
                    fieldName,
                    $"{fieldName} contains a character that is not valid {contractName}.");
            }

            // Together with the loop's own increment, this steps over both halves of a surrogate
            // pair so the low half is not checked on its own.
            index += surrogatePair ? 1 : 0;
        }
    }

    /// <summary>
    /// The first flag in array order that is true is reported, with its property name as the field
    /// name.
    /// </summary>
    private static void ValidateClosedAuthorityBoundary(LocalSolveliaRuntimeContext context)
    {
        var controls = new[]
        {
            (nameof(context.RuntimeExecutionAllowed), context.RuntimeExecutionAllowed),
            (nameof(context.MemoryCanOverridePolicy), context.MemoryCanOverridePolicy),
            (nameof(context.CommandExecutionAllowed), context.CommandExecutionAllowed),
            (nameof(context.NetworkAccessAllowed), context.NetworkAccessAllowed),
            (nameof(context.ProviderApisAllowed), context.ProviderApisAllowed),
            (nameof(context.WebsitePromptIntakeAllowed), context.WebsitePromptIntakeAllowed),
            (nameof(context.TelemetryEnabled), context.TelemetryEnabled),
            (nameof(context.AutoExportAllowed), context.AutoExportAllowed)
        };

        foreach (var (fieldName, value) in controls)
        {
            if (value)
            {
                throw Create(
                    LocalSolveliaRuntimeContextFailureCode.AuthorityEscalation,
                    fieldName,
                    $"{fieldName} must remain false because SOLVELIA memory is not execution authority.");
            }
        }
    }

    private static string ComputeCanonicalSha256(
        string profileId,
        string profileDisplayName,
        string loadSessionId,
        string uaiRelativePath,
        string sessionRelativePath,
        string longTermMemoryRootId,
        string longTermMemoryRootRelativePath,
        LocalSolveliaLongTermMemoryMode longTermMemoryMode)
    {
        // The digest input is a fixed sequence of name/value pairs. Changing the order, a name, or
        // a constant value changes every digest produced.
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);

        // Constant "true" and "false" entries record the state that validation has already
        // established instead of reading the context again.
        AppendCanonicalField(hash, "loadedSolveliaProfilePresent", "true");
        AppendCanonicalField(hash, "loadedSolveliaProfileId", profileId);
        AppendCanonicalField(hash, "loadedSolveliaProfileDisplayName", profileDisplayName);
        AppendCanonicalField(hash, "loadedSolveliaLoadSessionId", loadSessionId);
        AppendCanonicalField(hash, "loadedSolveliaUaiRelativePath", uaiRelativePath);
        AppendCanonicalField(hash, "loadedSolveliaSessionRelativePath", sessionRelativePath);
        AppendCanonicalField(hash, "longTermMemoryRootId", longTermMemoryRootId);
        AppendCanonicalField(hash, "longTermMemoryRootRelativePath", longTermMemoryRootRelativePath);
        // For the only accepted mode, ToString yields the member name "Isolated".
        AppendCanonicalField(hash, "longTermMemoryMode", longTermMemoryMode.ToString());
        AppendCanonicalField(hash, "runtimeExecutionAllowed", "false");
        AppendCanonicalField(hash, "memoryCanOverridePolicy", "false");
        AppendCanonicalField(hash, "commandExecutionAllowed", "false");
        AppendCanonicalField(hash, "networkAccessAllowed", "false");
        AppendCanonicalField(hash, "providerApisAllowed", "false");
        AppendCanonicalField(hash, "websitePromptIntakeAllowed", "false");
        AppendCanonicalField(hash, "telemetryEnabled", "false");
        AppendCanonicalField(hash, "autoExportAllowed", "false");
        AppendCanonicalField(hash, "authorityBoundaryClosed", "true");

        // The result is always 64 lowercase hexadecimal characters.
        return Convert.ToHexString(hash.GetHashAndReset()).ToLowerInvariant();
    }

    /// <summary>
    /// Each name and each value is followed by a zero byte. Validated values cannot contain U+0000,
    /// which falls in the Control category or outside the identifier set. So a zero byte never
    /// appears inside a field, and "ab"+"c" cannot hash the same as "a"+"bc".
    /// </summary>
    private static void AppendCanonicalField(
        IncrementalHash hash,
        string name,
        string value)
    {
        hash.AppendData(CanonicalUtf8.GetBytes(name));
        hash.AppendData(new[] { (byte)0 });
        hash.AppendData(CanonicalUtf8.GetBytes(value));
        hash.AppendData(new[] { (byte)0 });
    }

    /// <summary>
    /// Builds the exception but does not throw it. Every caller writes "throw Create(...)" so the
    /// compiler sees each failure path end.
    /// </summary>
    private static LocalSolveliaRuntimeContextException Create(
        LocalSolveliaRuntimeContextFailureCode failureCode,
        string fieldName,
        string message)
    {
        return new LocalSolveliaRuntimeContextException(failureCode, fieldName, message);
    }
}
