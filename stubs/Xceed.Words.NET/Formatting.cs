// Replaces Xceed.Words.NET (not served): the font and size of a run.
namespace Xceed.Words.NET
{
    public class Formatting
    {
        public Font FontFamily { get; set; }

        /// <summary>
        /// Font size in points.
        /// </summary>
        public double? Size { get; set; }
    }

    public class Font
    {
        public Font(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public enum Alignment
    {
        left,
        center
    }
}
