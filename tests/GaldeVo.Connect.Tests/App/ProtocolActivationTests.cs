using GaldeVo.Connect.App.Services;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Stubs.DorteRio;
using GaldeVo.Connect.Tests.Infrastructure.Remote;
using Microsoft.Extensions.DependencyInjection;

namespace GaldeVo.Connect.Tests.App;

/// <summary>
/// A galdevo link opening the app, handled as App.xaml.cs does through the App composition's
/// ProtocolActivationService, with the DorteRio client sent to the stand-in broker.
/// </summary>
public sealed class ProtocolActivationTests
{
    [Fact]
    public async Task OpeningADorteRioLinkTwiceRefusesTheSecondClaimAndLeavesNoPendingRequestBehind()
    {
        // Port 0 lets the OS pick a free port for the broker.
        await using var stub = DorteRioServer.Start("http://127.0.0.1:0");
        using var broker = RemoteServices.ClientFor(stub);
        await using var app = new AppComposition(services => services.AddSingleton<IDorteRioConnectClient>(new DorteRioConnectClient(broker)));
        // The broker creates a session and returns the link that would open the app.
        var link = (await RemoteServices.PostAsync(broker, "/api/connect/sessions", new { })).GetProperty("activation_uri").GetString()!;

        var first = await app.Get<ProtocolActivationService>().HandleAsync(link);
        // The same link handled twice; the broker refuses the second claim.
        var second = await app.Get<ProtocolActivationService>().HandleAsync(link);

        Assert.Null(second.Request);
        // Only the first claim's request is left pending.
        Assert.Equal(first.Request!.RequestId, Assert.Single(await app.Get<IAgentInboxService>().ListPendingAsync()).RequestId);
        var refusal = Assert.Single(await app.Get<IAuditLog>().ListAsync(AuditEventType.PreviewProtocolActivationRejected));
        // The refusal audit records the broker's HTTP 409.
        Assert.Contains("409", refusal.ScopeSummary);
    }
}
