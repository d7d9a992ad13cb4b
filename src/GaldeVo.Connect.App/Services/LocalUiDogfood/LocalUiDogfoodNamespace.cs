// The App's UI dogfood namespace, imported by UxSmokeTestViewModel. The prompt bundle and goal
// coverage work that it names lives in Infrastructure (LocalUiDogfoodPromptBundleService,
// LocalUiDogfoodGoalCoverageService) behind Core's ILocalUiDogfood* interfaces, which the view
// model takes; this namespace holds no App type of its own.
namespace GaldeVo.Connect.App.Services.LocalUiDogfood;
