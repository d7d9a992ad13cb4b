using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// The plan an operator follows on a Windows validation machine: the commands to run on the solution,
/// the tests that only run there and the static searches that prove no blocked capability crept in.
/// The app runs none of it.
/// </summary>
public sealed class WindowsValidationPlanService : IWindowsValidationPlanService
{
    private readonly IUtcClock clock;

    public WindowsValidationPlanService(IUtcClock clock)
    {
        this.clock = clock;
    }

    public Task<WindowsValidationPlan> GetPlanAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return Task.FromResult(new WindowsValidationPlan
        {
            GeneratedUtc = clock.UtcNow(),
            Commands =
            [
                Command("restore", "Restore", @"dotnet restore .\GaldeVoConnect.slnx", "Restores every project's packages.", "Restore completes with no errors."),
                Command("build", "Build", @"dotnet build .\GaldeVoConnect.slnx -c Release --no-restore", @"Compiles every project, .\src\GaldeVo.Connect.App\GaldeVo.Connect.App.csproj among them.", "Build succeeded with 0 errors."),
                Command("test", "Test", @"dotnet test .\GaldeVoConnect.slnx -c Release --no-build", "Runs every test, Windows-only ones included.", "All tests pass."),
                Command("format", "Format verify", @"dotnet format .\GaldeVoConnect.slnx --verify-no-changes", "Checks the code style.", "No changes needed.", isRequired: false)
            ],
            WindowsOnlyTests =
            [
                new() { TestName = "WinUI navigation smoke", HasManualFallback = true, Reason = "WinUI 3 windows open only on Windows." },
                new() { TestName = "Credential Manager secret store", HasManualFallback = true, Reason = "Windows Credential Manager exists only on Windows." },
                new() { TestName = "Installed app inventory", HasManualFallback = true, Reason = "The inventory reads the Windows registry." }
            ],
            StaticSearchCommands =
            [
                @"Get-ChildItem .\src -Recurse -Filter *.cs | Select-String -Pattern 'HttpListener|TcpListener'",
                @"Get-ChildItem .\src -Recurse -Filter *.cs | Select-String -Pattern 'Process.Start'"
            ],
            SafetyBoundarySummary = "The plan is shown only; the app runs no command, script or test from it.",
            ExternalBlockerPolicy = "A failure caused outside this repository (SDK, workload, signing certificate) is recorded as an external blocker with its exact output, never marked passed."
        });
    }

    private static WindowsValidationCommand Command(string key, string name, string commandLine, string purpose, string expected, bool isRequired = true) =>
        new() { CommandKey = key, DisplayName = name, CommandLine = commandLine, Purpose = purpose, ExpectedOutputSummary = expected, IsRequired = isRequired };
}
