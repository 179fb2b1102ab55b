/*
 * Merges several index accessors into one new target accessor. Sources are registered with Add,
 * and then Merge creates the target in the given directory. For each info name found across the
 * sources, and each field key under it, Merge gathers every source's space blocks and appends them
 * to the target in registration order. The target is built once in the constructor by the standard
 * factory with the given formatter, so every Merge call returns that same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zendarel.Index.Accessors;
using Zendarel.IO;
using Zendarel.SpaceManagement;

namespace Zendarel.Index.Mergers
{
	internal sealed class BHSIndexMerger : IBHSIndexMerger
	{
		private AccessorFactory _factory;
		private IBHSIndexAccessor _target;
		private List<IBHSIndexAccessor> _accessors;
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="formatter"></param>
		public BHSIndexMerger(System.Runtime.Serialization.IFormatter formatter)
		{
			_factory = new StandardAccessorFactory();
			_target = _factory.CreateBHSIndexAccesser(null, formatter);
			_accessors = new List<IBHSIndexAccessor>();
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="accesser"></param>
		public void Add(IBHSIndexAccessor accesser) {
			_accessors.Add(accesser);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="dir"></param>
		/// <returns></returns>
		public IBHSIndexAccessor Merge(IDirectory dir)
		{
			// With no accessors registered, the target is returned without New being called on it.
			if (_accessors.Count > 0) {
				_target.New(dir);
				foreach (string infoName in GetInfoNames()) {
					foreach (string fieldName in GetFieldNames(infoName).Keys) {
						// A failure for one info/field pair is published to the file and the event
						// log and then skipped, so the remaining pairs still merge.
						try {
							var list = SelectIndexBlocks(infoName, fieldName);
							_target.AppendData(infoName, fieldName, list);
						} catch (Exception ex) {
							Zendarel.Exceptions.ExceptionManager.Publish(ex, Zendarel.Exceptions.ExceptionPublishWays.File | Zendarel.Exceptions.ExceptionPublishWays.EventLog);
						}
					}
				}
			}
			return _target;
		}
		
		/// <summary>
		/// Builds the union of each accessor's FieldNames in first-seen order, using a linear
		/// Contains; for example, sources holding [a,b] and [b,c] give [a,b,c].
		/// </summary>
		List<string> GetInfoNames()
		{
			var names = new List<string>();
			foreach (IBHSIndexAccessor accesser in _accessors) {
				foreach (var name in accesser.FieldNames) {
					if (!names.Contains(name))
						names.Add(name);
				}
			}
			return names;
		}
		
		/// <summary>
		/// The Hashtable serves only as a key set, with every value null, so key order follows the
		/// hashtable rather than source order.
		/// </summary>
		IDictionary GetFieldNames(string infoName)
		{
			var table = new Hashtable();
			foreach (IBHSIndexAccessor accesser in _accessors) {
				foreach (string fieldName in accesser.GetKeys(infoName)) {
					if (!table.ContainsKey(fieldName))
						table.Add(fieldName, null);
				}
			}
			return table;
		}
		
		List<IndexDocInfo> SelectIndexes(string infoName, string fieldname)
		{
			var associate = new List<IndexDocInfo>();
			foreach (IBHSIndexAccessor accesser in _accessors) {
				var list = accesser.SelectIndex(infoName, fieldname);
				if (list != null)
					associate.AddRange(list);
			}
			return associate;
		}
		
		/// <summary>
		/// Concatenates blocks from each accessor in registration order and skips any accessor that
		/// returns null, so no source's blocks are dropped or reordered.
		/// </summary>
		List<ISpaceBlock> SelectIndexBlocks(string infoName, string fieldname)
		{
			var blocks = new List<ISpaceBlock>();
			foreach (IBHSIndexAccessor accesser in _accessors) {
				var list = accesser.SelectIndexBlocks(infoName, fieldname);
				if (list != null)
					blocks.AddRange(list);
			}
			return blocks;
		}
	}
}
