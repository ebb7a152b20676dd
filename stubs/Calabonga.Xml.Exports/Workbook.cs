// Stand-in for Calabonga.Xml.Exports (not served): writes an Excel 2003 XML (SpreadsheetML) workbook.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Calabonga.Xml.Exports
{
    public enum LineStyle { None, Continuous, Dash, Dot, Double }
    public enum Position { Left, Top, Right, Bottom }
    public enum Weight { Hairline = 0, Thin = 1, Medium = 2, Thick = 3 }
    public enum Horizontal { Automatic, Left, Center, Right }
    public enum Pattern { None, Solid, Gray50 }

    public class DocumentProperties
    {
        public string Author, LastAutor, Version;
        public DateTime Created;
    }

    public class Font { public bool Bold; public int Size; public string Color; }
    public class Alignment { public Horizontal Horizontal; }
    public class Interior { public string Color; public Pattern Pattern; }
    public class Border { public string Color; public LineStyle LineStyle; public Position Position; public Weight Weight; }

    public class Style
    {
        public Style(string id) { ID = id; }
        public string ID { get; }
        public Font Font;
        public Alignment Alignment;
        public Interior Interior;
        public Collection<Border> Borders;

        internal XElement ToXml()
        {
            var e = new XElement(Workbook.Ss + "Style", new XAttribute(Workbook.Ss + "ID", ID));
            if (Font != null)
                e.Add(new XElement(Workbook.Ss + "Font", new XAttribute(Workbook.Ss + "Bold", Font.Bold ? 1 : 0),
                    new XAttribute(Workbook.Ss + "Size", Font.Size), new XAttribute(Workbook.Ss + "Color", Font.Color ?? "#000000")));
            if (Alignment != null)
                e.Add(new XElement(Workbook.Ss + "Alignment", new XAttribute(Workbook.Ss + "Horizontal", Alignment.Horizontal)));
            if (Interior != null)
                e.Add(new XElement(Workbook.Ss + "Interior", new XAttribute(Workbook.Ss + "Color", Interior.Color ?? "#FFFFFF"),
                    new XAttribute(Workbook.Ss + "Pattern", Interior.Pattern)));
            if (Borders != null)
                e.Add(new XElement(Workbook.Ss + "Borders", Borders.Select(b => new XElement(Workbook.Ss + "Border",
                    new XAttribute(Workbook.Ss + "Position", b.Position), new XAttribute(Workbook.Ss + "LineStyle", b.LineStyle),
                    new XAttribute(Workbook.Ss + "Weight", (int)b.Weight), new XAttribute(Workbook.Ss + "Color", b.Color ?? "#000000")))));
            return e;
        }
    }

    /// <summary>A sheet of cells addressed by row and column (from 0).</summary>
    public class Worksheet
    {
        private readonly SortedDictionary<int, SortedDictionary<int, XElement>> _rows = new SortedDictionary<int, SortedDictionary<int, XElement>>();

        public Worksheet(string name) { Name = name; }

        public string Name { get; }

        public void AddCell(int row, int column, object value, int mergeAcross, string styleId)
        {
            bool number = value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal;
            var cell = new XElement(Workbook.Ss + "Cell", new XAttribute(Workbook.Ss + "Index", column + 1),
                new XElement(Workbook.Ss + "Data", new XAttribute(Workbook.Ss + "Type", number ? "Number" : "String"),
                    Convert.ToString(value, CultureInfo.InvariantCulture)));
            if (mergeAcross > 0) cell.Add(new XAttribute(Workbook.Ss + "MergeAcross", mergeAcross));
            if (!string.IsNullOrEmpty(styleId)) cell.Add(new XAttribute(Workbook.Ss + "StyleID", styleId));
            if (!_rows.TryGetValue(row, out var cells)) _rows[row] = cells = new SortedDictionary<int, XElement>();
            cells[column] = cell;
        }

        internal XElement ToXml() => new XElement(Workbook.Ss + "Worksheet", new XAttribute(Workbook.Ss + "Name", Name),
            new XElement(Workbook.Ss + "Table", _rows.Select(r => new XElement(Workbook.Ss + "Row",
                new XAttribute(Workbook.Ss + "Index", r.Key + 1), r.Value.Values))));
    }

    public class Workbook
    {
        internal static readonly XNamespace Ss = "urn:schemas-microsoft-com:office:spreadsheet";
        private static readonly XNamespace O = "urn:schemas-microsoft-com:office:office";
        private readonly List<Style> _styles = new List<Style>();
        private readonly List<Worksheet> _sheets = new List<Worksheet>();

        public DocumentProperties Properties { get; } = new DocumentProperties();

        public void AddStyle(Style style) => _styles.Add(style);

        public void AddWorksheet(Worksheet sheet) => _sheets.Add(sheet);

        public string ExportToXML()
        {
            var root = new XElement(Ss + "Workbook", new XAttribute("xmlns", Ss.NamespaceName), new XAttribute(XNamespace.Xmlns + "o", O.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "ss", Ss.NamespaceName),
                new XElement(O + "DocumentProperties", new XElement(O + "Author", Properties.Author), new XElement(O + "LastAuthor", Properties.LastAutor),
                    new XElement(O + "Created", Properties.Created.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)), new XElement(O + "Version", Properties.Version)),
                new XElement(Ss + "Styles", _styles.Select(s => s.ToXml())),
                _sheets.Select(s => s.ToXml()));
            var doc = new XDocument(new XDeclaration("1.0", null, null), new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""), root);
            return doc.Declaration + Environment.NewLine + doc.ToString();
        }
    }
}
