using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Ipc.Services;
using GaldeVo.Connect.Ipc.Transport;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace GaldeVo.Connect.Agent;

/// <summary>
/// The local agent: GaldeVoAgentGrpcService over the infrastructure's control plane, on the pipe
/// that NamedPipeEndpointOptions names (default GaldeVo.Connect.Agent, or --PipeName). On Windows
/// that is a named pipe whose server streams NamedPipeAclServerStreamFactory creates; elsewhere a
/// .NET named pipe is the Unix socket that NamedPipeClientStream dials for that name.
/// </summary>
public static class AgentHost
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        var pipeName = (builder.Configuration.Get<NamedPipeEndpointOptions>() ?? new NamedPipeEndpointOptions()).PipeName;
        builder.Services.AddGaldeVoInfrastructure();
        builder.Services.AddGrpc();
        if (OperatingSystem.IsWindows())
        {
            builder.WebHost.UseNamedPipes(pipes => pipes.CreateNamedPipeServerStream =
                context => NamedPipeAclServerStreamFactory.CreateCurrentUserServerStream(context.NamedPipeEndPoint.PipeName));
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenNamedPipe(pipeName, listen => listen.Protocols = HttpProtocols.Http2));
        }
        else
        {
            var socketPath = Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + pipeName);
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenUnixSocket(socketPath, listen => listen.Protocols = HttpProtocols.Http2));
        }

        var app = builder.Build();
        app.MapGrpcService<GaldeVoAgentGrpcService>();
        return app;
    }
}
