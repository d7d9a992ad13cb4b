/*
 * Lists and exports audit events filtered by an optional event type and an optional UTC window,
 * which are read from three bound text properties. LoadAsync and ExportAsync parse those texts the
 * same way and pass the same filters to the audit log. Loading refills AuditEvents, and exporting
 * writes the returned JSON to a timestamped file under the app data root and reports its path.
 */
using CommunityToolkit.Mvvm.Input;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;
using GaldeVo.Connect.Infrastructure.Persistence;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
namespace GaldeVo.Connect.App.ViewModels;
public sealed class AuditLogViewModel:ViewModelBase
{
private readonly IAuditLog auditLog;
private readonly IAppDataPathProvider pathProvider;
private readonly IFileSystem fileSystem;
private string eventTypeFilter=string.Empty;
private string fromUtcText=string.Empty;
private string toUtcText=string.Empty;
private string exportStatus="Audit export writes redacted JSON into the local app data directory.";
[Display(Name="Audit Events")]
public ObservableCollection<AuditEvent> AuditEvents{get;}=new();
public AuditLogViewModel(IAuditLog auditLog,IAppDataPathProvider pathProvider,IFileSystem fileSystem)
{
this.auditLog=auditLog;
this.pathProvider=pathProvider;
this.fileSystem=fileSystem;
LoadCommand=new AsyncRelayCommand(LoadAsync);
ExportCommand=new AsyncRelayCommand(ExportAsync);
}
[Display(Name="Load Command")]
public IAsyncRelayCommand LoadCommand{get;}
[Display(Name="Export Command")]
public IAsyncRelayCommand ExportCommand{get;}
[Display(Name="Event Type Filter")]
public string EventTypeFilter{get=>eventTypeFilter;set=>SetProperty(ref eventTypeFilter,value);}
[Display(Name="From Utc Text")]
public string FromUtcText{get=>fromUtcText;set=>SetProperty(ref fromUtcText,value);}
[Display(Name="To Utc Text")]
public string ToUtcText{get=>toUtcText;set=>SetProperty(ref toUtcText,value);}
[Display(Name="Export Status")]
public string ExportStatus{get=>exportStatus;private set=>SetProperty(ref exportStatus,value);}
public async Task LoadAsync()
{
// The parse ignores case, and blank or unrecognised text gives null rather than an error. A
// numeric string also parses, even one that matches no named value.
AuditEventType?eventType=Enum.TryParse<AuditEventType>(EventTypeFilter,true,out var parsedEvent)?parsedEvent:null;
var fromUtc=ParseOptionalUtc(FromUtcText);
var toUtc=ParseOptionalUtc(ToUtcText);
// The date parsing above runs first, so a malformed date throws before the list is cleared and the
// previous rows stay shown.
AuditEvents.Clear();foreach(var item in await auditLog.ListAsync(eventType,fromUtc,toUtc))AuditEvents.Add(item);
}
public async Task ExportAsync()
{
AuditEventType?eventType=Enum.TryParse<AuditEventType>(EventTypeFilter,true,out var parsedEvent)?parsedEvent:null;
var fromUtc=ParseOptionalUtc(FromUtcText);
var toUtc=ParseOptionalUtc(ToUtcText);
var json=await auditLog.ExportJsonAsync(eventType,fromUtc,toUtc);
// The timestamp only resolves to the second, so two exports within the same second produce the
// same path.
var exportPath=Path.Combine(pathProvider.GetRootDirectory(),"exports",$"audit-export-{DateTimeOffset.UtcNow:yyyyMMddHHmmss}.json");
await using var stream=fileSystem.OpenCreate(exportPath);await using var writer=new StreamWriter(stream);await writer.WriteAsync(json);ExportStatus="Redacted audit export written to local app data: "+exportPath;
}
private static DateTimeOffset?ParseOptionalUtc(string?value)
{
if(string.IsNullOrWhiteSpace(value))
return null;
// Text without an offset is read as UTC, and text with an offset is converted, so 10:00 at +02:00
// becomes 08:00 UTC. Non-empty text that does not parse throws FormatException rather than
// returning null.
var parsed=DateTimeOffset.Parse(value,CultureInfo.InvariantCulture,DateTimeStyles.AssumeUniversal|DateTimeStyles.AdjustToUniversal);
return parsed.ToOffset(TimeSpan.Zero);
}
}
