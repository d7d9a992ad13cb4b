namespace GaldeVo.Connect.Core.Domain;

/// <summary>Outcome values for GGUF worker adapter package publishing.</summary>
public enum LocalGgufWorkerAdapterPackagePublishOutcome
{
    /// <summary>Disabled by explicit caller choice.</summary>
    Disabled = 0,

    /// <summary>Published.</summary>
    Published = 1,

    /// <summary>Blocked.</summary>
    Blocked = 2
}
