/*
 * Immutable guide content: title, summary, status, pairing steps, three policy texts and the time
 * it was generated.
 */
namespace GaldeVo.Connect.Core.Domain;

public sealed record DeveloperGatewayGuide(
    string Title,
    string Summary,
    string CurrentStatus,
    string GaldeVo,
    IReadOnlyList<string> PairingSteps,
    string CredentialPolicy,
    string RowPolicy,
    string EvidencePolicy,
    DateTimeOffset GeneratedUtc);
