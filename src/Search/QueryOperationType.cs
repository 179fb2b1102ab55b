namespace Zendarel.Search
{
    /// <summary>
    /// how a <see cref="BooleanQuery"/> joins its two queries
    /// </summary>
    public enum QueryOperationType
    {
        /// <summary>documents matched by both</summary>
        AND,
        /// <summary>documents matched by either</summary>
        OR
    }
}
