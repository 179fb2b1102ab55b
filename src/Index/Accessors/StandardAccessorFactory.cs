/*
 * Supplies the standard accessor implementations behind the AccessorFactory contract. Each
 * override constructs a new instance of the matching accessor class and passes its arguments
 * through unchanged, so nothing is cached or shared between calls. The analyzer and formatter
 * arguments therefore decide how the returned accessor tokenizes and serializes, and callers that
 * need different behavior pass different objects here.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Zendarel.Analysis;

namespace Zendarel.Index.Accessors
{
    /// <summary><see cref="AccessorFactory"/>の実装。</summary>
    /// <remarks>戻り値は以下の通りです。
    /// <ul>
    /// <li><see cref="IBHSIndexAccessor"/></li>
    /// <li><see cref="IBufferedIndexAccessor"/></li>
    /// <li><see cref="IDocumentAccessor"/></li>
    /// <li><see cref="IIndexAccessor"/></li>
    /// <li><see cref="IKeyIndexAccessor"/></li>
    /// <li><see cref="ISequenceAccessor"/></li>
    /// </ul>
    /// </remarks>
    class StandardAccessorFactory : AccessorFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IBHSIndexAccessor CreateBHSIndexAccesser(IAnalyzer analyzer, IFormatter formatter)
        {
            return new BHSIndexAccessor(analyzer,formatter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IBufferedIndexAccessor CreateBufferedIndexAccesser(IAnalyzer analyzer, IFormatter formatter)
        {
            return new BufferedIndexAccessor(analyzer, formatter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDocumentAccessor CreateDocumentAccesser(IFormatter formatter)
        {
            return new DocumentAccessor(formatter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IIndexAccessor CreateIndexAccesser(IAnalyzer analyzer,
            IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter)
        {
            // Three formatters are passed through separately, one for documents and one each for
            // index and sequence document info, in this parameter order.
            return new IndexAccessor(analyzer,
                docFormatter, indexDocInfoFormatter, sequenceDocInfoFormatter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IIndexAccessor CreateIndexAccesser(IAnalyzer analyzer)
        {
            // Only the analyzer is passed; the other settings are left to this IndexAccessor
            // constructor.
            return new IndexAccessor(analyzer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IKeyIndexAccessor CreateKeyIndexAccesser()
        {
            // The key index accessor is the only one built without an analyzer or formatter.
            return new KeyIndexAccessor();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ISequenceAccessor CreateSequenceAccesser(IFormatter formatter)
        {
            // The sequence accessor takes only a formatter and no analyzer.
            return new SequenceAccessor(formatter);
        }

    }

}
