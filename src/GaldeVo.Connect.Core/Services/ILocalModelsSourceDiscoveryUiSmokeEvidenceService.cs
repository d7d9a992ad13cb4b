/*
 * Declares evidence handling for a source discovery UI smoke run. BuildEvidencePacketAsync returns
 * a packet built from a time and an observation. ExportEvidencePacketAsync takes the same inputs
 * and returns an export result instead. GetEvidenceDirectory gives the directory path as a string.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface ILocalModelsSourceDiscoveryUiSmokeEvidenceService
{
    string GetEvidenceDirectory();

    Task<LocalModelsSourceDiscoveryUiSmokeEvidencePacket> BuildEvidencePacketAsync(
        DateTimeOffset generatedUtc,
        LocalModelsSourceDiscoveryUiSmokeObservation observation,
        CancellationToken cancellationToken = default);

    Task<LocalModelsSourceDiscoveryUiSmokeExportResult> ExportEvidencePacketAsync(
        DateTimeOffset generatedUtc,
        LocalModelsSourceDiscoveryUiSmokeObservation observation,
        CancellationToken cancellationToken = default);
}
