// Stand-in for the CarlosAg.ExcelXmlWriter library, which no package registry serves. It holds only the members
// that src/BRIDAVAN/Products/SpiderShell/SpiderDMLCore.2.cs calls and writes a workbook as an XML Spreadsheet 2003
// (SpreadsheetML) file: styles by ID with font colour and bold, sheets with column widths, rows of string cells
// with a style ID and a hyperlink.
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace CarlosAg.ExcelXmlWriter
{
    public class Workbook
    {
        const string SpreadsheetNamespace = "urn:schemas-microsoft-com:office:spreadsheet";

        private readonly WorksheetStyleCollection m_Styles = new WorksheetStyleCollection();
        private readonly WorksheetCollection m_Worksheets = new WorksheetCollection();

        public WorksheetStyleCollection Styles { get { return m_Styles; } }

        public WorksheetCollection Worksheets { get { return m_Worksheets; } }

        public void Save(string path)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(path, settings))
            {
                writer.WriteStartDocument();
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement("Workbook", SpreadsheetNamespace);
                writer.WriteAttributeString("xmlns", "ss", null, SpreadsheetNamespace);

                writer.WriteStartElement("Styles");
                foreach (WorksheetStyle style in m_Styles.Items)
                {
                    writer.WriteStartElement("Style");
                    writer.WriteAttributeString("ss", "ID", SpreadsheetNamespace, style.ID);
                    writer.WriteStartElement("Font");
                    if (style.Font.Color != null) writer.WriteAttributeString("ss", "Color", SpreadsheetNamespace, style.Font.Color);
                    if (style.Font.Bold) writer.WriteAttributeString("ss", "Bold", SpreadsheetNamespace, "1");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                foreach (Worksheet sheet in m_Worksheets.Items)
                {
                    writer.WriteStartElement("Worksheet");
                    writer.WriteAttributeString("ss", "Name", SpreadsheetNamespace, sheet.Name);
                    writer.WriteStartElement("Table");
                    foreach (WorksheetColumn column in sheet.Table.Columns.Items)
                    {
                        writer.WriteStartElement("Column");
                        writer.WriteAttributeString("ss", "Width", SpreadsheetNamespace, column.Width.ToString());
                        if (column.AutoFitWidth) writer.WriteAttributeString("ss", "AutoFitWidth", SpreadsheetNamespace, "1");
                        writer.WriteEndElement();
                    }
                    foreach (WorksheetRow row in sheet.Table.Rows.Items)
                    {
                        writer.WriteStartElement("Row");
                        foreach (WorksheetCell cell in row.Cells.Items)
                        {
                            writer.WriteStartElement("Cell");
                            if (cell.StyleID != null) writer.WriteAttributeString("ss", "StyleID", SpreadsheetNamespace, cell.StyleID);
                            if (cell.HRef != null) writer.WriteAttributeString("ss", "HRef", SpreadsheetNamespace, cell.HRef);
                            writer.WriteStartElement("Data");
                            // In this stub every cell is written as ss:Type String, because
                            // WorksheetData here holds only text. The CarlosAg library instead
                            // gives cell data a DataType, so a number or date cell would be
                            // written with its own type there.
                            writer.WriteAttributeString("ss", "Type", SpreadsheetNamespace, "String");
                            writer.WriteString(cell.Data.Text);
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }
    }

    public class WorksheetStyleCollection
    {
        internal readonly List<WorksheetStyle> Items = new List<WorksheetStyle>();

        public WorksheetStyle Add(string id)
        {
            var style = new WorksheetStyle(id);
            Items.Add(style);
            return style;
        }
    }

    public class WorksheetStyle
    {
        private readonly WorksheetFont m_Font = new WorksheetFont();

        internal WorksheetStyle(string id) { ID = id; }

        internal string ID { get; private set; }

        public WorksheetFont Font { get { return m_Font; } }
    }

    public class WorksheetFont
    {
        public string Color { get; set; }

        public bool Bold { get; set; }
    }

    public class WorksheetCollection
    {
        internal readonly List<Worksheet> Items = new List<Worksheet>();

        public Worksheet Add(string name)
        {
            var sheet = new Worksheet(name);
            Items.Add(sheet);
            return sheet;
        }
    }

    public class Worksheet
    {
        private readonly WorksheetTable m_Table = new WorksheetTable();

        internal Worksheet(string name) { Name = name; }

        internal string Name { get; private set; }

        public WorksheetTable Table { get { return m_Table; } }
    }

    public class WorksheetTable
    {
        private readonly WorksheetColumnCollection m_Columns = new WorksheetColumnCollection();
        private readonly WorksheetRowCollection m_Rows = new WorksheetRowCollection();

        public WorksheetColumnCollection Columns { get { return m_Columns; } }

        public WorksheetRowCollection Rows { get { return m_Rows; } }
    }

    public class WorksheetColumnCollection
    {
        internal readonly List<WorksheetColumn> Items = new List<WorksheetColumn>();

        public int Count { get { return Items.Count; } }

        public WorksheetColumn this[int index] { get { return Items[index]; } }

        public void Add(WorksheetColumn column) { Items.Add(column); }
    }

    public class WorksheetColumn
    {
        /// <summary>
        /// The width in points.
        /// </summary>
        public WorksheetColumn(int width) { Width = width; }

        internal int Width { get; private set; }

        public bool AutoFitWidth { get; set; }
    }

    public class WorksheetRowCollection
    {
        internal readonly List<WorksheetRow> Items = new List<WorksheetRow>();

        public WorksheetRow Add()
        {
            var row = new WorksheetRow();
            Items.Add(row);
            return row;
        }
    }

    public class WorksheetRow
    {
        private readonly WorksheetCellCollection m_Cells = new WorksheetCellCollection();

        public WorksheetCellCollection Cells { get { return m_Cells; } }
    }

    public class WorksheetCellCollection
    {
        internal readonly List<WorksheetCell> Items = new List<WorksheetCell>();

        public WorksheetCell Add()
        {
            return Add(string.Empty);
        }

        public WorksheetCell Add(string text)
        {
            var cell = new WorksheetCell();
            cell.Data.Text = text;
            Items.Add(cell);
            return cell;
        }
    }

    public class WorksheetCell
    {
        private readonly WorksheetData m_Data = new WorksheetData();

        public WorksheetData Data { get { return m_Data; } }

        public string StyleID { get; set; }

        public string HRef { get; set; }
    }

    public class WorksheetData
    {
        public string Text { get; set; }
    }
}
