using GaldeVo.Connect.Infrastructure.Security;

namespace GaldeVo.Connect.Tests.Infrastructure;

public sealed class RedactionServiceTests
{
    [Fact]
    public void SecretsAreRedactedFromDiagnosticTextAndPlainTextStays()
    {
        var text = string.Join(
            "\n",
            "Readiness: Passing",
            "Authorization: Bearer eyJhbGciOi.payload.sig",
            "Server=db;User Id=owner;Password=hunter2;",
            "{\"apiKey\": \"sk-live-123\", \"refresh_token\": \"rt-456\"}",
            "GITHUB_TOKEN=ghp_abc789",
            "-----BEGIN RSA PRIVATE KEY-----",
            "MIIEowIBAAKCAQEA",
            "-----END RSA PRIVATE KEY-----");

        var redacted = new DefaultRedactionService().Redact(text);

        foreach (var secret in new[] { "eyJhbGciOi", "hunter2", "sk-live-123", "rt-456", "ghp_abc789", "MIIEowIBAAKCAQEA" })
        {
            Assert.DoesNotContain(secret, redacted);
        }

        Assert.Contains("Readiness: Passing", redacted);
        Assert.Contains("Server=db", redacted);
        Assert.Contains("<redacted>", redacted);
    }
}
