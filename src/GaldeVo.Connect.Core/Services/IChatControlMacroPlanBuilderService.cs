/*
 * Returns the macro library and builds macro plans from either a request object or its JSON text,
 * each stamped with the caller's time.
 */
using GaldeVo.Connect.Core.Domain;

namespace GaldeVo.Connect.Core.Services;

public interface IChatControlMacroPlanBuilderService
{
    ChatControlMacroLibrary GetMacroLibrary(DateTimeOffset generatedUtc);

    ChatControlMacroPlanBuildResult BuildPlan(ChatControlMacroPlanRequest request, DateTimeOffset generatedUtc);

    ChatControlMacroPlanBuildResult BuildPlanFromJson(string requestJson, DateTimeOffset generatedUtc);
}
