namespace SIBAS_Application.Entities
{
    /// <summary>
    /// Description of the loaded database, read from the table "descr".
    /// </summary>
    public class DbDescription
    {
        public string Name { get; set; }
        public string Date { get; set; }
        public string Authors { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// False means reactions are read with stimulus and response swapped.
        /// </summary>
        public bool IsForward { get; set; }
    }
}
