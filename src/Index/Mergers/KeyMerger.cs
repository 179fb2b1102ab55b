/*
 * Concatenates the keys of several key-index accessors into one new key index created in a given
 * directory.
 */
using System;
using System.Collections.Generic;
using Zendarel.Index.Accessors;
using Zendarel.IO;

namespace Zendarel.Index.Mergers
{
    sealed class KeyMerger : IKeyMerger
    {
        AccessorFactory mFactory;
        IKeyIndexAccessor mKeyAccesser;
        List<IKeyIndexAccessor> mAccessers;
        public KeyMerger()
        {
            mFactory = new StandardAccessorFactory();
            mKeyAccesser = mFactory.CreateKeyIndexAccesser();

            mAccessers = new List<IKeyIndexAccessor>();
        }
        public void Add(IKeyIndexAccessor accesser)
        {
            mAccessers.Add(accesser);
        }
        /// <summary>
        /// Copies keys in Add order, and within each accessor from index 0 to KeyCount - 1. With
        /// nothing added, the accessor is returned without New being called on it.
        /// </summary>
        public IKeyIndexAccessor Merge(IDirectory dir)
        {
            if (mAccessers.Count > 0)
            {
                mKeyAccesser.New(dir);
                foreach (IKeyIndexAccessor accesser in mAccessers)
                {
                    for (int i = 0; i < accesser.KeyCount; ++i)
                    {
                        mKeyAccesser.Add(accesser[i]);
                    }
                }
            }
            return mKeyAccesser;
        }
    }
}
