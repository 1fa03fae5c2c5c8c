using System.Collections.ObjectModel;

namespace SIBAS_Application.Entities
{
    /// <summary>
    /// Stimulus with its stats, read from the table "stat", and its reactions.
    /// </summary>
    public class Stimulus
    {
        public string Name { get; set; }
        public int Total { get; set; }
        public int Dif { get; set; }
        public int Ignored { get; set; }
        public int Single { get; set; }
        public int Stable { get; set; }
        public ObservableCollection<Reaction> Reactions { get; set; }
    }
}
