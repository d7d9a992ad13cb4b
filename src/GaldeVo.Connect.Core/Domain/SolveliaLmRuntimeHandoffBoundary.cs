namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// What the handoff archive audit may do: it reads a local archive only, and every other authority
/// stays closed.
/// </summary>
public sealed record SolveliaLmRuntimeHandoffBoundary;
