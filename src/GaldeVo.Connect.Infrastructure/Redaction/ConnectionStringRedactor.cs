/*
 * Forwards connection-string redaction unchanged to the shared secret redactor.
 */
namespace GaldeVo.Connect.Infrastructure.Redaction;

internal static class ConnectionStringRedactor
{
    public static string Redact(string value) => SecretRedactor.Redact(value);
}
