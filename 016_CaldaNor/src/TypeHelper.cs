/*
 * Reports a type's byte size as the IL sizeof instruction gives it, by emitting a small dynamic
 * method for that type and caching the result by type. The two generic overloads reject null and
 * pass a Type to the third.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection.Emit;

namespace CaldaNor
{
    public static class TypeHelper
    {
        private static readonly ConcurrentDictionary<Type, int> sizeCache = new ConcurrentDictionary<Type, int>();

        public static int SizeOf<T>(T? obj) where T : struct
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // This measures typeof(T?), so the result is the size of Nullable<T>, not of T.
            return SizeOf(typeof(T?));
        }

        public static int SizeOf<T>(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // The runtime type is measured, which can differ from T.
            return SizeOf(obj.GetType());
        }

        public static int SizeOf(Type typeArg)
        {
            if (typeArg == null)
            {
                throw new ArgumentNullException(nameof(typeArg));
            }

            return sizeCache.GetOrAdd(typeArg, type =>
                                               {
                                                   var method = new DynamicMethod("MethodToDetermineByteSize", typeof(int), Type.EmptyTypes);
                                                   var generator = method.GetILGenerator();
                                                   // For a reference type, sizeof gives the size of a
                                                   // reference, not of the object.
                                                   generator.Emit(OpCodes.Sizeof, type);
                                                   generator.Emit(OpCodes.Ret);

                                                   return ((Func<int>)method.CreateDelegate(typeof(Func<int>)))();
                                               });
        }
    }
}
