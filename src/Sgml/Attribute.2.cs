using System;

namespace Zendarel.Sgml
{
    /// <summary>
    /// Attribute contains the parsed name, value and DTD info about an attribute.
    /// </summary>
    class Attribute
    {
        internal string       Name;
        internal AttDef       DtdType;
        internal char         QuoteChar;
        internal string       literalValue = null;
        
        /// <summary>
        /// Resets the attribute with a new name, value and quote character.
        /// </summary>
        public void Reset(string name, string value, char quote)
        {
            // DtdType is cleared so a reused record does not keep the previous attribute's DTD
            // default.
            this.Name         = name;
            this.literalValue = value;
            this.QuoteChar    = quote; 
            this.DtdType      = null;
        }

        /// <summary>
        /// Get/Set the attribute value, both the intrinsic and literal values
        /// are set to the same value.
        /// </summary>
        public string Value
        {
            get 
            { 
                // A literal value wins. Otherwise the DTD default is used, and null when neither
                // exists.
                if (literalValue != null)
                {
                    return literalValue; 
                }
                else if (DtdType != null)
                {
                    return DtdType.Default; 
                }
                return null;
            }
            // Setting null makes Value fall back to the DTD default again, and IsDefault becomes
            // true.
            set { this.literalValue = value; }
        }

        /// <summary>
        /// If the attribute value was taken from the defaults of a DtdType, then
        /// it is considered the "default" value.
        /// </summary>
        public bool IsDefault { get { return literalValue == null; } }
    }
}
