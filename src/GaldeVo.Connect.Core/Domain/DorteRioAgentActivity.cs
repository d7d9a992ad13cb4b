namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// Agent activity as the service stores it; the client only checks that the reply carries one.
/// </summary>
public sealed record DorteRioAgentActivity;
