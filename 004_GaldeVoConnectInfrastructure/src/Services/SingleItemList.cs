using System.Collections.ObjectModel;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Read-only list holding exactly one item, such as a single finding.
/// </summary>
public sealed class SingleItemList<T>(T item) : ReadOnlyCollection<T>([item]);
