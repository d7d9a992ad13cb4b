/*
 * Returns runtime identity evidence for the desktop app at the caller's time.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IDesktopAppRuntimeIdentityEvidenceService
{
    LocalDesktopAppRuntimeIdentityEvidence GetIdentityEvidence(DateTimeOffset generatedUtc);
}
