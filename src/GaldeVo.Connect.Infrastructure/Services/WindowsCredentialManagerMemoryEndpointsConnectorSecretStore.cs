using System.ComponentModel;
using System.Runtime.InteropServices;
using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Keeps the MemoryEndpoints.com workspace key as one generic credential of the current Windows
/// user in Windows Credential Manager (advapi32 CredRead, CredWrite, CredDelete). The key is never
/// written to settings or logs, and no status or result carries it. Where Credential Manager does
/// not exist, every call reports the key as unavailable and stores nothing.
/// </summary>
public sealed class WindowsCredentialManagerMemoryEndpointsConnectorSecretStore : IMemoryEndpointsConnectorSecretStore
{
    private const string TargetName = "GaldeVo.Connect/MemoryEndpoints/WorkspaceKey";
    private const string SecretReference = "windows-credential-manager:" + TargetName;
    private const string UnavailableMessage = "Windows Credential Manager is not available on this system, so no MemoryEndpoints workspace key is stored.";
    private const uint GenericCredentialType = 1;
    private const uint PersistLocalMachine = 2;
    private const int ErrorNotFound = 1168;

    public Task<MemoryEndpointsConnectorSecretStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var available = OperatingSystem.IsWindows() && ReadKey() is not null;
        return Task.FromResult(new MemoryEndpointsConnectorSecretStatus
        {
            IsAvailable = available,
            SecretReference = SecretReference,
            StatusMessage = !OperatingSystem.IsWindows()
                ? UnavailableMessage
                : available
                    ? "MemoryEndpoints workspace key is stored in Windows Credential Manager for the current user."
                    : "No MemoryEndpoints workspace key is stored in Windows Credential Manager yet."
        });
    }

    public Task<string?> TryGetWorkspaceKeyAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(OperatingSystem.IsWindows() ? ReadKey() : null);
    }

    public Task<MemoryEndpointsConnectorSecretMutationResult> StoreWorkspaceKeyAsync(string workspaceKey, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(workspaceKey);
        cancellationToken.ThrowIfCancellationRequested();
        if (!OperatingSystem.IsWindows())
        {
            return Task.FromResult(Result(false, false, UnavailableMessage));
        }

        var blob = Marshal.StringToCoTaskMemUni(workspaceKey);
        try
        {
            var credential = new NativeCredential
            {
                Type = GenericCredentialType,
                TargetName = TargetName,
                CredentialBlobSize = (uint)(workspaceKey.Length * sizeof(char)),
                CredentialBlob = blob,
                Persist = PersistLocalMachine,
                UserName = "GaldeVo Connect"
            };
            return Task.FromResult(CredWrite(ref credential, 0)
                ? Result(true, true, "MemoryEndpoints workspace key was stored in Windows Credential Manager.")
                : Result(false, ReadKey() is not null, "Windows Credential Manager refused the key: " + new Win32Exception(Marshal.GetLastWin32Error()).Message));
        }
        finally
        {
            Marshal.ZeroFreeCoTaskMemUnicode(blob);
        }
    }

    /// <summary>
    /// Deleting a key that is not there succeeds.
    /// </summary>
    public Task<MemoryEndpointsConnectorSecretMutationResult> DeleteWorkspaceKeyAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (!OperatingSystem.IsWindows())
        {
            return Task.FromResult(Result(false, false, UnavailableMessage));
        }

        if (CredDelete(TargetName, GenericCredentialType, 0) || Marshal.GetLastWin32Error() == ErrorNotFound)
        {
            return Task.FromResult(Result(true, false, "MemoryEndpoints workspace key was removed from Windows Credential Manager."));
        }

        return Task.FromResult(Result(false, ReadKey() is not null, "Windows Credential Manager could not remove the key: " + new Win32Exception(Marshal.GetLastWin32Error()).Message));
    }

    private static string? ReadKey()
    {
        if (!CredRead(TargetName, GenericCredentialType, 0, out var pointer))
        {
            return null;
        }

        try
        {
            var credential = Marshal.PtrToStructure<NativeCredential>(pointer);
            return credential.CredentialBlobSize == 0
                ? null
                : Marshal.PtrToStringUni(credential.CredentialBlob, (int)credential.CredentialBlobSize / sizeof(char));
        }
        finally
        {
            CredFree(pointer);
        }
    }

    private static MemoryEndpointsConnectorSecretMutationResult Result(bool succeeded, bool secretAvailable, string message) =>
        new()
        {
            Succeeded = succeeded,
            SecretAvailable = secretAvailable,
            StatusMessage = message
        };

    [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredRead(string target, uint type, int flags, out IntPtr credential);

    [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredWrite(ref NativeCredential credential, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool CredDelete(string target, uint type, int flags);

    [DllImport("advapi32.dll")]
    private static extern void CredFree(IntPtr buffer);

    /// <summary>
    /// The CREDENTIALW layout of wincred.h.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NativeCredential
    {
        public uint Flags;
        public uint Type;
        public string TargetName;
        public string? Comment;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
        public uint CredentialBlobSize;
        public IntPtr CredentialBlob;
        public uint Persist;
        public uint AttributeCount;
        public IntPtr Attributes;
        public string? TargetAlias;
        public string UserName;
    }
}
