using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Serialization;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Turns one observation of the Models screen into an evidence packet: one item per required
/// control plus the app's packaged identity, Passed only when every item passed. The packet
/// records that nothing was copied, written, loaded, launched or enabled by the observation.
/// </summary>
public sealed class LocalModelsSourceDiscoveryUiSmokeEvidenceService : ILocalModelsSourceDiscoveryUiSmokeEvidenceService
{
    /// <summary>
    /// Used both as each item's RequiredFor text and as the prefix of every finding.
    /// </summary>
    private const string RequiredFor = "Required For Installed-App Models Source Discovery UI Smoke Evidence";
    private readonly IAppDataPathProvider pathProvider;
    private readonly IFileSystem fileSystem;
    private readonly IDesktopAppRuntimeIdentityEvidenceService identityEvidenceService;

    public LocalModelsSourceDiscoveryUiSmokeEvidenceService(
        IAppDataPathProvider pathProvider,
        IFileSystem fileSystem,
        IDesktopAppRuntimeIdentityEvidenceService identityEvidenceService)
    {
        this.pathProvider = pathProvider;
        this.fileSystem = fileSystem;
        this.identityEvidenceService = identityEvidenceService;
    }

    public string GetEvidenceDirectory() =>
        Path.Combine(pathProvider.GetRootDirectory(), "Evidence", "ModelsSourceDiscoveryUiSmoke");

    public Task<LocalModelsSourceDiscoveryUiSmokeEvidencePacket> BuildEvidencePacketAsync(
        DateTimeOffset generatedUtc,
        LocalModelsSourceDiscoveryUiSmokeObservation observation,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(observation);
        // Packaged identity is one of the items, so a run without proven packaged identity is
        // always Blocked.
        var identity = identityEvidenceService.GetIdentityEvidence(generatedUtc);
        // The route passes only when both the tag and the view model name match exactly, using an
        // ordinal comparison.
        var items = new (string Name, bool Seen)[]
            {
                ("Models route", string.Equals(observation.RouteTag, "Models", StringComparison.Ordinal) && string.Equals(observation.ViewModelName, "ModelsViewModel", StringComparison.Ordinal)),
                ("Source root selector", observation.SourceRootSelectorVisible),
                ("Source discovery controls", observation.SourceDiscoveryControlsVisible),
                ("Candidate selection", observation.CandidateSelectionVisible),
                ("Review and stage gate", observation.ReviewStageGateVisible),
                ("Converted output folder selector", observation.ConvertedOutputFolderSelectorVisible),
                ("Converted output registry binding", observation.ConvertedOutputRegistryBindingVisible),
                ("Converted output review controls", observation.ConvertedOutputReviewControlsVisible),
                ("Converted output approval stage gate", observation.ConvertedOutputApprovalStageGateVisible),
                ("Export from the Models page", observation.ExportInvokedFromModelsPage),
                ("Packaged app identity", identity.PackagedIdentityProven)
            }
            .Select(item => new LocalModelsSourceDiscoveryUiSmokeEvidenceItem
            {
                DisplayName = item.Name,
                State = item.Seen ? LocalModelsSourceDiscoveryUiSmokeEvidenceState.Passed : LocalModelsSourceDiscoveryUiSmokeEvidenceState.Blocked,
                Evidence = item.Name + (item.Seen ? " was observed." : " was not observed."),
                RequiredFor = RequiredFor
            })
            .ToList();
        var blocked = items.Where(item => item.State != LocalModelsSourceDiscoveryUiSmokeEvidenceState.Passed).Select(item => item.DisplayName).ToList();
        // No I/O happens here, and the cancellation token is not used.
        return Task.FromResult(new LocalModelsSourceDiscoveryUiSmokeEvidencePacket
        {
            GeneratedUtc = generatedUtc,
            OverallState = blocked.Count == 0 ? LocalModelsSourceDiscoveryUiSmokeEvidenceState.Passed : LocalModelsSourceDiscoveryUiSmokeEvidenceState.Blocked,
            Summary = blocked.Count == 0
                ? "Every Models source discovery control and the packaged identity were observed."
                : string.Create(CultureInfo.InvariantCulture, $"{blocked.Count} of {items.Count} items were not observed."),
            RouteTag = observation.RouteTag,
            ViewModelName = observation.ViewModelName,
            SourceRootSelectorVisible = observation.SourceRootSelectorVisible,
            SourceDiscoveryControlsVisible = observation.SourceDiscoveryControlsVisible,
            CandidateSelectionVisible = observation.CandidateSelectionVisible,
            ReviewStageGateVisible = observation.ReviewStageGateVisible,
            ConvertedOutputFolderSelectorVisible = observation.ConvertedOutputFolderSelectorVisible,
            ConvertedOutputRegistryBindingVisible = observation.ConvertedOutputRegistryBindingVisible,
            ConvertedOutputReviewControlsVisible = observation.ConvertedOutputReviewControlsVisible,
            ConvertedOutputApprovalStageGateVisible = observation.ConvertedOutputApprovalStageGateVisible,
            ExportInvokedFromModelsPage = observation.ExportInvokedFromModelsPage,
            Items = items,
            Findings = blocked.Select(name => $"{RequiredFor}: {name} was not observed.").ToList(),
            DesktopAppRuntimeIdentity = identity
        });
    }

    public async Task<LocalModelsSourceDiscoveryUiSmokeExportResult> ExportEvidencePacketAsync(
        DateTimeOffset generatedUtc,
        LocalModelsSourceDiscoveryUiSmokeObservation observation,
        CancellationToken cancellationToken = default)
    {
        var packet = await BuildEvidencePacketAsync(generatedUtc, observation, cancellationToken).ConfigureAwait(false);
        var directory = GetEvidenceDirectory();
        // The 'Z' is literal text. The digits are generatedUtc's clock fields as given, to the
        // millisecond, with no conversion.
        var fileName = "local-models-source-discovery-ui-smoke-" + generatedUtc.ToString("yyyyMMdd'T'HHmmssfff'Z'", CultureInfo.InvariantCulture) + ".json";
        var path = Path.Combine(directory, fileName);
        // The hash below is taken over these same bytes, so EvidenceSha256 matches the written
        // file. It is lower-case hex.
        var bytes = JsonSerializer.SerializeToUtf8Bytes(packet, GaldeVoJsonContext.Default.LocalModelsSourceDiscoveryUiSmokeEvidencePacket);
        await using (var stream = fileSystem.OpenCreate(path))
        {
            await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
        }

        return new LocalModelsSourceDiscoveryUiSmokeExportResult
        {
            GeneratedUtc = generatedUtc,
            EvidencePath = path,
            EvidenceFileName = fileName,
            EvidenceSha256 = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant(),
            PacketState = packet.OverallState,
            ExportTarget = LocalModelsSourceDiscoveryUiSmokeExportTarget.Create(directory, fileName, path),
            PacketGeneratedUtc = packet.GeneratedUtc,
            Packet = packet
        };
    }
}
