namespace SOLVELIA.LmRuntime.Models.Llama;

/// <summary>
/// Summarizes the dominant storage residency classes without copying any tensor data.
/// </summary>
internal static class WeightSourceSummary
{
    /// <summary>Creates a stable, dependency-free summary string.</summary>
    internal static string Create(IReadOnlyList<WeightSourceStorageDiagnostics> diagnostics) =>
        string.Join(
            ",",
            diagnostics
                .GroupBy(item => item.StorageType)
                .OrderBy(group => (uint)group.Key)
                .Select(group => $"{group.Key}:{group.Count()}"));
}
