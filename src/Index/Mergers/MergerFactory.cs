/*
 * Builds the merger objects through static methods, one per merger kind. Each call returns a new
 * instance that receives the given analyzer and formatter arguments unchanged, and nothing is
 * cached. Its IndexMerger overloads mirror those of StandardAccessorFactory's CreateIndexAccesser,
 * so a merger can be built with the same formatter set as the matching accessor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Zendarel.Analysis;

namespace Zendarel.Index.Mergers
{
    /// <summary>
    /// BHSIndexMerger,BufferedIndexMerger、DocumentMerger,
    /// IndexMerger、KeyMerger、SequenceMergerのインスタンスを生成します。
    /// </summary>
    static class MergerFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IBHSIndexMerger CreateBHSIndexMerger(IAnalyzer analyzer, IFormatter formatter)
        {
            return new BHSIndexMerger(analyzer, formatter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IBufferedIndexMerger CreateBufferedIndexMerger(IAnalyzer analyzer, IFormatter formatter)
        {
            return new BufferedIndexMerger(analyzer, formatter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDocumentMerger CreateDocumentMerger(IFormatter formatter)
        {
            return new DocumentMerger(formatter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IKeyMerger CreateKeyMerger()
        {
            // KeyMerger is built with no analyzer or formatter.
            return new KeyMerger();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IIndexMerger CreateIndexMerger(IAnalyzer analyzer)
        {
            return new IndexMerger(analyzer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IIndexMerger CreateIndexMerger(IAnalyzer analyzer,
            IFormatter docFormatter,
            IFormatter indexDocInfoFormatter,
            IFormatter sequenceDocInfoFormatter)
        {
            // The formatters are passed in the order document, index document info, then sequence
            // document info.
            return new IndexMerger(analyzer,
                docFormatter, indexDocInfoFormatter, sequenceDocInfoFormatter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ISequenceMerger CreateSequenceMerger(IFormatter formatter)
        {
            return new SequenceMerger(formatter);
        }

    }

}
