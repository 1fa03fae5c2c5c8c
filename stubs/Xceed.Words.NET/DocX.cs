// Replaces Xceed.Words.NET (not served): a Word document built in memory and written by Save().
using System;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    public class DocX : IDisposable
    {
        private readonly string _path;
        private readonly W.Body _body = new W.Body();

        private DocX(string path)
        {
            _path = path;
        }

        public static DocX Create(string path)
        {
            return new DocX(path);
        }

        /// <summary>
        /// Appends a paragraph with the text at the end of the document.
        /// </summary>
        public Paragraph InsertParagraph(string text, bool trackChanges, Formatting formatting)
        {
            var paragraph = new Paragraph(new W.Paragraph());
            paragraph.Append(text, formatting);
            _body.AppendChild(paragraph.Element);
            return paragraph;
        }

        /// <summary>
        /// Creates a table that is not yet in the document: see <see cref="InsertTable"/>.
        /// </summary>
        public Table AddTable(int rowCount, int columnCount)
        {
            return new Table(rowCount, columnCount);
        }

        public Table InsertTable(Table table)
        {
            _body.AppendChild(table.Element);
            return table;
        }

        public void Save()
        {
            using (var package = WordprocessingDocument.Create(_path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                package.AddMainDocumentPart().Document = new W.Document((W.Body)_body.CloneNode(true));
            }
        }

        public void Dispose()
        {
        }
    }
}
