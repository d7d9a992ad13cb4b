/*
 * Fetches a site's shared-account infrastructure status over HTTP and turns it into a readiness
 * result. GetReadinessAsync picks the site's fixed URI and sends a GET. ReadStatusAsync then
 * parses the JSON body into status flags, accepting snake_case or camelCase names at the top level
 * or one object deep. A reported secret exposure throws before
 * SharedAccountInfrastructureStatusPolicy.Create builds the readiness, and a flag that is absent
 * or not boolean-like reads as false.
 */
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class SharedAccountInfrastructureStatusClient : ISharedAccountInfrastructureStatusClient
{
    /// <summary>
    /// The parameterless constructor passes this one static instance, so every default-constructed
    /// client reuses the same HttpClient.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new();

    private readonly HttpClient httpClient;

    public SharedAccountInfrastructureStatusClient()
        : this(SharedHttpClient)
    {
    }

    public SharedAccountInfrastructureStatusClient(HttpClient httpClient)
    {
        this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    public async Task<SharedAccountInfrastructureReadiness> GetReadinessAsync(
        SharedAccountInfrastructureSite site,
        CancellationToken cancellationToken = default)
    {
        var uri = GetStatusUri(site);
        using var response = await httpClient.GetAsync(uri, cancellationToken).ConfigureAwait(false);
        var status = await ReadStatusAsync(response, cancellationToken).ConfigureAwait(false);
        // Checked before the policy runs, so a status reporting exposed secrets never produces a
        // readiness value.
        if (status.SecretValuesExposed)
        {
            throw new InvalidOperationException("The shared-account infrastructure status endpoint reported exposed secret values.");
        }

        return SharedAccountInfrastructureStatusPolicy.Create(site, status);
    }

    public static Uri GetStatusUri(SharedAccountInfrastructureSite site)
    {
        // An undefined enum value, such as an integer cast to the enum, reaches the discard arm
        // and throws.
        return site switch
        {
            SharedAccountInfrastructureSite.GaldeVos =>
                new Uri("https://galdevos.example/api/account/infrastructure.json"),
            SharedAccountInfrastructureSite.DorteRio =>
                new Uri("https://shared-accounts.example/api/account/infrastructure"),
            _ => throw new ArgumentOutOfRangeException(nameof(site), site, "Unknown shared-account infrastructure site.")
        };
    }

    private static async Task<SharedAccountInfrastructureStatus> ReadStatusAsync(
        HttpResponseMessage response,
        CancellationToken cancellationToken)
    {
        // Tested before EnsureSuccessStatusCode so a 404 gets its own message; other non-success
        // codes throw HttpRequestException from the next line.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            throw new InvalidOperationException("The shared-account infrastructure status endpoint was not found.");
        }

        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
        var root = document.RootElement;

        // Each flag is true if any listed spelling reads true, and false only when none does. For
        // example, {"mailgun":{"configured":"True"}} sets MailgunConfigured through the string
        // branch of ReadBoolean.
        return new SharedAccountInfrastructureStatus
        {
            DatabaseConfigured = GetBoolean(root, "database_configured") ||
                GetBoolean(root, "databaseConfigured") ||
                GetBoolean(root, "shared_account_database", "configured") ||
                GetBoolean(root, "sharedAccountDatabase", "configured"),
            RuntimeInitialized = GetBoolean(root, "runtime_initialized") ||
                GetBoolean(root, "runtimeInitialized") ||
                GetBoolean(root, "runtime_account_store", "initialized") ||
                GetBoolean(root, "runtimeAccountStore", "initialized"),
            RuntimeUnavailable = GetBoolean(root, "runtime_unavailable") ||
                GetBoolean(root, "runtimeUnavailable") ||
                GetBoolean(root, "runtime_account_store", "unavailable") ||
                GetBoolean(root, "runtimeAccountStore", "unavailable"),
            MailgunConfigured = GetBoolean(root, "mailgun_configured") ||
                GetBoolean(root, "mailgunConfigured") ||
                GetBoolean(root, "mailgun", "configured"),
            SecretValuesExposed = GetBoolean(root, "secret_values_exposed") ||
                GetBoolean(root, "secretValuesExposed") ||
                GetBoolean(root, "runtime_account_store", "secret_values_exposed") ||
                GetBoolean(root, "runtimeAccountStore", "secret_values_exposed") ||
                GetBoolean(root, "shared_account_database", "connection_string_exposed") ||
                GetBoolean(root, "sharedAccountDatabase", "connectionStringExposed") ||
                GetBoolean(root, "mailgun", "api_key_exposed") ||
                GetBoolean(root, "mailgun", "apiKeyExposed") ||
                GetBoolean(root, "secret_handoff_files", "paths_exposed") ||
                GetBoolean(root, "secretHandoffFiles", "pathsExposed")
        };
    }

    private static bool GetBoolean(JsonElement root, string propertyName)
    {
        // The kind check comes first because TryGetProperty throws on a non-object element, so an
        // array root yields false instead.
        return root.ValueKind == JsonValueKind.Object &&
            root.TryGetProperty(propertyName, out var value) &&
            ReadBoolean(value);
    }

    private static bool GetBoolean(JsonElement root, string objectPropertyName, string propertyName)
    {
        // A nested name whose value is not an object, such as "mailgun": true, yields false rather
        // than throwing.
        return root.ValueKind == JsonValueKind.Object &&
            root.TryGetProperty(objectPropertyName, out var child) &&
            child.ValueKind == JsonValueKind.Object &&
            child.TryGetProperty(propertyName, out var value) &&
            ReadBoolean(value);
    }

    private static bool ReadBoolean(JsonElement value)
    {
        // A number counts only if it fits an Int32 and is nonzero: 1 is true, while 0, 2.5 and
        // values beyond Int32 are false. A string must parse as "true" in any letter case, so "1"
        // or "yes" is false. Null, objects and arrays are false.
        return value.ValueKind switch
        {
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            JsonValueKind.Number => value.TryGetInt32(out var numeric) && numeric != 0,
            JsonValueKind.String => bool.TryParse(value.GetString(), out var parsed) && parsed,
            _ => false
        };
    }
}
