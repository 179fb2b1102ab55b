/*
 * Declares the keyword list of one segment: it is created or opened against an IDirectory,
 * keywords go in one at a time or as a collection, and four kinds of lookup return matching
 * keywords as lists rather than documents.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zendarel.IO;

namespace Zendarel.Index.Accessors
{
    /// <summary>
    /// The sorted keyword list of a segment.
    /// </summary>
    internal interface IKeyIndexAccessor
    {
        /// <summary>
        /// Set-only, so an implementation is handed its owning index accessor but callers cannot
        /// read it back through this interface.
        /// </summary>
        IIndexAccessor OwnerIndexAccessor { set; }
        int KeyCount { get; }
        string this[int index] { get; }

        void New(IDirectory dir);
        void Open(IDirectory dir);
        void Add(string keyword);
        void Add(ICollection<string> keywords);
        List<string> SelectPrefix(string prefix);
        List<string> SelectPostfix(string postfix);
        List<string> SelectWildcard(string wildcard);
        List<string> SelectRegex(string pattern);
        /// <summary>
        /// The overload above takes no RegexOptions.
        /// </summary>
        List<string> SelectRegex(string pattern, RegexOptions options);
        List<string> GetKeywords();
        void Flush();
        void Close();
        void Analyse();
    }
}
