using GaldeVo.Connect.Core.Domain;
using GaldeVo.Connect.Core.Services;

namespace GaldeVo.Connect.Infrastructure.Services;

/// <summary>
/// Lists the usual local model library folders that already exist on this machine (LM Studio,
/// the Hugging Face cache, the user's Models and Downloads folders), each checked by the intake
/// service's source-root validation. Nothing is created or probed over the network.
/// </summary>
public sealed class LocalModelKnownSourceRootService : ILocalModelKnownSourceRootService
{
    private static readonly LocalModelKnownSourceRootBoundary Boundary = new();
    private readonly ILocalModelIntakeService intakeService;

    public LocalModelKnownSourceRootService(ILocalModelIntakeService intakeService)
    {
        this.intakeService = intakeService;
    }

    /// <inheritdoc />
    public LocalModelKnownSourceRootBoundary GetBoundary() => Boundary;

    /// <inheritdoc />
    public LocalModelKnownSourceRootSnapshot ListKnownSourceRoots()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        (string RootId, string DisplayName, string Path)[] known =
        [
            ("lm-studio", "LM Studio models", Path.Combine(home, ".lmstudio", "models")),
            ("lm-studio-cache", "LM Studio models (cache)", Path.Combine(home, ".cache", "lm-studio", "models")),
            ("hugging-face-cache", "Hugging Face cache", Path.Combine(home, ".cache", "huggingface", "hub")),
            ("user-models", "Models", Path.Combine(home, "Models")),
            ("downloads", "Downloads", Path.Combine(home, "Downloads"))
        ];
        var roots = known
            .Where(root => Directory.Exists(root.Path))
            .Select((root, index) =>
            {
                var validation = intakeService.ValidateSourceRoot(new LocalModelSourceRootValidationRequest { SourceRootPath = root.Path });
                return new LocalModelKnownSourceRoot
                {
                    RootId = root.RootId,
                    DisplayName = root.DisplayName,
                    SortOrder = index,
                    SourceRootPath = validation.SourceRootPath,
                    ReadyForDiscovery = validation.SourceRootAccepted,
                    RuntimeExecutionAllowed = false,
                    Findings = validation.Findings
                };
            })
            .ToList();
        return new LocalModelKnownSourceRootSnapshot
        {
            Boundary = Boundary,
            Roots = roots,
            RuntimeExecutionAllowed = false,
            Findings = [Boundary.RequiredForStatement]
        };
    }
}
