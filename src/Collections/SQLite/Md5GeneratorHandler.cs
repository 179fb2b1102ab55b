namespace Zendarel.Collections.SQLite
{
	/// <summary>
	/// 返回元素项的md5字符串。
	/// </summary>
	public delegate string Md5GeneratorHandler(object value);
}
