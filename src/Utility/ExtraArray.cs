using System;

namespace Telmetra.StarDynasties.Engine.Utility
{
    internal static class ExtraArray
    {
        private static class EmptyCache<T>
        {
            /// <summary>
            /// One shared zero-length array per element type. Zero-length arrays cannot be changed,
            /// so sharing is harmless.
            /// </summary>
            public static T[] EmptyArray = new T[0];
        }

        /// <summary>
        /// Provides an empty array with a type parameter without repeatedly allocating memory for creating an empty array. Saves memory.
        /// </summary>
        public static T[] Empty<T>()
        {
            return EmptyCache<T>.EmptyArray;
        }

        /// <summary>
        /// Performs fast array concat operation.
        /// </summary>
        public static T[] Merge<T>(this T[] firstArr, T[] secondArr)
        {
            // Both arguments must be non-null. The result is always a new array, even when one of
            // the inputs is empty.
            var ret = new T[firstArr.Length + secondArr.Length];
            Array.Copy(firstArr, 0, ret, 0, firstArr.Length);
            Array.Copy(secondArr, 0, ret, firstArr.Length, secondArr.Length);
            return ret;
        }
    }
}
