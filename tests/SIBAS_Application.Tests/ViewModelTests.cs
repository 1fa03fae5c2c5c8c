/*
 * Loads the forward test database into a ViewModel in the order the app uses, then checks two
 * links: setting SelectedStimulus fills that stimulus's Reactions from the flat reaction list, and
 * selecting a semantic zone makes the zone's stimulus the selected one, whose reactions are then
 * filled as well.
 */
using System.Collections.ObjectModel;
using System.Linq;
using SIBAS_Application.Database;
using SIBAS_Application.Entities;
using Xunit;

namespace SIBAS_Application.Tests
{
    public class ViewModelTests
    {
        [Fact]
        public void SelectingStimulusAndZoneShowsTheirReactions()
        {
            // как LoadDatabase_OnClick
            var dbManager = new DbManager(TestDatabase.Create(isForward: true));
            var viewModel = new ViewModel();
            viewModel.DbDescription = dbManager.GetDbDescription();
            viewModel.StimulusAndReactions = dbManager.GetDbStimulus();
            viewModel.Reactions = dbManager.GetDbReactions(viewModel.DbDescription.IsForward);
            // The four reactions asserted next appear only after this assignment, in the order of
            // the resp rows.
            viewModel.SelectedStimulus = viewModel.StimulusAndReactions[0];

            Assert.Equal(new[] { "крыша", "семья", "окно", "уют" }, viewModel.SelectedStimulus.Reactions.Select(r => r.ReactionName));

            var forest = viewModel.StimulusAndReactions[1];
            // Only Name, Stimulus and ReactionsKernel_Sz are set on this zone; the other lists
            // stay null.
            viewModel.SemanticZones.Add(new SemanticZone { Name = "Природа", Stimulus = forest, ReactionsKernel_Sz = new ObservableCollection<Reaction>() });
            viewModel.SelectedSemanticZone = viewModel.SemanticZones[0];

            Assert.Same(forest, viewModel.SelectedStimulus);
            // грибы, with a count of 1, is still listed, so this list keeps every reaction of the
            // stimulus whatever its frequency.
            Assert.Equal(new[] { "деревья", "грибы" }, forest.Reactions.Select(r => r.ReactionName));
        }
    }
}
