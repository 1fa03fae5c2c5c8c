// Replaces Xceed.Words.NET (not served): a table with cell borders, one paragraph a cell.
using System.Collections.Generic;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    public class Table
    {
        private readonly W.TableProperties _properties;
        private Alignment _alignment;

        internal Table(int rowCount, int columnCount)
        {
            _properties = new W.TableProperties(
                new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" },
                new W.TableBorders(
                    new W.TopBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 },
                    new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 }));
            Element = new W.Table(_properties);
            var grid = Element.AppendChild(new W.TableGrid());
            for (var j = 0; j < columnCount; j++)
                grid.AppendChild(new W.GridColumn());
            for (var i = 0; i < rowCount; i++)
                Rows.Add(new Row(Element.AppendChild(new W.TableRow()), columnCount));
        }

        internal W.Table Element { get; }

        public List<Row> Rows { get; } = new List<Row>();

        public Alignment Alignment
        {
            get => _alignment;
            set
            {
                _alignment = value;
                // Any alignment other than center gives left here, whereas Xceed also applies
                // right.
                _properties.TableJustification = new W.TableJustification { Val = value == Alignment.center ? W.TableRowAlignmentValues.Center : W.TableRowAlignmentValues.Left };
            }
        }
    }

    public class Row
    {
        internal Row(W.TableRow element, int columnCount)
        {
            for (var j = 0; j < columnCount; j++)
                Cells.Add(new Cell(element.AppendChild(new W.TableCell())));
        }

        public List<Cell> Cells { get; } = new List<Cell>();
    }

    public class Cell
    {
        internal Cell(W.TableCell element)
        {
            Paragraphs.Add(new Paragraph(element.AppendChild(new W.Paragraph())));
        }

        public List<Paragraph> Paragraphs { get; } = new List<Paragraph>();
    }
}
