/*
 * Manages a block of documents whose ids fall in a fixed range. The documents are kept in a
 * BigList under the documents.doclst subdirectory. The next id to hand out and the range bounds
 * are stored as three text lines in seed.doclst. New or Open must run first, because both set
 * directory and documentData. Add hands out increasing ids, and lookups and deletes binary-search
 * the list with a probe Document that carries only the id. Changes raise the update flag, and
 * Flush (also run by Close) writes the seed file and the list only while that flag is set.
 */
namespace Zendarel.Index.Accessors
{
  using System;
  using System.IO;
  using System.Text;
  using System.Runtime.Serialization;

  using Zendarel.Helpers;
  using Zendarel.Documents;
  using Zendarel.Exceptions;
  using Zendarel.Collections;

  using IDirectory = Zendarel.IO.IDirectory;

  /// <summary>
  /// 文档存取类
  /// </summary>
  internal class DocumentAccessor :
    IDocumentAccessor, System.IComparable
  {
    /// <summary>
    /// 目录名
    /// </summary>
    const string DIRECTORY = "documents.doclst";
    /// <summary>
    /// 文档Seed文件名
    /// </summary>
    const string SEED_FILE = "seed.doclst";
    /// <summary>
    /// 最大文档Id
    /// </summary>
    int maxDocId;
    /// <summary>
    /// 最小文档Id
    /// </summary>
    int minDocId;
    /// <summary>
    /// 文档Id的seed
    /// </summary>
    int seed;    
    /// <summary>
    /// 文档数据
    /// </summary>
    IBigList documentData;
    /// <summary>
    /// 格式化工具
    /// </summary>
    IFormatter formatter;    
    /// <summary>
    /// 父目录
    /// </summary>
    IDirectory directory;
    /// <summary>
    /// 更新
    /// </summary>
    bool update = false;
    /// <summary>
    /// 储引存取类
    /// </summary>
    IIndexAccessor ownerIndexAccessor;

    /// <summary>
    /// 储引存取类
    /// </summary>
    public IIndexAccessor OwnerIndexAccessor
    {
      get
      {
        return ownerIndexAccessor;
      }
      set
      {
        ownerIndexAccessor = value;
      }
    }
    /// <summary>
    /// 索引目录
    /// </summary>
    public IDirectory Directory
    {
      get
      {
        lock (this)
        {
          return directory;
        }
      }
    }
    /// <summary>
    /// 文档数据总数
    /// </summary>
    public int DocCount
    {
      get
      {
        lock (this)
        {
          // documentData is null until New or Open has run, so reading this earlier throws.
          return documentData.Count;
        }
      }
    }
    /// <summary>
    /// 文档Id最小值
    /// </summary>
    public int MinDocId
    {
      get
      {
        lock (this)
        {
          return minDocId;
        }
      }
    }
    /// <summary>
    /// 文档Id最大值
    /// </summary>
    public int MaxDocId
    {
      get
      {
        lock (this)
        {
          return maxDocId;
        }
      }
    }
    /// <summary>
    /// 文档Id的Seed
    /// </summary>
    public int Seed
    {
      get
      {
        lock (this)
        {
          return seed;
        }
      }
    }

    /// <summary>
    /// 文档存取类
    /// </summary>
    /// <param name="formatter">格式化工具</param>
    internal DocumentAccessor(IFormatter formatter)
    {
      // Starting with update false means a Flush before any New or change writes nothing.
      this.update = false;
      this.formatter = formatter;
    }

    /// <summary>
    /// 初始化储引文件
    /// </summary>
    /// <param name="dir">索引文件夹</param>
    public void New(IDirectory dir)
    {
      // The default range is 0 to int.MaxValue, and Add only hands out ids below the maximum, so
      // the ids issued run from 0 to 2147483646.
      New(dir, 0, 0x7fffffff);
    }

    /// <summary>
    /// 初始化储引文件
    /// </summary>
    /// <param name="dir">索引文件夹</param>
    /// <param name="minDocId">最小Id</param>
    public void New(IDirectory dir, int minDocId)
    {
      New(dir, minDocId, 0x7fffffff);
    }

    /// <summary>
    /// 初始化储引文件
    /// </summary>
    /// <param name="dir">索引文件夹</param>
    /// <param name="minDocId">最小Id</param>
    /// <param name="maxDocId">最大Id</param>
    public void New(IDirectory dir, int minDocId, int maxDocId)
    {
      lock (this)
      {
        directory = dir;
        // The seed starts at the lower bound, so with minDocId 1000 the first Add gives the
        // document id 1000.
        this.seed = minDocId;
        this.minDocId = minDocId;
        this.maxDocId = maxDocId;

        /// 保存文档数据目录
        IDirectory documentsDirectory = directory.NewDirectory(DIRECTORY);
        documentData = new Zendarel.Collections.BigList(documentsDirectory, 
          formatter);

        /// 新建时清空此目录
        if (documentData.Count > 0)
        {
          // If the list built over the directory already reports items, they are removed so that
          // New always starts from an empty list.
          documentData.Clear();
        }
        // Setting update makes the first Flush write seed.doclst even when no document was added,
        // and Open needs that file.
        update = true;
      }
    }
    /// <summary>
    /// 打开储引文件
    /// </summary>
    /// <param name="dir">文件夹</param>
    public void Open(IDirectory dir)
    {
      lock (this)
      {
        this.directory = dir;
        // The three lines are read as seed, min and max, the same order Flush writes them. A
        // missing line converts to 0, and non-numeric text throws FormatException.
        Stream stream = directory.Open(SEED_FILE);
        using (stream)
        {
          using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
          {
            this.seed = Convert.ToInt32(reader.ReadLine());
            this.minDocId = Convert.ToInt32(reader.ReadLine());
            this.maxDocId = Convert.ToInt32(reader.ReadLine());
          }
        }
        /// 打开文档数据
        IDirectory documentsDirectory = directory.OpenDirectory(DIRECTORY);
        // Open leaves update unchanged, so flushing without further changes rewrites nothing.
        documentData = new Zendarel.Collections.BigList(documentsDirectory,
          formatter);
      }
    }
    /// <summary>
    /// 增加新文档
    /// </summary>
    /// <param name="doc">新文档</param>
    public void Add(Zendarel.Documents.Document doc)
    {
      lock (this)
      {
        // maxDocId itself is never handed out. With min 0 and max 3, the ids 0, 1 and 2 are
        // assigned and the fourth Add throws.
        if (seed < maxDocId)
        {
          // The post-increment gives the caller's document the current seed and then advances it,
          // so deleted ids are never issued again.
          doc.m_DocId = seed++;
          documentData.Add(doc);
          update = true;
        }
        else
        {
          throw new ArgumentOutOfRangeException("文档数量超过最大值");
        }
      }
    }
    /// <summary>
    /// 删除文档
    /// </summary>
    /// <param name="docId">文档Id</param>
    public void Delete(int docId)
    {
      // A Document built from the id alone serves as the search key.
      Delete(new Zendarel.Documents.Document(docId));
    }
    /// <summary>
    /// 删除文档
    /// </summary>
    /// <param name="doc">文档</param>
    public void Delete(Zendarel.Documents.Document doc)
    {
      lock (this)
      {
        /// 搜索文档位置
        int index = BinarySearchHelper.Search(documentData, doc);
        /// 开始删除文档
        if (index >= 0)
        {
          documentData.RemoveAt(index);
          update = true;
        }
      }
    }
    /// <summary>
    /// 选择文档
    /// </summary>
    /// <param name="docId">文档Id</param>
    /// <returns>文档</returns>
    public Zendarel.Documents.Document SelectDoc(int docId)
    {
      lock (this)
      {
        /// 搜索文档位置
        try
        {
          Document doc = new Document();
          doc.m_DocId = docId;
          int index = BinarySearchHelper.Search(documentData, doc);
          return index >= 0 ? documentData[index] as Document : null;
        }
        catch (Exception ex)
        {
          // Any failure during the search or the fetch is published and turned into null, the same
          // result as a missing id.
          ExceptionManager.Publish(ex, ExceptionPublishWays.Default);
          return null;
        }
      }
    }
    /// <summary>
    /// 选择文档
    /// </summary>
    /// <param name="docIds">文档Id的列表</param>
    /// <returns>文档列表</returns>
    public System.Collections.Generic.List<Zendarel.Documents.Document> 
      SelectDoc(int[] docIds)
    {
      lock (this)
      {
        /// 搜索文档位置
        System.Collections.Generic.List<Zendarel.Documents.Document> lst =
          new System.Collections.Generic.List<Document>();
        // Ids that are not found are skipped, so the list can be shorter than docIds and positions
        // need not line up. The nested SelectDoc takes the same lock again, which Monitor allows.
        foreach (int docId in docIds)
        {
          Document doc = SelectDoc(docId);
          if (doc != null)
          {
            lst.Add(doc);
          }
        }
        return lst;
      }
    }
    /// <summary>
    /// 选择文档
    /// </summary>
    /// <param name="docId">文档Id</param>
    /// <param name="formatter">格式化工具</param>
    /// <returns>文档</returns>
    public Document SelectDoc(int docId, IFormatter formatter)
    {
      lock (this)
      {
        /// 搜索文档位置
        try
        {
          Document doc = new Document();
          doc.m_DocId = docId;
          int index = BinarySearchHelper.Search(documentData, doc);
          // The document is read back with the formatter passed by the caller rather than the one
          // given to the constructor.
          return index >= 0 ? documentData.Get(index, formatter) as Document :
            null;
        }
        catch (Exception ex)
        {
          ExceptionManager.Publish(ex, ExceptionPublishWays.Default);
          return null;
        }
      }
    }
    /// <summary>
    /// 更新
    /// </summary>
    public void Flush()
    {
      lock (this)
      {
        if (update)
        {
          /// 保存seed
          using (Stream stream = directory.New(SEED_FILE, true))
          {
            using (StreamWriter writer = new StreamWriter(stream, 
              Encoding.UTF8))
            {
              /// 写入三个值
              writer.WriteLine(seed.ToString());
              writer.WriteLine(minDocId.ToString());
              writer.WriteLine(maxDocId.ToString());
            }
          }

          /// 文档
          documentData.Flush();

          /// 索引目录
          directory.Flush();
          /// 已经更新
          update = false;
        }
      }
    }
    /// <summary>
    /// 关闭
    /// </summary>
    public void Close()
    {
      lock (this)
      {
        // Flushing before closing the list makes sure pending changes reach disk while
        // documentData is still open.
        Flush();
        documentData.Close();
      }
    }
    /// <summary>
    /// 分析
    /// </summary>
    public void Analyse()
    {
      lock (this)
      {
        ConsoleHelper.WriteTitle("储引库分析");
        // These properties take the lock this method already holds, which works because the lock
        // is re-entrant.
        ConsoleHelper.WriteKeyValue("    总文档数", this.DocCount);
        ConsoleHelper.WriteKeyValue("    起始Id", this.Seed);
        ConsoleHelper.WriteKeyValue("    文档Id范围", string.Format("{0} - {1}",
          this.MinDocId, this.MaxDocId));
        ConsoleHelper.WriteLine();
      }
    }
    /// <summary>
    /// 存储数据
    /// </summary>
    /// <param name="index">文档位置</param>
    public Document this[int index]
    {
      get
      {
        lock (this)
        {
          // index is a position in the list, not a document id. After the first document is
          // deleted, this[0] returns the one that followed it.
          return documentData[index] as Document;
        }
      }
    }
    /// <summary>
    /// 设置文档Id
    /// </summary>
    /// <param name="seed">文档Id</param>
    public void SetSeed(int seed)
    {
      lock (this)
      {
        // The seed is not checked against the range here. Add still refuses any seed at or above
        // maxDocId.
        this.seed = seed;
      }
    }

    /// <summary>
    /// 附加数据
    /// </summary>
    /// <param name="doc">文档对象</param>
    public void AppendData(Document doc)
    {
      lock (this)
      {
        // Only negative ids are rejected. The id is not checked against the range or the seed.
        if (doc.Id < 0)
        {
          throw new ArgumentException("Doc所指向的文档Id无效");
        }
        /// 直接附加
        documentData.Add(doc);
        update = true;
      }
    }
    /// <summary>
    /// 比较
    /// </summary>
    /// <param name="obj">比较对象</param>
    /// <returns>比较值</returns>
    public int CompareTo(object obj)
    {
      lock (this)
      {
        // Accessors are ordered by the lower bound of their id range, compared with the other
        // accessor's MinDocId.
        return this.MinDocId.CompareTo((obj as IDocumentAccessor).MinDocId);
      }
    }
  }
}
