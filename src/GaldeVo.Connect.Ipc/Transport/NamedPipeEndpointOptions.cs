/*
 * Defines the settable endpoint options and the read-mostly policy record that describes the
 * transport, both labelled with Display names. The policy's defaults match the option defaults:
 * the shared pipe name, no TCP listener and current-user access.
 */
using System.ComponentModel.DataAnnotations;

namespace GaldeVo.Connect.Ipc.Transport;

public sealed record NamedPipeEndpointOptions
{
    public const string DefaultPipeName = "GaldeVo.Connect.Agent";

    [Display(Name = "Pipe Name")]
    public string PipeName { get; set; } = DefaultPipeName;

    [Display(Name = "Allow Tcp Listener")]
    public bool AllowTcpListener { get; set; } = false;

    [Display(Name = "Current User Only")]
    public bool CurrentUserOnly { get; set; } = true;

    [Display(Name = "Transport Description")]
    public string TransportDescription => "gRPC over Named Pipes scaffold; no local TCP port is bound.";
}

public sealed record NamedPipeTransportPolicy
{
    [Display(Name = "Pipe Name")]
    public string PipeName { get; set; } = NamedPipeEndpointOptions.DefaultPipeName;

    [Display(Name = "Allow Tcp Listener")]
    public bool AllowTcpListener { get; init; }

    [Display(Name = "Current User Only")]
    public bool CurrentUserOnly { get; init; } = true;

    [Display(Name = "Transport Kind")]
    public string TransportKind { get; init; } = "NamedPipe";

    [Display(Name = "Binds Tcp Port")]
    public bool BindsTcpPort { get; init; }

    [Display(Name = "Access Policy")]
    public string AccessPolicy { get; init; } = "Current Windows user only via pipe ACL.";
}
