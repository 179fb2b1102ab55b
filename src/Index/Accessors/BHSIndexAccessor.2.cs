/*
 * Stores a keyword-to-document index per field, with each field's keyword map kept in its own big
 * hash storage and the document lists kept in one shared block file. New or Open must come first:
 * they bind the directory, the field-name list and the space manager that every other member uses.
 * Writes compress a document list, store it as a 4-byte length followed by the bytes, and append
 * the block position to the keyword's position array. Reads walk those positions back through the
 * space manager. Flush writes the field list, each loaded storage, the space manager and the
 * directory, but only after something has changed.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using Zendarel.IO;
using Zendarel.Collections;
using Zendarel.Analysis;
using Zendarel.Documents;
using Zendarel.Helpers;

namespace Zendarel.Index.Accessors
{
	/// <summary>
	/// BHS索引访问器
	/// </summary>
	internal class BHSIndexAccessor : IBHSIndexAccessor
	{
		#region 常量与私有成员
		/// <summary>
		/// 辅助数据文件名
		/// </summary>
		private const string CSP_FILENAME = "ext.bhsidx";
		/// <summary>
		/// 字段记录文件名
		/// </summary>
		private const string CSP_REFINFO_FILENAME = "fields.bhsidx";
		/// <summary>
		/// 字段记录文件名的扩展名
		/// </summary>
		private const string CSP_BHS_EXTENTION = "bhsidx";

		/// <summary>
		/// 每组大哈希表的默认大小
		/// </summary>
		private const int BHS_SIZE = 2;

		/// <summary>
		/// 字段对应的BHS列表
		/// </summary>
		private IDictionary<string, IBHS> _dicFields;
		/// <summary>
		/// Ordered field names: a name's position in this list is the number used for that field's
		/// storage subdirectory, so entries must never be reordered or removed while the index is
		/// in use.
		/// </summary>
		private List<string> flist;
		private IFormatter _formatter;
		private IDirectory _directory;
		private IAnalyzer _analyzer;
		/// <summary>
		/// 空间管理器
		/// </summary>
		private SpaceManagement.ISpaceManager _spaceManager;

		/// <summary>
		/// 标示是否执行过更新操作
		/// </summary>
		private bool _flag;

		//临时记录索引的关键子
		private List<string> _records;

		#endregion
		/// <summary>
		/// 构造方法
		/// </summary>
		/// <param name="analyzer"></param>
		/// <param name="formatter"></param>
		internal BHSIndexAccessor(IAnalyzer analyzer, IFormatter formatter)
		{
			// _directory, flist, _dicFields and _spaceManager stay null until New or Open runs, so
			// calling any other member before them fails.
			this._flag = false;
			this._formatter = formatter;
			this._analyzer = analyzer;
			this._records = new List<string>();
		}
		
		#region Implementation of IIndexAccessor

		/// <summary>
		/// 拥有该接口的主索引访问器
		/// </summary>
		public IIndexAccessor OwnerIndexAccessor { get; set;}

		/// <summary>
		/// 目录对象
		/// </summary>
		public IDirectory Directory
		{
			get 
			{ 
				// Every member locks on this instance, and these nested calls work because Monitor
				// locks can be re-entered by the same thread. The getters return the live
				// reference, not a copy.
				lock(this)
				{
					return this._directory; 
				}
			}
		}
		/// <summary>
		/// 获取所有的字段名称
		/// </summary>
		public List<string> FieldNames
		{
			get 
			{ 
				lock(this)
				{
					return this.flist; 
				}
			}
		}
		/// <summary>
		/// 获取所有记录的关键字
		/// </summary>
		public List<string> AllKeys
		{
			// Holds only keywords that Add newly created; each Add clears it first, so afterwards
			// it contains at most the one keyword from that call.
			get
			{
				lock(this)
				{
					return this._records;
				}
			}
		}
		/// <summary>
		/// 新建索引
		/// </summary>
		/// <param name="dir"></param>
		public void New(IDirectory dir)
		{
			lock(this)
			{
				this._directory = dir;
				this.flist = new List<string>();
				this._dicFields = new Dictionary<string,IBHS>();

				// The shared block file starts empty, and every field's document lists are
				// allocated from it.
				Stream s = this._directory.New(CSP_FILENAME);
				this._spaceManager = new SpaceManagement.BitTag(s);

				// Setting the flag makes the first Flush write fields.bhsidx even when no field
				// exists yet, and Open later reads that file through LoadFieldInfo.
				this._flag = true;
			}
		}
		/// <summary>
		/// 打开现有索引
		/// </summary>
		/// <param name="dir"></param>
		public void Open(IDirectory dir)
		{
			lock(this)
			{
				this._directory = dir;
				// The file order rebuilds the name-to-subdirectory numbering. Storages are opened
				// lazily on first use, so _dicFields starts empty.
				this.flist = LoadFieldInfo();
				this._dicFields = new Dictionary<string,IBHS>();

				Stream s = this._directory.Open(CSP_FILENAME);
				this._spaceManager = new SpaceManagement.BitTag(s);
			}
		}
		/// <summary>
		/// 增加索引数据
		/// </summary>
		/// <param name="fieldname"></param>
		/// <param name="keyword"></param>
		/// <param name="docList"></param>
		public void Add(string fieldname, string keyword, List<IndexDocInfo> docList)
		{
			lock(this)
			{
				_records.Clear();
				IBHS bHashStorage = LoadSingleFieldBHS(fieldname);
				if(bHashStorage.ContainsKey(keyword))
				{
					//如果存在，则获取空间，然后添加到索引列表中
					long[] positions = bHashStorage[keyword] as long[];
					
					//开辟新空间，保存数据
					byte[] b = ObjectConverter.DocListToBytes(docList, this._formatter);
					// Block layout is [4-byte length][compressed bytes]. For example, 60
					// compressed bytes allocate 64, with the length at offset 0 and the data at
					// offset 4. BitConverter uses machine byte order, and the readers decode it
					// the same way.
					b = CompressionHelper.Compress(b);
					byte[] size = BitConverter.GetBytes(b.Length);
					SpaceManagement.ISpaceBlock space = this._spaceManager.Allocate(4+b.Length);
					space.SetData(size, 0);
					space.SetData(b, 4);
					//保存位置，然后重新重新映射记录
					List<long> lstpos = new List<long>(positions);
					lstpos.Add(space.Position);
					// An existing keyword gains one more block. For example, positions [100, 250]
					// become [100, 250, P], with P the new block. Reassignment is needed because
					// the array length changes.
					bHashStorage[keyword] = lstpos.ToArray();		
				}
				else
				{
					//如果不存在，则开辟新空间映射到Keyword上

					//开辟新空间，保存数据
					byte[] b = ObjectConverter.DocListToBytes(docList, this._formatter);
					b = CompressionHelper.Compress(b);
					byte[] size = BitConverter.GetBytes(b.Length);
					SpaceManagement.ISpaceBlock space = this._spaceManager.Allocate(4+b.Length);
					space.SetData(size, 0);
					space.SetData(b, 4);
					//保存位置，并且映射到当前记录上
					long[] positions = new long[]{space.Position};
					bHashStorage.Add(keyword, positions);
					//记录keyword,用于保存引用信息
					_records.Add(keyword);							
				}
				_flag = true;
			}
		}
		/// <summary>
		/// 由外部增加数据
		/// </summary>
		/// <param name="blocks">包括空间头信息</param>
		public void AppendData(string fieldname, string keyword, List<SpaceManagement.ISpaceBlock> blocks)
		{
			lock(this)
			{
			_flag = true;
			
			// The copied blocks already hold length-prefixed records, so the new space is sized to
			// the sum of their used bytes and later contains several records back to back.
			int size = 0;
			foreach(SpaceManagement.ISpaceBlock b in blocks)
				size += b.Header.Size;

			IBHS bHashStorage = LoadSingleFieldBHS(fieldname);
			
			//开辟新空间，用于保存数据
			SpaceManagement.ISpaceBlock space = _spaceManager.Allocate(size);
			
			if(bHashStorage.ContainsKey(keyword))
			{
				//如果存在，则获取空间，然后添加到索引列表中
				
				long[] positions = bHashStorage[keyword] as long[];

				//保存位置，然后重新重新映射记录
				List<long> lstpos = new List<long>(positions);
				lstpos.Add(space.Position);
				bHashStorage[keyword] = lstpos.ToArray();		
			}
			else
			{
				//保存位置，并且映射到当前记录上
				long[] positions = new long[]{space.Position};
				bHashStorage.Add(keyword, positions);
			}

			//copy data

			foreach(SpaceManagement.ISpaceBlock b in blocks)
			{
				int pos = 0;
				while(pos < b.Header.Size)
				{
					// Data is copied in pieces of up to 32768 bytes. Each piece is written at the
					// target's current Header.Size, so pieces follow one another in source order.
					byte[] tmp = b.GetData(pos, 32768);
					space.SetData(tmp, space.Header.Size);
					pos += tmp.Length;
				}
			}

			// This debug-only check confirms that the copied bytes filled exactly the allocated
			// capacity.
			System.Diagnostics.Debug.Assert(space.Header.Size == space.Header.Capacity, "未正确写入", 
				string.Format("Size={0}; Capacity={1}", space.Header.Size, space.Header.Capacity));
			}
		}
		/// <summary>
		/// 删除索引
		/// </summary>
		/// <param name="fieldname"></param>
		/// <param name="keyword"></param>
		public void Delete(string fieldname, string keyword)
		{
			lock(this)
			{
				IBHS bHashStorage = LoadSingleFieldBHS(fieldname);
				if(bHashStorage.ContainsKey(keyword))
				{
					// Only the keyword's mapping is dropped here. The blocks it listed are not
					// passed to _spaceManager.Release.
					bHashStorage.Remove(keyword);
					this._flag = true;
				}
			}
		}
		/// <summary>
		/// 删除指定文档中的某个字段的索引信息
		/// </summary>
		/// <param name="doc"></param>
		public void Delete(Document doc)
		{
			lock(this)
			{
				foreach(Field f in doc.Fields)
				{
					// Fields without the Index attribute are skipped. Analysed fields are split
					// into tokens and each token is treated as a keyword. Other fields use their
					// whole value's ToString as one keyword.
					if((f.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
					{
						IBHS storage = LoadSingleFieldBHS(f.Name);
						if((f.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
						{
							using(ITokenStream ts = this._analyzer.GetTokenStream(f))
							{
								while(ts.Next())
								{
									string keyword = ts.Current.Keyword;
									DeleteE(storage, keyword, doc.Id);
									this._flag = true;
								}
							}
						}
						else
						{
							string keyword = f.Value.ToString();
							DeleteE(storage, keyword, doc.Id);
							this._flag = true;
						}
					}
				}
			}
		}
		/// <summary>
		/// 查询方法
		/// </summary>
		/// <param name="fieldname"></param>
		/// <param name="keyword"></param>
		public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
		{
			// int.MaxValue as the limit means every record of every block is returned.
			return SelectIndex(fieldname, keyword, int.MaxValue);
		}
		
		/// <summary>
		/// 查询n条记录的方法
		/// </summary>
		/// <param name="fieldname"></param>
		/// <param name="keyword"></param>
		public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
		{
			lock(this)
			{
				// The non-creating loader is used, so querying an unknown field returns null
				// instead of adding a new field.
				IBHS bHashStorage = LoadSingleFieldBHSWhenNotExist(fieldname);
				if(bHashStorage != null)
				{
					//创建新的引用信息
					List<IndexDocInfo> ret = new List<IndexDocInfo>();

					//查阅bhs
					if(bHashStorage.ContainsKey(keyword))
					{
						long[] items = bHashStorage[keyword] as long[];
						if(items != null)
							System.Console.Write(string.Format("bhsIndex select field = {0}, keyword = {1}, length={2}, result length = {3}",
								fieldname, keyword, length, items.Length));

						// j counts the blocks visited and is only used in the console output.
						int j = 0;
						//依次展开每个数组
						foreach(long i in items)
						{

							j ++;
							
							try
							{
								SpaceManagement.ISpaceBlock sp = this._spaceManager.GetBlock(i);

								int pos = 0;
								// A block may hold several length-prefixed records (for example
								// after AppendData), so reading continues until Header.Size bytes
								// have been used.
								while(pos < sp.Header.Size)
								{
									byte[] sizeb = sp.GetData(pos, 4);
									pos += 4;
									byte[] b = sp.GetData(pos, BitConverter.ToInt32(sizeb, 0));
									pos += b.Length;
									b = CompressionHelper.Decompress(b);
									ret.AddRange(ObjectConverter.BytesToDocList(
										b, this._formatter));

									if(ret.Count >= length)
										break;
								}

								if(ret.Count >= length)
									break;
							}
							catch(Exception e)
							{
								// A block that fails to read or decode is reported, and the loop
								// moves on to the next position, so results can be partial.
								Exceptions.ExceptionManager.Publish(e, Exceptions.ExceptionPublishWays.Console | Exceptions.ExceptionPublishWays.File);
							}

						}
						System.Console.WriteLine("; transverse times = {0}", j);
					
					}

					// The limit is checked only after whole records are added, so the list can
					// overshoot. For example, with length 10 and records of 6 and 8 documents, ret
					// reaches 14 and is trimmed back to 10.
					if(ret.Count > length)
						ret.RemoveRange(length, ret.Count - length);

					return ret;
				}
				else return null;
			}
		}
		/// <summary>
		/// 查询方法
		/// </summary>
		/// <param name="fieldname"></param>
		/// <param name="keyword"></param>
		public List<SpaceManagement.ISpaceBlock> SelectIndexBlocks(string fieldname, string keyword)
		{
			lock(this)
			{
				IBHS bHashStorage = LoadSingleFieldBHSWhenNotExist(fieldname);
				if(bHashStorage != null && bHashStorage.ContainsKey(keyword))
				{
					//查阅bhs
					long[] items = bHashStorage[keyword] as long[];

					List<SpaceManagement.ISpaceBlock> lst = new List<SpaceManagement.ISpaceBlock>();

					//依次展开每个数组
					foreach(long i in items)
					{
						// Blocks are returned raw, still holding their length prefixes and
						// compressed data. AppendData accepts lists in this form.
						lst.Add(this._spaceManager.GetBlock(i));
					}

					return lst;
				}
				return null;
			}
		}
		/// <summary>
		/// 取得某个字段的所有索引关键字的枚举器
		/// </summary>
		/// <returns></returns>
		internal IDictionaryEnumerator GetEnumerator(string fieldname)
		{
			lock(this)
			{
				IBHS bHashStorage = LoadSingleFieldBHSWhenNotExist(fieldname);
				return bHashStorage == null ? null : bHashStorage.GetEnumerator();
			}
		}
		/// <summary>
		/// 取得某个字段的所有索引关键字的数量
		/// </summary>
		/// <returns></returns>
		internal int GetIndexCount(string fieldname)
		{
			lock(this)
			{
				IBHS bHashStorage = LoadSingleFieldBHSWhenNotExist(fieldname);
				return bHashStorage == null ? 0 : bHashStorage.Count;
			}
		}
		/// <summary>
		/// 获取某个字段的桶的集合
		/// </summary>
		/// <param name="fieldname"></param>
		/// <returns></returns>
		public ICollection GetKeys(string fieldname)
		{
			lock(this)
			{
				IBHS bHashStorage = LoadSingleFieldBHSWhenNotExist(fieldname);
				// An unknown field yields an empty array, GetIndexCount yields 0 and GetEnumerator
				// yields null. None of them creates the field.
				return bHashStorage == null ? new string[]{} : bHashStorage.Keys;
			}
		}
		/// <summary>
		/// 刷新
		/// </summary>
		public void Flush()
		{
			lock(this)
			{
				if(this._flag)
				{
					// Order matters: the field list is written before the storages, space manager
					// and directory, so names match the subdirectory numbers on the next Open.
					this.UpdateFieldInfo(flist);

					foreach(IBHS bhs in _dicFields.Values)
						bhs.Flush();

					this._spaceManager.Flush();
					this._directory.Flush();

					// The flag is cleared only after every write has returned, so an exception
					// leaves it set for a retry.
					this._flag = false;
				}
			}
		}
		/// <summary>
		/// 关闭
		/// </summary>
		public void Close()
		{
			lock(this)
			{
				// Pending changes are flushed before the storages and space manager are closed.
				// After Close the accessor needs New or Open again.
				Flush();
				foreach(IBHS bhs in _dicFields.Values)
					bhs.Close();
				_dicFields.Clear();
				flist.Clear();
				this._spaceManager.Close();
			}
		}
		/// <summary>
		/// 执行分析
		/// </summary>
		/// <remarks>
		/// 若报错找不到bit,先进行Flush。
		/// </remarks>
		public void Analyse()
		{
			lock(this)
			{
				ConsoleHelper.WriteTitle("  BHSIndexAccessor Analysis    ");
				// Each listed field is loaded first, so the _dicFields lookup below finds it.
				foreach(string f in FieldNames)
				{
					LoadSingleFieldBHSWhenNotExist(f);
					ConsoleHelper.WriteKeyValue("字段分布", string.Format("字段：{0}， 使用桶：{1}", f, _dicFields[f].Count));
				}
				// StreamLength is in bytes, and dividing by 1024*1024 reports megabytes.
				ConsoleHelper.WriteKeyValue("大容器使用情况(MB)", this._spaceManager.StreamLength / (1024.0*1024));
				ConsoleHelper.WriteLine();
			}
		}

		/// <summary>
		/// 加载某个字段的的哈希存储
		/// </summary>
		/// <param name="fieldname"></param>
		/// <returns></returns>
		private IBHS LoadSingleFieldBHS(string fieldname)
		{
			lock(this)
			{
				if(this._dicFields.ContainsKey(fieldname))
				{
					return this._dicFields[fieldname];
				}
				else
				{
					// The subdirectory name is the field's list position plus the extension. For
					// example, the third field uses "2.bhsidx".
					int index = flist.IndexOf(fieldname);
					if(index >= 0)
					{
						IDirectory dir = this._directory.OpenDirectory(
							string.Format("{0}.{1}", index, CSP_BHS_EXTENTION));
						IBHS b = new BigHashStorage(dir, this._formatter);
						this._dicFields.Add(fieldname, b);
						return b;
					}
					else
					{
						// A new field takes the next free number (the current count) and is
						// appended to flist, which keeps existing numbers unchanged. New storages
						// are created with BHS_SIZE.
						index = this.flist.Count;
						IDirectory dir = this._directory.NewDirectory(
							string.Format("{0}.{1}", index, CSP_BHS_EXTENTION));
						IBHS b = new BigHashStorage(dir, BHS_SIZE, this._formatter);
						this.flist.Add(fieldname);
						this._dicFields.Add(fieldname, b);
						return b;
					}
				}
			}		
		}
		/// <summary>
		/// 加载某个字段的的哈希存储
		/// </summary>
		/// <param name="fieldname"></param>
		/// <returns></returns>
		private IBHS LoadSingleFieldBHSWhenNotExist(string fieldname)
		{
			lock(this)
			{
				if(this._dicFields.ContainsKey(fieldname))
				{
					return this._dicFields[fieldname];
				}
				else
				{
					// This matches LoadSingleFieldBHS, except that an unlisted field returns null
					// instead of creating a new directory and list entry.
					int index = flist.IndexOf(fieldname);
					if(index >= 0)
					{
						IDirectory dir = this._directory.OpenDirectory(
							string.Format("{0}.{1}", index, CSP_BHS_EXTENTION));
						IBHS b = new BigHashStorage(dir, this._formatter);
						this._dicFields.Add(fieldname, b);
						return b;
					}
					else
					{
						return null;
					}
				}
			}		
		}
		/// <summary>
		/// 加载字段记录信息 
		/// </summary>
		/// <returns></returns>
		private List<string> LoadFieldInfo()
		{
			lock(this)
			{
				List<string> lst = new List<string>();
				Stream s = this._directory.Open(CSP_REFINFO_FILENAME);
				using(StreamReader sr = new StreamReader(s, System.Text.Encoding.UTF8))
				{
					// Lines are read until Peek reports no further character. Each line is one
					// field name, in subdirectory-number order.
					while(sr.Peek() > 0)
						lst.Add(sr.ReadLine());
				}
				return lst;
			}
		}
		/// <summary>
		/// 更新字段记录
		/// </summary>
		private void UpdateFieldInfo(IList<string> fields)
		{
			lock(this)
			{
				// The whole list is rewritten on each flush, so its line order must keep matching
				// flist.
				Stream s = this._directory.New(CSP_REFINFO_FILENAME, true);
				using(StreamWriter sw = new StreamWriter(s, System.Text.Encoding.UTF8))
				{
					foreach(string str in fields)
						sw.WriteLine(str);
				}
			}
		}

		/// <summary>
		/// 删除记录
		/// </summary>
		/// <param name="storage"></param>
		/// <param name="keyword"></param>
		/// <param name="docId"></param>
		private void DeleteE(IBHS storage, string keyword, int docId)
		{
			lock(this)
			{
				//如果没有找到记录，就直接结束了
				if(! storage.ContainsKey(keyword))
					return;

				//找到记录
				long[] items = storage[keyword] as long[];
			
				//记录要处理记录个数
				int totalsize = 0;
			
				//依次选择需要处理的记录
				for(int k=0; k<items.Length; k++)
				{
					//根据位置记录集合选择要处理的空间
					SpaceManagement.ISpaceBlock sp = this._spaceManager.GetBlock(items[k]);
					// Every length-prefixed record of each block is read; a changed block is written to a new space.
					byte[] ib = sp.GetData();
					//依次展开索引记录，找到被删除的文档编号
					byte[] tmp = new byte[4];
					// outb collects the rebuilt records of the current block. It is used only if
					// some record contained docId.
					List<byte> outb = new List<byte>();
					bool changed = false;
					using(MemoryStream ms = new MemoryStream(ib))
					{
						// GetData can return more bytes than are in use, so parsing also stops at
						// Header.Size.
						while(ms.Position < ib.Length && ms.Position < sp.Header.Size)
						{
						ms.Read(tmp, 0, tmp.Length);
						int size = BitConverter.ToInt32(tmp, 0);
						byte[] tmp2 = new byte[size];
						ms.Read(tmp2, 0, tmp2.Length);

						tmp2 = CompressionHelper.Decompress(tmp2);
						List<IndexDocInfo> recordlist = ObjectConverter.BytesToDocList(tmp2, 
							this._formatter);
						// Only the first entry with docId in each record is removed.
						for(int j=0; j<recordlist.Count; j++)
							if(recordlist[j].DocId == docId)
						{
							changed = true;
							recordlist.RemoveAt(j);
							break;
						}
					
						tmp2 = ObjectConverter.DocListToBytes(recordlist, this._formatter);
						tmp2 = CompressionHelper.Compress(tmp2);
						size = tmp2.Length;
						tmp = BitConverter.GetBytes(size);
						outb.AddRange(tmp);
						outb.AddRange(tmp2);
						}
					}
					// A changed block is copied to new space and the old position is released. For
					// example, if block 100 contained the document, items [100, 250] become [N,
					// 250], with N the new position.
					if(changed)
					{
						sp = this._spaceManager.Allocate(outb.Count);
						sp.SetData(outb.ToArray(), 0);
						this._spaceManager.Release(items[k]);
						items[k] = sp.Position;
					}
					
					//累加记录以保证记录全部被删除
					totalsize += sp.Header.Size;
				}
				// The array is written back so that the storage records the new positions.
				storage[keyword] = items;

				//占用的记录变为0
				if(totalsize == 0)
					storage.Remove(keyword);

				_flag = true;
			}
		}

		#endregion
	}
}
