using System.Net.Http.Json;
using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Security;
using GaldeVo.Connect.Infrastructure.Serialization;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Infrastructure.Settings;
using Microsoft.AspNetCore.Builder;

namespace GaldeVo.Connect.Tests.Infrastructure.Remote;

/// <summary>
/// The remote-facing services composed as the infrastructure registration composes them, with the
/// app data in a temp folder. The remote clients get an HttpClient whose handler sends their
/// https://host requests to a stand-in on 127.0.0.1 (keeping the Host header), so each client's
/// own host rule still applies. The desktop automation platform, a Windows OS service, is a fake.
/// </summary>
internal sealed class RemoteServices : IDisposable
{
    public const string BrokerHost = "connect-broker.example";

    public RemoteServices(HttpClient? dorteRioHttp = null)
    {
        var paths = AppData.PathProvider;
        Settings = new JsonSettingsStore(paths, AppData.FileSystem);
        Permissions = new PermissionManifestService(new JsonPermissionManifestStore(paths, AppData.FileSystem), Settings, AppData.AuditLog, AppData.Clock);
        Inbox = new JsonFileAgentInboxService(paths.GetFilePath("agent-inbox.json"), Catalog);
        Rooms = new RequestRoomService(new JsonRequestRoomStore(paths, AppData.FileSystem), Inbox, Catalog, AppData.AuditLog);
        ShareCards = new ShareCardService(Rooms, Inbox, paths, AppData.FileSystem, AppData.AuditLog);
        Plugins = new EndpointPluginCatalogService(paths, AppData.FileSystem);
        DorteRioClient = new DorteRioConnectClient(dorteRioHttp ?? new HttpClient());
        var execution = new DorteRioInstructionExecutionService(
            new LocalModelDorteRioInstructionPlanner(),
            new DorteRioDesktopActionService(Platform, new ProcessDesktopObservationProvider(), new NoOpExternalBrowserLauncher()),
            new DorteRioActionAuthorizationService(Permissions, Platform),
            AppData.AuditLog);
        Sessions = new DorteRioActiveSessionService(DorteRioClient, Rooms, AppData.AuditLog, new DefaultRedactionService(), execution, Plugins, Settings);
    }

    public TempAppData AppData { get; } = new();
    public AgentInboxScenarioCatalog Catalog { get; } = new();
    public FakeDesktopPlatform Platform { get; } = new();
    public JsonSettingsStore Settings { get; }
    public PermissionManifestService Permissions { get; }
    public JsonFileAgentInboxService Inbox { get; }
    public RequestRoomService Rooms { get; }
    public ShareCardService ShareCards { get; }
    public EndpointPluginCatalogService Plugins { get; }
    public DorteRioConnectClient DorteRioClient { get; }
    public DorteRioActiveSessionService Sessions { get; }

    /// <summary>
    /// An HttpClient whose requests to any https host go to the stand-in.
    /// </summary>
    public static HttpClient ClientFor(WebApplication stub) => new(new LoopbackHandler(new Uri(stub.Urls.First())));

    /// <summary>
    /// The owner's separate plugin install, as the plugin catalog reads it.
    /// </summary>
    public void InstallPlugin(string pluginId, params string[] capabilities)
    {
        var manifest = new EndpointPluginInstallManifest
        {
            PluginId = pluginId,
            DisplayName = pluginId,
            Domain = pluginId,
            InstallKind = "separate-install",
            Version = "1.0.0",
            InstalledUtc = AppData.Clock.UtcNow(),
            Enabled = true,
            UserApproved = true,
            Capabilities = capabilities
        };
        var path = Path.Combine(AppData.PathProvider.GetRootDirectory(), "Plugins", pluginId + ".plugin.json");
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(manifest, GaldeVoJsonContext.Default.EndpointPluginInstallManifest));
    }

    /// <summary>
    /// The website user starts a connect session on the stand-in; the app parses the activation
    /// link, files the inbox request and claims the session with receiving turned on.
    /// </summary>
    public async Task<(AgentInboxRequest Request, string SessionId)> ConnectDorteRioSessionAsync(HttpClient broker)
    {
        InstallPlugin("dorterio.com", "plugin-gated-remote-control", "authenticated-remote-instructions");
        var settings = new AppSettings { DorteRioReceivingEnabled = true };
        await Settings.SaveAsync(settings);
        var created = await PostAsync(broker, "/api/connect/sessions", new { });
        var activation = new ProtocolActivationParser(Catalog).Parse(created.GetProperty("activation_uri").GetString());
        Assert.True(activation.IsAccepted, activation.RejectionReason);
        var request = await Inbox.CreateFromScenarioAsync(activation.Request!.ScenarioKey, "DorteRio.com", AgentInboxRequestSource.ProtocolActivation, AppData.Clock.UtcNow());
        await Sessions.StartSessionAsync(activation.Request.DorteRioHandoff!, request, settings, AppData.Clock.UtcNow());
        return (request, activation.Request.DorteRioHandoff!.RequestId);
    }

    public static async Task<JsonElement> PostAsync(HttpClient client, string path, object body)
    {
        using var response = await client.PostAsJsonAsync($"https://{BrokerHost}{path}", body);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    public static Task<JsonElement> GetAsync(HttpClient client, string path) =>
        client.GetFromJsonAsync<JsonElement>($"https://{BrokerHost}{path}");

    public Task<IReadOnlyList<AuditEvent>> AuditAsync(AuditEventType type) => AppData.AuditLog.ListAsync(type);

    public void Dispose() => AppData.Dispose();

    private sealed class LoopbackHandler(Uri stub) : DelegatingHandler(new SocketsHttpHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var original = request.RequestUri!;
            request.Headers.Host = original.Host;
            request.RequestUri = new UriBuilder(original) { Scheme = stub.Scheme, Host = stub.Host, Port = stub.Port }.Uri;
            return base.SendAsync(request, cancellationToken);
        }
    }
}

/// <summary>
/// Stands in for the Windows desktop automation platform: it records what it was asked to do and
/// resolves every window and point to notepad.exe.
/// </summary>
internal sealed class FakeDesktopPlatform : ILocalDesktopAutomationPlatform
{
    public List<string> Launched { get; } = [];

    public bool TryLaunchApplication(string applicationId)
    {
        Launched.Add(applicationId);
        return true;
    }

    public bool TryFocusWindow(string titleFragment) => true;
    public bool TryTypeText(string text) => true;
    public bool TrySendHotkey(string hotkey) => true;
    public bool TryMovePointer(int x, int y) => true;
    public bool TryClickPointer(int x, int y, int clickCount) => true;

    public bool TryGetForegroundApplicationId(out string applicationId) => Resolve(out applicationId);
    public bool TryResolveWindowApplicationId(string titleFragment, out string applicationId) => Resolve(out applicationId);
    public bool TryResolvePointApplicationId(int x, int y, out string applicationId) => Resolve(out applicationId);

    private static bool Resolve(out string applicationId)
    {
        applicationId = "notepad.exe";
        return true;
    }
}
