using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Builds the local onboarding checklist shown before the memory settings form from the saved
/// settings. Each row says only whether a step is done; no value, key or secret is shown.
/// </summary>
public sealed class OnboardingChecklistService : IOnboardingChecklistService
{
    private readonly ISettingsStore settingsStore;
    private readonly IUtcClock clock;

    public OnboardingChecklistService(ISettingsStore settingsStore, IUtcClock clock)
    {
        this.settingsStore = settingsStore;
        this.clock = clock;
    }

    public async Task<OnboardingChecklistSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Settings are loaded on every call, so the checklist reflects the latest save.
        var settings = await settingsStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        // Items keep this fixed order and each IsComplete comes straight from one saved setting. A
        // whitespace-only workspace ID counts as not set, and the credential row reads only a
        // flag, never the key.
        return new OnboardingChecklistSnapshot
        {
            GeneratedUtc = clock.UtcNow(),
            Items =
            [
                new() { ChecklistKey = "memory-enabled", Title = "Turn on memory", Description = "Memory stays off until you turn it on.", IsComplete = settings.MemoryEndpointsMemoryEnabled },
                new() { ChecklistKey = "memory-workspace", Title = "Set the workspace", Description = "Enter the workspace ID that memory is saved under.", IsComplete = !string.IsNullOrWhiteSpace(settings.MemoryEndpointsWorkspaceId) },
                new() { ChecklistKey = "memory-credential", Title = "Store the workspace key securely", Description = "The key is kept in the secure credential store, never in settings.", IsComplete = settings.MemoryEndpointsAuthConfiguredExternally },
                new() { ChecklistKey = "memory-public-safe", Title = "Choose public-safe saving", Description = "Only public-safe, redacted memory is saved.", IsComplete = settings.MemoryEndpointsPublicSafeSaveEnabled }
            ]
        };
    }
}
