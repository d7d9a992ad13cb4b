/*
 * Returns the browser validator workbench guide for the caller's time.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IBrowserValidatorWorkbenchGuideService
{
    BrowserValidatorWorkbenchGuide GetGuide(DateTimeOffset generatedUtc);
}
