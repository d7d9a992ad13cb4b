/*
 * Declares the data shapes for SOLVELIA runtime context attached to a local GGUF session. A
 * JSON-mapped record carries profile identity, root-relative paths, the long-term memory mode and
 * a set of boolean capability flags. A session wrapper pairs a session id with an optional copy of
 * that record. An evidence class, built only inside this assembly, keeps the identity, path and
 * mode values next to a SHA-256 string but none of the capability flags. A typed exception reports
 * a failure code and the offending field name.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SOLVELIA.LmRuntime.GaldeVo;

/// <summary>
/// Governance hints declared by a loaded SOLVELIA root. These values cannot
/// override GGUF Endpoint guardrails or provider residency decisions.
/// </summary>
#pragma warning disable CA1711, CA2225
public sealed record LocalSolveliaRuntimeContext
{
    /// <summary>Whether a valid SOLVELIA load session supplied this context.</summary>
    [JsonPropertyName("loadedSolveliaProfilePresent")]
    [Display(Name = "Loaded SOLVELIA Profile Present")]
    public bool LoadedSolveliaProfilePresent { get; init; }

    /// <summary>SOLVELIA profile or root identifier.</summary>
    [JsonPropertyName("loadedSolveliaProfileId")]
    [Display(Name = "Loaded SOLVELIA Profile")]
    public string LoadedSolveliaProfileId { get; init; } = string.Empty;

    /// <summary>Human-readable profile label.</summary>
    [JsonPropertyName("loadedSolveliaProfileDisplayName")]
    [Display(Name = "Loaded SOLVELIA Profile Display Name")]
    public string LoadedSolveliaProfileDisplayName { get; init; } = string.Empty;

    /// <summary>Load session identifier that authorized this context.</summary>
    [JsonPropertyName("loadedSolveliaLoadSessionId")]
    [Display(Name = "Loaded SOLVELIA Load Session")]
    public string LoadedSolveliaLoadSessionId { get; init; } = string.Empty;

    /// <summary>Authored UAI binding path, relative to the configured SOLVELIA root.</summary>
    [JsonPropertyName("loadedSolveliaUaiRelativePath")]
    [Display(Name = "Loaded SOLVELIA UAI Relative Path")]
    public string LoadedSolveliaUaiRelativePath { get; init; } = string.Empty;

    /// <summary>Session binding path, relative to the configured SOLVELIA root.</summary>
    [JsonPropertyName("loadedSolveliaSessionRelativePath")]
    [Display(Name = "Loaded SOLVELIA Session Relative Path")]
    public string LoadedSolveliaSessionRelativePath { get; init; } = string.Empty;

    /// <summary>Compact long-term memory root identifier.</summary>
    [JsonPropertyName("longTermMemoryRootId")]
    [Display(Name = "Long Term Memory Root")]
    public string LongTermMemoryRootId { get; init; } = string.Empty;

    /// <summary>Long-term memory root path, relative to the configured SOLVELIA root.</summary>
    [JsonPropertyName("longTermMemoryRootRelativePath")]
    [Display(Name = "Long Term Memory Root Relative Path")]
    public string LongTermMemoryRootRelativePath { get; init; } = string.Empty;

    /// <summary>Selected long-term memory mode.</summary>
    [JsonPropertyName("longTermMemoryMode")]
    [Display(Name = "Long Term Memory Mode")]
    public LocalSolveliaLongTermMemoryMode LongTermMemoryMode { get; init; }

    // Governance or residency capabilities.
    [JsonPropertyName("runtimeExecutionAllowed")]
    [Display(Name = "Runtime Execution Allowed")]
    public bool RuntimeExecutionAllowed { get; init; }

    /// <summary>
    /// This and each capability flag below has no initializer, so it is false on a new instance and
    /// when System.Text.Json reads a payload that omits its key; only an explicit true in the JSON
    /// turns it on.
    /// </summary>
    [JsonPropertyName("memoryCanOverridePolicy")]
    [Display(Name = "Memory Can Override Policy")]
    public bool MemoryCanOverridePolicy { get; init; }

    /// <summary>
    /// Like the other capability flags, this is a plain init-only bool with no cross-checks, so a
    /// payload may set it regardless of RuntimeExecutionAllowed or any other flag.
    /// </summary>
    [JsonPropertyName("commandExecutionAllowed")]
    [Display(Name = "Command Execution Allowed")]
    public bool CommandExecutionAllowed { get; init; }

    [JsonPropertyName("networkAccessAllowed")]
    [Display(Name = "Network Access Allowed")]
    public bool NetworkAccessAllowed { get; init; }

    [JsonPropertyName("providerApisAllowed")]
    [Display(Name = "Provider APIs Allowed")]
    public bool ProviderApisAllowed { get; init; }

    /// <summary>
    /// The JSON key string is what callers must send; renaming the property alone does not change
    /// the wire name because JsonPropertyName overrides it.
    /// </summary>
    [JsonPropertyName("websitePromptIntakeAllowed")]
    [Display(Name = "Website Prompt Intake Allowed")]
    public bool WebsitePromptIntakeAllowed { get; init; }

    [JsonPropertyName("telemetryEnabled")]
    [Display(Name = "Telemetry Enabled")]
    public bool TelemetryEnabled { get; init; }

    /// <summary>
    /// This is the last capability flag, and none of these flags are copied into
    /// LocalSolveliaRuntimeContextEvidence.
    /// </summary>
    [JsonPropertyName("autoExportAllowed")]
    [Display(Name = "Auto Export Allowed")]
    public bool AutoExportAllowed { get; init; }
}

/// <summary>
/// Explicit runtime context for an API session. This first increment applies
/// only to Local Legacy GGUF sessions.
/// </summary>
public sealed class LocalGgufSessionContext
{
    /// <summary>
    /// Defaults to an empty string, and nothing in this class checks that it is set.
    /// </summary>
    [Display(Name = "Session")]
    public string SessionId { get; init; } = string.Empty;

    /// <summary>
    /// Null means the session carries no SOLVELIA context, so readers must handle a missing record
    /// rather than assume defaults.
    /// </summary>
    [Display(Name = "SOLVELIA Runtime Context")]
    public LocalSolveliaRuntimeContext? SolveliaRuntimeContext { get; init; }
}

/// <summary>No-content evidence for session-scoped SOLVELIA runtime context.</summary>
public sealed class LocalSolveliaRuntimeContextEvidence
{
    /// <summary>
    /// Because the constructor is internal, evidence can only be created inside this assembly. Each
    /// argument is stored exactly as given, with no trimming, null checks or validation.
    /// </summary>
    internal LocalSolveliaRuntimeContextEvidence(
        string profileId,
        string profileDisplayName,
        string loadSessionId,
        string uaiRelativePath,
        string sessionRelativePath,
        string longTermMemoryRootId,
        string longTermMemoryRootRelativePath,
        LocalSolveliaLongTermMemoryMode longTermMemoryMode,
        string contextSha256)
    {
        // Constructor parameter names are shorter than the property names, so each assignment maps
        // a short name onto its Loaded or LongTermMemory property.
        LoadedSolveliaProfileId = profileId;
        LoadedSolveliaProfileDisplayName = profileDisplayName;
        LoadedSolveliaLoadSessionId = loadSessionId;
        LoadedSolveliaUaiRelativePath = uaiRelativePath;
        LoadedSolveliaSessionRelativePath = sessionRelativePath;
        LongTermMemoryRootId = longTermMemoryRootId;
        LongTermMemoryRootRelativePath = longTermMemoryRootRelativePath;
        LongTermMemoryMode = longTermMemoryMode;
        // The hash arrives as a ready-made string; this class neither computes nor verifies it
        // against the other fields.
        ContextSha256 = contextSha256;
    }

    /// <summary>
    /// Getter-only, so the value fixed by the constructor cannot change afterwards.
    /// </summary>
    [Display(Name = "Loaded SOLVELIA Profile")]
    public string LoadedSolveliaProfileId { get; }

    [Display(Name = "Loaded SOLVELIA Profile Display Name")]
    public string LoadedSolveliaProfileDisplayName { get; }

    [Display(Name = "Loaded SOLVELIA Load Session")]
    public string LoadedSolveliaLoadSessionId { get; }

    [Display(Name = "Loaded SOLVELIA UAI Relative Path")]
    public string LoadedSolveliaUaiRelativePath { get; }

    [Display(Name = "Loaded SOLVELIA Session Relative Path")]
    public string LoadedSolveliaSessionRelativePath { get; }

    [Display(Name = "Long Term Memory Root")]
    public string LongTermMemoryRootId { get; }

    [Display(Name = "Long Term Memory Root Relative Path")]
    public string LongTermMemoryRootRelativePath { get; }

    [Display(Name = "Long Term Memory Mode")]
    public LocalSolveliaLongTermMemoryMode LongTermMemoryMode { get; }

    [Display(Name = "Context Sha256")]
    public string ContextSha256 { get; }

    /// <summary>
    /// Expression-bodied and constant, this returns true for every instance whatever the
    /// constructor received.
    /// </summary>
    [Display(Name = "Authority Boundary Closed")]
    public bool AuthorityBoundaryClosed => true;
}

/// <summary>Typed failure raised while sanitizing public runtime context.</summary>
public sealed class LocalSolveliaRuntimeContextException : InvalidOperationException
{
    /// <summary>
    /// The message goes to the InvalidOperationException base, so handlers that catch
    /// InvalidOperationException also catch this type. The constructor is internal, so only this
    /// assembly can raise it.
    /// </summary>
    internal LocalSolveliaRuntimeContextException(
        LocalSolveliaRuntimeContextFailureCode failureCode,
        string fieldName,
        string message)
        : base(message)
    {
        FailureCode = failureCode;
        // The field name is stored as passed in, and nothing here checks that it matches a real
        // property name.
        FieldName = fieldName;
    }

    /// <summary>
    /// Callers should branch on this code rather than parse the message text.
    /// </summary>
    [Display(Name = "Failure Code")]
    public LocalSolveliaRuntimeContextFailureCode FailureCode { get; }

    [Display(Name = "Field Name")]
    public string FieldName { get; }
}
#pragma warning restore CA1711, CA2225
