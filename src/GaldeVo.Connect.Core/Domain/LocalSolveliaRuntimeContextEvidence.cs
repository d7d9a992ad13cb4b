namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Checks the SOLVELIA runtime context sent with a worker request against the rules the GaldeVo
/// worker applies: a loaded profile, portable identifiers, the fixed relative paths that the
/// identifiers name, isolated long-term memory, and every authority flag closed.
/// </summary>
public sealed record LocalSolveliaRuntimeContextEvidence(
    bool IsAccepted,
    IReadOnlyList<string> Findings)
{
    /// <summary>
    /// The protocol field names of the solveliaRuntimeContext object, in protocol order.
    /// </summary>
    public static IReadOnlyList<string> RequiredProtocolFieldNames { get; } =
    [
        "loadedSolveliaProfilePresent",
        "loadedSolveliaProfileId",
        "loadedSolveliaProfileDisplayName",
        "loadedSolveliaLoadSessionId",
        "loadedSolveliaUaiRelativePath",
        "loadedSolveliaSessionRelativePath",
        "longTermMemoryRootId",
        "longTermMemoryRootRelativePath",
        "longTermMemoryMode",
        "runtimeExecutionAllowed",
        "memoryCanOverridePolicy",
        "commandExecutionAllowed",
        "networkAccessAllowed",
        "providerApisAllowed",
        "websitePromptIntakeAllowed",
        "telemetryEnabled",
        "autoExportAllowed",
    ];

    /// <summary>
    /// Runs every check and collects all findings instead of stopping at the first, so one result
    /// lists every problem. IsAccepted is true only when there are no findings.
    /// </summary>
    public static LocalSolveliaRuntimeContextEvidence Create(
        LocalChatSolveliaRuntimeContext? context,
        bool protocolObjectPresent,
        string findingPrefix)
    {
        // A blank prefix falls back to "SOLVELIA runtime context". A non-blank prefix is trimmed,
        // so " W " becomes "W".
        var prefix = string.IsNullOrWhiteSpace(findingPrefix) ? "SOLVELIA runtime context" : findingPrefix.Trim();
        // A null context or an absent protocol object gives exactly one finding. None of the other
        // checks run.
        if (context is null || !protocolObjectPresent)
        {
            return new LocalSolveliaRuntimeContextEvidence(false, [$"{prefix}: the required solveliaRuntimeContext object is missing."]);
        }

        var findings = new List<string>();
        if (!context.LoadedSolveliaProfilePresent)
        {
            findings.Add($"{prefix}: a loaded SOLVELIA profile is required.");
        }

        var profileId = context.LoadedSolveliaProfileId;
        var loadSessionId = context.LoadedSolveliaLoadSessionId;
        AddIdentifierFinding(findings, prefix, profileId, "loadedSolveliaProfileId");
        AddIdentifierFinding(findings, prefix, loadSessionId, "loadedSolveliaLoadSessionId");
        AddIdentifierFinding(findings, prefix, context.LongTermMemoryRootId, "longTermMemoryRootId");
        var displayName = context.LoadedSolveliaProfileDisplayName;
        // The name must be non-blank, have no leading or trailing whitespace, and contain no
        // control characters. "Ada " fails, "Ada" passes.
        if (string.IsNullOrWhiteSpace(displayName) || displayName != displayName.Trim() || displayName.Any(char.IsControl))
        {
            findings.Add($"{prefix}: loadedSolveliaProfileDisplayName must be display-safe text.");
        }

        // The relative paths are fixed by the identifiers, so "p1" must give exactly
        // "Memories/Profiles/p1/.uai".
        AddPathFinding(findings, prefix, context.LoadedSolveliaUaiRelativePath, $"Memories/Profiles/{profileId}/.uai", "loadedSolveliaUaiRelativePath");
        // For example, session "s1" must give exactly "Memories/Sessions/s1.json". The comparison
        // is ordinal, so a difference in case alone is a mismatch.
        AddPathFinding(findings, prefix, context.LoadedSolveliaSessionRelativePath, $"Memories/Sessions/{loadSessionId}.json", "loadedSolveliaSessionRelativePath");
        // The long-term memory path is built from the profile ID, not from longTermMemoryRootId,
        // so "p1" must give "Profiles/p1".
        AddPathFinding(findings, prefix, context.LongTermMemoryRootRelativePath, $"Profiles/{profileId}", "longTermMemoryRootRelativePath");
        // Unlike the paths, the mode compares case-insensitively against the enum member name, so
        // "isolated" passes.
        if (!string.Equals(context.LongTermMemoryMode, nameof(SolveliaLongTermMemoryMode.Isolated), StringComparison.OrdinalIgnoreCase))
        {
            findings.Add($"{prefix}: longTermMemoryMode must be Isolated.");
        }

        var authority = LocalSolveliaRuntimeAuthorityFlags.FromContext(context);
        if (authority.GrantsAuthority)
        {
            findings.Add(authority.CreateDeniedAuthorityFinding(prefix));
        }

        return new LocalSolveliaRuntimeContextEvidence(findings.Count == 0, findings);
    }

    public static bool GrantsAuthority(LocalChatSolveliaRuntimeContext context) =>
        LocalSolveliaRuntimeAuthorityFlags.FromContext(context).GrantsAuthority;

    private static void AddIdentifierFinding(List<string> findings, string prefix, string value, string fieldName)
    {
        // An identifier is 1 to 256 characters of ASCII letters, digits, '-', '_' or '.'. "." and
        // ".." are excluded, so an identifier placed in the expected paths cannot name the current
        // or parent directory.
        var portable = !string.IsNullOrEmpty(value) && value.Length <= 256 && value is not ("." or "..") &&
                       value.All(character => char.IsAsciiLetterOrDigit(character) || character is '-' or '_' or '.');
        if (!portable)
        {
            findings.Add($"{prefix}: {fieldName} must be a portable identifier.");
        }
    }

    private static void AddPathFinding(List<string> findings, string prefix, string value, string expected, string fieldName)
    {
        if (!string.Equals(value, expected, StringComparison.Ordinal))
        {
            findings.Add($"{prefix}: {fieldName} does not match its declared identifier.");
        }
    }
}
