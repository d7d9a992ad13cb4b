/*
 * Builds gRPC client channels that reach the agent over a named pipe instead of a TCP socket, and
 * reports the transport settings as a policy record. The options are captured when the factory is
 * constructed, so later option changes do not affect it.
 */
using System.IO.Pipes;
using Grpc.Net.Client;
using Microsoft.Extensions.Options;

namespace GaldeVo.Connect.Ipc.Transport;

public sealed class GrpcNamedPipeChannelFactory
{
    private readonly NamedPipeEndpointOptions options;

    public GrpcNamedPipeChannelFactory(NamedPipeEndpointOptions options)
    {
        this.options = options;
    }

    public GrpcNamedPipeChannelFactory(IOptions<NamedPipeEndpointOptions> options)
        : this(options.Value)
    {
    }

    public GrpcChannel CreateChannel()
    {
        // The check runs before any handler is built, so a configuration with AllowTcpListener set
        // never yields a channel.
        if (options.AllowTcpListener)
        {
            throw new InvalidOperationException("TCP listeners are not allowed by the Phase 2.1 IPC scaffold.");
        }

        var handler = new SocketsHttpHandler
        {
            ConnectCallback = async (_, cancellationToken) =>
            {
                var stream = new NamedPipeClientStream(".", options.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                await stream.ConnectAsync(cancellationToken).ConfigureAwait(false);
                return stream;
            }
        };

        // The host name in this address is used only as the HTTP authority; no DNS lookup or TCP
        // connect occurs because ConnectCallback supplies the stream.
        return GrpcChannel.ForAddress("http://galdevo.connect.namedpipe", new GrpcChannelOptions
        {
            HttpHandler = handler
        });
    }

    public NamedPipeTransportPolicy GetPolicy()
    {
        // BindsTcpPort is always false here; TransportKind and AccessPolicy are not set and keep
        // their record defaults.
        return new NamedPipeTransportPolicy
        {
            PipeName = options.PipeName,
            AllowTcpListener = options.AllowTcpListener,
            CurrentUserOnly = options.CurrentUserOnly,
            BindsTcpPort = false
        };
    }
}
