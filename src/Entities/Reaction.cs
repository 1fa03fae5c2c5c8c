namespace SIBAS_Application.Entities
{
    /// <summary>
    /// Reaction to a stimulus with its frequency, read from the table "resp".
    /// </summary>
    public class Reaction
    {
        public string ReactionName { get; set; }
        public int Frequency { get; set; }
        public Stimulus Stimulus { get; set; }
    }
}
