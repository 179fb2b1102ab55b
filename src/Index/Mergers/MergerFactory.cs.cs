/*
 * Builds index mergers, returning each new concrete instance through its interface. The argument
 * shapes follow the accessor factory: most mergers take one formatter, the key merger takes none,
 * and the index merger takes either an analyzer alone or an analyzer with three formatters. The
 * class is static and has no fields, so nothing is cached and every call yields a separate merger.
 */
namespace Zendarel.Index.Mergers
{
    static class MergerFactory
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Zendarel.Index.Mergers.IBHSIndexMerger CreateBHSIndexMerger(System.Runtime.Serialization.IFormatter formatter)
        {
            Zendarel.Index.Mergers.IBHSIndexMerger merger = new Zendarel.Index.Mergers.BHSIndexMerger(formatter);
            Zendarel.Index.Mergers.IBHSIndexMerger r = merger;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Zendarel.Index.Mergers.IBufferedIndexMerger CreateBufferedIndexMerger(System.Runtime.Serialization.IFormatter formatter)
        {
            Zendarel.Index.Mergers.IBufferedIndexMerger merger = new Zendarel.Index.Mergers.BufferedIndexMerger(formatter);
            Zendarel.Index.Mergers.IBufferedIndexMerger r = merger;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Zendarel.Index.Mergers.IDocumentMerger CreateDocumentMerger(System.Runtime.Serialization.IFormatter formatter)
        {
            Zendarel.Index.Mergers.IDocumentMerger merger = new Zendarel.Index.Mergers.DocumentMerger(formatter);
            Zendarel.Index.Mergers.IDocumentMerger r = merger;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Zendarel.Index.Mergers.IKeyMerger CreateKeyMerger()
        {
            Zendarel.Index.Mergers.IKeyMerger merger = new Zendarel.Index.Mergers.KeyMerger();
            Zendarel.Index.Mergers.IKeyMerger r = merger;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Zendarel.Index.Mergers.IIndexMerger CreateIndexMerger(Zendarel.Analysis.IAnalyzer analyzer)
        {
            Zendarel.Index.Mergers.IIndexMerger merger = new Zendarel.Index.Mergers.IndexMerger(analyzer);
            Zendarel.Index.Mergers.IIndexMerger r = merger;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Zendarel.Index.Mergers.IIndexMerger CreateIndexMerger(Zendarel.Analysis.IAnalyzer analyzer, System.Runtime.Serialization.IFormatter docFormatter, System.Runtime.Serialization.IFormatter indexDocInfoFormatter, System.Runtime.Serialization.IFormatter sequenceDocInfoFormatter)
        {
            Zendarel.Index.Mergers.IIndexMerger merger = new Zendarel.Index.Mergers.IndexMerger(analyzer, docFormatter, indexDocInfoFormatter, sequenceDocInfoFormatter);
            Zendarel.Index.Mergers.IIndexMerger r = merger;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Zendarel.Index.Mergers.ISequenceMerger CreateSequenceMerger(System.Runtime.Serialization.IFormatter formatter)
        {
            Zendarel.Index.Mergers.ISequenceMerger merger = new Zendarel.Index.Mergers.SequenceMerger(formatter);
            Zendarel.Index.Mergers.ISequenceMerger r = merger;
            return r;
        }
    }
}
