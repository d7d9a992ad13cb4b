/*
 * Creates the server end of the agent pipe with an access list that grants read and write only to
 * the Windows account running the process. The access list holds a single allow rule, for the
 * current user's SID, and no rule for any other account.
 */
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GaldeVo.Connect.Ipc.Transport;

public static class NamedPipeAclServerStreamFactory
{
    public static NamedPipeServerStream CreateCurrentUserServerStream(string pipeName)
    {
        // A null name throws ArgumentNullException; an empty or whitespace-only name throws
        // ArgumentException.
        ArgumentException.ThrowIfNullOrWhiteSpace(pipeName);

        return CreateWindowsCurrentUserServerStream(pipeName);
    }

    private static NamedPipeServerStream CreateWindowsCurrentUserServerStream(string pipeName)
    {
        var identity = WindowsIdentity.GetCurrent();
        // A missing user SID stops creation here instead of producing a pipe with no allow rule.
        var sid = identity.User ?? throw new InvalidOperationException("Current Windows user SID could not be resolved.");
        var security = new PipeSecurity();
        security.AddAccessRule(new PipeAccessRule(
            sid,
            PipeAccessRights.ReadWrite,
            AccessControlType.Allow));

        // MaxAllowedServerInstances lets several server instances share the same name so multiple
        // clients can connect at once; buffer sizes of 0 request the system defaults.
        return NamedPipeServerStreamAcl.Create(
            pipeName,
            PipeDirection.InOut,
            maxNumberOfServerInstances: NamedPipeServerStream.MaxAllowedServerInstances,
            transmissionMode: PipeTransmissionMode.Byte,
            options: PipeOptions.Asynchronous,
            inBufferSize: 0,
            outBufferSize: 0,
            pipeSecurity: security);
    }
}
