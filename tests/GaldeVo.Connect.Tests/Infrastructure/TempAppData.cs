using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using GaldeVo.Connect.Infrastructure.Services;
using GaldeVo.Connect.Tests.Core;

namespace GaldeVo.Connect.Tests.Infrastructure;

/// <summary>
/// A temp folder standing in for the user's local application data. The path provider is created
/// while XDG_DATA_HOME points at it (LocalApplicationData follows that variable on Linux) and keeps
/// that root; the audit log is placed as the infrastructure registration places it.
/// </summary>
internal sealed class TempAppData : IDisposable
{
    private static readonly object EnvironmentGate = new();
    private readonly TempFolder folder = new();

    public TempAppData()
    {
        PathProvider = UnderDataHome(folder.Path, () => new LocalAppDataPathProvider());
        if (!PathProvider.GetRootDirectory().StartsWith(folder.Path, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("The app data root did not follow XDG_DATA_HOME: " + PathProvider.GetRootDirectory());
        }

        AuditLog = new JsonFileAuditLog(PathProvider.GetFilePath("audit-log.json"));
    }

    public LocalAppDataPathProvider PathProvider { get; }

    public PhysicalFileSystem FileSystem { get; } = new();

    public SystemUtcClock Clock { get; } = new();

    public IAuditLog AuditLog { get; }

    public void Dispose() => folder.Dispose();

    /// <summary>Runs create while XDG_DATA_HOME points at dataHome, one caller at a time.</summary>
    internal static T UnderDataHome<T>(string dataHome, Func<T> create)
    {
        lock (EnvironmentGate)
        {
            var previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            try
            {
                return create();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", previous);
            }
        }
    }
}
