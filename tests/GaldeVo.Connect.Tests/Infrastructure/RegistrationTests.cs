using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Ipc.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GaldeVo.Connect.Tests.Infrastructure;

public sealed class RegistrationTests
{
    [Fact]
    public async Task EveryRegisteredServiceResolves()
    {
        using var appData = new TempAppData();
        var services = new ServiceCollection();
        services.AddGaldeVoInfrastructure();
        services.AddGaldeVoIpc();
        services.AddSingleton<IAppDataPathProvider>(appData.PathProvider);
        await using var provider = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });

        foreach (var descriptor in services.Where(descriptor => !descriptor.ServiceType.IsGenericTypeDefinition))
        {
            Assert.NotNull(provider.GetRequiredService(descriptor.ServiceType));
        }
    }
}
