using GaldeVo.Connect.Agent;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Ipc.Clients;
using GaldeVo.Connect.Ipc.Services;
using GaldeVo.Connect.Ipc.Transport;
using GaldeVo.Connect.Tests.Core;
using GaldeVo.Connect.Tests.Infrastructure;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace GaldeVo.Connect.Tests.Ipc;

/// <summary>
/// The App's agent client (as AddGaldeVoIpc composes it, on a pipe of the test's own name) against
/// the agent host started in-process, its app data in a temp folder.
/// </summary>
public sealed class AgentLinkTests : IAsyncLifetime
{
    private readonly TempFolder dataHome = new();
    /// <summary>
    /// A unique pipe name per test instance keeps parallel tests from reaching another test's
    /// agent.
    /// </summary>
    private readonly string pipeName = "GaldeVo.Connect.Agent.Test." + Guid.NewGuid().ToString("N");
    private WebApplication agent = null!;

    public async Task InitializeAsync()
    {
        agent = AgentHost.Build(["--PipeName=" + pipeName]);
        // The path provider takes its root when it is created. Creating it here, under the temp
        // data home and before the agent starts, keeps the agent's app data in the temp folder.
        TempAppData.UnderDataHome(dataHome.Path, agent.Services.GetRequiredService<IAppDataPathProvider>);
        await agent.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await agent.DisposeAsync();
        dataHome.Dispose();
    }

    /// <summary>
    /// A fresh client, composed as AddGaldeVoIpc composes it, is pointed at the given pipe.
    /// </summary>
    private static GaldeVoAgentGrpcClient Client(string pipeName) => new ServiceCollection()
        .AddGaldeVoIpc()
        .Configure<NamedPipeEndpointOptions>(options => options.PipeName = pipeName)
        .BuildServiceProvider()
        .GetRequiredService<GaldeVoAgentGrpcClient>();

    private Task<LocalPermissionRequest> CreateRequestAsync() =>
        agent.Services.GetRequiredService<IPermissionManifestService>().CreateFolderReadRequestAsync("/home/owner/Documents", "Test Agent");

    [Fact]
    public async Task AgentStatusIsTheControlPlanesSafeDefault()
    {
        var status = await Client(pipeName).GetAgentStatusAsync();

        // The expected default is built with the same observed time, so the timestamp is the only
        // part not fixed by the default.
        Assert.Equal(AgentStatus.CreateSafeDefault(status.ObservedUtc), status);
        Assert.True(DateTimeOffset.UtcNow - status.ObservedUtc < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public async Task PendingPermissionRequestsAreListed()
    {
        var request = await CreateRequestAsync();

        var listed = Assert.Single(await Client(pipeName).ListPermissionRequestsAsync(pendingOnly: true));

        Assert.Equal(request.RequestId, listed.RequestId);
        Assert.Equal(PermissionRequestStatus.Pending, listed.Status);
        Assert.Equal("/home/owner/Documents", Assert.IsType<FolderReadScope>(listed.Scope).FolderPath);
    }

    [Fact]
    public async Task ApprovedDecisionLeavesAnActiveGrant()
    {
        var client = Client(pipeName);
        var request = await CreateRequestAsync();

        var decision = await client.SubmitPermissionDecisionAsync(request.RequestId, ApprovalDecision.Approved, "owner");

        Assert.Equal(ApprovalDecision.Approved, decision.Decision);
        var grant = Assert.Single(await client.ListApprovedGrantsAsync());
        Assert.Equal(request.RequestId, grant.RequestId);
        Assert.True(grant.IsActive);
        // Once approved, the request no longer counts as pending.
        Assert.Empty(await client.ListPermissionRequestsAsync(pendingOnly: true));
    }

    [Fact]
    public async Task RevokedGrantIsNoLongerListed()
    {
        var client = Client(pipeName);
        var request = await CreateRequestAsync();
        await client.SubmitPermissionDecisionAsync(request.RequestId, ApprovalDecision.Approved, "owner");

        var revocation = await client.RevokePermissionAsync(Assert.Single(await client.ListApprovedGrantsAsync()).GrantId, "owner");

        Assert.Equal(request.RequestId, revocation.RequestId);
        Assert.Empty(await client.ListApprovedGrantsAsync());
    }

    [Fact]
    public async Task AuditEventsAreFilteredByTypeAndTime()
    {
        var client = Client(pipeName);
        // The start is set one second early so that events created just after it fall inside the
        // time window.
        var started = DateTimeOffset.UtcNow.AddSeconds(-1);
        var request = await CreateRequestAsync();
        await client.SubmitPermissionDecisionAsync(request.RequestId, ApprovalDecision.Denied, "owner");

        var decided = Assert.Single(await client.ListAuditEventsAsync(AuditEventType.PermissionDecision, fromUtc: started));

        Assert.Equal(request.RequestId, decided.RequestId);
        Assert.Equal(ApprovalDecision.Denied, decided.Decision);
        // Without a type filter, both events since the start are returned. An upper bound of the
        // start time excludes the decision.
        Assert.Equal(2, (await client.ListAuditEventsAsync(fromUtc: started)).Count);
        Assert.Empty(await client.ListAuditEventsAsync(AuditEventType.PermissionDecision, toUtc: started));
    }

    [Fact]
    public async Task FeatureFlagsAreListedAllOff()
    {
        var flags = await Client(pipeName).GetFeatureFlagsAsync();

        // Both sides are ordered, so the order in which flags are listed does not matter.
        Assert.Equal(AppFeatureFlagKeys.SafetySensitiveKeys().Order(), flags.Select(flag => flag.FeatureKey).Order());
        Assert.All(flags, flag => Assert.False(flag.IsEnabled));
    }

    [Fact]
    public async Task ClientWaitsForAnAgentUntilItsCallIsCancelled()
    {
        // No agent listens on the ".none" pipe. The client keeps waiting instead of failing, so
        // the call can only end through this one-second cancellation.
        using var cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(1));

        var error = await Assert.ThrowsAsync<RpcException>(() => Client(pipeName + ".none").GetAgentStatusAsync(cancellation.Token));

        Assert.Equal(StatusCode.Cancelled, error.StatusCode);
    }
}
