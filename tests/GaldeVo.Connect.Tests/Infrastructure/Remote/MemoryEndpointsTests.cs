using System.Text.Json;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Serialization;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Stubs.MemoryEndpoints;

namespace GaldeVo.Connect.Tests.Infrastructure.Remote;

public sealed class MemoryEndpointsTests
{
    private const string WorkspaceId = "ws-demo";
    private const string WorkspaceKey = "wk-test-0123456789";

    private static readonly AppSettings ReadySettings = new()
    {
        MemoryEndpointsMemoryEnabled = true,
        MemoryEndpointsPublicSafeSaveEnabled = true,
        MemoryEndpointsHostedSearchEnabled = true,
        MemoryEndpointsWorkspaceId = WorkspaceId,
        MemoryEndpointsAuthConfiguredExternally = true
    };

    [Fact]
    public async Task ConnectionTestSubmitsAndFindsItsMemoryButRefusesABaseUrlOffTheAllowedHost()
    {
        await using var stub = MemoryEndpointsServer.Start("http://127.0.0.1:0", WorkspaceId, WorkspaceKey);
        using var services = new RemoteServices();
        services.InstallPlugin("memoryendpoints.com", "shared-agent-memory", "public-safe-memory-save", "hosted-memory-search");
        var connectionTest = new MemoryEndpointsConnectionTestService(
            services.Plugins,
            new MemoryEndpointsConnectorClient(RemoteServices.ClientFor(stub)),
            new KeyProvider());

        var result = await connectionTest.TestConnectionAsync(ReadySettings, services.AppData.Clock.UtcNow());
        var refused = await connectionTest.TestConnectionAsync(ReadySettings with { MemoryEndpointsBaseUrl = stub.Urls.First() }, services.AppData.Clock.UtcNow());

        Assert.True(result.Succeeded, result.StatusMessage);
        Assert.True(result.ReceiptIdPresent);
        Assert.Equal(1, result.SearchItemCount);
        Assert.False(refused.Succeeded);
        Assert.Equal(["Connector failure type: ArgumentException."], refused.Findings);
    }

    [Fact]
    public async Task AZeroHitSearchAndABrokerReplyWithoutItsListsReadAsEmpty()
    {
        await using var stub = MemoryEndpointsServer.Start("http://127.0.0.1:0", WorkspaceId, WorkspaceKey);
        var auth = new MemoryEndpointsConnectorAuth { WorkspaceId = WorkspaceId, WorkspaceKey = WorkspaceKey };

        var search = await new MemoryEndpointsConnectorClient(RemoteServices.ClientFor(stub)).SearchAsync(auth, new MemoryEndpointsSearchRequest { Query = "nothing stored" });
        var workItems = JsonSerializer.Deserialize("""{"ok":true,"instructions":[]}""", GaldeVoJsonContext.Default.DorteRioWorkItemsEnvelope)!;

        Assert.Equal(0, search.Count);
        Assert.Empty(search.EffectiveItems);
        Assert.Empty(workItems.ApprovalRequests);
    }

    [Fact]
    public async Task WithoutWindowsCredentialManagerNoKeyIsStoredAndTheTestWaitsForOne()
    {
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        using var services = new RemoteServices();
        services.InstallPlugin("memoryendpoints.com", "shared-agent-memory");
        var store = new WindowsCredentialManagerMemoryEndpointsConnectorSecretStore();

        var stored = await store.StoreWorkspaceKeyAsync(WorkspaceKey);
        var result = await new MemoryEndpointsConnectionTestService(services.Plugins, new MemoryEndpointsConnectorClient(), store)
            .TestConnectionAsync(ReadySettings, services.AppData.Clock.UtcNow());

        Assert.False(stored.Succeeded);
        Assert.False(stored.SecretAvailable);
        Assert.False(result.Attempted);
        Assert.Equal("MemoryEndpoints test is waiting for a secure workspace key provider.", result.StatusMessage);
    }

    /// <summary>
    /// The owner's key as the Credential Manager would hand it back.
    /// </summary>
    private sealed class KeyProvider : IMemoryEndpointsConnectorSecretProvider
    {
        public Task<MemoryEndpointsConnectorSecretStatus> GetStatusAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult(new MemoryEndpointsConnectorSecretStatus { IsAvailable = true });

        public Task<string?> TryGetWorkspaceKeyAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<string?>(WorkspaceKey);
    }
}
