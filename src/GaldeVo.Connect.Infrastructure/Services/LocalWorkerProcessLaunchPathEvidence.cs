/*
 * Validates the paths of a worker-process run request before launch and returns every reason for
 * rejection as a finding string. Create stops at the first of the working directory, executable or
 * model paths that is not fully qualified, with one finding. Past those checks it keeps going and
 * collects every failing check. Existence and attribute queries go through the supplied inspector.
 * The executable must lie under the working directory, and each associated artifact must lie
 * inside the snapshot root derived from the model path. The request is accepted only when no
 * findings remain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GaldeVo.Connect.Infrastructure.Services;

internal sealed record LocalWorkerProcessLaunchPathEvidence(bool IsAccepted, IReadOnlyList<string> Findings)
{
    /// <summary>
    /// Matched against the bare file name, ignoring case, so an executable named "CMD.EXE" is
    /// rejected in whichever folder it sits.
    /// </summary>
    private static readonly IReadOnlyList<string> BlockedExecutableFileNames =
    [
        "cmd.exe",
        "powershell.exe",
        "pwsh.exe",
        "python.exe",
        "pythonw.exe",
        "node.exe",
        "wscript.exe",
        "cscript.exe"
    ];

    public static LocalWorkerProcessLaunchPathEvidence Create(
        LocalWorkerProcessRunRequest request,
        ILocalWorkerProcessLaunchPathInspector inspector)
    {
        var findings = new List<string>();
        // These three checks return early because the later steps pass the paths to
        // Path.GetFullPath and compare them as rooted strings.
        if (string.IsNullOrWhiteSpace(request.WorkingDirectory) || !Path.IsPathFullyQualified(request.WorkingDirectory))
        {
            findings.Add("Worker process blocked: working directory must be an absolute app-local path.");
            return Blocked(findings);
        }

        if (string.IsNullOrWhiteSpace(request.ExecutablePath) || !Path.IsPathFullyQualified(request.ExecutablePath))
        {
            findings.Add("Worker process blocked: executable path must be an absolute app-local path.");
            return Blocked(findings);
        }

        if (string.IsNullOrWhiteSpace(request.ModelPath) || !Path.IsPathFullyQualified(request.ModelPath))
        {
            findings.Add("Worker process blocked: model path must be an absolute app-local path.");
            return Blocked(findings);
        }

        // The trailing separator stops the prefix test from matching sibling folders: root
        // "C:\work" would prefix "C:\workers\w.exe", but "C:\work\" does not.
        var workingDirectoryRoot = EnsureTrailingSeparator(Path.GetFullPath(request.WorkingDirectory));
        var executablePath = Path.GetFullPath(request.ExecutablePath);
        var modelPath = Path.GetFullPath(request.ModelPath);
        // The reparse-point test runs only when the directory exists, so a missing folder yields a
        // single finding.
        if (!inspector.DirectoryExists(workingDirectoryRoot))
        {
            findings.Add("Worker process blocked: working directory does not exist.");
        }
        else if (HasReparsePointAttribute(inspector, workingDirectoryRoot))
        {
            findings.Add("Worker process blocked: working directory must not be a reparse point or linked folder.");
        }

        // GetFullPath has already collapsed ".." segments, so "C:\work\..\x.exe" is tested as
        // "C:\x.exe" and fails against "C:\work\".
        if (!IsUnderRoot(workingDirectoryRoot, executablePath))
        {
            findings.Add("Worker process blocked: executable path is outside the verified worker directory.");
        }

        if (!inspector.FileExists(executablePath))
        {
            findings.Add("Worker process blocked: verified executable file does not exist.");
        }
        else if (HasReparsePointAttribute(inspector, executablePath))
        {
            findings.Add("Worker process blocked: executable file must not be a reparse point or linked file.");
        }

        // Only Windows names its executables .exe; elsewhere the worker's apphost has no extension.
        if (OperatingSystem.IsWindows() && !string.Equals(Path.GetExtension(executablePath), ".exe", StringComparison.OrdinalIgnoreCase))
        {
            findings.Add("Worker process blocked: executable path must reference a Windows .exe worker.");
        }

        if (BlockedExecutableFileNames.Contains(Path.GetFileName(executablePath), StringComparer.OrdinalIgnoreCase))
        {
            findings.Add("Worker process blocked: executable file name is reserved for shell or interpreter hosts.");
        }

        if (!inspector.FileExists(modelPath))
        {
            findings.Add("Worker process blocked: verified model artifact file does not exist.");
        }
        else if (HasReparsePointAttribute(inspector, modelPath))
        {
            findings.Add("Worker process blocked: verified model artifact must not be a reparse point or linked file.");
        }

        // The snapshot root is derived even when the model checks above failed, so artifact
        // findings are still reported alongside them.
        var modelSnapshotRoot = LocalWorkerProcessModelSnapshotRoot.FromModelPath(modelPath);
        ValidateAssociatedArtifactPaths(request, inspector, modelSnapshotRoot, findings);

        // Acceptance is judged on the raw list; removing identical messages with ordinal
        // comparison cannot turn a non-empty list into an empty one.
        return new LocalWorkerProcessLaunchPathEvidence(
            findings.Count == 0,
            findings.Distinct(StringComparer.Ordinal).ToList());
    }

    private static void ValidateAssociatedArtifactPaths(
        LocalWorkerProcessRunRequest request,
        ILocalWorkerProcessLaunchPathInspector inspector,
        LocalWorkerProcessModelSnapshotRoot modelSnapshotRoot,
        ICollection<string> findings)
    {
        for (var index = 0; index < request.AssociatedArtifacts.Count; index++)
        {
            // The label is one-based and uses invariant digits: the artifact at index 0 is
            // reported as "associated artifact 1".
            var label = "associated artifact " + (index + 1).ToString(CultureInfo.InvariantCulture);
            var path = request.AssociatedArtifacts[index].Path;
            if (string.IsNullOrWhiteSpace(path) || !Path.IsPathFullyQualified(path))
            {
                findings.Add($"Worker process blocked: {label} path must be an absolute app-local path.");
                // Skips the containment and existence checks for this entry only; later artifacts
                // are still validated.
                continue;
            }

            var fullPath = Path.GetFullPath(path);
            if (!modelSnapshotRoot.Contains(fullPath))
            {
                findings.Add($"Worker process blocked: {label} path is outside the verified model content snapshot.");
            }

            if (!inspector.FileExists(fullPath))
            {
                findings.Add($"Worker process blocked: {label} file does not exist.");
            }
            else if (HasReparsePointAttribute(inspector, fullPath))
            {
                findings.Add($"Worker process blocked: {label} must not be a reparse point or linked file.");
            }
        }
    }

    private static LocalWorkerProcessLaunchPathEvidence Blocked(IReadOnlyList<string> findings) => new(false, findings);

    /// <summary>
    /// Reports true when the attributes cannot be read, so an item whose attributes cannot be
    /// inspected is blocked instead of passed.
    /// </summary>
    private static bool HasReparsePointAttribute(ILocalWorkerProcessLaunchPathInspector inspector, string path)
    {
        try
        {
            return (inspector.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return true;
        }
    }

    /// <summary>
    /// The comparison ignores case, so a path differing from the root only in letter case still
    /// counts as inside it.
    /// </summary>
    private static bool IsUnderRoot(string root, string fullPath) =>
        fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A path already ending in either the primary or the alternate separator is returned
    /// unchanged, so no doubled separator is added.
    /// </summary>
    private static string EnsureTrailingSeparator(string path) =>
        path.EndsWith(Path.DirectorySeparatorChar) || path.EndsWith(Path.AltDirectorySeparatorChar)
            ? path
            : path + Path.DirectorySeparatorChar;
}
