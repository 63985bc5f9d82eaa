// Stand-in for the outside collections library UtilFs.Collections, which no package registry
// serves: only the member the engine uses, an array read and written by index.
namespace UtilFs.Collections
{
    public sealed class TypedIndexArray<T>
    {
        /// <summary>The wrapped array itself, not a copy.</summary>
        public readonly T[] rawArrayUnsafe;

        public TypedIndexArray(T[] items)
        {
            rawArrayUnsafe = items;
        }
    }
}
