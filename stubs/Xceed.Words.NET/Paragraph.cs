// Replaces Xceed.Words.NET (not served): a paragraph of runs; "\n" becomes a line break.
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    public class Paragraph
    {
        private Alignment _alignment;

        internal Paragraph(W.Paragraph element)
        {
            Element = element;
        }

        internal W.Paragraph Element { get; }

        public Alignment Alignment
        {
            get => _alignment;
            set
            {
                _alignment = value;
                var properties = Element.ParagraphProperties ?? Element.PrependChild(new W.ParagraphProperties());
                properties.Justification = new W.Justification { Val = value == Alignment.center ? W.JustificationValues.Center : W.JustificationValues.Left };
            }
        }

        public Paragraph Append(string text, Formatting formatting)
        {
            var run = new W.Run(RunProperties(formatting));
            var lines = text.Split('\n');
            for (var i = 0; i < lines.Length; i++)
            {
                if (i > 0) run.AppendChild(new W.Break());
                run.AppendChild(new W.Text(lines[i]) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
            }
            Element.AppendChild(run);
            return this;
        }

        public Paragraph AppendLine()
        {
            Element.AppendChild(new W.Run(new W.Break()));
            return this;
        }

        private static W.RunProperties RunProperties(Formatting formatting)
        {
            var properties = new W.RunProperties();
            if (formatting?.FontFamily != null)
            {
                var name = formatting.FontFamily.Name;
                properties.RunFonts = new W.RunFonts { Ascii = name, HighAnsi = name, ComplexScript = name, EastAsia = name };
            }
            if (formatting?.Size != null)
            {
                // Truncates to whole half-points, so 10.3 gives 20 (10 pt); Xceed's Formatting
                // instead throws when Size is not a whole or half number.
                var halfPoints = ((int)(formatting.Size.Value * 2)).ToString();
                properties.FontSize = new W.FontSize { Val = halfPoints };
                properties.FontSizeComplexScript = new W.FontSizeComplexScript { Val = halfPoints };
            }
            return properties;
        }
    }
}
