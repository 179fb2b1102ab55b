/*
 * Provides nine hash classes. Eight of them hash text char by char, and one uses the object's own
 * hash code. Each class serves as both IHashCodeProvider and IEqualityComparer. Its explicit
 * IEqualityComparer.GetHashCode forwards to the public method, and equality is object.Equals in
 * every class, so the classes differ only in how keys spread over buckets. HashFactory maps a
 * HashType to a fresh instance through two parallel switches. The arithmetic is int, so in the
 * default unchecked context it wraps on overflow and can go negative.
 */
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Zendarel.Collections.HashLibrary
{
    /// <summary>使用对象自身哈希代码的散列算法</summary>
    class MD5 : IHashCodeProvider, IEqualityComparer
    {
        /// <summary>返回对象的哈希代码</summary>
        /// <param name="obj">要获取其哈希代码的对象</param>
        /// <returns>对象的哈希代码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            // Returns the object's own GetHashCode unchanged; a null key throws
            // NullReferenceException.
            return obj.GetHashCode();
        }
        /// <summary>蹩脚的相等比较</summary>
        /// <param name="x">对象A</param>
        /// <param name="y">对象B</param>
        /// <returns>返回判断是否相同的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            // Two nulls are equal and one null is unequal; otherwise x.Equals(y) decides.
            return object.Equals(x, y);
        }
        /// <summary>
        /// Forwarding gives both interfaces the same code for a key, which keeps hash and equality
        /// consistent whichever interface a collection calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] int IEqualityComparer.GetHashCode(object obj) { return GetHashCode(obj); }
    }
    /// <summary>MySql散列算法</summary>
    class MySql : IHashCodeProvider, IEqualityComparer
    {
        /// <summary>返回对象的哈希代码</summary>
        /// <param name="obj">要获取其哈希代码的对象</param>
        /// <returns>对象的哈希代码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            // Any key that is not a string throws InvalidCastException here. A null key passes the
            // cast but fails in the loop.
            string s = (string)obj;
            int hash = 1;
            int step = 4;
            foreach (char ch in s)
            {
                // Each char is multiplied by the low six hash bits plus a step that grows by 3,
                // then hash<<8 is added and the result is XORed in. For "a": (1+4)*97+256 = 741,
                // and 1^741 = 740.
                hash ^= (((hash & 63) + step) * ((int)ch) + (hash << 8));
                step += 3;
            }
            return hash;
        }
        /// <summary>蹩脚的相等比较</summary>
        /// <param name="x">对象A</param>
        /// <param name="y">对象B</param>
        /// <returns>返回判断是否相同的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            return object.Equals(x, y);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] int IEqualityComparer.GetHashCode(object obj) { return GetHashCode(obj); }
    }
    /// <summary>RS散列算法</summary>
    class RSHash : IHashCodeProvider, IEqualityComparer
    {
        /// <summary>返回对象的哈希代码</summary>
        /// <param name="obj">要获取其哈希代码的对象</param>
        /// <returns>对象的哈希代码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            // Only the ToString text is hashed, so keys that differ but print alike share a hash
            // and are told apart only by Equals.
            string input = obj.ToString();
            int b = 378551;
            int a = 63689;
            int hash = 0;
            for (int i = 0; i < input.Length; i++)
            {
                // The multiplier a is itself multiplied by b after each char, so each position
                // gets a different weight; "a" gives 0*63689+97 = 97.
                hash = hash * a + input[i];
                a = a * b;
            }
            return hash;
        }
        /// <summary>蹩脚的相等比较</summary>
        /// <param name="x">对象A</param>
        /// <param name="y">对象B</param>
        /// <returns>返回判断是否相同的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            return object.Equals(x, y);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] int IEqualityComparer.GetHashCode(object obj) { return GetHashCode(obj); }
    }
    /// <summary>JS散列算法</summary>
    class JSHash : IHashCodeProvider, IEqualityComparer
    {
        /// <summary>返回对象的哈希代码</summary>
        /// <param name="obj">要获取其哈希代码的对象</param>
        /// <returns>对象的哈希代码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string input = obj.ToString();
            int hash = 1315423911;
            for (int i = 0; i < input.Length; i++)
            {
                // The shifts are on int, so >> 2 is arithmetic and a negative hash fills with ones
                // from the left.
                hash ^= ((hash << 5) + input[i] + (hash >> 2));
            }
            return hash;
        }
        /// <summary>蹩脚的相等比较</summary>
        /// <param name="x">对象A</param>
        /// <param name="y">对象B</param>
        /// <returns>返回判断是否相同的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            return object.Equals(x, y);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] int IEqualityComparer.GetHashCode(object obj) { return GetHashCode(obj); }
    }
    /// <summary>BKDR散列算法</summary>
    class BKDRHash : IHashCodeProvider, IEqualityComparer
    {
        /// <summary>返回对象的哈希代码</summary>
        /// <param name="obj">要获取其哈希代码的对象</param>
        /// <returns>对象的哈希代码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string input = obj.ToString();
            int seed = 131; //这是种类算法的神奇数字 取31、131、1313、13131、131313等等
            int hash = 0;
            for (int i = 0; i < input.Length; i++)
            {
                // Horner form: "ab" gives 0*131+97 = 97, then 97*131+98 = 12805.
                hash = (hash * seed) + input[i];
            }
            return hash;
        }
        /// <summary>蹩脚的相等比较</summary>
        /// <param name="x">对象A</param>
        /// <param name="y">对象B</param>
        /// <returns>返回判断是否相同的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            return object.Equals(x, y);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] int IEqualityComparer.GetHashCode(object obj) { return GetHashCode(obj); }
    }
    /// <summary>SDBMHash方法</summary>
    class SDBMHash : IHashCodeProvider, IEqualityComparer
    {
        /// <summary>返回对象的哈希代码</summary>
        /// <param name="obj">要获取其哈希代码的对象</param>
        /// <returns>对象的哈希代码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string input = obj.ToString();
            int hash = 0;
            for (int i = 0; i < input.Length; i++)
            {
                // Adding hash<<6 and hash<<16 and subtracting hash multiplies by 65599: "ab" gives
                // 97, then 97*65599+98 = 6363201.
                hash = input[i] + (hash << 6) + (hash << 16) - hash;
            }
            return hash;
        }
        /// <summary>蹩脚的相等比较</summary>
        /// <param name="x">对象A</param>
        /// <param name="y">对象B</param>
        /// <returns>返回判断是否相同的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            return object.Equals(x, y);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] int IEqualityComparer.GetHashCode(object obj) { return GetHashCode(obj); }
    }
    /// <summary>DJBHash方法</summary>
    class DJBHash : IHashCodeProvider, IEqualityComparer
    {
        /// <summary>返回对象的哈希代码</summary>
        /// <param name="obj">要获取其哈希代码的对象</param>
        /// <returns>对象的哈希代码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string input = obj.ToString();
            int hash = 5381;
            for (int i = 0; i < input.Length; i++)
            {
                // (hash<<5)+hash is hash*33, so "a" gives 5381*33+97 = 177670.
                hash = ((hash << 5) + hash) + input[i];
            }
            return hash;
        }
        /// <summary>蹩脚的相等比较</summary>
        /// <param name="x">对象A</param>
        /// <param name="y">对象B</param>
        /// <returns>返回判断是否相同的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            return object.Equals(x, y);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] int IEqualityComparer.GetHashCode(object obj) { return GetHashCode(obj); }
    }
    /// <summary>DEKHash方法</summary>
    class DEKHash : IHashCodeProvider, IEqualityComparer
    {
        /// <summary>返回对象的哈希代码</summary>
        /// <param name="obj">要获取其哈希代码的对象</param>
        /// <returns>对象的哈希代码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string input = obj.ToString();
            // Seeding with the length makes an empty string hash to 0.
            int hash = input.Length;
            for (int i = 0; i < input.Length; i++)
            {
                // For "a", the start value 1 becomes (32^0)^97 = 65. Because >> 27 is arithmetic,
                // a negative hash feeds in sign bits, so this is not a plain rotation.
                hash = ((hash << 5) ^ (hash >> 27)) ^ input[i];
            }
            return hash;
        }
        /// <summary>蹩脚的相等比较</summary>
        /// <param name="x">对象A</param>
        /// <param name="y">对象B</param>
        /// <returns>返回判断是否相同的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            return object.Equals(x, y);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] int IEqualityComparer.GetHashCode(object obj) { return GetHashCode(obj); }
    }
    /// <summary>APHash方法</summary>
    class APHash : IHashCodeProvider, IEqualityComparer
    {
        /// <summary>返回对象的哈希代码</summary>
        /// <param name="obj">要获取其哈希代码的对象</param>
        /// <returns>对象的哈希代码</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string input = obj.ToString();
            int hash = 0;
            for (int i = 0; i < input.Length; i++)
            {
                // Even and odd positions use different shifts, and the odd step is complemented,
                // so swapping chars changes the result. "a" takes only the even step: 0^97 = 97.
                if ((i & 1) == 0)
                {
                    hash ^= ((hash << 7) ^ input[i] ^ (hash >> 3));
                }
                else
                {
                    hash ^= (~((hash << 11) ^ input[i] ^ (hash >> 5)));
                }
            }
            return hash;
        }
        /// <summary>蹩脚的相等比较</summary>
        /// <param name="x">对象A</param>
        /// <param name="y">对象B</param>
        /// <returns>返回判断是否相同的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            return object.Equals(x, y);
        }
        [MethodImpl(MethodImplOptions.NoInlining)] int IEqualityComparer.GetHashCode(object obj) { return GetHashCode(obj); }
    }

    /// <summary>散列配置工厂</summary>
    static class HashFactory
    {
        /// <summary>创建相等比较器</summary>
        /// <param name="type">散列类型</param>
        /// <returns>返回相等比较器</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEqualityComparer CreateEqualityComparer(HashType type)
        {
            // Returns a new instance on each call; the classes keep no fields.
            switch (type)
            {
                case HashType.APHash:
                    return new APHash();
                case HashType.BKDRHash:
                    return new BKDRHash();
                case HashType.DEKHash:
                    return new DEKHash();
                case HashType.DJBHash:
                    return new DJBHash();
                case HashType.JSHash:
                    return new JSHash();
                case HashType.MD5:
                    return new MD5();
                case HashType.MySql:
                    return new MySql();
                case HashType.RSHash:
                    return new RSHash();
                case HashType.SDBMHash:
                    return new SDBMHash();
            }
            // Reached for any HashType value that no case matches, such as an out-of-range integer
            // cast to the enum.
            throw new Exception("创建散列失败");
        }
        /// <summary>创建哈希代码提供器</summary>
        /// <param name="type">散列类型</param>
        /// <returns>返回哈希代码提供器</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IHashCodeProvider CreateHashCodeProvider(HashType type)
        {
            // Mirrors CreateEqualityComparer case for case, so any new HashType member has to be
            // added to both switches.
            switch (type)
            {
                case HashType.APHash:
                    return new APHash();
                case HashType.BKDRHash:
                    return new BKDRHash();
                case HashType.DEKHash:
                    return new DEKHash();
                case HashType.DJBHash:
                    return new DJBHash();
                case HashType.JSHash:
                    return new JSHash();
                case HashType.MD5:
                    return new MD5();
                case HashType.MySql:
                    return new MySql();
                case HashType.RSHash:
                    return new RSHash();
                case HashType.SDBMHash:
                    return new SDBMHash();
            }
            throw new Exception("创建散列失败");
        }
    }
}
