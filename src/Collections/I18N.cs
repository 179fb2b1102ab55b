namespace Zendarel.I18N
{
    /// <summary>
    /// Parameter names of the collections' exceptions.
    /// </summary>
    internal static class _zendarel
    {
        public const string BigList_Index = "index";
    }
}
