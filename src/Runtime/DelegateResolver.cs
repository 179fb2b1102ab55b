/*
 * Fills the public fields of a type in this assembly's manifest module with delegates built by
 * resolving metadata tokens. The static constructor caches that module before InitializeDelegates
 * can use it.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Zendarel.Runtime
{
    internal class DelegateResolver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeDelegates(int typemdt)
        {
            // Adds typemdt to 0x02000000 to form the token, so typemdt 5 resolves token
            // 0x02000005.
            Type type = DelegateResolver.module.ResolveType(0x02000000 + typemdt);

            foreach (FieldInfo fieldInfo in type.GetFields())
            {
                // Each field's own token plus 100663296 names the method bound to it. The delegate
                // is of the resolved type, and SetValue with a null target needs the field to be
                // static.
                MethodInfo delegateMethodInfo = (MethodInfo)DelegateResolver.module.ResolveMethod(fieldInfo.MetadataToken + 100663296);
                fieldInfo.SetValue(null, (MulticastDelegate)Delegate.CreateDelegate(type, delegateMethodInfo));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static DelegateResolver()
        {
            DelegateResolver.module = typeof(DelegateResolver).Assembly.ManifestModule;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DelegateResolver()
        {
        }

        internal static Module module;

        internal delegate void ObjectCallback(object o);
    }
}
