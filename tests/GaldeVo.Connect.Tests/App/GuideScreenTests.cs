using System.Collections;
using GaldeVo.Connect.App.ViewModels;
using GaldeVo.Connect.Infrastructure.Services;

namespace GaldeVo.Connect.Tests.App;

/// <summary>
/// The guide, wizard and review pages start no load: each view model is resolved as its page does
/// and must fill every list it binds and its status line on construction.
/// </summary>
public sealed class GuideScreenTests
{
    [Theory]
    [InlineData(typeof(HumanOnboardingWizardViewModel))]
    [InlineData(typeof(HumanExperienceGuideViewModel))]
    [InlineData(typeof(HumanEvidenceReviewViewModel))]
    [InlineData(typeof(HumanFixItPlannerViewModel))]
    [InlineData(typeof(HumanSafeTaskChecklistViewModel))]
    [InlineData(typeof(HumanMemoryNavigatorViewModel))]
    [InlineData(typeof(HumanLearningPathViewModel))]
    [InlineData(typeof(HumanAgentBriefViewModel))]
    [InlineData(typeof(HumanAgentResponseInboxViewModel))]
    [InlineData(typeof(HumanDecisionJournalViewModel))]
    [InlineData(typeof(HumanOperatorRunbookViewModel))]
    [InlineData(typeof(HumanPreFlightReviewViewModel))]
    [InlineData(typeof(HumanSiteClarityViewModel))]
    [InlineData(typeof(FirstLocalSessionWizardViewModel))]
    [InlineData(typeof(DeveloperGatewayGuideViewModel))]
    [InlineData(typeof(BrowserValidatorWorkbenchViewModel))]
    public async Task GuideScreenShowsEveryListAndItsStatusOnceResolved(Type viewModelType)
    {
        await using var app = new AppComposition();
        // Resolved by the theory's type, just as a page resolves its view model.
        var viewModel = app.Services.GetService(viewModelType)!;

        var properties = viewModelType.GetProperties();
        // Matching by name prefix catches generic types, whose Name reads like
        // "ObservableCollection`1".
        Assert.All(properties.Where(property => property.PropertyType.Name.StartsWith("ObservableCollection")),
            property => Assert.NotEmpty((IEnumerable)property.GetValue(viewModel)!));
        // Only types that have a StatusMessage are checked for one.
        Assert.All(properties.Where(property => property.Name == "StatusMessage"),
            property => Assert.False(string.IsNullOrWhiteSpace((string?)property.GetValue(viewModel))));
    }

    [Fact]
    public async Task TalismanClientLoadsItsSnapshotAndWritesItOnlyToTheAppDataFile()
    {
        await using var app = new AppComposition();
        var viewModel = app.Get<SolveliaTalismanClientViewModel>();
        var path = app.PathProvider.GetFilePath(SolveliaTalismanClientBoundaryService.LocalSnapshotFileName);

        await viewModel.LoadAsync();
        Assert.NotEmpty(viewModel.Snapshot.ProtectedAnchors);
        // Loading alone must not write the snapshot file.
        Assert.False(File.Exists(path));

        await viewModel.WriteLocalSnapshotCommand.ExecuteAsync(null);
        Assert.Equal(path, viewModel.Snapshot.LocalEvidencePath);
        Assert.True(File.Exists(path));
        Assert.EndsWith(path, viewModel.StatusMessage);
    }
}
