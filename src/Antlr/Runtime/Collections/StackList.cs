namespace Antlr.Runtime.Collections
{
    /// <summary>
    /// The stack type that the query parser names in its aliases.
    /// </summary>
    public class StackList
    {
    }
}
