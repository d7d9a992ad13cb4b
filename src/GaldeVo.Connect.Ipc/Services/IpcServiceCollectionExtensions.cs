/*
 * Registers the IPC client side with the dependency container: endpoint options fixed to the
 * default pipe name, no TCP listener and current-user access, plus singleton instances of the
 * channel factory and the agent client. Because options Configure delegates run in registration
 * order, a Configure call registered later can still override these values.
 */
using GaldeVo.Connect.Ipc.Clients;
using GaldeVo.Connect.Ipc.Transport;
using Microsoft.Extensions.DependencyInjection;

namespace GaldeVo.Connect.Ipc.Services;

public static class IpcServiceCollectionExtensions
{
    public static IServiceCollection AddGaldeVoIpc(this IServiceCollection services)
    {
        services.AddOptions<NamedPipeEndpointOptions>()
            .Configure(options =>
            {
                options.PipeName = NamedPipeEndpointOptions.DefaultPipeName;
                options.AllowTcpListener = false;
                options.CurrentUserOnly = true;
            });

        // The lambda explicitly picks the IOptions constructor, so the container does not choose
        // between the two public constructors; the options are read once when the singleton is
        // built.
        services.AddSingleton<GrpcNamedPipeChannelFactory>(serviceProvider =>
            new GrpcNamedPipeChannelFactory(serviceProvider.GetRequiredService<Microsoft.Extensions.Options.IOptions<NamedPipeEndpointOptions>>()));

        services.AddSingleton<GaldeVoAgentGrpcClient>();

        return services;
    }
}
