/*
 * Holds a search document as an ordered list of named fields, with an integer id and a boost, and
 * converts documents to a single-row DataTable and to and from an XML string. ToXml writes each
 * field as an element carrying its name, its attribute enum and the lowercased runtime type name
 * of its value. Create reads that shape back: it first runs the whole input through
 * ValidateXmlData, then rebuilds each value with ParseFieldValue. Ordering, equality and hashing
 * all depend on the id alone, so documents are identified by number, not by content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Zendarel.Exceptions;
using Zendarel.Helpers;
using System.Net;
using Zendarel.Collections;
namespace Zendarel.Documents
{
    /// <summary>
    /// 文档。Document实现了IComparable接口，支持按文档Id排序。
    /// </summary>
    [Serializable]
    public sealed partial class Document: IComparable
    {
        //文档编号
        internal int m_DocId;
        //文档中的域列表
        private IList<Field> m_Fields;
        //文档权重
        private float m_Boost;
        /// <summary> 
        /// 获取文档编号
        /// </summary> 
        public int Id
        {
            get { return m_DocId; }
        }
        /// <summary> 
        /// 索引区分大小写
        /// </summary> 
        private Field this[string fieldname]
        {
            // Compares names with the ordinal == operator, so the lookup is case-sensitive. It
            // scans Fields in order and returns the first field whose name matches, or null when
            // none does, so with repeated names only the earliest one is reachable here.
            get 
            {
                foreach(Field f in this.Fields)
                {
                    if(f.Name == fieldname)
                    {
                        return f;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// 检测文档是否有指定的域
        /// </summary>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        public bool HasField(string fieldname)
        {
            // Returns whether GetField gives a non-null field for the name; the name-based indexer
            // above is private, so this is the public presence test.
            if (GetField(fieldname) == null)
                return false;
            else
                return true;
        }
        public Field this[int fieldindex]
        {
            // Positional counterpart of the private name lookup; it returns whatever the field
            // list holds at that position.
            get { return this.Fields[fieldindex]; }
        }
        /// <summary> 
        /// 获取文档所有的域
        /// </summary> 
        public IList<Field> Fields
        {
            get { return m_Fields; }
        }
        /// <summary> 
        /// 获取设置文档权重
        /// </summary> 
        public float Boost
        {
            get { return m_Boost; }
            set { m_Boost = value; }
        }
        /// <summary> 
        /// 新建文档
        /// </summary> 
        public Document() 
        {
            // A document built here starts with boost 1 and, since m_DocId is not assigned, with
            // id 0, so it compares and hashes equal to any other id-0 document.
            m_Boost = 1;
            m_Fields = new UniqueList<Field>(Properties.Resources.ErrorAddDocumentField);
        }
        /// <summary> 
        /// 新建文档
        /// </summary> 
        /// <param name="docId">文档编号</param>
        internal Document(int docId)
        {
            m_Boost = 1;
            m_Fields = new UniqueList<Field>(Properties.Resources.ErrorAddDocumentField);
            // Same as the public constructor except that the id is supplied by the caller.
            m_DocId = docId;
        }
        #region IComparable 成员

        public int CompareTo(object obj)
        {
            // Orders by Id only, so sorting a list of documents sorts them by ascending id; fields
            // and boost are ignored.
            return this.Id.CompareTo((obj as Document).Id);
        }

        #endregion
        public override bool Equals(object obj)
        {
            // Equality follows Id alone and GetHashCode hashes the same Id, which keeps the two
            // consistent in hash-based collections. Two documents with equal ids are equal even
            // when their fields differ.
            return this.Id.Equals((obj as Document).Id);
        }
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
        /// <summary> 
        /// 把文档内容转换为DataTable
        /// </summary> 
        /// <returns></returns>
        public DataTable ToDataTable()
        {
            // Builds a table with one string column per distinct field name and a single row
            // holding this document's values.
            DataTable dt = new DataTable();
            foreach (Field field in this.m_Fields)
            {
                Field f = field as Field;
                // Repeated field names share one column; the check stops Columns.Add from throwing
                // on a duplicate name.
                if(!dt.Columns.Contains(f.Name))
                {
                    dt.Columns.Add(f.Name);
                }
            }
            DataRow dr = dt.NewRow();
            foreach (Field field in this.m_Fields)
            {
                Field f = field as Field;
                // A fresh row holds DBNull in every column, so the first field with a given name
                // takes the else branch, and a later field with the same name is merged into the
                // text already there. Example: fields tag="a" then tag="b" give one tag cell
                // formatted from DocumentValueSeparator, with "a" as argument 0 and "b" as
                // argument 1. If the stored text is still empty, the next value replaces it
                // instead of being joined.
                if (dr[f.Name] != null && dr[f.Name] != DBNull.Value && !string.IsNullOrEmpty(dr[f.Name].ToString()))
                {
                    dr[f.Name] = string.Format(RuntimePropertyHelper.DocumentValueSeparator, dr[f.Name], f.Value);
                }
                else
                {
                    // A null value is stored as the empty string, which leaves the cell to be
                    // overwritten by the next same-named field.
                    dr[f.Name] = f.Value == null ? string.Empty : f.Value.ToString();
                }
            }
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// 把文档转换为一个Xml字符串
        /// </summary>
        /// <param name="documents"></param>
        /// <returns></returns>
        public static string ToXml(params Document[] documents)
        {
            // The array is passed as a collection so both overloads share one body.
            return ToXml((ICollection<Document>)documents);
        }

        public static string ToXml(ICollection<Document> documents)
        {
            string returnValue = "";
            try
            {
                XmlDocument doc = new XmlDocument();

                // Write down the XML declaration
                XmlNode declaration = doc.CreateXmlDeclaration("1.0", "gb2312", null);
                doc.AppendChild(declaration);

                // The root element wraps one inner element per document, and each of those holds
                // one element per field, in collection and field order. The names come from
                // resources, so Create looks up the same attribute names.
                XmlElement documentsNode = doc.CreateElement(string.Empty,Properties.Resources.DocumentNodeName, string.Empty);
                foreach (Document currdoc in documents)
                {
                    XmlElement documentNode = doc.CreateElement(string.Empty,Properties.Resources.DocumentNodeInnerName,string.Empty);

                    foreach (Field field in currdoc.Fields)
                    {
                        Field f = field as Field;
                        XmlElement fieldNode = doc.CreateElement(string.Empty, Properties.Resources.DocumentFieldNodeName, string.Empty);
                        fieldNode.SetAttribute(Properties.Resources.DocumentFieldName, f.Name);
                        fieldNode.SetAttribute(Properties.Resources.DocumentFieldAttribute, f.Attribute.ToString());
                        if (f.Value != null)
                        {
                            // The type attribute is the runtime type's short name in lower case:
                            // Int32 becomes int32 and IPAddress becomes ipaddress, and
                            // ParseFieldValue matches these ignoring case. The text is the value's
                            // ToString, so numbers and dates follow the current culture.
                            string typeString = f.Value.GetType().Name;
                            fieldNode.SetAttribute(Properties.Resources.DocumentFieldValueType, typeString.ToLower() as string);
                            fieldNode.InnerText = f.Value.ToString();
                        }
                        else
                        {
                            // No type attribute is written for a null value, which is how Create
                            // knows to restore null.
                            fieldNode.InnerText = string.Empty;
                        }
                        documentNode.AppendChild(fieldNode);
                    }

                    documentsNode.AppendChild(documentNode);
                }

                doc.AppendChild(documentsNode);
                returnValue = doc.OuterXml;
            }
            catch (Exception e)
            {
                // Any failure while building is caught here, and the method returns the empty
                // string it started with instead of throwing.
                string msg = e.Message;
            }
            
            return returnValue;
        }

        /// <summary>
        /// 创建一个新的文档
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static IList<Document> Create(string xml)
        {
            List<Document> documents = new List<Document>();
            Field field;
            string name, attribute, valuetype;
            object value;
            List<Field> fields = new List<Field>();
            // Schema check first. Any failure there surfaces as ZendarelDocbaseException.
            if (!ValidateXmlData(xml))
            {
                throw new ZendarelDocbaseException(Properties.Resources.ErrorInvalidXmlData);
            }

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // Clearing XmlResolver stops the loader from fetching external DTDs or entities
                // that the input refers to.
                xmlDoc.XmlResolver = null;
                // A string ending in .xml, in any letter case, is loaded as a file path; anything
                // else is parsed as XML text. ValidateXmlData applies the same rule, so both read
                // the same source.
                if (xml.ToLower().EndsWith(".xml"))
                    xmlDoc.Load(xml);
                else
                    xmlDoc.LoadXml(xml);
                XmlNode xmlRoot = xmlDoc.DocumentElement;
                Document document;

                // Each child of the root becomes one Document and each grandchild one Field. The
                // documents are built with the public constructor, so every returned document has
                // id 0.
                foreach (XmlNode documentNode in xmlRoot.ChildNodes)
                {
                    document = new Document();
                    foreach (XmlNode fieldNode in documentNode.ChildNodes)
                    {
                        // Name and attribute are read through SelectSingleNode(...).Value, so a
                        // field element lacking either raises an exception, which the catch below
                        // turns into ZendarelDocbaseException.
                        name = fieldNode.SelectSingleNode("@" + Properties.Resources.DocumentFieldName).Value;
                        attribute = fieldNode.SelectSingleNode("@" + Properties.Resources.DocumentFieldAttribute).Value;
                        // ToXml writes no value-type attribute for a null value.
                        XmlNode typeNode = fieldNode.SelectSingleNode("@" + Properties.Resources.DocumentFieldValueType);
                        valuetype = typeNode == null ? null : typeNode.Value;
                        string valueString = fieldNode.InnerText;
                        // With no type attribute the value is null; otherwise the inner text is
                        // converted. Example: type int32 and text 42 give the boxed integer 42,
                        // while empty text gives an empty string whatever the type.
                        value = valuetype == null ? null : ParseFieldValue(valuetype, valueString);
                        // The attribute text must be a FieldAttributes member name as written by
                        // ToString in ToXml; this Enum.Parse overload is case-sensitive, and an
                        // unknown name throws into the catch.
                        field = new Field(name, value, (FieldAttributes)Enum.Parse(typeof(FieldAttributes), attribute));
                        
                        document.Fields.Add(field);
                    }
                    documents.Add(document);
                }
                return documents;
            }
            catch
            {
                // Every parse or conversion error is reported with the same exception type and
                // message as a schema failure.
                throw new ZendarelDocbaseException(Properties.Resources.ErrorInvalidXmlData);
            }
        }

        /// <summary>
        /// Reads the whole input through a schema-validating reader, using the schema stream that
        /// AssemblyHelper.GetStream returns for the DocumentXsd resource name. It returns true when
        /// reading completes and otherwise throws; it never returns false.
        /// </summary>
        public static bool ValidateXmlData(string xml)
        {
            try
            {
                XmlTextReader xmlTextReader;
                if (xml.ToLower().EndsWith(".xml"))
                {
                    //xml为xml文件的路径
                    xmlTextReader = new XmlTextReader(xml);
                }
                else
                {
                    //xml为xml数据
                    StringReader strreader = new StringReader(xml);
                    xmlTextReader = new XmlTextReader(strreader);
                }
                // Both readers have their resolver cleared, so no external resource is fetched
                // during validation.
                xmlTextReader.XmlResolver = null;
                XmlValidatingReader validatingReader = new XmlValidatingReader(xmlTextReader);
                validatingReader.XmlResolver = null;
                validatingReader.Schemas.Add(string.Empty, XmlReader.Create(AssemblyHelper.GetStream(typeof(Document), Properties.Resources.DocumentXsd)));
                validatingReader.ValidationType = ValidationType.Schema;
                validatingReader.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(ValidationCallback);
                // Reading every node is what drives validation; the loop body does nothing with
                // the nodes.
                while (validatingReader.Read())
                {
                    string t = validatingReader.Name;
                }
                xmlTextReader.Close();
            }
            catch(Exception e)
            {
                string msg = e.Message;
                // Schema problems arrive here as the exception thrown by ValidationCallback and
                // are rethrown with the general invalid-data message, as are malformed XML and
                // unreadable files.
                throw new ZendarelDocbaseException(Properties.Resources.ErrorInvalidXmlData);
            }
            return true;
        }
        private static void ValidationCallback(object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            // Warnings are treated the same as errors, so any schema finding stops validation at
            // the node where it occurs.
            if (args.Severity == System.Xml.Schema.XmlSeverityType.Warning || args.Severity == System.Xml.Schema.XmlSeverityType.Error)
            {
                throw new ZendarelDocbaseException(Properties.Resources.ErrorInvalidXmlDataFormt);
            }
        }

        public static object ParseFieldValue(string type, string value)
        {
            // Empty text returns an empty string before the type is checked, so an empty int32
            // field comes back as a string, not a number.
            if (value == "")
                return "";
            else if (string.Equals(type, "IPAddress", StringComparison.OrdinalIgnoreCase))
            {
                // Type names are compared ignoring case to match the lowercased names ToXml
                // writes. Any other name, such as string, falls through, and the text is returned
                // unchanged. The Parse calls throw on malformed text, which Create converts to its
                // own exception.
                return IPAddress.Parse(value);
            }
            else if (string.Equals(type, "Int32", StringComparison.OrdinalIgnoreCase))
            {
                return Int32.Parse(value);
            }
            else if (string.Equals(type, "Single", StringComparison.OrdinalIgnoreCase))
            {
                return Single.Parse(value);
            }
            else if (string.Equals(type, "Double", StringComparison.OrdinalIgnoreCase))
            {
                return Double.Parse(value);
            }
            else if (string.Equals(type, "DateTime", StringComparison.OrdinalIgnoreCase))
            {
                return DateTime.Parse(value);
            }
            else if(string.Equals(type, "Uri", StringComparison.OrdinalIgnoreCase))
            {
                return new Uri(value);
            }
            else
                return value;
        }
    }
}
