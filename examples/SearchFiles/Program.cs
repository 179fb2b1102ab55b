/*
 * Indexes every .txt file of a folder into a throwaway index under the temp path, then searches it
 * for one word and prints each hit's path and highlighted snippet. Each file becomes one document
 * with an analysed, indexed text field and a stored-only path field. The finally block closes the
 * index and removes its folder on every way out, including exceptions.
 */
using System;
using System.IO;
using System.Text;
using Zendarel.Documents;
using Zendarel.Helpers;
using Zendarel.Index;
using Zendarel.Index.Builders;
using Zendarel.Search;
using Zendarel.Search.Highlight;

namespace SearchFiles
{
    /// <summary>
    /// Indexes the .txt files of a folder and prints the files that hold a word, each with a
    /// highlighted snippet: SearchFiles.exe folder wordlist word
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 for a wrong argument count, before any index folder exists.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: SearchFiles.exe <folder> <word list, one word a line> <word>");
                return 2;
            }

            // A fresh GUID, formatted without hyphens, keeps each run's index folder apart from
            // others.
            string indexPath = Path.Combine(Path.GetTempPath(), "SearchFiles-" + Guid.NewGuid().ToString("N"));
            IndexManager index = IndexBuilder.Create(DictionaryHelper.Open(args[1], Encoding.UTF8));
            index.OpenOrNew(indexPath);
            try
            {
                foreach (string file in Directory.GetFiles(args[0], "*.txt"))
                {
                    Document doc = new Document();
                    doc.Fields.Add(new Field("text", File.ReadAllText(file), FieldAttributes.Index | FieldAttributes.Analyse));
                    // The two-argument Field passes attribute 0, so the path is only stored, not
                    // indexed.
                    doc.Fields.Add(new Field("path", file));
                    index.Add(doc);
                }

                IndexSearcher searcher = new IndexSearcher(index);
                // Lowercased with the invariant culture, so "Word" and "WORD" look up the same
                // term.
                Hits hits = searcher.Search(new TermQuery(new Term("text", args[2].ToLowerInvariant())));
                Console.WriteLine("{0} file(s) hold \"{1}\"", hits.Count, args[2]);
                foreach (HitDoc hit in hits)
                {
                    Console.WriteLine(hit.GetDoc().GetField("path").Value);
                    Console.WriteLine("    " + new StandardHighlighter(hit).Highlight("text", "[{0}]", 3, 30, 30, "..."));
                }
                return 0;
            }
            finally
            {
                // Closed before the folder is deleted, so the index no longer holds its files.
                index.Close();
                Directory.Delete(indexPath, true);
            }
        }
    }
}
