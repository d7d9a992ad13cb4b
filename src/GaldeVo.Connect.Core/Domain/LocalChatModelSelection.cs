using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Core.Domain;

/// <summary>Describes selectable verified chat models from the local registry.</summary>
public sealed record LocalChatModelSelectionDisplayProjection
{
    /// <summary>Verified registry entries available for chat selection.</summary>
    [Display(Name = "Verified Model Entries")]
    public IReadOnlyList<LocalModelRegistryEntry> VerifiedModelEntries { get; init; } = Array.Empty<LocalModelRegistryEntry>();

    /// <summary>Currently selected verified registry entry.</summary>
    [Display(Name = "Selected Model Entry")]
    public LocalModelRegistryEntry? SelectedModelEntry { get; init; }

    /// <summary>Field-safe summary of the selected entry.</summary>
    [Display(Name = "Selected Model Summary")]
    public string SelectedModelSummary { get; init; } = NoSelectedModelSummary;

    /// <summary>Entry id of the active verified model.</summary>
    [Display(Name = "Active Model Entry ID")]
    public string ActiveModelEntryId { get; init; } = string.Empty;

    /// <summary>Display name of the active verified model.</summary>
    [Display(Name = "Active Model Name")]
    public string ActiveModelName { get; init; } = string.Empty;

    /// <summary>Field-safe summary of the active entry.</summary>
    [Display(Name = "Active Model Summary")]
    public string ActiveModelSummary { get; init; } = NoActiveModelSummary;

    /// <summary>Number of verified entries available for selection.</summary>
    [Display(Name = "Verified Model Count")]
    public int VerifiedModelCount { get; init; }

    /// <summary>Status text describing the loaded selection.</summary>
    [Display(Name = "Load Status Text")]
    public string LoadStatusText { get; init; } = "No verified local model entries are available for chat selection.";

    /// <summary>Creates a model-selection projection from local registry metadata.</summary>
    /// <param name="registry">Local registry containing verified model entries.</param>
    /// <param name="preferredEntryId">Registry entry id to select when available; blank uses the registry active entry.</param>
    /// <returns>A model-selection projection.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="registry"/> is null.</exception>
    public static LocalChatModelSelectionDisplayProjection Create(LocalModelRegistryDocument registry, string preferredEntryId)
    {
        ArgumentNullException.ThrowIfNull(registry);

        // Ids containing "://" format to empty, so an active id that looks like a link matches no
        // entry and leaves the active fields empty.
        var activeEntryId = FormatFieldValue(registry.ActiveEntryId);
        var requestedEntryId = FormatFieldValue(preferredEntryId ?? string.Empty);
        // A blank or link-like preferred id formats to empty, so the registry active entry is used
        // instead.
        var selectionId = requestedEntryId.Length == 0
            ? activeEntryId
            : requestedEntryId;

        // Only entries whose activation readiness allows activation are listed. The active entry
        // sorts first, then entries by display name and finally by entry id, both ignoring case,
        // so the list order is stable for equal names.
        var verifiedEntries = registry.Entries
            .Where(IsVerifiedChatModelSelection)
            .OrderByDescending(entry => string.Equals(FormatFieldValue(entry.EntryId), activeEntryId, StringComparison.OrdinalIgnoreCase))
            .ThenBy(entry => FormatDisplayToken(entry.Name), StringComparer.OrdinalIgnoreCase)
            .ThenBy(entry => FormatFieldValue(entry.EntryId), StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Selection falls back in order: the requested id, then the registry active id, then the
        // first listed entry. A preferred id that is not verified therefore never selects
        // anything, and the result is null only when no entry is verified.
        var selectedEntry = verifiedEntries.FirstOrDefault(entry =>
                string.Equals(FormatFieldValue(entry.EntryId), selectionId, StringComparison.OrdinalIgnoreCase))
            ?? verifiedEntries.FirstOrDefault(entry =>
                string.Equals(FormatFieldValue(entry.EntryId), activeEntryId, StringComparison.OrdinalIgnoreCase))
            ?? verifiedEntries.FirstOrDefault();
        // The active entry is looked up only among verified entries; an active id that points at
        // an unverified entry yields no active model, even though selection may still land on
        // another entry.
        var activeEntry = verifiedEntries.FirstOrDefault(entry =>
            string.Equals(FormatFieldValue(entry.EntryId), activeEntryId, StringComparison.OrdinalIgnoreCase));

        var activeModelSummary = activeEntry is null
            ? NoActiveModelSummary
            : FormatRegistryEntrySummary(activeEntry);
        var verifiedModelCount = verifiedEntries.Count;

        return new LocalChatModelSelectionDisplayProjection
        {
            VerifiedModelEntries = verifiedEntries,
            SelectedModelEntry = selectedEntry,
            SelectedModelSummary = selectedEntry is null
                ? NoSelectedModelSummary
                : FormatRegistryEntrySummary(selectedEntry),
            ActiveModelEntryId = activeEntry is null
                ? string.Empty
                : FormatFieldValue(activeEntry.EntryId),
            ActiveModelName = activeEntry is null
                ? string.Empty
                : FormatDisplayToken(activeEntry.Name),
            ActiveModelSummary = activeModelSummary,
            VerifiedModelCount = verifiedModelCount,
            LoadStatusText = verifiedModelCount == 0
                ? "No verified local model entries are available for chat selection."
                : $"Loaded {verifiedModelCount} verified local model(s). {activeModelSummary}"
        };
    }

    /// <summary>Creates a field-safe summary for one verified registry entry.</summary>
    /// <param name="entry">Local registry entry.</param>
    /// <returns>Field-safe summary.</returns>
    public static string CreateSelectedModelSummary(LocalModelRegistryEntry? entry)
        => entry is null ? NoSelectedModelSummary : FormatRegistryEntrySummary(entry);

    /// <summary>Creates a field-safe active-model summary from readiness state.</summary>
    /// <param name="readiness">Runtime readiness projection.</param>
    /// <returns>Field-safe active-model summary.</returns>
    public static string CreateActiveModelSummary(LocalModelRuntimeReadiness readiness)
    {
        ArgumentNullException.ThrowIfNull(readiness);

        // An active id that is blank or link-like is treated as no active model, whatever the
        // model name says.
        if (string.IsNullOrWhiteSpace(FormatFieldValue(readiness.ActiveEntryId)))
            return NoActiveModelSummary;

        return $"{FormatDisplayToken(readiness.ModelName)} | {readiness.ModelFormat}";
    }

    /// <summary>
    /// Verification is delegated to the registry activation readiness rule, so this list and the
    /// switch readiness check agree on which entries qualify.
    /// </summary>
    private static bool IsVerifiedChatModelSelection(LocalModelRegistryEntry entry)
        => LocalModelRegistryActivationReadinessProjection.Create(entry).CanActivateSelectedEntry;

    private static string FormatRegistryEntrySummary(LocalModelRegistryEntry entry)
        => $"{FormatDisplayToken(entry.Name)} | {entry.Format} | {entry.Status}";

    private static string FormatDisplayToken(string value)
    {
        var normalized = value?.Trim() ?? string.Empty;
        // Empty, path-like, link-like or hash-like names are replaced with "local model", so
        // summaries never show the raw identifier.
        return IsUnsafeDisplayToken(normalized) ? "local model" : normalized;
    }

    private static string FormatFieldValue(string value)
    {
        var normalized = value?.Trim() ?? string.Empty;
        // Unlike display tokens, field values only reject "://"; ids containing slashes or hashes
        // pass through unchanged.
        return normalized.Length == 0 || normalized.Contains("://", StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : normalized;
    }

    /// <summary>
    /// A name made only of 64 hex digits in either case is treated as a SHA-256 hash. Shorter or
    /// longer hex strings are shown as they are.
    /// </summary>
    private static bool IsUnsafeDisplayToken(string value)
        => value.Length == 0 ||
           value.Contains("://", StringComparison.OrdinalIgnoreCase) ||
           value.Contains('\\', StringComparison.Ordinal) ||
           value.Contains('/', StringComparison.Ordinal) ||
           value.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase) ||
           IsHexSha256(value);

    private static bool IsHexSha256(string value)
        => value.Length == 64 && value.All(IsHexDigit);

    private static bool IsHexDigit(char value)
        => (value is >= '0' and <= '9') ||
           (value is >= 'a' and <= 'f') ||
           (value is >= 'A' and <= 'F');

    /// <summary>No registry-sanitized model summary available for selection.</summary>
    public const string NoSelectedModelSummary = "Choose a verified local model before switching active chat model.";

    /// <summary>No active registry model summary.</summary>
    public const string NoActiveModelSummary = "No verified local model is selected.";
}

/// <summary>Describes whether a selected verified model can switch the active chat model entry.</summary>
public sealed record LocalChatModelSwitchReadinessProjection
{
    /// <summary>Whether the selected entry can become the active chat model.</summary>
    [Display(Name = "Can Switch Active Model")]
    public bool CanSwitchActiveModel { get; init; }

    /// <summary>Entry id of the selected registry entry.</summary>
    [Display(Name = "Entry ID")]
    public string EntryId { get; init; } = string.Empty;

    /// <summary>Operator-visible readiness status.</summary>
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>Creates switch readiness state from one selected registry entry.</summary>
    /// <param name="entry">Selected local registry entry.</param>
    /// <returns>A switch readiness projection.</returns>
    public static LocalChatModelSwitchReadinessProjection Create(LocalModelRegistryEntry? entry)
    {
        if (entry is null)
        {
            // This status matches NoSelectedModelSummary, so a missing selection reads the same in
            // both projections.
            return new LocalChatModelSwitchReadinessProjection
            {
                StatusText = "Choose a verified local model before switching active chat model."
            };
        }

        var registryReadiness = LocalModelRegistryActivationReadinessProjection.Create(entry);
        // Re-checks activation readiness because the entry may come from outside the verified list
        // built by the selection projection.
        if (!registryReadiness.CanActivateSelectedEntry)
        {
            return new LocalChatModelSwitchReadinessProjection
            {
                StatusText = "Switch blocked: selected model must be verified and activation-allowed."
            };
        }

        return new LocalChatModelSwitchReadinessProjection
        {
            CanSwitchActiveModel = true,
            EntryId = registryReadiness.EntryId,
            StatusText = "Selected chat model is ready to become active. Runtime still requires explicit turn approval and worker gate."
        };
    }
}

/// <summary>Describes the operator-visible result after a chat model switch.</summary>
public sealed record LocalChatModelSwitchCompletionStatusProjection
{
    /// <summary>Operator-visible completion status.</summary>
    [Display(Name = "Status Text")]
    public string StatusText { get; init; } = string.Empty;

    /// <summary>Creates display-ready status text from one lifecycle switch result.</summary>
    /// <param name="result">Completed activate lifecycle result.</param>
    /// <returns>Field-safe completion status.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="result"/> is null.</exception>
    public static LocalChatModelSwitchCompletionStatusProjection Create(LocalModelLifecycleResult result)
    {
        ArgumentNullException.ThrowIfNull(result);

        // A switch counts as completed only for an Activate action with a Succeeded outcome, at
        // least one affected entry, and runtime execution still not allowed. A result that already
        // allows runtime execution is reported as not completed.
        var completed = result.Action == LocalModelLifecycleAction.Activate &&
                        result.Outcome == LocalModelLifecycleOutcome.Succeeded &&
                        result.AffectedEntryIds.Count > 0 &&
                        !result.RuntimeExecutionAllowed;

        return new LocalChatModelSwitchCompletionStatusProjection
        {
            StatusText = completed
                ? "Active chat model switched. Runtime still requires explicit turn approval and worker gate."
                : "Chat model switch did not activate a verified local model. Review lifecycle evidence before preparing a turn."
        };
    }
}
