namespace Zendarel.Sgml
{
	internal class AttDef {
	    internal string Default;             // default value from the DTD
	}
}
