/*
 * Concrete AccessorFactory for the SQLite backend. Each override constructs a new accessor from
 * Zendarel.Index.Accessors.SQLite and returns it through its interface, passing the analyzer and
 * formatters through unchanged. Nothing is cached or shared between calls, so each call yields a
 * separate instance. The document accessor returned here still needs New or Open before use. Two
 * CreateIndexAccesser overloads exist: one takes only an analyzer, and the other also takes
 * formatters for documents, index doc info and sequence doc info.
 */
using System;
using Zendarel.Documents;
using System.Runtime.Serialization;
using Zendarel.Analysis;
using Zendarel.Index.Accessors.SQLite;

namespace Zendarel.Index.Accessors
{
    internal class SQLiteAccessorFactory : AccessorFactory
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IBHSIndexAccessor CreateBHSIndexAccesser(IAnalyzer analyzer, IFormatter formatter)
        {
            // The analyzer and formatter go straight to the constructor; the factory performs no
            // checks on them.
            IBHSIndexAccessor ba = new BHSIndexAccessor(analyzer,formatter);
            return ba;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IBufferedIndexAccessor CreateBufferedIndexAccesser(IAnalyzer analyzer, IFormatter formatter)
        {
            IBufferedIndexAccessor ba = new BufferedIndexAccessor(analyzer, formatter);
            return ba;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IDocumentAccessor CreateDocumentAccesser(IFormatter formatter)
        {
            // The formatter is only stored by the constructor, and is assigned to the document
            // list once New or Open runs.
            IDocumentAccessor ba = new DocumentAccessor(formatter);
            return ba;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IIndexAccessor CreateIndexAccesser(IAnalyzer analyzer, IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter)
        {
            // The three formatters are passed in the order documents, index doc info, sequence doc
            // info, matching the parameter order of this override.
            IIndexAccessor ba = new IndexAccessor(analyzer, docFormatter,indexDocInfoFormatter,sequenceDocInfoFormatter);
            return ba;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IIndexAccessor CreateIndexAccesser(IAnalyzer analyzer)
        {
            // This overload supplies no formatters, leaving their choice to the single-argument
            // IndexAccessor constructor.
            IIndexAccessor ba = new IndexAccessor(analyzer);
            return ba;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IKeyIndexAccessor CreateKeyIndexAccesser()
        {
            // The key index accessor takes neither an analyzer nor a formatter.
            IKeyIndexAccessor ba = new KeyIndexAccessor();
            return ba;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override ISequenceAccessor CreateSequenceAccesser(IFormatter formatter)
        {
            ISequenceAccessor ba = new SequenceAccessor(formatter);
            return ba;
        }
    }
}
