/*
 * Supplies the standard accessor classes behind the AccessorFactory abstraction. Each override
 * builds a fresh concrete accessor and returns it through its interface. The factory holds no
 * fields, so repeated calls never return a shared instance. Analyzers and formatters are handed
 * straight to the constructors, and none of the arguments is checked here.
 */
namespace Zendarel.Index.Accessors
{
    class StandardAccessorFactory : Zendarel.Index.Accessors.AccessorFactory
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public StandardAccessorFactory() : base()
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Zendarel.Index.Accessors.IBHSIndexAccessor CreateBHSIndexAccesser(Zendarel.Analysis.IAnalyzer analyzer, System.Runtime.Serialization.IFormatter formatter)
        {
            Zendarel.Index.Accessors.IBHSIndexAccessor accessor = new Zendarel.Index.Accessors.BHSIndexAccessor(analyzer, formatter);
            Zendarel.Index.Accessors.IBHSIndexAccessor r = accessor;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Zendarel.Index.Accessors.IBufferedIndexAccessor CreateBufferedIndexAccesser(Zendarel.Analysis.IAnalyzer analyzer, System.Runtime.Serialization.IFormatter formatter)
        {
            Zendarel.Index.Accessors.IBufferedIndexAccessor accessor = new Zendarel.Index.Accessors.BufferedIndexAccessor(analyzer, formatter);
            Zendarel.Index.Accessors.IBufferedIndexAccessor r = accessor;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Zendarel.Index.Accessors.IDocumentAccessor CreateDocumentAccesser(System.Runtime.Serialization.IFormatter formatter)
        {
            Zendarel.Index.Accessors.IDocumentAccessor accessor = new Zendarel.Index.Accessors.DocumentAccessor(formatter);
            Zendarel.Index.Accessors.IDocumentAccessor r = accessor;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Zendarel.Index.Accessors.IIndexAccessor CreateIndexAccesser(Zendarel.Analysis.IAnalyzer analyzer, System.Runtime.Serialization.IFormatter docFormatter, System.Runtime.Serialization.IFormatter indexDocInfoFormatter, System.Runtime.Serialization.IFormatter sequenceDocInfoFormatter)
        {
            Zendarel.Index.Accessors.IIndexAccessor accessor = new Zendarel.Index.Accessors.IndexAccessor(analyzer, docFormatter, indexDocInfoFormatter, sequenceDocInfoFormatter);
            Zendarel.Index.Accessors.IIndexAccessor r = accessor;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Zendarel.Index.Accessors.IIndexAccessor CreateIndexAccesser(Zendarel.Analysis.IAnalyzer analyzer)
        {
            Zendarel.Index.Accessors.IIndexAccessor accessor = new Zendarel.Index.Accessors.IndexAccessor(analyzer);
            Zendarel.Index.Accessors.IIndexAccessor r = accessor;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Zendarel.Index.Accessors.IKeyIndexAccessor CreateKeyIndexAccesser()
        {
            Zendarel.Index.Accessors.IKeyIndexAccessor accessor = new Zendarel.Index.Accessors.KeyIndexAccessor();
            Zendarel.Index.Accessors.IKeyIndexAccessor r = accessor;
            return r;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override Zendarel.Index.Accessors.ISequenceAccessor CreateSequenceAccesser(System.Runtime.Serialization.IFormatter formatter)
        {
            Zendarel.Index.Accessors.ISequenceAccessor accessor = new Zendarel.Index.Accessors.SequenceAccessor(formatter);
            Zendarel.Index.Accessors.ISequenceAccessor r = accessor;
            return r;
        }
    }
}
