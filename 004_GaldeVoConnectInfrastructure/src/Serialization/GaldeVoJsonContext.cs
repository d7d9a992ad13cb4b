using System.Text.Json;
using System.Text.Json.Serialization;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Infrastructure.Serialization;

/// <summary>
/// Source-generated JSON metadata for every document the infrastructure stores or exchanges: web
/// defaults (camelCase names, case-insensitive reads) and indented output.
/// </summary>
[JsonSourceGenerationOptions(JsonSerializerDefaults.Web, WriteIndented = true)]
[JsonSerializable(typeof(AppSettings))]
[JsonSerializable(typeof(PermissionManifestDocument))]
[JsonSerializable(typeof(DevicePairingSession))]
[JsonSerializable(typeof(DiagnosticBundleExportDocument))]
[JsonSerializable(typeof(DiagnosticReport))]
[JsonSerializable(typeof(DiagnosticSnapshot))]
[JsonSerializable(typeof(DorteRioAgentActivityEnvelope))]
[JsonSerializable(typeof(DorteRioAgentActivitySnapshot))]
[JsonSerializable(typeof(DorteRioCheckInEnvelope))]
[JsonSerializable(typeof(DorteRioCheckInRequest))]
[JsonSerializable(typeof(DorteRioClaimEnvelope))]
[JsonSerializable(typeof(DorteRioClaimRequest))]
[JsonSerializable(typeof(DorteRioDeviceAuthorizationEnvelope))]
[JsonSerializable(typeof(DorteRioDeviceAuthorizationRequest))]
[JsonSerializable(typeof(DorteRioDeviceAuthorizationTokenEnvelope))]
[JsonSerializable(typeof(DorteRioDeviceAuthorizationTokenRequest))]
[JsonSerializable(typeof(DorteRioInstructionAckEnvelope))]
[JsonSerializable(typeof(DorteRioInstructionAckRequest))]
[JsonSerializable(typeof(DorteRioSessionEventCreate))]
[JsonSerializable(typeof(DorteRioSessionEventEnvelope))]
[JsonSerializable(typeof(DorteRioWorkItemsEnvelope))]
[JsonSerializable(typeof(EndpointPluginInstallManifest))]
[JsonSerializable(typeof(FirstRunDemoSnapshot))]
[JsonSerializable(typeof(HandoffReadinessSnapshot))]
[JsonSerializable(typeof(List<AgentInboxRequest>))]
[JsonSerializable(typeof(List<RequestRoomSnapshot>))]
[JsonSerializable(typeof(LocalModelCatalogDocument))]
[JsonSerializable(typeof(LocalModelConversionPlanDocument))]
[JsonSerializable(typeof(LocalModelDownloadStageManifestDocument))]
[JsonSerializable(typeof(LocalModelIntakeLedgerDocument))]
[JsonSerializable(typeof(LocalModelIntakeLedgerRecord))]
[JsonSerializable(typeof(LocalModelInventorySidecarDocument))]
[JsonSerializable(typeof(LocalModelLicenseSidecarDocument))]
[JsonSerializable(typeof(LocalModelRegistryDatabaseSnapshot))]
[JsonSerializable(typeof(LocalModelRegistryDocument))]
[JsonSerializable(typeof(LocalModelsSourceDiscoveryUiSmokeEvidencePacket))]
[JsonSerializable(typeof(MemoryEndpointsAgentMessagePayload))]
[JsonSerializable(typeof(MemoryEndpointsMeetingMessagePayload))]
[JsonSerializable(typeof(MemoryEndpointsMemoryEventSubmitPayload))]
[JsonSerializable(typeof(MemoryEndpointsPostConfirmationEnvelope))]
[JsonSerializable(typeof(MemoryEndpointsSearchEnvelope))]
[JsonSerializable(typeof(RealDesktopFeatureReviewSnapshot))]
[JsonSerializable(typeof(ReleaseEvidenceSnapshot))]
[JsonSerializable(typeof(TalkBackRequest))]
[JsonSerializable(typeof(TrayStatusSnapshot))]
[JsonSerializable(typeof(WindowsBuildRemediationSnapshot))]
public sealed partial class GaldeVoJsonContext : JsonSerializerContext;
