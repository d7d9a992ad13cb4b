namespace SOLVELIA.LmRuntime.Acceleration;

/// <summary>
/// In-memory runtime backend registry.
/// </summary>
public sealed class RuntimeBackendRegistry : IRuntimeBackendRegistry
{
    private readonly List<IRuntimeBackend> backends = [];

    /// <summary>
    /// Registers a runtime backend.
    /// </summary>
    /// <param name="backend">Backend to register.</param>
    public void Register(IRuntimeBackend backend)
    {
        ArgumentNullException.ThrowIfNull(backend);
        // The Id is checked here because IRuntimeBackend implementations other than the diagnostic
        // base class may not validate it.
        if (string.IsNullOrWhiteSpace(backend.Id))
        {
            throw new ArgumentException("Backend ID is required.", nameof(backend));
        }

        // Ids are unique regardless of case. "Cuda" and "cuda" conflict, which matches the
        // case-insensitive lookup in FindById.
        if (backends.Any(existing => string.Equals(existing.Id, backend.Id, StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException($"Runtime backend '{backend.Id}' is already registered.");
        }

        // The list is not synchronized, so concurrent registration needs external locking.
        backends.Add(backend);
    }

    /// <summary>
    /// Gets all registered runtime backends.
    /// </summary>
    /// <returns>Registered backends in registration order.</returns>
    public IReadOnlyList<IRuntimeBackend> GetBackends() => backends.ToArray();

    /// <summary>
    /// Finds a registered backend by Identifier.
    /// </summary>
    /// <param name="backendId">Backend Identifier.</param>
    /// <returns>The matching backend, or null when no backend uses the Identifier.</returns>
    public IRuntimeBackend? FindById(string backendId)
    {
        // A blank or null id returns null instead of throwing, which is the same result as an
        // unknown id.
        if (string.IsNullOrWhiteSpace(backendId))
        {
            return null;
        }

        return backends.FirstOrDefault(backend =>
            string.Equals(backend.Id, backendId, StringComparison.OrdinalIgnoreCase));
    }
}
