/*
 * Stores a keyword index for each field of a document store: each field has its own SQLiteDict
 * file that maps a keyword to an array of block positions, and the blocks hold compressed lists of
 * IndexDocInfo. New or Open must run first, because they set the directory, the list of field
 * names and the BitTag space manager that every other method uses. Add and AppendData write blocks
 * and record their positions, SelectIndex and SelectIndexBlocks read them back, and the Delete
 * methods remove keywords or single documents. Flush saves the field-name file, each open
 * dictionary and the space manager, and Close flushes before it releases them. Every member that
 * touches shared state takes lock(this).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Zendarel.Documents;
using Zendarel.IO;
using Zendarel.Analysis;
using Zendarel.Collections;
using Zendarel.Collections.SQLite;
using Zendarel.SpaceManagement;
using Zendarel.Exceptions;
using System.IO;
using System.Text;
using Zendarel.Helpers;

namespace Zendarel.Index.Accessors.SQLite
{
    /// <summary>
    /// 其中仅是索引文件之一
    /// </summary>
    internal class BHSIndexAccessor : IBHSIndexAccessor
    {
        /// <summary>
        /// Suffix of each field's dictionary file, which is named "{index}.ext.bhsidx", where index
        /// is the field's position in m_FieldNames.
        /// </summary>
        private const string c_Extention = "ext.bhsidx";
        /// <summary>
        /// Holds the field names, one UTF-8 line each, in the order that gives each field its file
        /// index.
        /// </summary>
        private const string c_SchemaFile = "fields.bhsidx";
        /// <summary>
        /// Stream name in the directory that backs the BitTag space manager holding all doc-list
        /// blocks.
        /// </summary>
        private const string c_FreePointerFile = "bhsidx";
        private const int c_Version = 2;

        #region 属性及字段

        /// <summary>
        /// Cache of the per-field dictionaries that have been opened or created, keyed by field
        /// name; it fills lazily through CreateOrOpenAccessor and OpenIBHS.
        /// </summary>
        private IDictionary<string, SQLiteDict> m_IndexFileAccessors;
        /// <summary>
        /// The position of a name in this list is part of its file name, so entries are only
        /// appended and the order is kept across Flush and Open.
        /// </summary>
        private List<string> m_FieldNames;

        private IFormatter m_Formatter;

        private IDirectory m_Directory;
        public IDirectory Directory
        {
            get { lock (this) { return m_Directory; } }
        }

        private IAnalyzer m_Analyzer;
        private ISpaceManager m_SpaceManager;
        /// <summary>
        /// Set by every change; Flush writes anything only while it is true.
        /// </summary>
        private bool m_unflushed = false;

        public List<string> FieldNames {
            get { lock (this) { return m_FieldNames; } }
        }

        /// <summary>
        /// Add clears this list on each call, so it holds at most the one keyword that the last Add
        /// created.
        /// </summary>
        private List<string> m_KeyWordList;
        public List<string> AllKeys {
            get { lock (this) { return m_KeyWordList; } }
        }

        private IIndexAccessor m_OwnerIndexAccessor;
        public IIndexAccessor OwnerIndexAccessor
        {
            get { return m_OwnerIndexAccessor; }
            set { m_OwnerIndexAccessor = value; }
        }

        #endregion

        /// <summary>
        /// Leaves the directory, field list and space manager unset; New or Open must be called
        /// before any index operation.
        /// </summary>
        internal BHSIndexAccessor( IAnalyzer analyzer,IFormatter formatter)
        {
            m_unflushed = false;
            m_Formatter = formatter;
            m_Analyzer = analyzer;
            m_KeyWordList = new List<string>();
        }

        #region Implmention of IIndexAccessor

        public void New( IDirectory dir )
        {
            lock (this)
            {
                m_Directory = dir;
                m_FieldNames = new List<string>();
                m_IndexFileAccessors = new Dictionary<string, SQLiteDict>();

                Stream stream = m_Directory.New( c_FreePointerFile );
                m_SpaceManager = new BitTag( stream );
                // Marking the new index as unflushed makes the first Flush write the field-name
                // file even if no field has been added, which Open later needs.
                m_unflushed = true;
            }
        }
        public void Open( IDirectory dir )
        {
            lock (this)
            {
                m_Directory = dir;
                // Reads the saved names back in their saved order, so each name maps to the same
                // dictionary file as before.
                m_FieldNames = ReadFieldNames();
                m_IndexFileAccessors = new Dictionary<string, SQLiteDict>();
                // Opens the existing space-manager stream instead of creating a new one, so
                // positions stored in the dictionaries stay valid.
                Stream stream = m_Directory.Open( c_FreePointerFile );
                m_SpaceManager = new BitTag( stream );
            }
        }
        public void Add( string fieldname, string keyword, List<IndexDocInfo> docList )
        {
            lock (this)
            {
                m_KeyWordList.Clear();
                // Creates the field's dictionary file if the field is new, so Add works for fields
                // never seen before.
                IBHS ibhs = CreateOrOpenAccessor( fieldname );
                if( ibhs.ContainsKey( keyword ) )
                {
                    long[] pos = ibhs[keyword] as long[];
                    byte[] info = ObjectConverter.DocListToBytes( docList, m_Formatter );
                    info = CompressionHelper.Compress( info );
                    // Each block holds a 4-byte length prefix followed by the compressed doc list;
                    // for example, 100 compressed bytes give a 104-byte block with the length 100
                    // at offset 0 and the data from offset 4.
                    byte[] sizeInfo = BitConverter.GetBytes( info.Length );
                    ISpaceBlock block = m_SpaceManager.Allocate( 4 + info.Length );
                    block.SetData( sizeInfo, 0 );
                    block.SetData( info, 4 );
                    // A keyword that already exists gets one more block: its position array is
                    // copied, grows by one and is stored again.
                    List<long> l = new List<long>( pos );
                    l.Add( block.Position );
                    ibhs[keyword] = l.ToArray();
                }
                else
                {// 创建一个新的数据块。
                    byte[] info = ObjectConverter.DocListToBytes( docList, m_Formatter );
                    info = CompressionHelper.Compress( info );
                    byte[] sizeInfo = BitConverter.GetBytes( info.Length );
                    ISpaceBlock block = m_SpaceManager.Allocate( 4 + info.Length );
                    block.SetData( sizeInfo, 0 );
                    block.SetData( info, 4 );
                    long[] pos = new long[] { block.Position };
                    ibhs.Add( keyword, pos );
                    // Only keywords that are new to the field are recorded in AllKeys.
                    m_KeyWordList.Add( keyword );
                }
                m_unflushed = true;
            }
        }
        public void AppendData( string fieldname, string keyword, List<ISpaceBlock> blocks )
        {
            lock (this)
            {
            m_unflushed = true;
            int size = 0;
            foreach( ISpaceBlock block in blocks )
            {
                // The new block gets the summed used sizes, so it can hold the used part of every
                // source block.
                size += block.Header.Size;
            }
            IBHS ibhs = CreateOrOpenAccessor( fieldname );
            // The space is allocated before the keyword is linked to it, so the position can be
            // added straight away.
            ISpaceBlock newBlock = m_SpaceManager.Allocate( size );

            if( ibhs.ContainsKey( keyword ) )
            {
                long[] poss = ibhs[keyword] as long[];
                List<long> l = new List<long>( poss );
                l.Add( newBlock.Position );
                ibhs[keyword] = l.ToArray();
            }
            else
            {
                long[] poss = new long[] { newBlock.Position };
                ibhs.Add( keyword, poss );
            }

            foreach( ISpaceBlock block in blocks )
            {
                int pos = 0;
                // Copies the raw bytes, length prefixes included, in pieces of up to 32768 bytes;
                // the new block then holds several length-prefixed records one after another,
                // which SelectIndex reads in sequence.
                while( pos < block.Header.Size )
                {
                    byte[] info = block.GetData( pos, 32768 );
                    // Writes at the current used size of the new block, so each piece is appended
                    // after the one before.
                    newBlock.SetData( info, newBlock.Header.Size );
                    pos += info.Length;
                }
            }
            // After the copy the used size should equal the capacity allocated from the summed
            // sizes above.
            System.Diagnostics.Debug.Assert( newBlock.Header.Size == newBlock.Header.Capacity,
                "块写入不完整。",
                string.Format( "写入{0}字节，实际应写入:{1}字节。", newBlock.Header.Size, newBlock.Header.Capacity ) );
            }
        }

        public void Delete( string fieldname, string keyword )
        {
            lock (this)
            {
                IBHS ibhs = CreateOrOpenAccessor( fieldname );
                if( ibhs.ContainsKey( keyword ) )
                {
                    // Removes only the keyword's entry in the field dictionary; the blocks it
                    // pointed to are not freed here.
                    ibhs.Remove( keyword );
                    m_unflushed = true;

                }
            }
        }

        public void Delete( Zendarel.Documents.Document doc )
        {
            lock (this)
            {
                foreach( Field field in doc.Fields )
                {
                    // Only fields marked Index have entries to remove; other fields are skipped.
                    if( ( field.Attribute & FieldAttributes.Index ) == FieldAttributes.Index )
                    {
                        IBHS ibhs = CreateOrOpenAccessor( field.Name );
                        if( ( field.Attribute & FieldAttributes.Analyse ) == FieldAttributes.Analyse )
                        {
                            // Analysed fields are split into tokens in the same way as when
                            // indexing, and the document is removed from each token's keyword.
                            using ( ITokenStream stream = m_Analyzer.GetTokenStream( field ) )
                            {
                                while( stream != null && stream.Next() )
                                {
                                    this.DeleteKeywordDocIndex( ibhs, stream.Current.Keyword, doc.Id );
                                    m_unflushed = true;
                                }
                            }
                        }
                        else
                        {
                            // Fields that are not analysed use their whole value as a single
                            // keyword.
                            string keyword = field.Value.ToString();
                            this.DeleteKeywordDocIndex( ibhs, keyword, doc.Id );
                            m_unflushed = true;
                        }
                    }
                }
            }
        }

        public List<IndexDocInfo> SelectIndex( string fieldname, string keyword, int length )
        {
            lock (this)
            {
                // OpenIBHS does not create files, so an unknown field gives null, while a known
                // field with no such keyword gives an empty list.
                IBHS bhs = OpenIBHS( fieldname );
                if( bhs != null )
                {
                    List<IndexDocInfo> list = new List<IndexDocInfo>();

                    if( bhs.ContainsKey( keyword ) )
                    {
                        long[] value = bhs[keyword] as long[];
                        if( value != null )
                            Console.Write( "BITree访问:" + fieldname + "." + keyword + ":" + length + "/" + value.Length );
                        int access = 0;
                        foreach( long v in value )
                        {
                            access++;
                            try
                            {
                                ISpaceBlock space = m_SpaceManager.GetBlock( v );

                                int pos = 0;
                                // A block may hold several records one after another, each a
                                // 4-byte length followed by that many compressed bytes; the loop
                                // reads them until the used size is reached.
                                while( pos < space.Header.Size )
                                {
                                    byte[] sizeInfo = space.GetData( pos, 4 );
                                    pos += 4;
                                    int size = BitConverter.ToInt32( sizeInfo, 0 );

                                    byte[] info = space.GetData( pos, size );
                                    pos += info.Length;
                                    info = CompressionHelper.Decompress( info );
                                    List<IndexDocInfo> infos = ObjectConverter.BytesToDocList( info, m_Formatter );
                                    list.AddRange( infos );
                                    // Stops once enough entries are collected; the second check
                                    // below also leaves the loop over blocks.
                                    if( list.Count >= length )
                                    {
                                        break;
                                    }
                                }
                                if( list.Count >= length )
                                    break;
                            }
                            catch( Exception ex )
                            {
                                // A block that fails to read or decode is reported and skipped,
                                // and the remaining blocks are still read.
                                ExceptionManager.Publish( ex, ExceptionPublishWays.Console | ExceptionPublishWays.File );
                            }
                        }
                        Console.WriteLine( "禁止了?次BitTree块缓存。", access );
                    }
                    // The last record read may go past the limit; for example, length 10 with 8
                    // entries plus a record of 5 gives 13, cut back to 10.
                    if ( list.Count > length )
                        list.RemoveRange( length, list.Count - length );
                    return list;
                }
                return null;
            }
        }
        public List<IndexDocInfo> SelectIndex( string fieldname, string keyword )
        {
            // Int32.MaxValue means no limit, so every entry of every block is returned.
            return SelectIndex( fieldname, keyword, Int32.MaxValue );
        }
        /// <summary>
        /// Returns the raw blocks without decoding them, in the form AppendData takes to merge them
        /// under another keyword.
        /// </summary>
        public List<ISpaceBlock> SelectIndexBlocks( string fieldname, string keyword )
        {
            lock (this)
            {
                IBHS bhs = OpenIBHS( fieldname );
                if( bhs != null && bhs.ContainsKey( keyword ) )
                {
                    long[] value = bhs[keyword] as long[];
                    List<ISpaceBlock> blocks = new List<ISpaceBlock>();
                    foreach( long v in value )
                    {
                        // Blocks are returned in stored order, matching the position array.
                        blocks.Add( m_SpaceManager.GetBlock( v ) );
                    }
                    return blocks;
                }
                return null;
            }
        }

        internal IDictionaryEnumerator GetEnumerator( string fieldname )
        {
            lock (this)
            {
                IBHS bhs = OpenIBHS( fieldname );
                // Returns null for a field that has no dictionary, so callers must check before
                // enumerating.
                return bhs != null ? bhs.GetEnumerator() : null;
            }
        }
        internal int GetIndexCount( string fieldname )
        {
            lock (this)
            {
                IBHS bhs = OpenIBHS( fieldname );
                return bhs != null ? bhs.Count : 0;
            }
        }
        public ICollection GetKeys( string fieldname )
        {
            lock (this)
            {
                IBHS bhs = OpenIBHS( fieldname );
                if( bhs != null )
                    return bhs.Keys;
                // An unknown field gives an empty collection rather than null.
                return new string[0];
            }
        }

        #endregion

        #region Implmention of IIndexAccessor

        public void Flush()
        {
            lock (this)
            {
                // Without pending changes nothing is written, so calling Flush more than once
                // costs nothing.
                if ( m_unflushed )
                {
                    // The field-name file is rewritten first, so it lists every dictionary file
                    // created since the last flush.
                    WriteFieldNames( m_FieldNames );

                    foreach( IBHS bs in m_IndexFileAccessors.Values )
                    {
                        bs.Flush();
                    }

                    m_SpaceManager.Flush();
                    m_Directory.Flush();
                    m_unflushed = false;
                }
            }
        }

        /// <summary>
        /// Flushes first so pending changes are saved; afterwards the caches are empty and the
        /// space manager is closed, so New or Open must run again before reuse.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                Flush();
                foreach( IBHS bs in m_IndexFileAccessors.Values )
                {
                    bs.Close();
                }

                m_IndexFileAccessors.Clear();
                m_FieldNames.Clear();

                m_SpaceManager.Close();
            }
        }

        #endregion

        public void Analyse()
        {
            lock (this)
            {
                ConsoleHelper.WriteTitle( "索引分析" );
                foreach( string fieldname in FieldNames )
                {
                    // Makes sure the field's dictionary is in the cache, so the indexer on the
                    // next line finds it.
                    OpenIBHS( fieldname );
                    ConsoleHelper.WriteKeyValue( "字段索引数", string.Format( "{0}: {1}", fieldname, m_IndexFileAccessors[fieldname].Count ) );
                }
                // The stream length is shown in megabytes, for example 5242880 bytes gives 5.
                ConsoleHelper.WriteKeyValue( "数据大小(MB)", m_SpaceManager.StreamLength / 1048576.0 );
                ConsoleHelper.WriteLine();
            }
        }

        private IBHS CreateOrOpenAccessor( string fieldname )
        {
            lock (this)
            {
                if( m_IndexFileAccessors.ContainsKey( fieldname ) )
                {
                    return m_IndexFileAccessors[fieldname];
                }

                // The file index comes from the position in m_FieldNames; fields "title" and
                // "body" with a new field "date" give "2.ext.bhsidx".
                int index = m_FieldNames.IndexOf( fieldname );
                if( index >= 0 )
                {
                    string file = Path.Combine( m_Directory.Path, String.Format( "{0}.{1}", index, c_Extention ) );
                    // A known field whose file is not there yet, such as one added to the list but
                    // never flushed, gets a new file instead of an error.
                    SQLiteDict bhs = SQLiteDict.OpenOrCreate( file, false, true );
                    bhs.Formatter = m_Formatter;
                    m_IndexFileAccessors.Add( fieldname, bhs );
                    return bhs;
                }
                else
                {
                    // A new field takes the next free index, and its name is appended so the index
                    // matches its position in the list.
                    index = m_FieldNames.Count;
                    string file = Path.Combine( m_Directory.Path, String.Format( "{0}.{1}", index, c_Extention ) );
                    SQLiteDict bhs = SQLiteDict.Create( file, false, true );
                    bhs.Formatter = m_Formatter;
                    m_FieldNames.Add( fieldname );
                    m_IndexFileAccessors.Add( fieldname, bhs );
                    return bhs;
                }
            }
        }
        private IBHS OpenIBHS( string fieldname )
        {
            lock (this)
            {
                if( m_IndexFileAccessors.ContainsKey( fieldname ) )
                {
                    return m_IndexFileAccessors[fieldname];
                }

                int index = m_FieldNames.IndexOf( fieldname );
                if( index >= 0 )
                {
                    string file = Path.Combine( m_Directory.Path, String.Format( "{0}.{1}", index, c_Extention ) );
                    // Opens only an existing file; a field that is not in the list gives null, and
                    // no file is created.
                    SQLiteDict bhs = SQLiteDict.Open( file, true );
                    bhs.Formatter = m_Formatter;
                    m_IndexFileAccessors.Add( fieldname, bhs );
                    return bhs;
                }
                return null;
            }
        }

        private List<string> ReadFieldNames()
        {
            lock (this)
            {
                List<string> f = new List<string>();
                using ( Stream s = m_Directory.Open( c_SchemaFile ) )
                using ( StreamReader reader = new StreamReader( s, Encoding.UTF8 ) )
                {
                    // Peek returns -1 at the end of the stream, which ends the loop after the last
                    // line.
                    while( reader.Peek() > 0 )
                    {
                        f.Add( reader.ReadLine() );
                    }
                }
                return f;
            }
        }
        private void WriteFieldNames( IList<string> fields )
        {
            lock (this)
            {
                // Rewrites the whole file each time, one name per line in list order, which fixes
                // the index of each field.
                using ( Stream s = m_Directory.New( c_SchemaFile, true ) )
                using ( StreamWriter writer = new StreamWriter( s, Encoding.UTF8 ) )
                {
                    foreach( string item in fields )
                    {
                        writer.WriteLine( item );
                    }
                }
            }
        }

        /// <summary>
        /// For each block, every length-prefixed record is decoded. The first entry with docid is
        /// removed and the entries are re-encoded in place as one record. The keyword is dropped only when
        /// the summed Header.Size of its blocks is zero.
        /// </summary>
        private void DeleteKeywordDocIndex( IBHS ibhs, string keyword, int docid )
        {
            lock (this)
            {
                if( ibhs.ContainsKey( keyword ) )
                {
                    long[] pos = ibhs[keyword] as long[];

                    int count = 0;
                    foreach( long p in pos )
                    {
                        ISpaceBlock block = m_SpaceManager.GetBlock( p );

                        // The whole block is read into memory and decoded record by record, up to
                        // its used size.
                        byte[] datas = block.GetData();
                        byte[] sizeInfo = new byte[4];

                        using ( MemoryStream memoryStream = new MemoryStream( datas ) )
                        {
                            List<IndexDocInfo> docInfoList = new List<IndexDocInfo>();
                            while( memoryStream.Position < block.Header.Size )
                            {
                                memoryStream.Read( sizeInfo, 0, 4 );
                                int size = BitConverter.ToInt32( sizeInfo, 0 );
                                byte[] docListInfo = new byte[size];
                                memoryStream.Read( docListInfo, 0, docListInfo.Length );

                                docListInfo = CompressionHelper.Decompress( docListInfo );

                                docInfoList.AddRange( ObjectConverter.BytesToDocList( docListInfo, m_Formatter ) );
                            }
                            for( int i = 0; i < docInfoList.Count; i++ )
                            {
                                if( docInfoList[i].DocId == docid )
                                {
                                    docInfoList.RemoveAt( i );
                                    break;
                                }
                            }

                            // All remaining entries of the block are encoded again as one record,
                            // compressed and written from offset 0 with a new length prefix.
                            datas = ObjectConverter.DocListToBytes( docInfoList, m_Formatter );

                            datas = CompressionHelper.Compress( datas );
                            sizeInfo = BitConverter.GetBytes( datas.Length );
                            block.SetData( sizeInfo, 0 );
                            block.SetData( datas, 4 );
                        }

                        // The used sizes of all blocks are added up after the rewrite to decide
                        // whether the keyword stays.
                        count += block.Header.Size;
                    }
                    if ( count == 0 )
                    {
                        ibhs.Remove( keyword );
                    }
                    // Set whenever the keyword exists, even if no block contained the document.
                    m_unflushed = true;
                }
            }
        }
    }
}
