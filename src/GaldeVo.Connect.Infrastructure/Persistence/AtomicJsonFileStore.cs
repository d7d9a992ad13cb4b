using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace GaldeVo.Connect.Infrastructure.Persistence;

/// <summary>
/// Reads and writes one JSON document per file through the source-generated metadata it is given.
/// A write goes to a temporary file first and then replaces the target, so readers never see a
/// half-written document.
/// </summary>
public sealed class AtomicJsonFileStore<T>
{
    private readonly IFileSystem fileSystem;
    private readonly JsonTypeInfo<T> typeInfo;
    private readonly Func<T> createDefault;

    public AtomicJsonFileStore(IFileSystem fileSystem, JsonTypeInfo<T> typeInfo, Func<T> createDefault)
    {
        this.fileSystem = fileSystem;
        this.typeInfo = typeInfo;
        this.createDefault = createDefault;
    }

    /// <summary>
    /// A missing file, or one holding JSON null, reads as a fresh default value.
    /// </summary>
    public async Task<T> ReadAsync(string path, CancellationToken cancellationToken = default)
    {
        if (!fileSystem.FileExists(path))
        {
            return createDefault();
        }

        await using var stream = fileSystem.OpenRead(path);
        return await JsonSerializer.DeserializeAsync(stream, typeInfo, cancellationToken).ConfigureAwait(false) ?? createDefault();
    }

    public async Task WriteAsync(string path, T value, CancellationToken cancellationToken = default)
    {
        var temporaryPath = $"{path}.{Guid.NewGuid():N}.tmp";
        await using (var stream = fileSystem.OpenCreate(temporaryPath))
        {
            await JsonSerializer.SerializeAsync(stream, value, typeInfo, cancellationToken).ConfigureAwait(false);
        }

        await fileSystem.AtomicReplaceAsync(temporaryPath, path, cancellationToken).ConfigureAwait(false);
    }
}
