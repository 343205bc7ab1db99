namespace Freedb2
{
    /// <summary>
    ///     A strongly typed collection of <see cref="T:Freedb2.QueryResult"></see> objects.
    /// </summary>
    public interface IQueryResultCollection
    {
        int Count { get; }
        bool IsSynchronized { get; }
        object SyncRoot { get; }
        void CopyTo(QueryResult[] array, int arrayIndex);
        IQueryResultEnumerator GetEnumerator();
    }

    /// <summary>
    ///     A strongly typed list of <see cref="T:Freedb2.QueryResult"></see> objects.
    /// </summary>
    public interface IQueryResultList : IQueryResultCollection
    {
        bool IsFixedSize { get; }
        bool IsReadOnly { get; }
        QueryResult this[int index] { get; set; }
        int Add(QueryResult value);
        void Clear();
        bool Contains(QueryResult value);
        int IndexOf(QueryResult value);
        void Insert(int index, QueryResult value);
        void Remove(QueryResult value);
        void RemoveAt(int index);
    }

    /// <summary>
    ///     Iterates over a strongly typed collection of <see cref="T:Freedb2.QueryResult"></see> objects.
    /// </summary>
    public interface IQueryResultEnumerator
    {
        QueryResult Current { get; }
        bool MoveNext();
        void Reset();
    }

    public partial class QueryResultCollection
    {
        /// <summary>
        ///     Marks the constructor that wrappers use: it leaves the base storage unassigned.
        /// </summary>
        private enum Tag
        {
            Default
        }

        private sealed partial class ReadOnlyList
        {
            internal ReadOnlyList(QueryResultCollection collection)
                : base(Tag.Default)
            {
                _collection = collection;
            }
        }

        private sealed partial class SyncList
        {
            internal SyncList(QueryResultCollection collection)
                : base(Tag.Default)
            {
                _root = collection.SyncRoot;
                _collection = collection;
            }
        }

        private sealed partial class UniqueList
        {
            internal UniqueList(QueryResultCollection collection)
                : base(Tag.Default)
            {
                _collection = collection;
            }
        }
    }
}
