/*
 * Holds a worksheet page header's text and margin and moves them between three forms: an XML
 * element written to an XmlWriter, an XmlElement read back in, and CodeDom assignment statements
 * added to a method. Both output paths skip any value left at its default, meaning null text or a
 * margin of exactly 0.5. Reading checks the element first and then overwrites both fields from its
 * attributes.
 */
using System;
using System.Globalization;
using System.Xml;
using System.CodeDom;

namespace CarlosAg.ExcelXmlWriter
{
    /// <summary>
    /// Represents the header of the page
    /// </summary>
    public sealed class WorksheetPageHeader : IWriter, IReader, ICodeWriter
    {
        /// <summary>
        /// Default margin; WriteTo and WriteXml compare against this exact 0.5 to skip output, and
        /// ReadXml passes it as the fallback, so all three must change together.
        /// </summary>
        float _margin = 0.5f;
        string _data;

        /// <summary>
        /// Internal, so only code in this assembly can create instances.
        /// </summary>
        internal WorksheetPageHeader()
        { }

        /// <summary>
        /// Gets or sets the Text to show as header on the page
        /// </summary>
        public string Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Gets or sets the margin of the header.
        /// </summary>
        public float Margin
        {
            get { return _margin; }
            set { _margin = value; }
        }

        /// <summary>
        /// ReadXml calls this to reject an element before reading any attributes.
        /// </summary>
        internal static bool IsElement(XmlElement element)
        {
            return Util.IsElement(element, eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111578), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111594));
        }

        #region ICodeWriter Members

        void ICodeWriter.WriteTo(System.CodeDom.CodeTypeDeclaration type,
                                                      System.CodeDom.CodeMemberMethod method,
                                                      System.CodeDom.CodeExpression targetObject)
        {
            // Only null is skipped; an empty string is still emitted as an assignment.
            if (_data != null)
            {
                Util.AddAssignment(method, targetObject, eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111674), _data);
            }
            // Exact float comparison: any value other than 0.5, even 0.5000001, is emitted.
            if (_margin != 0.5F)
            {
                Util.AddAssignment(method, targetObject, eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111686), _margin);
            }
        }

        #endregion

        #region IWriter Members

        void IWriter.WriteXml(XmlWriter writer)
        {
            // This overload takes prefix, local name and namespace URI; the three-argument
            // WriteAttributeString calls below take local name, namespace and value.
            writer.WriteStartElement(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111702), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111708), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111724));
            if (_data != null)
            {
                writer.WriteAttributeString(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111804), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111816), _data);
            }
            if (_margin != 0.5F)
            {
                // Invariant culture writes 0.75 as "0.75" rather than "0,75" under comma-decimal
                // cultures.
                writer.WriteAttributeString(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111896), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111912), _margin.ToString(CultureInfo.InvariantCulture));
            }
            // The element is closed even when neither attribute was written, leaving it empty.
            writer.WriteEndElement();
        }

        #endregion

        #region IReader Members

        void IReader.ReadXml(XmlElement element)
        {
            if (!IsElement(element))
            {
                // The throw happens before either field changes, so a rejected element leaves the
                // old values in place.
                throw new ArgumentException(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(111992), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(112026));
            }

            // Both fields are overwritten, discarding any values set before the read.
            _margin = Util.GetAttribute(element, eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(112044), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(112060), 0.5F);
            _data = Util.GetAttribute(element, eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(112140), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(112152));
        }

        #endregion
    }
}
