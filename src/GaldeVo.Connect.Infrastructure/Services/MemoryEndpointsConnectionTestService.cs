/*
 * Runs a staged connection check against a hosted memory route and reports the outcome as one
 * result object. It stops early, with no connector call, when the plugin is not installed, when
 * the settings readiness list is not empty, or when the secret provider has no usable workspace
 * key; each of these returns a not-attempted result built by Blocked. Otherwise it submits one
 * memory event, then searches with the same scope, memory type and tag. It judges both responses
 * on persistence, search shape, redaction and raw credential or payload exposure. Connector
 * exceptions other than cancellation become a failed, attempted result instead of propagating.
 */
using System.Globalization;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

public sealed class MemoryEndpointsConnectionTestService : IMemoryEndpointsConnectionTestService
{
    private readonly IEndpointPluginCatalogService pluginCatalogService;
    private readonly IMemoryEndpointsConnectorClient connectorClient;
    private readonly IMemoryEndpointsConnectorSecretProvider secretProvider;

    /// <summary>
    /// Null dependencies are rejected here, so the test method can call all three without null
    /// checks.
    /// </summary>
    public MemoryEndpointsConnectionTestService(
        IEndpointPluginCatalogService pluginCatalogService,
        IMemoryEndpointsConnectorClient connectorClient,
        IMemoryEndpointsConnectorSecretProvider secretProvider)
    {
        this.pluginCatalogService = pluginCatalogService ?? throw new ArgumentNullException(nameof(pluginCatalogService));
        this.connectorClient = connectorClient ?? throw new ArgumentNullException(nameof(connectorClient));
        this.secretProvider = secretProvider ?? throw new ArgumentNullException(nameof(secretProvider));
    }

    /// <summary>
    /// The generatedUtc value is used only to build the event's source reference, and the token is
    /// passed to every awaited call; a null settings argument throws before any call is made.
    /// </summary>
    public async Task<MemoryEndpointsConnectionTestResult> TestConnectionAsync(
        AppSettings settings,
        DateTimeOffset generatedUtc,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);

        var pluginInstalled = await pluginCatalogService
            .IsMemoryEndpointsPluginInstalledAsync(cancellationToken)
            .ConfigureAwait(false);

        // SettingsEnabled is reported as false here without reading the settings flags, because
        // readiness is not evaluated until the plugin check passes.
        if (!pluginInstalled)
        {
            return Blocked(
                pluginInstalled: false,
                settingsEnabled: false,
                authConfiguredExternally: settings.MemoryEndpointsAuthConfiguredExternally,
                secretAvailable: false,
                statusMessage: "MemoryEndpoints.com plugin is not installed, so Settings did not test the hosted memory route.",
                findings: new[]
                {
                    "Install the accepted MemoryEndpoints.com plugin manifest, then refresh plugins."
                });
        }

        // Every missing setting is collected in one pass, so the user sees all gaps at once
        // instead of one per attempt.
        var settingsFindings = BuildSettingsReadinessFindings(settings);
        if (settingsFindings.Count > 0)
        {
            return Blocked(
                pluginInstalled: true,
                settingsEnabled: false,
                authConfiguredExternally: settings.MemoryEndpointsAuthConfiguredExternally,
                secretAvailable: false,
                statusMessage: "MemoryEndpoints test is waiting for plugin settings to be ready.",
                findings: settingsFindings);
        }

        // Both the status and the key are fetched, and both must pass: an available status with a
        // blank key, or a key with an unavailable status, still blocks the test.
        var secretStatus = await secretProvider.GetStatusAsync(cancellationToken).ConfigureAwait(false);
        var workspaceKey = await secretProvider.TryGetWorkspaceKeyAsync(cancellationToken).ConfigureAwait(false);
        if (!secretStatus.IsAvailable || string.IsNullOrWhiteSpace(workspaceKey))
        {
            return Blocked(
                pluginInstalled: true,
                settingsEnabled: true,
                authConfiguredExternally: settings.MemoryEndpointsAuthConfiguredExternally,
                secretAvailable: false,
                statusMessage: "MemoryEndpoints test is waiting for a secure workspace key provider.",
                findings: new[] { secretStatus.StatusMessage });
        }

        // By this point the key is known to be non-blank, so the empty-string fallback only
        // satisfies the nullable type.
        var auth = new MemoryEndpointsConnectorAuth
        {
            BaseUrl = settings.MemoryEndpointsBaseUrl,
            WorkspaceId = settings.MemoryEndpointsWorkspaceId,
            AgentId = settings.MemoryEndpointsAgentId,
            WorkspaceKey = workspaceKey ?? string.Empty
        };
        // The stamp is converted to UTC first so the caller's offset does not shift it, and
        // formatted with invariant culture so digits and separators stay fixed; it has second
        // resolution, so two tests in the same second share a reference.
        var sourceRef = string.Create(CultureInfo.InvariantCulture, $"settings-connection-test/{generatedUtc.UtcDateTime:yyyyMMddTHHmmssZ}");

        try
        {
            // Submit runs before search, and the search filters on the same scope, scope ID,
            // "evidence" type and "settings-test" tag that the event carries; if submit throws,
            // search is never called and the catch below builds the result.
            var submit = await connectorClient
                .SubmitMemoryEventAsync(
                    auth,
                    new MemoryEndpointsMemoryEventSubmitRequest
                    {
                        Scope = "project",
                        ScopeId = settings.MemoryEndpointsWorkspaceId,
                        Title = "GaldeVo Connect Settings connection test",
                        MemoryType = "evidence",
                        Subject = "MemoryEndpoints optional connector",
                        Summary = "GaldeVo Connect Settings ran a public-safe MemoryEndpoints plugin connection test.",
                        Tags = new[] { "galdevo", "memoryendpoints", "settings-test" },
                        Source = "galdevo-connect-settings",
                        SourceRef = sourceRef,
                        Confidence = 1.0
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            var search = await connectorClient
                .SearchAsync(
                    auth,
                    new MemoryEndpointsSearchRequest
                    {
                        Query = "GaldeVo Connect Settings connection test",
                        Scope = "project",
                        ScopeId = settings.MemoryEndpointsWorkspaceId,
                        MemoryType = "evidence",
                        Tag = "settings-test",
                        ActorAgentId = settings.MemoryEndpointsAgentId
                    },
                    cancellationToken)
                .ConfigureAwait(false);

            // Whether a receipt ID came back is reported in the message and result but does not
            // affect success.
            var receiptPresent = !string.IsNullOrWhiteSpace(submit.EffectiveMemoryEventId);
            // The server's explicit count wins; only when it is null is the returned item list
            // counted, so a null Count with three items yields 3.
            var searchCount = search.Count ?? search.EffectiveItems.Count;
            // Comparisons with != false and != true treat null as acceptable, so only an explicit
            // false redaction flag or an explicit true nested exposure flag fails the submit; a
            // missing Submission passes.
            var submitAccepted = submit.EffectivePersisted
                && !submit.RawCredentialExposed
                && !submit.RawPayloadExposed
                && submit.Submission?.RawPayloadExposed != true
                && submit.ValuesRedacted != false;
            // Search acceptance follows the same rule: shape must be accepted, both exposure flags
            // false, and redaction not explicitly false.
            var searchAccepted = search.HasAcceptedSearchShape
                && !search.RawCredentialExposed
                && !search.RawPayloadExposed
                && search.ValuesRedacted != false;
            var acceptanceSucceeded = submitAccepted
                && searchAccepted;
            var statusMessage = acceptanceSucceeded
                ? $"MemoryEndpoints test succeeded: public-safe memory submit persisted and hosted search responded. Receipt present: {(receiptPresent ? "yes" : "no")}; results: {searchCount}."
                : "MemoryEndpoints test reached the hosted route, but the response did not meet the public-safe acceptance contract.";

            // The reported ValuesRedacted also checks the nested Event flag, which submitAccepted
            // does not, so a succeeded result can still report ValuesRedacted as false.
            return new MemoryEndpointsConnectionTestResult
            {
                Attempted = true,
                Succeeded = acceptanceSucceeded,
                PluginInstalled = true,
                SettingsEnabled = true,
                AuthConfiguredExternally = settings.MemoryEndpointsAuthConfiguredExternally,
                SecretAvailable = true,
                SubmitAccepted = submitAccepted,
                SearchAccepted = searchAccepted,
                ReceiptIdPresent = receiptPresent,
                SearchItemCount = searchCount,
                StatusMessage = statusMessage,
                Findings = acceptanceSucceeded
                    ? Array.Empty<string>()
                    : new[]
                    {
                        "Hosted route must confirm persistence, accepted search shape, and no raw credential or raw payload exposure."
                    },
                ValuesRedacted = submit.ValuesRedacted != false
                    && search.ValuesRedacted != false
                    && submit.Event?.ValuesRedacted != false
                    && submit.Submission?.ValuesRedacted != false,
                RawCredentialExposed = submit.RawCredentialExposed || search.RawCredentialExposed,
                RawPayloadExposed = submit.RawPayloadExposed || (submit.Submission?.RawPayloadExposed ?? false) || search.RawPayloadExposed
            };
        }
#pragma warning disable CA1031
        catch (Exception exception) when (exception is not OperationCanceledException)
#pragma warning restore CA1031
        {
            // The filter above lets cancellation reach the caller while any other connector
            // exception lands here; only the exception's type name goes into findings, not its
            // message, and the count and receipt fields keep their defaults.
            return new MemoryEndpointsConnectionTestResult
            {
                Attempted = true,
                Succeeded = false,
                PluginInstalled = true,
                SettingsEnabled = true,
                AuthConfiguredExternally = settings.MemoryEndpointsAuthConfiguredExternally,
                SecretAvailable = true,
                StatusMessage = "MemoryEndpoints test failed during the hosted connector check.",
                Findings = new[] { $"Connector failure type: {exception.GetType().Name}." },
                ValuesRedacted = true
            };
        }
    }

    /// <summary>
    /// Checks seven conditions in a fixed order and adds one user-facing step per failure; an empty
    /// list means the settings are ready, and whitespace-only strings count as missing.
    /// </summary>
    private static IReadOnlyList<string> BuildSettingsReadinessFindings(AppSettings settings)
    {
        var findings = new List<string>();
        if (!settings.MemoryEndpointsMemoryEnabled)
        {
            findings.Add("Turn on MemoryEndpoints shared memory.");
        }

        if (!settings.MemoryEndpointsPublicSafeSaveEnabled)
        {
            findings.Add("Turn on public-safe memory save.");
        }

        if (!settings.MemoryEndpointsHostedSearchEnabled)
        {
            findings.Add("Turn on hosted memory search.");
        }

        if (string.IsNullOrWhiteSpace(settings.MemoryEndpointsBaseUrl))
        {
            findings.Add("Set the MemoryEndpoints base URL.");
        }

        if (string.IsNullOrWhiteSpace(settings.MemoryEndpointsWorkspaceId))
        {
            findings.Add("Set the MemoryEndpoints workspace ID.");
        }

        if (string.IsNullOrWhiteSpace(settings.MemoryEndpointsAgentId))
        {
            findings.Add("Set the GaldeVo agent ID.");
        }

        if (!settings.MemoryEndpointsAuthConfiguredExternally)
        {
            // This reads only the settings flag; the secret provider is checked separately
            // afterwards, and both must pass before the connector is called.
            findings.Add("Store the workspace key securely for the current Windows user.");
        }

        return findings;
    }

    /// <summary>
    /// Builds the result for every early exit: Attempted and Succeeded are false, submit and search
    /// fields keep their defaults, and ValuesRedacted is true because no connector response is
    /// included.
    /// </summary>
    private static MemoryEndpointsConnectionTestResult Blocked(
        bool pluginInstalled,
        bool settingsEnabled,
        bool authConfiguredExternally,
        bool secretAvailable,
        string statusMessage,
        IReadOnlyList<string> findings)
    {
        return new MemoryEndpointsConnectionTestResult
        {
            Attempted = false,
            Succeeded = false,
            PluginInstalled = pluginInstalled,
            SettingsEnabled = settingsEnabled,
            AuthConfiguredExternally = authConfiguredExternally,
            SecretAvailable = secretAvailable,
            StatusMessage = statusMessage,
            Findings = findings,
            ValuesRedacted = true
        };
    }
}
