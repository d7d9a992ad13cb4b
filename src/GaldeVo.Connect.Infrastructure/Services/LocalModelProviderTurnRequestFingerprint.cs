using System.Text.Json;
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// SHA-256 over every field of a provider turn request, the prompt included only by its own
/// SHA-256, so a stream can be matched to the request its turn was started with.
/// </summary>
internal sealed record LocalModelProviderTurnRequestFingerprint(string Sha256, IReadOnlyList<string> Findings)
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static LocalModelProviderTurnRequestFingerprint Create(LocalModelProviderTurnRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        var findings = new List<string>();
        if (string.IsNullOrWhiteSpace(request.PromptText))
        {
            findings.Add("Provider SDK stream blocked: stream request prompt text is missing.");
        }

        var payload = JsonSerializer.Serialize(
            request with { PromptText = LocalModelProviderPromptEvidence.ComputeSha256(request.PromptText ?? string.Empty) },
            JsonOptions);
        return new LocalModelProviderTurnRequestFingerprint(LocalModelProviderPromptEvidence.ComputeSha256(payload), findings);
    }
}
