using System.Collections.ObjectModel;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Read-only view over a list built while scanning files; the list is wrapped, not copied.
/// </summary>
public sealed class ReadOnlyFileList<T>(List<T> items) : ReadOnlyCollection<T>(items);
