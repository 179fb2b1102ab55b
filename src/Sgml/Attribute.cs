using System;

namespace Zendarel.Sgml
{
	internal class Attribute {
	    internal string Name;                 // attribute name
	    internal AttDef DtdType;              // DTD info about this att, or null if text value is not from predefined list
        internal char QuoteChar;              // attribute quote character.
        internal string literalValue;        // attribute value

	    public void Reset(string name, string value, char quote) {
			Name = name;  
			literalValue = value;
            QuoteChar = quote;
			// Cleared so a reused Attribute does not keep DTD info from its previous use.
			DtdType = null;
	    }

		public string Value { 
			get {
			    // A literal value wins. Otherwise the DTD default is used, if there is one.
			    if (literalValue!=null) return literalValue;
                else if (DtdType!=null) return DtdType.Default;
		        return null;
			}
			set {
				literalValue = value;
		    }
        }

        /// <summary>
        /// True when no literal value was given, even if Value comes from the DTD default.
        /// </summary>
        public bool IsDefault {
            get { return literalValue==null; }
        }
	}
}
