/*
 * Supplies a set of string hash functions, each packaged as a class that serves as both an
 * IHashCodeProvider and an IEqualityComparer, so it fits non-generic collections such as
 * Hashtable. Every class computes its hash in the public GetHashCode, and the explicit
 * IEqualityComparer.GetHashCode forwards to it. Equality is judged by the first key's own Equals.
 * HashFactory maps a HashType value to a new instance of one of these classes, typed either as a
 * comparer or as a provider, and throws for any value it does not handle. The hashes use int
 * arithmetic and, in C#'s default unchecked context, wrap on overflow instead of throwing.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Zendarel.Collections.HashLibrary
{
    #region HashCodeProvider Classes

    /// <summary>
    /// Delegates to the key's own GetHashCode. The hash therefore agrees with Equals only when the
    /// key type overrides both consistently.
    /// </summary>
    class MD5 : IHashCodeProvider, IEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            int ret = obj.GetHashCode();
            return ret;
        }

        /// <summary>
        /// Equality in each class here is x.Equals(y), which throws NullReferenceException when x
        /// is null. Keys that compare equal must also hash equally for lookups to find them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            bool ret = x.Equals(y);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IEqualityComparer.GetHashCode(object obj)
        {
            int ret = this.GetHashCode(obj);
            return ret;
        }
    }

    class MySql : IHashCodeProvider, IEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            // The cast requires a string key, and any other type throws InvalidCastException. The
            // classes below instead hash obj.ToString().
            string key = (string)obj;
            int nr = 1;
            int nr2 = 4;

            foreach(char c in key)
            {
                // Each character is multiplied by a weight built from the low six bits of nr plus
                // the step counter nr2, which grows by 3 per character, so position affects the
                // result. For "a": nr=1 and nr2=4, so (1+4)*97 + (1<<8) = 741, and 1 ^ 741 = 740.
                nr ^= (((nr & 63) + nr2) * c) + (nr << 8);
                nr2 += 3;
            }

            int ret = nr;

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            bool ret = x.Equals(y);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IEqualityComparer.GetHashCode(object obj)
        {
            int ret = this.GetHashCode(obj);
            return ret;
        }
    }

    class RSHash : IHashCodeProvider, IEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string k = obj.ToString();
            // b and a are fixed seeds. a is multiplied by b after every character, so each
            // position gets a different multiplier.
            int b = 378551;
            int a = 63689;
            int ret = 0;

            for (int i = 0; i < k.Length; i++)
            {
                // For "a" the result is 0*63689 + 97 = 97. Later characters are mixed in after a
                // has changed, and the products wrap.
                ret = ret * a + k[i];
                a = a * b;
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            bool ret = x.Equals(y);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IEqualityComparer.GetHashCode(object obj)
        {
            int ret = this.GetHashCode(obj);
            return ret;
        }
    }

    class JSHash : IHashCodeProvider, IEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string k = obj.ToString();
            // Nonzero starting seed. Each step mixes the character with left- and right-shifted
            // copies of the running value.
            int ret = 1315423911;
            for (int i = 0; i < k.Length; i++)
            {
                // ret >> 2 is an arithmetic shift on int, so it fills with the sign bit once the
                // value has wrapped negative.
                ret ^= ((ret << 5) + k[i] + (ret >> 2));
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            bool ret = x.Equals(y);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IEqualityComparer.GetHashCode(object obj)
        {
            int ret = this.GetHashCode(obj);
            return ret;
        }
    }

    class BKDRHash : IHashCodeProvider, IEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string k = obj.ToString();
            int seed = 131;
            int ret = 0;
            for (int i = 0; i < k.Length; i++)
            {
                // Polynomial hash with multiplier 131. For "ab": 97 first, then 97*131 + 98 =
                // 12805.
                ret = ret * seed + k[i];
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            bool ret = x.Equals(y);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IEqualityComparer.GetHashCode(object obj)
        {
            int ret = this.GetHashCode(obj);
            return ret;
        }
    }

    class SDBMHash : IHashCodeProvider, IEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string k = obj.ToString();
            int ret = 0;
            for (int i = 0; i < k.Length; i++)
            {
                // The shifts by 6 and 16, minus ret, multiply ret by 65599 before the character is
                // added. For "ab": "a" gives 97, then 98 + 6208 + 6356992 - 97 = 6363201.
                ret = k[i] + (ret << 6) + (ret << 16) - ret;
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            bool ret = x.Equals(y);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IEqualityComparer.GetHashCode(object obj)
        {
            int ret = this.GetHashCode(obj);
            return ret;
        }
    }

    class DJBHash : IHashCodeProvider, IEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string k = obj.ToString();
            int ret = 5381;
            for (int i = 0; i < k.Length; i++)
            {
                // (ret << 5) + ret is ret*33, so "a" gives 5381*33 + 97 = 177670.
                ret = ((ret << 5) + ret) + k[i];
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            bool ret = x.Equals(y);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IEqualityComparer.GetHashCode(object obj)
        {
            int ret = this.GetHashCode(obj);
            return ret;
        }
    }

    class DEKHash : IHashCodeProvider, IEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string k = obj.ToString();
            // The string's length is the starting value. For "a": (1<<5) ^ (1>>27) = 32, and 32 ^
            // 97 = 65.
            int ret = k.Length;
            for (int i = 0; i < k.Length; i++)
            {
                // The >> 27 brings the high bits down into the low ones. As an arithmetic shift on
                // int, it fills with the sign bit when ret is negative.
                ret = ((ret << 5) ^ (ret >> 27)) ^ k[i];
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            bool ret = x.Equals(y);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IEqualityComparer.GetHashCode(object obj)
        {
            int ret = this.GetHashCode(obj);
            return ret;
        }
    }

    class APHash : IHashCodeProvider, IEqualityComparer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(object obj)
        {
            string k = obj.ToString();
            int ret = 0;
            for (int i = 0; i < k.Length; i++)
            {
                // Even and odd positions use different shift pairs, and odd positions also
                // complement the mixed value. For "a", index 0 gives 0 ^ (0 ^ 97 ^ 0) = 97.
                if ((i & 1) == 0)
                {
                    ret ^= ((ret << 7) ^ k[i] ^ (ret >> 3));
                }
                else
                {
                    ret ^= (~((ret << 11) ^ k[i] ^ (ret >> 5)));
                }
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IEqualityComparer.Equals(object x, object y)
        {
            bool ret = x.Equals(y);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        int IEqualityComparer.GetHashCode(object obj)
        {
            int ret = this.GetHashCode(obj);
            return ret;
        }
    }

    #endregion

    #region Factory

    /// <summary>
    /// Each call builds a new hasher instance, so no instances are shared between callers.
    /// </summary>
    static class HashFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEqualityComparer CreateEqualityComparer(HashType type)
        {
            IEqualityComparer ret;

            // The two switches list the same nine cases and must be kept in step. Otherwise a type
            // would work from one factory method and throw from the other.
            switch (type)
            {
                case HashType.APHash:
                    {
                        ret = new APHash();
                    }
                    break;
                case HashType.RSHash:
                    {
                        ret = new RSHash();
                    }
                    break;
                case HashType.BKDRHash:
                    {
                        ret = new BKDRHash();
                    }
                    break;
                case HashType.JSHash:
                    {
                        ret = new JSHash();
                    }
                    break;
                case HashType.SDBMHash:
                    {
                        ret = new SDBMHash();
                    }
                    break;
                case HashType.DEKHash:
                    {
                        ret = new DEKHash();
                    }
                    break;
                case HashType.DJBHash:
                    {
                        ret = new DJBHash();
                    }
                    break;
                case HashType.MD5:
                    {
                        ret = new MD5();
                    }
                    break;
                case HashType.MySql:
                    {
                        ret = new MySql();
                    }
                    break;

                default:
                    {
                        // Any HashType value without a case here, including an integer cast to
                        // HashType, ends in this generic Exception.
                        throw new Exception("Unknown hash type");
                    }
            }

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IHashCodeProvider CreateHashCodeProvider(HashType type)
        {
            IHashCodeProvider ret;

            switch (type)
            {
                case HashType.APHash:
                    {
                        ret = new APHash();
                    }
                    break;
                case HashType.RSHash:
                    {
                        ret = new RSHash();
                    }
                    break;
                case HashType.BKDRHash:
                    {
                        ret = new BKDRHash();
                    }
                    break;
                case HashType.JSHash:
                    {
                        ret = new JSHash();
                    }
                    break;
                case HashType.SDBMHash:
                    {
                        ret = new SDBMHash();
                    }
                    break;
                case HashType.DEKHash:
                    {
                        ret = new DEKHash();
                    }
                    break;
                case HashType.DJBHash:
                    {
                        ret = new DJBHash();
                    }
                    break;
                case HashType.MD5:
                    {
                        ret = new MD5();
                    }
                    break;
                case HashType.MySql:
                    {
                        ret = new MySql();
                    }
                    break;

                default:
                    {
                        throw new Exception("Unknown hash type");
                    }
            }

            return ret;
        }
    }

    #endregion
}
