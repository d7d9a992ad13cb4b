namespace GaldeVo.Connect.Core.Domain;

/// <summary>
/// The authority flags of a SOLVELIA runtime context. Every flag must stay false: memory context
/// never grants runtime, command, network, provider, website, telemetry or export authority.
/// </summary>
public sealed record LocalSolveliaRuntimeAuthorityFlags(
    bool RuntimeExecutionAllowed,
    bool MemoryCanOverridePolicy,
    bool CommandExecutionAllowed,
    bool NetworkAccessAllowed,
    bool ProviderApisAllowed,
    bool WebsitePromptIntakeAllowed,
    bool TelemetryEnabled,
    bool AutoExportAllowed)
{
    public static LocalSolveliaRuntimeAuthorityFlags FromContext(LocalChatSolveliaRuntimeContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        return new LocalSolveliaRuntimeAuthorityFlags(
            context.RuntimeExecutionAllowed,
            context.MemoryCanOverridePolicy,
            context.CommandExecutionAllowed,
            context.NetworkAccessAllowed,
            context.ProviderApisAllowed,
            context.WebsitePromptIntakeAllowed,
            context.TelemetryEnabled,
            context.AutoExportAllowed);
    }

    public bool GrantsAuthority =>
        RuntimeExecutionAllowed || MemoryCanOverridePolicy || CommandExecutionAllowed ||
        NetworkAccessAllowed || ProviderApisAllowed || WebsitePromptIntakeAllowed ||
        TelemetryEnabled || AutoExportAllowed;

    /// <summary>
    /// Names each open flag by its protocol field name, in declaration order.
    /// </summary>
    public string CreateDeniedAuthorityFinding(string requiredFor)
    {
        var open = new List<string>();
        if (RuntimeExecutionAllowed) open.Add("runtimeExecutionAllowed");
        if (MemoryCanOverridePolicy) open.Add("memoryCanOverridePolicy");
        if (CommandExecutionAllowed) open.Add("commandExecutionAllowed");
        if (NetworkAccessAllowed) open.Add("networkAccessAllowed");
        if (ProviderApisAllowed) open.Add("providerApisAllowed");
        if (WebsitePromptIntakeAllowed) open.Add("websitePromptIntakeAllowed");
        if (TelemetryEnabled) open.Add("telemetryEnabled");
        if (AutoExportAllowed) open.Add("autoExportAllowed");
        return $"{requiredFor}: SOLVELIA runtime context must not grant authority ({string.Join(", ", open)}).";
    }
}
