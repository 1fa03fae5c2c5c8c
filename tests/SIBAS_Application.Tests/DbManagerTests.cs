/*
 * Checks DbManager against three files: a forward and a backward database built by TestDatabase,
 * and a temp file holding plain text. The forward case reads the description, the stimuli and the
 * reactions in turn, and passes the IsForward flag read from descr on to GetDbReactions, as the
 * app has to.
 */
using System.IO;
using System.Linq;
using SIBAS_Application.Database;
using Xunit;

namespace SIBAS_Application.Tests
{
    public class DbManagerTests
    {
        [Fact]
        public void ReadsForwardDatabase()
        {
            var dbManager = new DbManager(TestDatabase.Create(isForward: true));

            var description = dbManager.GetDbDescription();
            Assert.Equal(new[] { "СИБАС", "2018", "Иванова", "1.0" }, new[] { description.Name, description.Date, description.Authors, description.Version });
            Assert.True(description.IsForward);

            var stimuli = dbManager.GetDbStimulus();
            Assert.Equal(new[] { "дом", "лес" }, stimuli.Select(s => s.Name));
            var home = stimuli[0];
            // The stat table has no stable column, so the asserted 7 is worked out by DbManager
            // from the other counts of the row (10, 4, 1, 2).
            Assert.Equal(new[] { 10, 4, 1, 2, 7 }, new[] { home.Total, home.Dif, home.Ignored, home.Single, home.Stable });
            // GetDbStimulus leaves each Reactions list empty; it is filled only later, when a
            // stimulus is selected in the ViewModel.
            Assert.Empty(home.Reactions);

            var reactions = dbManager.GetDbReactions(description.IsForward);
            // Six is the number of rows in resp, for both stimuli together; the first row read is
            // the first inserted.
            Assert.Equal(6, reactions.Count);
            Assert.Equal(("крыша", 5, "дом"), (reactions[0].ReactionName, reactions[0].Frequency, reactions[0].Stimulus.Name));
        }

        [Fact]
        public void ReadsBackwardDatabaseWithStimulusAndReactionSwapped()
        {
            var dbManager = new DbManager(TestDatabase.Create(isForward: false));

            var description = dbManager.GetDbDescription();
            Assert.False(description.IsForward);

            var reactions = dbManager.GetDbReactions(description.IsForward);
            // With forward false, the same resp row ('дом', 'крыша', 5) is read with its resp
            // column as the stimulus and its stim column as the reaction.
            Assert.Equal(("дом", 5, "крыша"), (reactions[0].ReactionName, reactions[0].Frequency, reactions[0].Stimulus.Name));
        }

        [Fact]
        public void ReturnsNullForFileWithoutTables()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "не база данных");
            var dbManager = new DbManager(path);

            // A file with no tables gives null from each reader rather than an exception.
            Assert.Null(dbManager.GetDbDescription());
            Assert.Null(dbManager.GetDbStimulus());
            Assert.Null(dbManager.GetDbReactions(true));
        }
    }
}
