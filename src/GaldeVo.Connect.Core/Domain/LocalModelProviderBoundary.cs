namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// What the local model provider may do; it opens no authority of its own.
/// </summary>
public sealed record LocalModelProviderBoundary;
