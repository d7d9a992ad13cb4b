/*
 * Holds an editable JSON action plan, the allowed actions and macro recipes shown beside it, and
 * the result of validating that plan. Construction fills the session descriptor and both lists.
 * ValidateAsync then reloads stored settings and lets a gate decide whether validation may run,
 * showing either the gate's messages or the plan service's errors and warnings. The AI desktop
 * control fields start with built-in text and are overwritten from the gate's settings on every
 * validation.
 */
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.App.ViewModels;

public sealed class ChatControlViewModel:ViewModelBase
{
/// <summary>
/// Seeds PlanJson so the editor opens with a ready example, in which the plan and every action are
/// marked as not approved by the operator.
/// </summary>
private const string SamplePlanJson="""
{
  "planVersion": "1.0",
  "workspaceLabel": "personal-local-workspace",
  "approvalMode": "review-each-action",
  "approvedByOperator": false,
  "createdUtc": "2026-06-10T00:55:00Z",
  "actions": [
    {
      "actionId": "observe-001",
      "actionType": "read_active_window_title",
      "reason": "Confirm which app is active before taking action.",
      "approvedByOperator": false
    },
    {
      "actionId": "type-001",
      "actionType": "type_text",
      "text": "Hello from GaldeVo Chat Control.",
      "reason": "Type a harmless test sentence into the foreground app after local approval.",
      "approvedByOperator": false
    }
  ],
  "nonClaims": [
    "This local action plan is not Microsoft Store approval.",
    "This local action plan is not runtime safety certification."
  ]
}
""";
private readonly IChatControlPlanService chatControlPlanService;
private readonly IChatControlMacroPlanBuilderService macroPlanBuilderService;
private readonly ISettingsStore settingsStore;
private readonly IUtcClock clock;
private string planJson=SamplePlanJson;
private string validationSummary="Paste or edit a plan, then validate before any desktop command gate opens.";
/// <summary>
/// Stays false until ValidateAsync reports a valid plan, since nothing else sets it.
/// </summary>
private bool valid;
private string aiDesktopControlStatus="Enabled For Local Allowlisted Review";
private string aiDesktopControlBoundary="AI desktop control is limited to local allowlisted, operator-reviewable actions inside the desktop app; it does not enable shell commands, provider APIs, network dispatch, .solvelia authority grants, or public-site control.";
private string generatedUtc="Not validated";
private bool aiDesktopControlEnabled=true;
public ChatControlViewModel(IChatControlPlanService chatControlPlanService,IChatControlMacroPlanBuilderService macroPlanBuilderService,ISettingsStore settingsStore,IUtcClock clock)
{
this.chatControlPlanService=chatControlPlanService;
this.macroPlanBuilderService=macroPlanBuilderService;
this.settingsStore=settingsStore;
this.clock=clock;
ValidateCommand=new AsyncRelayCommand(ValidateAsync);
// Runs synchronously, so both lists are populated before the constructor returns.
LoadSessionDescriptor();
}
[Display(Name="Validate Command")]
public IAsyncRelayCommand ValidateCommand{get;}
[Display(Name="Plan JSON")]
public string PlanJson{get=>planJson;set=>SetProperty(ref planJson,value);}
[Display(Name="Allowed Actions")]
public ObservableCollection<ChatControlAllowedAction>AllowedActions{get;}=new();
[Display(Name="Macro Recipes")]
public ObservableCollection<ChatControlMacroRecipe>MacroRecipes{get;}=new();
[Display(Name="Validation Messages")]
public ObservableCollection<string>ValidationMessages{get;}=new();
[Display(Name="Validation Summary")]
public string ValidationSummary{get=>validationSummary;private set=>SetProperty(ref validationSummary,value);}
[Display(Name="AI Desktop Control Enabled")]
public bool AiDesktopControlEnabled{get=>aiDesktopControlEnabled;private set=>SetProperty(ref aiDesktopControlEnabled,value);}
[Display(Name="AI Desktop Control Status")]
public string AiDesktopControlStatus{get=>aiDesktopControlStatus;private set=>SetProperty(ref aiDesktopControlStatus,value);}
[Display(Name="AI Desktop Control Boundary")]
public string AiDesktopControlBoundary{get=>aiDesktopControlBoundary;private set=>SetProperty(ref aiDesktopControlBoundary,value);}
[Display(Name="Generated UTC")]
public string GeneratedUtc{get=>generatedUtc;private set=>SetProperty(ref generatedUtc,value);}
[Display(Name="Valid")]
public bool Valid{get=>valid;private set=>SetProperty(ref valid,value);}
[Display(Name="Session Descriptor")]
public ChatControlSessionDescriptor SessionDescriptor{get;private set;}=new();
public void LoadSessionDescriptor()
{
// The clock is read here and read again for the macro library, so the two timestamps can differ
// slightly.
SessionDescriptor=chatControlPlanService.GetSessionDescriptor(clock.UtcNow());
AllowedActions.Clear();
foreach(var action in chatControlPlanService.GetAllowedActions())
AllowedActions.Add(action);
MacroRecipes.Clear();
var macroGuide=macroPlanBuilderService.GetMacroLibrary(clock.UtcNow());
foreach(var recipe in macroGuide.Recipes)
MacroRecipes.Add(recipe);
// SessionDescriptor is an auto-property with no change notification, so its change is announced
// here after the lists are refilled.
OnPropertyChanged(nameof(SessionDescriptor));
}

public async Task ValidateAsync()
{
// One timestamp serves both the gate and the plan validation, so their results share the same
// time.
var now=clock.UtcNow();
var settings=await settingsStore.LoadAsync();
var gate=AiDesktopControlValidationGateEvidence.Create(settings,now);
// Applied before the block check, so the displayed control status matches the stored settings even
// when validation is refused.
ApplyAiDesktopControlPreference(gate.Settings);
// When validation is blocked, the plan text is never sent to the plan service, and the gate's own
// messages replace any earlier ones.
if(gate.ValidationBlocked)
{
Valid=false;
// The "O" round-trip format keeps the full date, time and offset.
GeneratedUtc=gate.GeneratedUtc.ToString("O");
ValidationSummary=gate.Summary;
ValidationMessages.Clear();
foreach(var message in gate.Messages)
ValidationMessages.Add(message);
return;
}
var result=chatControlPlanService.ValidatePlan(PlanJson,now);
Valid=result.Valid;
GeneratedUtc=result.GeneratedUtc.ToString("O");
ValidationSummary=result.Valid
? "Plan is valid for dry-run evidence. Command execution dispatch requires owner gate activation in the desktop app."
: $"Plan is blocked with {result.Errors.Count} error(s).";
// Errors are listed before warnings, and each is tagged with a prefix so the two stay
// distinguishable in one list.
ValidationMessages.Clear();
foreach(var error in result.Errors)
ValidationMessages.Add("ERROR: "+error);
foreach(var warning in result.Warnings)
ValidationMessages.Add("WARN: "+warning);
}

private void ApplyAiDesktopControlPreference(AppSettings settings)
{
AiDesktopControlEnabled=settings.AiDesktopControlEnabled;
AiDesktopControlStatus=settings.AiDesktopControlStatus;
AiDesktopControlBoundary=settings.AiDesktopControlBoundary;
}
}
