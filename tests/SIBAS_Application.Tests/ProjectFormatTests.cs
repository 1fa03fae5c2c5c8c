/*
 * Sends a list of semantic zones through Json.NET and back, and checks that the zone name, the
 * description, the stimulus, the kernel and periphery reactions and the four numbers survive. It
 * covers the shape a saved project has: a stimulus that owns reactions, and zones that hold some
 * of those same reactions.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using SIBAS_Application.Entities;
using Xunit;

namespace SIBAS_Application.Tests
{
    public class ProjectFormatTests
    {
        [Fact]
        public void ZonesSurviveSaveAndOpen()
        {
            var stimulus = new Stimulus { Name = "дом", Stable = 7, Single = 2, Reactions = new ObservableCollection<Reaction>() };
            // Each reaction points to its own stimulus object that has only a name, not back to
            // stimulus, so the graph has no loop; Json.NET by default throws on a reference loop.
            var roof = new Reaction { ReactionName = "крыша", Frequency = 5, Stimulus = new Stimulus { Name = "дом" } };
            var comfort = new Reaction { ReactionName = "уют", Frequency = 1, Stimulus = new Stimulus { Name = "дом" } };
            stimulus.Reactions.Add(roof);
            stimulus.Reactions.Add(comfort);
            // roof and comfort also sit in stimulus.Reactions; without reference preservation
            // Json.NET writes them twice and reads back separate copies, so the asserts below
            // compare values, not identity.
            var zones = new ObservableCollection<SemanticZone>
            {
                new SemanticZone
                {
                    Name = "Жильё",
                    DbDescription = new DbDescription { Name = "СИБАС", IsForward = true },
                    Stimulus = stimulus,
                    ReactionsKernel = new ObservableCollection<Reaction>(),
                    ReactionsPeriphery = new ObservableCollection<Reaction>(),
                    ReactionsKernel_Sz = new ObservableCollection<Reaction> { roof },
                    ReactionsPeriphery_Sz = new ObservableCollection<Reaction> { comfort },
                    KernelAbs = 5,
                    KernelPercent = 71.43,
                    PeripheryAbs = 1,
                    PeripheryPercent = 50
                }
            };

            // как SaveProject и OpenProjectClick
            var json = JsonConvert.SerializeObject(zones, Formatting.Indented);
            // Single also checks that exactly one zone came back.
            var loaded = JsonConvert.DeserializeObject<ObservableCollection<SemanticZone>>(json).Single();

            Assert.Equal(("Жильё", "СИБАС", "дом"), (loaded.Name, loaded.DbDescription.Name, loaded.Stimulus.Name));
            Assert.Equal(("крыша", 5), (loaded.ReactionsKernel_Sz.Single().ReactionName, loaded.ReactionsKernel_Sz.Single().Frequency));
            Assert.Equal("уют", loaded.ReactionsPeriphery_Sz.Single().ReactionName);
            // 71.43 makes both arrays double[], so the counts are compared as doubles and 71.43
            // has to come back exactly.
            Assert.Equal(new[] { 5, 71.43, 1, 50 }, new[] { loaded.KernelAbs, loaded.KernelPercent, loaded.PeripheryAbs, loaded.PeripheryPercent });
        }
    }
}
