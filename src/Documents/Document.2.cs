using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zendarel.Collections;
using Zendarel.Exceptions;
using Zendarel.Helpers;

namespace Zendarel.Documents
{
    /// <summary>
    /// Webus가 다루는 하나의 문서 형태를 관리하는 클래스
    /// </summary>
    [Serializable]
    public sealed partial class Document : IComparable
    {
        internal int m_DocId;
        IList<Field> m_Fields;
        float m_Boost = 1.0f;

        #region Public Properties

        /// <summary>
        /// 문서의 고유 키
        /// </summary>
        public int Id
        {
            get { return m_DocId; }
        }

        /// <summary>
        /// 문서의 필드 명에 따른 필드 핸들러 (대소문자 구분)
        /// </summary>
        Field this[string fieldname]
        {
            get
            {
                foreach (Field f in Fields)
                {
                    // The name comparison is case-sensitive, and the first matching field is
                    // returned.
                    if (f.Name == fieldname)
                    {
                        return f;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 문서의 필드 명에 따른 필드 (대소문자 구분), 없으면 null
        /// </summary>
        public Field GetField(string fieldname)
        {
            return this[fieldname];
        }

        /// <summary>
        /// 문서의 필드 명이 존재하는 지 체크한다.
        /// </summary>
        /// <param name="fieldname">문서의 필드 명</param>
        public bool HasField(string fieldname)
        {
            return !(GetField(fieldname) == null);
        }

        /// <summary>
        /// 문서의 필드 색인(0부터 시작)에 따른 필드 핸들러 접근
        /// </summary>
        public Field this[int fieldindex]
        {
            get
            {
                return Fields[fieldindex];
            }
        }

        /// <summary>
        /// 문서에 가보되어 있는 필드의 리스트
        /// </summary>
        public IList<Field> Fields
        {
            get { return m_Fields; }
        }

        /// <summary>
        ///  검색 점수를 위한 문서의 기분 가중치 (문서의 필드별 보우터는 Field.Boost)
        /// </summary>
        public float Boost
        {
            get { return m_Boost; }
            set { m_Boost = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Zendarel.Documents.Document 클래스를 생성한다.
        /// </summary>
        public Document()
        {
            m_Fields = new UniqueList<Field>();
        }

        /// <summary>
        /// Zendarel.Documents.Document 클래스를 생성한다.
        /// </summary>
        /// <param name="docId">문서의 고유 키 (Zendarel.Core.Weblet.Id)</param>
        internal Document(int docId)
        {
            m_Fields = new UniqueList<Field>();
            m_DocId = docId;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 2개의 문서를 비교한다 (문서의 정렬에 관련된 함수)
        /// </summary>
        /// <param name="obj">비교할 문서 객체</param>
        /// <returns>정수형으로 두문서가 같은지 비교한다</returns>
        public int CompareTo(object obj)
        {
            // Ordering uses Id alone. If obj is null or not a Document, this throws
            // NullReferenceException.
            return this.Id.CompareTo((obj as Document).Id);
        }

        /// <summary>
        /// 2개의 문서를 비교한다 (문서의 정렬에 관련된 함수)
        /// </summary>
        /// <param name="obj">비교할 문서 객체</param>
        /// <returns>참,거짓값으로 두문서가 같은지 비교한다</returns>
        public override bool Equals(object obj)
        {
            return this.Id.Equals((obj as Document).Id);
        }

        /// <summary>
        /// 현재 문서의 해쉬코드를 가져온다. (문서의 정렬에 관련된 함수)
        /// </summary>
        public override int GetHashCode()
        {
            // Built from Id, like Equals, so equal documents hash alike.
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// 문서를 데이터테이블로 변환한다.
        /// </summary>
        public DataTable ToDataTable()
        {
            DataTable table = new DataTable();
            foreach (Field field in m_Fields)
            {
                if (!table.Columns.Contains(field.Name))
                {
                    table.Columns.Add(field.Name);
                }
            }

            DataRow row = table.NewRow();
            foreach (Field field in m_Fields)
            {
                // Fields sharing a name share one column, and their values are joined with "; ",
                // so two "tag" fields holding "a" and "b" give "a; b".
                if (row[field.Name] != null && row[field.Name] != DBNull.Value && !string.IsNullOrEmpty(row[field.Name].ToString()))
                {
                    row[field.Name] = string.Format("{0}; {1}", row[field.Name], field.Value);
                }
                else
                {
                    row[field.Name] = Convert.ToString(field.Value);
                }
            }
            table.Rows.Add(row);

            return table;
        }

        /// <summary>
        /// 문서를 XML로 변환한다.
        /// </summary>
        /// <param name="documents">문서 리스트</param>
        /// <returns>변환된 XML을 문자열로 얻는다.</returns>
        public static string ToXml(params Document[] documents)
        {
            return ToXml((ICollection<Document>)documents);
        }

        /// <summary>
        /// 문서를 XML로 변환한다.
        /// </summary>
        /// <param name="documents">문서 리스트</param>
        /// <returns>변환된 XML을 문자열로 얻는다.</returns>
        public static string ToXml(ICollection<Document> documents)
        {
            string val = "";

            try
            {
                XmlDocument xmldoc = new XmlDocument();

                XmlNode xmlnode = xmldoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmldoc.AppendChild(xmlnode);

                XmlElement xmlDocs = xmldoc.CreateElement(string.Empty, "docs", string.Empty);

                foreach (Document doc in documents)
                {
                    XmlElement xmlDoc = xmldoc.CreateElement(string.Empty, "doc", string.Empty);

                    foreach (Field field in doc.Fields)
                    {
                        XmlElement xmlfield = xmldoc.CreateElement(string.Empty, "field", string.Empty);
                        xmlfield.SetAttribute("name", field.Name);
                        xmlfield.SetAttribute("attribute", field.Attribute.ToString());
                        if (field.Value != null)
                        {
                            string type = field.Value.GetType().Name;
                            // The type attribute is the value's CLR type name in lower case, so a
                            // DateTime is written as "datetime", an IPAddress as "ipaddress" and a
                            // Uri as "uri", which ParseFieldValue maps back.
                            xmlfield.SetAttribute("type", type.ToLower());
                            xmlfield.InnerText = field.Value.ToString();
                        }
                        else
                        {
                            // A null value is written as empty text with no type attribute.
                            xmlfield.InnerText = string.Empty;
                        }
                        xmlDoc.AppendChild(xmlfield);
                    }

                    xmlDocs.AppendChild(xmlDoc);
                }

                xmldoc.AppendChild(xmlDocs);

                val = xmldoc.OuterXml;
            }
            catch (Exception ex)
            {
                // Any failure is swallowed, and the method returns an empty string.
                string message = ex.Message;
            }

            return val;
        }

        /// <summary>
        /// XML 또는 InnerXml 문자열로부터 문서 리스트를 얻는다.
        /// </summary>
        /// <param name="xml">변환된 문서 객체</param>
        /// <returns>필드 리스트</returns>
        public static IList<Document> Create(string xml)
        {
            List<Document> documents = new List<Document>();

            // 문서의 무결성 체크
            bool isValide = ValidateXmlData(xml);
            if (!isValide)
            {
                throw new ZendarelDocbaseException("문서의 XML 형식이 바르지 않습니다. ");
            }

            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                xmldoc.XmlResolver = null;
                // A string ending in ".xml" (in any case) is loaded as a file path rather than
                // parsed as XML text. ValidateXmlData makes the same test, so the two must stay in
                // step.
                if (xml.ToLower().EndsWith(".xml"))
                {
                    xmldoc.Load(xml);
                }
                else
                {
                    xmldoc.LoadXml(xml);
                }

                XmlNode xmlNodeDocs = xmldoc.DocumentElement;
                foreach (XmlNode xmlNodeDoc in xmlNodeDocs.ChildNodes)
                {
                    // Documents read back always have Id 0, because ids are not stored in the XML.
                    // They therefore all compare equal and hash alike.
                    Document doc = new Document();

                    foreach (XmlNode xmlNodeField in xmlNodeDoc.ChildNodes)
                    {
                        // Each field element needs a name attribute. If it is missing, the exception
                        // is caught below and rethrown as ZendarelDocbaseException. A field without
                        // a type attribute was written with a null value.
                        string name = xmlNodeField.SelectSingleNode("@name").Value;
                        XmlNode type = xmlNodeField.SelectSingleNode("@type");
                        XmlNode attribute = xmlNodeField.SelectSingleNode("@attribute");
                        string value = xmlNodeField.InnerText;

                        object objValue = type == null ? null : ParseFieldValue(type.Value, value);

                        Field field = new Field(name, objValue, attribute == null ? 0 : (FieldAttributes)Enum.Parse(typeof(FieldAttributes), attribute.Value));

                        doc.Fields.Add(field);
                    }

                    documents.Add(doc);
                }
            }
            catch
            {
                // Any error here, including a FormatException from ParseFieldValue, replaces the
                // original exception, and its details are dropped.
                throw new ZendarelDocbaseException("문서의 XML 무결성 체크중 오류가 발생했습니다.");
            }

            return documents;
        }

        public static bool ValidateXmlData(string xml)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;
                // The schema is added with an empty target namespace, so the document elements
                // must have no namespace.
                settings.Schemas.Add(string.Empty, System.Xml.XmlReader.Create(AssemblyHelper.GetStream(typeof(Zendarel.Documents.Document), "Documents.Document.xsd")));
                settings.ValidationType = ValidationType.Schema;

                settings.ValidationEventHandler += new ValidationEventHandler((object sender, ValidationEventArgs args) =>
                {
                    // Any warning or error aborts validation. The exception thrown here surfaces
                    // from Read and is caught below.
                    if(args.Severity == XmlSeverityType.Warning || args.Severity == XmlSeverityType.Error) 
                        throw new ZendarelDocbaseException("XML 문서가 유효성 체크에 실패하였습니다.");
                });

                XmlReader validator;
                if (xml.ToLower().EndsWith(".xml"))
                {
                    validator = XmlReader.Create(xml, settings);
                }
                else
                {
                    validator = XmlReader.Create(new System.IO.StringReader(xml), settings);
                }

                // Validation only happens as the reader advances, so the whole input must be read
                // to the end.
                while (validator.Read())
                {
                    string n = validator.Name;
                }

                validator.Close();
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                throw new ZendarelDocbaseException("문서의 스키마를 검증하지 못했습니다.");
            }

            return true;
        }

        public static object ParseFieldValue(string type, string value)
        {
            // An empty value stays an empty string whatever its type, so an empty int field does
            // not come back as an int.
            if (value == "") return "";
            
            if (type == "ipaddress") return IPAddress.Parse(value);
            if (type == "int32") return int.Parse(value);
            // Parsing uses the current culture, as ToString did when writing. Decimal and date
            // text only round-trip if the culture is the same.
            if (type == "single") return float.Parse(value);
            if (type == "double") return double.Parse(value);
            if (type == "datetime") return DateTime.Parse(value);
            if (type == "uri") return new Uri(value);

            // Unknown type names leave the value as a string.
            return value;
        }

        #endregion
    }
}
