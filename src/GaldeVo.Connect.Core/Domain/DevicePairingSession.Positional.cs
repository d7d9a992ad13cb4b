namespace GaldeVo.Connect.Core.Domain;

public sealed record DevicePairingSession(
    string CorrelationId,
    string? VerificationCode,
    DevicePairingState State,
    DateTimeOffset IssuedUtc,
    DateTimeOffset? ExpiresUtc,
    string LastUpdatedBy)
{
    /// <summary>
    /// A null, empty or whitespace code counts as no paired network. Otherwise only the tail from
    /// SensitiveText.Tail is included, never the full code.
    /// </summary>
    public string BuildOwnerSummary()
    {
        var pairedNetworks = string.IsNullOrWhiteSpace(VerificationCode)
            ? "no device network is paired"
            : $"a device network with code ending {SensitiveText.Tail(VerificationCode)}";

        return $"Agent Inbox local control mode: {State}. This correlation is for local status review only. Companion review is current for {pairedNetworks}.";
    }

    public string BuildRedactedCorrelation()
    {
        return SensitiveText.RedactLabeledValue(CorrelationId);
    }

    /// <summary>
    /// Apart from the tail added through BuildOwnerSummary, only whether a code exists is stated.
    /// The correlation id goes through RedactLabeledValue.
    /// </summary>
    public string BuildRedactedAuditSummary()
    {
        var verificationState = string.IsNullOrWhiteSpace(VerificationCode)
            ? "no review reference present"
            : "review reference present";

        return string.Join(
            " ",
            BuildOwnerSummary(),
            $"Correlation {SensitiveText.RedactLabeledValue(CorrelationId)}.",
            $"Verification reference state: {verificationState}. Verification references are not projected raw in audit or diagnostics.");
    }
}
