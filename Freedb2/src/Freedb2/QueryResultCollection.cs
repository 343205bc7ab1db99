/*
 * Keeps an ordered, growable list of QueryResult values in one array, of which only the first
 * _count slots are live, and exposes it through typed members and the non-generic IList,
 * ICollection and IEnumerable interfaces. Each method that changes the contents bumps a version
 * counter, and the nested Enumerator compares against that counter to detect changes made after it
 * started. Growth goes through EnsureCapacity, which doubles the array or starts at 16 and hands
 * the new size to the Capacity setter. The static ReadOnly, Synchronized and Unique factories
 * return nested subclasses that override the virtual members to work on a wrapped instance, adding
 * a refusal, a lock or a duplicate check.
 */
namespace Freedb2
{
    /// <summary>
    ///     Represents a strongly typed collection of <see
    ///     cref="T:Freedb2.QueryResult"></see> objects.
    /// </summary>
    [System.Serializable]
    public partial class QueryResultCollection : IQueryResultList,
        IQueryResultCollection, System.Collections.IList, System.ICloneable
    {
        /// <summary>
        /// Backing store whose length is the capacity. Slots 0 to _count - 1 hold the elements in
        /// order. The removal and clearing paths null the slots they vacate, so the tail past
        /// _count keeps no stale references. The array is replaced rather than resized whenever
        /// Capacity changes, so code must not keep a reference to it across a growth.
        /// </summary>
        private QueryResult[] _array;

        /// <summary>
        /// Number of live elements, between 0 and _array.Length. Every index and range check in the
        /// class compares against this value rather than the array length, which is what hides the
        /// unused tail from callers.
        /// </summary>
        private int _count;

        /// <summary>
        /// Change counter that each content-changing method increments and that Enumerator
        /// snapshots and compares. Because it is non-serialized, a deserialized collection has it
        /// at zero.
        /// </summary>
        [System.NonSerialized()]
        private int _version;

        /// <summary>
        /// The parameter is never read and no field is assigned, so an instance built this way has
        /// _array null and _count and _version at zero. Any member that reaches the array on such
        /// an instance throws a NullReferenceException rather than an argument exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private QueryResultCollection(Tag tag)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the
        ///     Freedb2.QueryResultCollection class that is
        ///     empty and has the default initial capacity.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public QueryResultCollection()
        {
            // Sixteen slots is the same size EnsureCapacity picks when it grows an empty array, so
            // the first 16 calls to Add reallocate nothing.
            _array = new QueryResult[16];
        }

        /// <summary>
        ///     Initializes a new instance of the
        ///     Freedb2.QueryResultCollection class that has
        ///     the specified initial
        ///     capacity.
        /// </summary>
        /// <param name="capacity">
        ///     The number of elements that the new collection
        ///     can initially store.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public QueryResultCollection(int capacity)
        {
            // Zero is allowed and gives a zero-length array. The first Add then finds Count equal
            // to the length (0 == 0) and calls EnsureCapacity, which chooses 16 because doubling
            // zero would stay zero.
            if (capacity < 0)
            {
                throw new System.ArgumentOutOfRangeException(
                    "capacity", capacity,
                    "cannot be negative");
            }
            // The array is allocated at exactly the requested size, so a list created with
            // capacity 40 holds 40 elements before its first reallocation, which then doubles it
            // to 80.
            _array =
                new QueryResult[capacity];
        }

        /// <summary>
        ///     Initializes a new instance of the
        ///     Freedb2.QueryResultCollection class containing
        ///     the elements of the
        ///     specified source
        ///     collection.
        /// </summary>
        /// <param name="collection">
        ///     The Freedb2.QueryResultCollection whose
        ///     elements are copied to
        ///     the new collection.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public QueryResultCollection(
            QueryResultCollection collection)
        {
            // The null check has to come before the sizing on the next line, which reads
            // collection.Count.
            if (collection == null)
            {
                throw new System.ArgumentNullException(
                    "collection");
            }
            // Sizing the array to exactly the source count means AddRange finds enough room and
            // copies without growing. An empty source leaves a zero-length array, which the first
            // Add grows to 16.
            _array =
                new QueryResult[collection.Count];
            // AddRange reads the source through its InnerArray property, so when the source is one
            // of the nested wrappers the elements come from the array of the list it wraps. The
            // copy is shallow: both collections end up holding the same QueryResult references, so
            // changing an element object is visible through both.
            AddRange(collection);
        }

        /// <summary>
        ///     Initializes a new instance of the
        ///     Freedb2.QueryResultCollection class containing
        ///     the elements of the
        ///     specified source
        ///     array.
        /// </summary>
        /// <param name="array">
        ///     The Freedb2.QueryResult[] whose
        ///     elements are copied to
        ///     the new collection.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public QueryResultCollection(
            QueryResult[] array)
        {
            if (array == null)
            {
                // Thrown before anything is allocated, so a failed construction leaves no partly
                // filled instance behind.
                throw new System.ArgumentNullException(
                    "array");
            }
            // Same exact sizing as the collection constructor. AddRange then appends all
            // array.Length references in order, null entries included, so Count equals the array
            // length afterwards.
            _array =
                new QueryResult[array.Length];
            AddRange(array);
        }


        /// <summary>
        ///     Gets the internal data array as a
        ///     Freedb2.QueryResult[].
        /// </summary>
        protected virtual QueryResult[]
            InnerArray
        {
            // Returns the live backing array itself, not a copy, including the unused slots past
            // Count. The AddRange overload that takes a collection reads the source through this
            // property, so any caller must pair it with Count. The wrappers override it to hand
            // out the wrapped list's array, which lets the base AddRange copy from a wrapper.
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return
                    _array;
            }
        }


        /// <summary>
        ///     Gets or sets the capacity.
        /// </summary>
        /// <value>The capacity.</value>
        public virtual int Capacity
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Capacity is simply the length of the backing array, which is never less than
                // Count.
                return
                    _array
                    .Length;
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Setting the current length returns before any other check, so TrimToSize on a
                // list that is already exactly sized does not reallocate.
                if (value == _array
                    .Length)
                {
                    return;
                }
                // Shrinking below Count would drop elements, so it throws. As a result a value of
                // zero can only reach the next check when the list is empty.
                if (value < _count)
                {
                    throw new System.ArgumentOutOfRangeException(
                        "value", value,
                        "value must be greater than or equal to size");
                }
                // A request of zero does not produce an empty array; it swaps in a fresh 16-slot
                // array. For example, TrimToSize on an empty list created with capacity 40 leaves
                // a capacity of 16, not 0.
                if (value == 0)
                {
                    _array =
                        new QueryResult[16];
                    return;
                }
                // Any other size allocates a new array and copies only the first _count slots, so
                // the new array's remaining slots start as null. Example: a list with 3 elements
                // in a 4-slot array set to 8 gets an 8-slot array with slots 0 to 2 filled and 3
                // to 7 empty. The version is not bumped because the contents do not change.
                var newArray =
                    new QueryResult[value];
                System.Array.Copy(_array, newArray,
                      _count);
                _array = newArray;
            }
        }


        /// <summary>
        ///     Gets the number of elements contained in the
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <value>The count.</value>
        public virtual int Count
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // The wrappers override this to report the wrapped list's count, so checks inside
                // base members that call Count on another instance see the wrapped size.
                return
                    _count;
            }
        }


        /// <summary>
        ///     Gets a value indicating whether the
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>
        ///     has a fixed size.
        /// </summary>
        /// <value>Is fixed size.</value>
        public virtual bool IsFixedSize
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // The base list grows on demand. Among the wrappers, only ReadOnlyList reports
                // true itself; the others report what their wrapped list reports.
                return false;
            }
        }


        /// <summary>
        ///     Gets a value indicating whether the
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>
        ///     is read-only.
        /// </summary>
        /// <value>Is read only.</value>
        public virtual bool IsReadOnly
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Nothing in the base class refuses writes. ReadOnlyList overrides this to true
                // and refuses every mutator.
                return false;
            }
        }


        /// <summary>
        ///     Gets a value indicating whether access to the
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>
        ///     is synchronized (thread-safe).
        /// </summary>
        /// <value>Is synchronized.</value>
        public virtual bool IsSynchronized
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // The base class takes no locks. SyncList overrides this to return true, while
                // ReadOnlyList and UniqueList pass through their wrapped list's answer.
                return false;
            }
        }


        /// <summary>
        ///     Gets a value indicating whether the
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>
        ///     is unique.
        /// </summary>
        /// <value>Is unique.</value>
        public virtual bool IsUnique
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Duplicates are permitted in the base list. UniqueList reports true and rejects
                // equal values in its Add, AddRange, Insert and indexer setter.
                return false;
            }
        }


        /// <summary>
        ///     Gets or sets the <see
        ///     cref="T:Freedb2.QueryResult"></see> at the specified
        ///     index.
        /// </summary>
        /// <param name="index">The index of value to get or set.</param>
        /// <value></value>
        public virtual QueryResult this[int index]
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Indexes between Count and the capacity are rejected even though the array has
                // slots there, so callers never see the null tail.
                ValidateIndex(index);
                return _array[index];
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                ValidateIndex(index);
                // The version is bumped only after the index passes validation. Overwriting an
                // element counts as a change, so an enumerator started before this write throws on
                // its next step.
                _version++;
                _array[index] = value;
            }
        }

        // System.Collections.IList member.
        // See: IList
        object System.Collections.IList.this[int
            index]

        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Goes through the virtual typed indexer, so the checks and refusals of a wrapper
                // also apply to callers using the non-generic interface.
                return this[index];
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // A value that is not a QueryResult throws InvalidCastException from the cast
                // before anything is stored. A null reference casts without error and is stored as
                // a null element.
                this[index] =
                    (QueryResult)value;
            }
        }

        /// <summary>
        ///     Gets an object which can be used to synchronize
        ///     access to the
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <value>The sync root.</value>
        public virtual object SyncRoot
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // The list itself serves as the lock object. SyncList returns its own _root
                // instead, and ReadOnlyList and UniqueList return the wrapped list's root.
                return this;
            }
        }


        /// <summary>
        ///     Adds an item to the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="value">The <see cref="T:Freedb2.QueryResult"></see>to add..</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual int Add(
            QueryResult value)
        {
            int index;
            // Growth happens only when every slot is in use. EnsureCapacity is asked for one more
            // slot than Count, and doubling usually gives far more. Example: with 16 of 16 slots
            // used, the array becomes 32 slots and the new item goes into slot 16.
            if ((_count ==
                _array
                .Length))
                EnsureCapacity
                    (_count + 1);

            _version++;
            // The post-increment stores into the old Count and then advances it, so the returned
            // index is the position of the new element, equal to Count - 1 after the call. The
            // version is bumped before the store.
            _array[index =
                _count++] = value;
            return index;
        }

        // System.Collections.IList member.
        // See: IList
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        int System.Collections.IList.Add(object
            value)
        {
            // A non-QueryResult argument throws InvalidCastException. Routing through the virtual
            // Add lets wrapper overrides intercept non-generic adds too.
            return Add(
                (QueryResult)value);
        }

        /// <summary>
        ///     Adds the elements of the specified collection
        ///     to the end of the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="collection">
        ///     The <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>whose elements should be
        ///     added to the end of the
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>
        ///     . The collection itself
        ///     cannot be null, but it can
        ///     contain
        ///     elements that are null.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void AddRange(QueryResultCollection collection)
        {
            if (collection == null)
            {
                throw new System.ArgumentNullException("collection");
            }
            // Returning early for an empty source also skips the version bump, so adding nothing
            // leaves running enumerators valid.
            if (collection.Count == 0)
            {
                return;
            }
            // EnsureCapacity receives the exact total needed and picks that or double the current
            // length, whichever is larger. Example: 16 of 16 slots used plus 40 incoming asks for
            // 56; doubling gives only 32, so the array becomes 56 slots.
            if (_count +
                collection.Count >
                _array
                    .Length)
            {
                EnsureCapacity(
                    _count +
                    collection.Count);
            }
            // Copies from the source's InnerArray, which on a wrapper is the wrapped list's array.
            // Only the first collection.Count slots are read, so the source's unused tail never
            // comes across.
            System.Array.Copy(collection.InnerArray, 0,
                        _array,
                        _count,
                        collection.Count);
            // Count grows by the source count only after the copy, and the version is bumped last,
            // so enumerators see the change on their next step.
            _count +=
                collection.Count;
            _version++;
        }

        /// <summary>
        ///     Adds the elements of the specified collection
        ///     to the end of the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="array">
        ///     The System.Array whose elements should be added
        ///     to the end of
        ///     the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     . The array itself
        ///     cannot be null, but it can
        ///     contain elements that are
        ///     null.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void AddRange(
            QueryResult[] array)
        {
            if (array == null)
            {
                throw new System.ArgumentNullException("array");
            }
            if (array.Length == 0)
            {
                return;
            }
            // Same sizing rule as the collection overload: the exact total is requested, and
            // doubling wins when it is larger.
            if (_count +
                array.Length >
                _array
                    .Length)
            {
                EnsureCapacity(
                    _count +
                    array.Length);
            }
            // The whole array is appended in order after the current last element, null entries
            // included.
            System.Array.Copy(array, 0,
                        _array,
                        _count,
                        array.Length);
            _count +=
                array.Length;
            _version++;
        }

        /// <summary>
        ///     Searches the sorted
        ///     <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     for the specified Freedb2.QueryResult
        ///     object using a binary search.
        /// </summary>
        /// <param name="value">The <see cref="T:Freedb2.QueryResult"></see>to locate in the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     The value can be null.</param>
        /// <returns>
        ///     The zero-based index of value
        ///     , if found; otherwise, a negative number.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual int BinarySearch(
            QueryResult value)
        {
            // Searches only the live range 0 to Count - 1 with the element type's default
            // comparer, so the list must already be sorted in that order, for example by Sort(),
            // or the result is meaningless. Elements that cannot be compared make the call throw
            // InvalidOperationException. A miss returns the bitwise complement of the insertion
            // point: in a sorted list of three where the value belongs between elements 0 and 1,
            // the result is ~1, which is -2.
            return System.Array.BinarySearch(
                _array, 0,
                _count, value);
        }

        /// <summary>
        ///     Removes all elements from the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Clear()
        {
            // Nothing happens, not even a version bump, when the list is already empty.
            if (_count != 0)
            {
                _version++;
                // Only the live slots are nulled, releasing the references, and the array keeps
                // its capacity, so later adds reuse it without reallocating.
                System.Array.Clear(_array, 0,
                         _count);
                _count = 0;
            }
        }

        /// <summary>
        ///     Creates a shallow copy of the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>.
        /// </summary>
        /// <returns>A shallow copy of the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>.</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual object Clone()
        {
            // The copy is sized to exactly Count, so a clone of an empty list starts with a
            // zero-length array and grows to 16 on its first Add. The elements are the same
            // references, not copies of the QueryResult objects.
            var copy =
                new QueryResultCollection(
                    _count);
            System.Array.Copy(_array, 0, copy._array,
                     0, _count);
            copy._count =
                _count;
            // Carrying the version number over does not tie the two lists together; each
            // enumerator keeps a reference to one list and compares against that list's counter
            // only.
            copy._version =
                _version;
            return copy;
        }

        /// <summary>
        ///     Determines whether a value is in the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="value">
        ///     The <see
        ///     cref="T:Freedb2.QueryResult"></see>to locate in the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     . The value can be
        ///     null.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>contains the specified
        ///     value; otherwise,
        ///     <c>false</c>.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Contains(QueryResult value)
        {
            // Not virtual, but IndexOf is, so on a wrapper this searches the wrapped list.
            // Equality is the one IndexOf uses, and a null value is found when a null element is
            // present.
            return IndexOf(value) >= 0;
        }

        /// <summary>
        ///     Determines whether a value is in the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="value">
        ///     The <see
        ///     cref="T:Freedb2.QueryResult"></see>to locate in the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     . The value can be
        ///     null.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>contains the specified
        ///     value; otherwise,
        ///     <c>false</c>.
        /// </returns>
        // System.Collections.IList member.
        // See: IList
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool System.Collections.IList.Contains(
            object value)
        {
            // A non-QueryResult argument throws InvalidCastException here instead of returning
            // false.
            return Contains((QueryResult)value);
        }

        /// <summary>
        ///     Copies the entire <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     to a
        ///     one-dimensional <see
        ///     cref="T:Freedb2.QueryResult"></see>
        ///     array.
        /// </summary>
        /// <param name="array">
        ///     The one-dimensional <see
        ///     cref="T:Freedb2.QueryResult"></see>
        ///     array to copy to.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void CopyTo(QueryResult[] array)
        {
            // Validation runs before any element moves, so a rejected target array is left
            // untouched. Exactly Count elements are written, starting at slot 0 of the target.
            CheckTargetArray(array, 0);
            System.Array.Copy(_array, array,
                     _count);
        }

        /// <summary>
        ///     Copies the entire <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     to a
        ///     one-dimensional <see
        ///     cref="T:Freedb2.QueryResult"></see>
        ///     array, starting at the specified index of the
        ///     target array.
        /// </summary>
        /// <param name="array">
        ///     The one-dimensional <see
        ///     cref="T:Freedb2.QueryResult"></see>
        ///     array to copy to.
        /// </param>
        /// <param name="arrayIndex">
        ///     The zero-based index in array at which copying
        ///     begins.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void CopyTo(QueryResult[] array,
            int arrayIndex)
        {
            // Example: a target of length 10 with arrayIndex 7 and Count 4 fails in
            // CheckTargetArray because only 3 slots remain; with Count 3 the elements land in
            // slots 7 to 9.
            CheckTargetArray(array, arrayIndex);
            System.Array.Copy(_array, 0, array,
                      arrayIndex, _count);
        }

        /// <summary>
        ///     Copies the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     or a
        ///     portion of it to a one-dimensional array.
        /// </summary>
        /// <param name="array">
        ///     The one-dimensional <see
        ///     cref="T:System.Array"></see>
        ///     that is the destination of the
        ///     elements copied from
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>.
        ///     The array
        ///     must have
        ///     zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">
        ///     The zero-based index in array at which copying
        ///     begins.
        /// </param>
        // System.Collections.ICollection member.
        // See: ICollection
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void System.Collections.ICollection.CopyTo(
            System.Array array, int arrayIndex)
        {
            // The cast rejects arrays not typed as QueryResult[], such as object[], with
            // InvalidCastException before CheckTargetArray runs. Multidimensional arrays also fail
            // at the cast.
            CopyTo((QueryResult[])array, arrayIndex);
        }

        /// <summary>
        ///     Returns an enumerator that can iterate through
        ///     the <see cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <returns>
        ///     An <see cref="T:Freedb2.IQueryResultEnumerator"></see>
        ///     for the entire <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual IQueryResultEnumerator GetEnumerator()
        {
            // The new enumerator captures this list and its current version. Any later change to
            // the contents makes its MoveNext, Reset and Current throw InvalidOperationException.
            return new Enumerator(
                this);
        }

        // System.Collections.IEnumerable member.
        // See: IEnumerable
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        System.Collections.IEnumerator System.Collections.IEnumerable.
            GetEnumerator()

        {
            // The cast succeeds because Enumerator implements both interfaces. Wrappers that
            // override GetEnumerator return the wrapped list's enumerator, which is reached
            // through this method too.
            return (System.Collections.IEnumerator)GetEnumerator();
        }

        /// <summary>
        ///     Searches for the specified object and returns
        ///     the zero-based index of the first occurrence
        ///     within the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="value">
        ///     The Freedb2.QueryResult object to locate in
        ///     the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     . The value can be
        ///     null.
        /// </param>
        /// <returns>
        ///     The zero-based index of the first occurrence of
        ///     value within the entire
        ///     <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     , if found; otherwise, -1.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual int IndexOf(QueryResult value)
        {
            // Limits the search to slots 0 to Count - 1, so the null slots in the unused tail
            // never match a null value. Matching uses the element type's default equality, so
            // distinct but equal QueryResult objects count as the same, and the first match from
            // the front wins.
            return System.Array.IndexOf(_array, value, 0,
                         _count);
        }

        /// <summary>
        ///     Determines the index of a specific item
        ///     in the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="value">
        ///     The value to locate in the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        ///     The value can be null.
        /// </param>
        /// <returns>
        ///     The index of value if found in the list;
        ///     otherwise, -1.
        /// </returns>
        // System.Collections.IList member.
        // See: IList
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        int System.Collections.IList.IndexOf(object
            value)
        {
            // A non-QueryResult argument throws InvalidCastException rather than returning -1.
            return IndexOf((QueryResult)value);
        }

        /// <summary>
        ///     Inserts an element into the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     at the specified index.
        /// </summary>
        /// <param name="index">
        ///     The zero-based index at which value should be
        ///     inserted.
        /// </param>
        /// <param name="value">The <see cref="T:Freedb2.QueryResult"></see>to insert. The value can be null.</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Insert(
            int index,
            QueryResult value)
        {
            // The index may equal Count, which appends; anything larger would leave a gap and
            // throws.
            if (index < 0)
            {
                throw new System.ArgumentOutOfRangeException(
                    "index", index, "cannot be negative");
            }
            if (index > _count)
            {
                throw new System.ArgumentOutOfRangeException(
                    "index", index, "cannot be larger than size");
            }
            // Room for one more element is secured before the shift, because the shift writes into
            // slot Count.
            if (_count ==
                _array
                .Length)
            {
                EnsureCapacity(
                    _count + 1);
            }
            // Example: with Count 4, inserting at 1 moves elements 1 to 3 into slots 2 to 4, then
            // slot 1 takes the value and Count becomes 5. Inserting at Count skips the shift.
            if (index < _count)
            {
                System.Array.Copy(_array, index,
                     _array,
                     index + 1,
                     _count - index);
            }
            _array[index] = value;
            _count++;
            _version++;
        }

        // System.Collections.IList member.
        // See: IList
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void System.Collections.IList.Insert(
            int index,
            object value)
        {
            // A non-QueryResult argument throws InvalidCastException before any validation of the
            // index.
            Insert(
                index,
                (QueryResult)value);
        }

        /// <summary>
        ///     Creates a read-only wrapper for a <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>.
        /// </summary>
        /// <param name="collection">
        ///     The Freedb2.QueryResultCollection to wrap.
        /// </param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static QueryResultCollection ReadOnly(
            QueryResultCollection collection)
        {
            // The returned wrapper forwards reads to the list it holds and throws
            // NotSupportedException from every mutator. Calls made directly on the argument are
            // unaffected, since the base members refuse nothing.
            if (collection == null)
            {
                throw new System.ArgumentNullException(
                    "collection");
            }
            return new ReadOnlyList(
                collection);
        }

        /// <summary>
        ///     Removes the first occurrence of a specific
        ///     object from the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="value">
        ///     The <see cref="T:Freedb2.QueryResult"></see>to remove from the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     . The
        ///     value can be null.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Remove(QueryResult value)
        {
            // Only the first match is removed. A value that is absent is ignored without an
            // exception. Matching follows IndexOf, so an equal but distinct object removes the
            // stored one.
            var index = IndexOf(value);
            if (0 <= index)
                RemoveAt(index);
        }

        /// <summary>
        ///     Removes the first occurrence of a specific
        ///     object from the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="value">
        ///     The <see cref="T:Freedb2.QueryResult"></see>to remove from the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     . The
        ///     value can be null.
        /// </param>
        // System.Collections.IList member.
        // See: IList
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void System.Collections.IList.Remove(object
            value)
        {
            // A non-QueryResult argument throws InvalidCastException instead of being ignored.
            Remove((QueryResult)value);
        }

        /// <summary>
        ///     Removes the element at the specified index of
        ///     the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="index">
        ///     The zero-based index of the element to remove.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void RemoveAt(int index)
        {
            // Validation comes before the version bump, so an out-of-range index changes nothing
            // and leaves enumerators valid.
            ValidateIndex(index);
            _version++;
            // The condition decrements Count first and then asks whether any element sits after
            // the removed slot. Example: Count 5, remove index 1: Count becomes 4 and elements 2
            // to 4 shift down into slots 1 to 3. Removing index 4 skips the shift.
            if (index < (_count =
                _count - 1))
            {
                System.Array.Copy(_array, index + 1,
                     _array, index,
                     _count -
                     index);
            }
            // Slot Count now holds either the removed item or a duplicate left behind by the
            // shift; nulling it keeps the tail empty and drops that reference.
            _array[
                _count] = null;
        }

        /// <summary>
        ///     Removes a range of elements from the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        /// <param name="index">
        ///     The zero-based starting index of the range of
        ///     elements to
        ///     remove.
        /// </param>
        /// <param name="count">
        ///     The number of elements to remove.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void RemoveRange(int index,
            int count)
        {
            if (index < 0)
            {
                throw new System.ArgumentOutOfRangeException("index",
                     index, "cannot be negative");
            }
            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException("count",
                     count, "cannot be negative");
            }
            // The range must end at or before Count; a range where index + count equals Count
            // removes the tail of the list.
            if (index + count > _count)
            {
                throw new System.ArgumentException(
                    "index and count do not denote a valid range");
            }
            // An empty range returns before the version bump, so it does not invalidate
            // enumerators.
            if (count == 0)
            {
                return;
            }
            _version++;
            // Count is reduced first, so _count - index below is the number of elements that
            // follow the removed range. Example: Count 10, index 2, count 3: Count becomes 7,
            // elements 5 to 9 move into slots 2 to 6, then slots 7 to 9 are cleared.
            _count -= count;
            if (index < _count)
            {
                System.Array.Copy(_array, index + count,
                        _array, index,
                        _count - index);
            }
            // Clears exactly the count slots vacated at the new end, keeping the tail null.
            System.Array.Clear(
                    _array,
                    _count,
                    count);
        }

        /// <summary>
        ///     Reverses the order of the elements in the
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Reverse()
        {
            // Zero or one element cannot change order, so the version is not bumped.
            if (_count <= 1)
            {
                return;
            }
            _version++;
            // Only the live range is reversed; the null tail stays where it is.
            System.Array.Reverse(_array, 0,
                       _count);
        }

        /// <summary>
        ///     Reverses the order of the elements in the
        ///     specified range.
        /// </summary>
        /// <param name="index">
        ///     The zero-based starting index of the range to
        ///     reverse.
        /// </param>
        /// <param name="count">
        ///     The number of elements in the range to reverse.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Reverse(int index, int count)
        {
            if (index < 0)
            {
                throw new System.ArgumentOutOfRangeException("index",
                   index,
                   "cannot be negative");
            }
            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException("count",
                   count,
                   "cannot be negative");
            }
            // Same range rule as RemoveRange: index plus count may not pass Count.
            if (index + count > _count)
            {
                throw new System.ArgumentException(
                    "index and count do not denote a valid range");
            }
            // A range of at most one element, or a list of at most one element, cannot change
            // order and returns without bumping the version. An empty range with index equal to
            // Count passes validation and returns here too.
            if (count <= 1 || _count <= 1)
            {
                return;
            }
            _version++;
            // Example: with elements a b c d e, Reverse(1, 3) gives a d c b e.
            System.Array.Reverse(_array, index,
                       count);
        }

        /// <summary>
        ///     Sorts the elements in the entire <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     .
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Sort()
        {
            // Zero or one element is already sorted, so the version is left alone.
            if (_count <= 1)
            {
                return;
            }
            _version++;
            // The generic sort over the live range uses the element type's default comparer, so
            // elements that cannot be compared make it throw InvalidOperationException. The sort
            // is not stable: equal elements may change their relative order.
            System.Array.Sort<QueryResult>(_array, 0,
                     _count);
        }

        /// <summary>
        ///     Sorts the elements in the entire <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     using the specified <see
        ///     cref="T:System.Collections.IComparer"></see>
        ///     .
        /// </summary>
        /// <param name="comparer">
        ///     The <see
        ///     cref="T:System.Collections.IComparer"></see>to use when
        ///     comparing
        ///     elements.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Sort(System.Collections.IComparer comparer)
        {
            // The same early return as the parameterless Sort, skipping the version bump.
            if (_count <= 1)
            {
                return;
            }
            _version++;
            // A null comparer makes Array.Sort fall back to the default comparison, with the same
            // requirement that elements be comparable.
            System.Array.Sort(_array, 0,
                    _count, comparer);
        }

        /// <summary>
        ///     Sorts the elements in a range of elements in
        ///     <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     using the specified comparer.
        /// </summary>
        /// <param name="index">
        ///     The zero-based starting index of the range to
        ///     sort.
        /// </param>
        /// <param name="count">
        ///     The number of elements in the range to sort.
        /// </param>
        /// <param name="comparer">
        ///     The <see
        ///     cref="T:System.Collections.IComparer"></see>to use when
        ///     comparing
        ///     elements.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void Sort(int index, int count,
            System.Collections.IComparer comparer)
        {
            if (index < 0)
            {
                throw new System.ArgumentOutOfRangeException("index",
                 index, "cannot be negative");
            }
            if (count < 0)
            {
                throw new System.ArgumentOutOfRangeException("count",
                 count, "cannot be negative");
            }
            // Same range rule as RemoveRange and Reverse.
            if (index + count > _count)
            {
                throw new System.ArgumentException(
                    "index and count do not denote a valid range");
            }
            // Ranges that cannot change order return before the version bump.
            if (count <= 1 || _count <= 1)
            {
                return;
            }
            _version++;
            // Only the given range is reordered; elements outside it keep their places.
            System.Array.Sort(_array, index, count, comparer);
        }

        /// <summary>
        ///     Creates a synchronized (thread safe) wrapper
        ///     for a <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>.
        /// </summary>
        /// <param name="collection">
        ///     The Freedb2.QueryResultCollection to
        ///     synchronize.
        /// </param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static QueryResultCollection Synchronized(
            QueryResultCollection collection)
        {
            // The returned wrapper takes its lock before forwarding each call. Calls made directly
            // on the argument take no lock, since the base class never locks.
            if (collection == null)
            {
                throw new System.ArgumentNullException(
                    "collection");
            }
            return new SyncList(
                collection);
        }

        /// <summary>
        ///     Copies the elements of the <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     to a new
        ///     Freedb2.QueryResult array.
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual QueryResult[] ToArray()
        {
            // Returns a new array sized exactly to Count, so an empty list gives a zero-length
            // array. The elements are the same references, and later changes to the returned array
            // do not reach the list.
            var result = new QueryResult[
                    _count];
            System.Array.Copy(_array, result,
                    _count);
            return result;
        }

        /// <summary>
        ///     Sets the capacity to the actual number of
        ///     elements in the
        ///     <see cref="T:Freedb2.QueryResultCollection"></see>.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void TrimToSize()
        {
            // The Capacity setter does the work: an exact size is a no-op, and an empty list gets
            // a fresh 16-slot array rather than a zero-length one.
            Capacity = _count;
        }

        /// <summary>
        ///     Creates a <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     wrapper of the specified <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>
        ///     that only allows one of each element.
        /// </summary>
        /// <param name="collection">
        ///     The <see
        ///     cref="T:Freedb2.QueryResultCollection"></see>to wrap.
        /// </param>
        /// <returns>
        ///     A wrapper collection that only allows one of
        ///     each element.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static QueryResultCollection Unique(
            QueryResultCollection collection)
        {
            if (collection == null)
            {
                throw new System.ArgumentNullException(
                    "collection");
            }
            // Walks from the end down to index 1; element i is a duplicate when the first match
            // for it lies before i, and index 0 needs no check because nothing precedes it.
            // Example: for a b a, at i = 2 IndexOf(a) returns 0, which is below 2, so the call
            // throws ArgumentException. Each IndexOf scans from the front, so the check costs up
            // to n squared comparisons.
            for (var i = collection.Count - 1; i > 0; i--)
            {
                if (collection.IndexOf(
                    collection[i]) < i)
                {
                    throw new System.ArgumentException(
                        "cannot contain duplicate entries",
                        "collection");
                }
            }
            // The duplicate scan runs only once, here; after that the wrapper rejects duplicates
            // as they are added or written.
            return new UniqueList(
                collection);
        }

        /// <summary>
        /// Called by Enumerator.Current. Fails before the first MoveNext (index -1), after MoveNext
        /// has returned false (index equal to Count), and when removals have shrunk the list below
        /// the enumerator's position.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CheckEnumIndex(int index)
        {
            if ((0 > index ||
                        index >= _count))
            {
                throw new System.InvalidOperationException(
                    "value has been removed or is outdated");
            }
        }

        /// <summary>
        /// Compares the version captured by an enumerator with the current one; any content change
        /// since that enumerator was created makes them differ, and nothing brings them back into
        /// line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CheckEnumVersion(int version)
        {
            if (version != _version)
            {
                throw new System.InvalidOperationException(
                    "value has changed since enumeration started");
            }
        }

        /// <summary>
        /// Checks run in order: null, rank, negative start, start past the end, then room for Count
        /// elements. Because the start must be below array.Length, a zero-length target is rejected
        /// even when the list is empty and nothing would be copied.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CheckTargetArray(System.Array array, int arrayIndex)
        {
            if (array == null)
            {
                throw new System.ArgumentNullException("array");
            }
            if (array.Rank > 1)
            {
                throw new System.ArgumentException("must be single dimensional",
                 "array");
            }
            if (arrayIndex < 0)
            {
                throw new System.ArgumentOutOfRangeException(
                    "arrayIndex", arrayIndex, "cannot be negative");
            }
            if (arrayIndex >= array.Length)
            {
                throw new System.ArgumentException(
                    "must be less than array length",
                    "arrayIndex");
            }
            if (_count >
                    array.Length - arrayIndex)
            {
                throw new System.ArgumentException(
                    "can be accommodated in array starting at arrayIndex",
                    "array");
            }
        }

        /// <summary>
        /// Picks double the current length, or 16 for an empty array, raises that to minimum if
        /// still too small, and applies it through the Capacity setter, which does the copy. Each
        /// caller here asks only when minimum exceeds the current length, so the setter never takes
        /// its no-op or shrink paths from this method.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EnsureCapacity(
            int minimum)
        {
            int newCapacity;
            if (_array.Length !=
                        0)
            {
                newCapacity = _array.
                                Length * 2;
            }
            else
            {
                newCapacity = 16;
            }
            if (newCapacity < minimum)
            {
                newCapacity = minimum;
            }
            Capacity = newCapacity;
        }

        /// <summary>
        /// Valid indexes run from 0 to Count - 1, so on an empty list every index throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ValidateIndex(int index)
        {
            if (index < 0)
            {
                throw new System.ArgumentOutOfRangeException("index", index,
                    "cannot be negative");
            }
            if (index >= _count)
            {
                throw new System.ArgumentOutOfRangeException("index", index,
                    "cannot be larger than size - 1");
            }
        }

        /// <summary>
        ///     Enumerates the elements of a
        ///     Freedb2.QueryResultCollection.
        /// </summary>
        [System.Serializable()]
        private sealed class Enumerator :
            IQueryResultEnumerator, System.Collections.IEnumerator
        {
            /// <summary>
            /// The list whose GetEnumerator created this enumerator, held as object and cast back
            /// on each use. For the wrappers this is the wrapped list, because they forward
            /// GetEnumerator.
            /// </summary>
            private readonly object _collection;
            /// <summary>
            /// Version of the list at creation. It is never refreshed, so once the list changes
            /// this enumerator cannot be used again and a new one must be requested.
            /// </summary>
            private readonly int _version;
            /// <summary>
            /// Position of the current element: -1 means before the first element, and Count or
            /// more means past the end.
            /// </summary>
            private int _index;
            /// <summary>
            /// Starts before the first element, so MoveNext must be called before Current or
            /// Current throws.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal Enumerator(QueryResultCollection
                collection)
            {
                _collection = collection;
                _version = collection._version;
                _index = -1;
            }

            /// <summary>
            ///     Gets the current Freedb2.QueryResult in the
            ///     collection.
            /// </summary>
            /// <value></value>
            public QueryResult Current
            {
                // The index check runs before the version check, so after a removal Current may
                // report an outdated position rather than a changed collection. The final read
                // goes through the list's indexer, which validates the index once more.
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    ((QueryResultCollection)
                        _collection).CheckEnumIndex(
                        _index);
                    ((QueryResultCollection)
                        _collection).CheckEnumVersion(
                        _version);
                    return
                        ((QueryResultCollection)
                            _collection)[_index];
                }
            }

            // System.Collections.IEnumerator member.
            // See: IEnumerator.Current
            object System.Collections.IEnumerator.Current
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Forwards to the typed Current, so non-generic callers get the same index and
                    // version checks.
                    return Current;
                }
            }

            /// <summary>
            ///     Advances the enumerator to the next Freedb2.QueryResult
            ///     of the collection.
            /// </summary>
            /// <returns>
            ///     &lt;c&gt;true&lt;/c&gt; if the enumerator was
            ///     successfully advanced to the next element;
            ///     &lt;c&gt;false&lt;/c&gt; if
            ///     the enumerator has passed the end of the collection.
            /// </returns>
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public bool MoveNext()
            {
                ((QueryResultCollection)
                    _collection).CheckEnumVersion(
                    _version);
                // The version check comes first, so a change made during enumeration throws even
                // on the step that would have ended the loop. The index keeps rising after the end
                // and each further call returns false. Example: with Count 2, three calls return
                // true, true, false, leaving the index at 2.
                return ((++_index) <
                    ((QueryResultCollection)
                        _collection).Count);
            }

            /// <summary>
            ///     Sets the enumerator to its initial position,
            ///     which is before the first element in the
            ///     collection.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public void Reset()
            {
                ((QueryResultCollection)
                    _collection).CheckEnumVersion(
                    _version);
                // Reset also refuses to run after a change, so a stale enumerator cannot be
                // revived; otherwise it only moves the position back before the first element.
                _index =
                    -1;
            }
        }

        /// <summary>
        ///     A read-only wrapper for a Freedb2.QueryResultCollection.
        /// </summary>
        [System.Serializable()]
        private sealed partial class ReadOnlyList :
            QueryResultCollection
        {
            /// <summary>
            /// The list this view exposes; every override casts it back to QueryResultCollection
            /// before forwarding.
            /// </summary>
            private object _collection;
            protected override QueryResult[]
                InnerArray
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Exposes the wrapped list's own array, so when this view is passed to a base
                    // AddRange the elements copied are the wrapped list's.
                    return ((QueryResultCollection)_collection).InnerArray;
                }
            }

            public override int Capacity
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Reading the capacity is allowed and reports the wrapped list's value.
                    return ((QueryResultCollection)_collection).Capacity;
                }
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    // Every capacity change is refused, including setting the current value, which
                    // the base setter would silently ignore.
                    throw new System.NotSupportedException(
                        "collection is read-only");
                }
            }


            public override int Count
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Counts come from the wrapped list, so changes made to it elsewhere show up
                    // here.
                    return ((QueryResultCollection)_collection).Count;
                }
            }
            public override bool IsFixedSize
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Fixed-size and read-only are reported as true regardless of the wrapped
                    // list, matching the refusals below.
                    return true;
                }
            }
            public override bool IsReadOnly
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return true;
                }
            }
            public override bool IsSynchronized
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Synchronization and uniqueness are reported as the wrapped list reports
                    // them.
                    return ((QueryResultCollection)_collection).IsSynchronized;
                }
            }
            public override bool IsUnique
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return ((QueryResultCollection)_collection).IsUnique;
                }
            }
            public override QueryResult this[int
                index]
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Reads go through the wrapped list's indexer, so range checks are the wrapped
                    // list's.
                    return
                        ((QueryResultCollection)_collection)
                        [index];
                }
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    // Writes throw NotSupportedException, and so does the non-generic indexer
                    // setter, which calls this override.
                    throw new System.NotSupportedException(
                        "collection is read-only");
                }
            }

            public override object SyncRoot
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Returning the wrapped list's root lets callers lock one object for both this
                    // view and the list behind it.
                    return ((QueryResultCollection)_collection).SyncRoot;
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int Add(QueryResult
                value)
            {
                // Every mutator in this wrapper throws NotSupportedException before touching
                // anything, so the wrapped list is left unchanged; the non-generic IList methods
                // reach these overrides and throw the same way.
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void AddRange(QueryResultCollection
                collection)
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void AddRange(
                QueryResult[] array)
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int BinarySearch(
                QueryResult value)
            {
                // Searches the wrapped list, with its sorted-order requirement.
                return
                    ((QueryResultCollection)_collection).BinarySearch(
                value);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Clear()
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override object Clone()
            {
                // Clones the wrapped list and wraps the clone, so the result is read-only too but
                // no longer reflects later changes to the original wrapped list.
                return new ReadOnlyList(
                        (QueryResultCollection)
                        ((QueryResultCollection)_collection).Clone());
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void CopyTo(
                QueryResult[] array)
            {
                ((QueryResultCollection)_collection).CopyTo(array);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void CopyTo(
                QueryResult[] array, int
                arrayIndex)
            {
                ((QueryResultCollection)_collection).CopyTo(array, arrayIndex);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override IQueryResultEnumerator GetEnumerator()
            {
                // The enumerator tracks the wrapped list's version, so changes made through the
                // wrapped list invalidate enumerators obtained here.
                return ((QueryResultCollection)_collection).GetEnumerator();
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int IndexOf(
                QueryResult value)
            {
                return
                    ((QueryResultCollection)_collection).IndexOf(
                value);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Insert(
                int index, QueryResult value)
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Remove(
                QueryResult value)
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void RemoveAt(int
                index)
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void RemoveRange(int
                index, int count)
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Reverse()
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Reverse(int index, int
                count)
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Sort()
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Sort(
                System.Collections.IComparer comparer)
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Sort(int
                index, int count,
                System.Collections.IComparer comparer)
            {
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override QueryResult[] ToArray()
            {
                // Returns a new array from the wrapped list; changes to it do not reach the list.
                return ((QueryResultCollection)_collection).ToArray();
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void TrimToSize()
            {
                // Throws like the Capacity setter, even when trimming would change nothing.
                throw new System.NotSupportedException(
                    "collection is read-only");
            }
        }

        /// <summary>
        ///     A synchronized (thread-safe) wrapper for a
        ///     Freedb2.QueryResultCollection.
        /// </summary>
        [System.Serializable()]
        private sealed partial class SyncList :
            QueryResultCollection
        {
            /// <summary>
            /// The list every override forwards to while holding _root.
            /// </summary>
            private object _collection;
            /// <summary>
            /// Lock object taken by every override that touches the wrapped list and returned by
            /// SyncRoot, so callers can lock it to group several calls into one atomic step.
            /// </summary>
            private object _root;
            protected override QueryResult[]
                InnerArray
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // The lock covers only fetching the array reference; whoever receives the
                    // array then uses it outside the lock.
                    lock (_root)
                    {
                        return ((QueryResultCollection)_collection).InnerArray;
                    }
                }
            }

            public override int Capacity
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    lock (_root)
                    {
                        // Even plain reads take the lock, so they never observe the wrapped list
                        // in the middle of a locked change made through this wrapper.
                        return ((QueryResultCollection)_collection).Capacity;
                    }
                }
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    // Capacity changes reallocate the wrapped array, so they run under the lock
                    // like other writes.
                    lock (_root)
                    {
                        ((QueryResultCollection)_collection).Capacity =
                            value;
                    }
                }
            }

            public override int Count
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    lock (_root)
                    {
                        // The count is only current while the lock is held; a later call may see a
                        // different value if another thread changed the list in between.
                        return ((QueryResultCollection)_collection).Count;
                    }
                }
            }
            public override bool IsFixedSize
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // IsFixedSize and IsReadOnly are read without taking the lock.
                    return
                        ((QueryResultCollection)_collection).IsFixedSize;
                }
            }
            public override bool IsReadOnly
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return
                        ((QueryResultCollection)_collection).IsReadOnly;
                }
            }
            public override bool IsSynchronized
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Reports true because this wrapper locks, whatever the wrapped list reports.
                    return true;
                }
            }
            public override bool IsUnique
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return ((QueryResultCollection)_collection).IsUnique;
                }
            }
            public override QueryResult this[int
                index]
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Each indexer access is a single locked step; a read followed by a write from
                    // the caller takes the lock twice, so another thread can run between them
                    // unless the caller holds SyncRoot.
                    lock (_root)
                    {
                        return ((QueryResultCollection)_collection)[
                            index];
                    }
                }
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    lock (_root)
                    {
                        ((QueryResultCollection)_collection)[
                            index] = value;
                    }
                }
            }

            public override object SyncRoot
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Returns _root rather than forwarding to the wrapped list.
                    return _root;
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int Add(QueryResult
                value)
            {
                // The add and the returned index come from one locked step, so the index is where
                // this value landed even when other threads add at the same time.
                lock (_root)
                {
                    return ((QueryResultCollection)_collection).Add(
                        value);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void AddRange(QueryResultCollection
                collection)
            {
                // The bulk copy runs under one lock acquisition, so other wrapper calls never see
                // it half done.
                lock (_root)
                {
                    ((QueryResultCollection)_collection).AddRange(
                        collection);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void AddRange(
                QueryResult[] array)
            {
                lock (_root)
                {
                    ((QueryResultCollection)_collection).AddRange(
                        array);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int BinarySearch(
                QueryResult value)
            {
                lock (_root)
                {
                    return ((QueryResultCollection)_collection).BinarySearch(
                        value);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Clear()
            {
                // Clearing under the lock means no locked reader sees a partly cleared list.
                lock (_root)
                {
                    ((QueryResultCollection)_collection).Clear();
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override object Clone()
            {
                // The clone is taken under the lock, so it is a consistent copy, and it is wrapped
                // in a new SyncList.
                lock (_root)
                {
                    return new SyncList(
                        (QueryResultCollection)
                        ((QueryResultCollection)_collection).Clone());
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void CopyTo(
                QueryResult[] array)
            {
                lock (_root)
                {
                    ((QueryResultCollection)_collection).CopyTo(array);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void CopyTo(
                QueryResult[] array, int
                arrayIndex)
            {
                lock (_root)
                {
                    ((QueryResultCollection)_collection).CopyTo(array,
                  arrayIndex);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override IQueryResultEnumerator GetEnumerator()
            {
                // The lock is held only while the enumerator is created; MoveNext and Current then
                // run unlocked against the wrapped list, so a concurrent writer makes them throw
                // on the version check. Holding SyncRoot for the whole loop keeps writers out
                // through this wrapper.
                lock (_root)
                {
                    return ((QueryResultCollection)_collection)
                        .GetEnumerator();
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int IndexOf(
                QueryResult value)
            {
                // Like Count, the returned index is only current while the lock is held; using it
                // afterwards can point at a different element.
                lock (_root)
                {
                    return ((QueryResultCollection)_collection).IndexOf(
                        value);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Insert(
                int index, QueryResult value)
            {
                // Validation, the shift and the store all happen inside one locked call on the
                // wrapped list.
                lock (_root)
                {
                    ((QueryResultCollection)_collection).Insert(index,
                     value);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Remove(
                QueryResult value)
            {
                // The search and the removal happen inside one call on the wrapped list, so both
                // run under a single lock acquisition.
                lock (_root)
                {
                    ((QueryResultCollection)_collection).Remove(
                        value);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void RemoveAt(int
                index)
            {
                // RemoveAt and RemoveRange shift elements down; doing it under the lock keeps
                // other wrapper calls from seeing a half-shifted array.
                lock (_root)
                {
                    ((QueryResultCollection)_collection).RemoveAt(
                        index);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void RemoveRange(int
                index, int count)
            {
                lock (_root)
                {
                    ((QueryResultCollection)_collection).RemoveRange(
                  index, count);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Reverse()
            {
                lock (_root)
                {
                    ((QueryResultCollection)_collection).Reverse();
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Reverse(int index, int
                count)
            {
                lock (_root)
                {
                    ((QueryResultCollection)_collection).Reverse(
                        index, count);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Sort()
            {
                // Sorting and reversing also run entirely under the lock, so no wrapper call sees
                // a half-reordered array.
                lock (_root)
                {
                    ((QueryResultCollection)_collection).Sort();
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Sort(
                System.Collections.IComparer comparer)
            {
                lock (_root)
                {
                    ((QueryResultCollection)_collection).Sort(
                        comparer);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Sort(int
                index, int count,
                System.Collections.IComparer comparer)
            {
                lock (_root)
                {
                    ((QueryResultCollection)_collection).Sort(index,
                   count, comparer);
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override QueryResult[] ToArray()
            {
                // The copy is made while the lock is held, giving a consistent snapshot of the
                // wrapped list.
                lock (_root)
                {
                    return ((QueryResultCollection)_collection).ToArray();
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void TrimToSize()
            {
                // Trimming reallocates the wrapped array, so it is locked like the Capacity
                // setter.
                lock (_root)
                {
                    ((QueryResultCollection)_collection).TrimToSize();
                }
            }
        }

        /// <summary>
        ///     A wrapper for a Freedb2.QueryResultCollection
        ///     that only allows one of each element.
        /// </summary>
        [System.Serializable()]
        private sealed partial class UniqueList
            : QueryResultCollection
        {
            /// <summary>
            /// The list the uniqueness rule is applied to; every override casts it back before
            /// forwarding.
            /// </summary>
            private object _collection;
            protected override QueryResult[]
                InnerArray
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Exposes the wrapped list's array, so a base AddRange from this wrapper
                    // copies the wrapped elements.
                    return ((QueryResultCollection)_collection).InnerArray;
                }
            }

            public override int Capacity
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return ((QueryResultCollection)_collection).Capacity;
                }
                // Capacity changes are forwarded unchanged because they do not affect the
                // contents.
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    ((QueryResultCollection)_collection).Capacity =
                        value;
                }
            }

            public override int Count
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Count and the flags below come straight from the wrapped list.
                    return ((QueryResultCollection)_collection).Count;
                }
            }
            public override bool IsFixedSize
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return ((QueryResultCollection)_collection).IsFixedSize;
                }
            }
            public override bool IsReadOnly
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return ((QueryResultCollection)_collection).IsReadOnly;
                }
            }
            public override bool IsSynchronized
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    return ((QueryResultCollection)_collection).IsSynchronized;
                }
            }
            public override bool IsUnique
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Always reports unique, whatever the wrapped list says.
                    return true;
                }
            }
            public override QueryResult this[int
                index]
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Reads need no check and go to the wrapped list's indexer.
                    return
                        ((QueryResultCollection)_collection)
                        [index];
                }
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set
                {
                    // The slot being written is excluded from the duplicate check, so writing an
                    // equal value back into its own slot is allowed. Example: over a b, setting
                    // [0] = a passes because the match is at 0, while setting [1] = a throws
                    // NotSupportedException.
                    CheckUnique(index,
                     value);
                    ((QueryResultCollection)_collection)[
                        index] = value;
                }
            }

            public override object SyncRoot
            {
                [System.Runtime.CompilerServices.MethodImpl(
                    System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get
                {
                    // Shares the wrapped list's root so one lock covers both.
                    return ((QueryResultCollection)_collection).SyncRoot;
                }
            }

            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int Add(QueryResult
                value)
            {
                // Rejects the value when any equal element exists, and a second null when a null
                // is already present, since IndexOf matches null elements.
                CheckUnique(value);
                return ((QueryResultCollection)_collection).Add(value);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void AddRange(QueryResultCollection
                collection)
            {
                // Every item is checked against the current contents and the items before it
                // before anything is copied in, so a failing check throws and leaves the wrapped
                // list unchanged.
                int position = 0;
                foreach (QueryResult
                    item in
                    collection)
                {
                    // Each item is first compared with what the wrapped list already holds.
                    CheckUnique(item);
                    // The item's first index in the incoming collection must equal its loop
                    // position; a lower index means an equal item came earlier. Example: for
                    // incoming x y x, at position 2 IndexOf(x) returns 0, so the call throws
                    // before anything is copied.
                    if (collection.IndexOf(item) != position++)
                    {
                        throw new System.NotSupportedException(
                            "collection cannot contain duplicates");
                    }
                }
                ((QueryResultCollection)_collection).AddRange(collection);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void AddRange(
                QueryResult[] array)
            {
                // Every element is checked against the current contents and the elements before
                // it before the bulk copy, so a throw leaves the wrapped list unchanged.
                int position = 0;
                foreach (QueryResult
                    item in array)
                {
                    // Each element is first compared with what the wrapped list already holds.
                    CheckUnique(item);
                    // Array.IndexOf uses the element type's default equality and finds null
                    // entries too, so two nulls in the incoming array are refused like any other
                    // pair of equal elements.
                    if (System.Array.IndexOf(array, item) != position++)
                    {
                        throw new System.NotSupportedException(
                            "collection cannot contain duplicates");
                    }
                }
                ((QueryResultCollection)_collection).AddRange(array);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int BinarySearch(
                QueryResult value)
            {
                // Searches the wrapped list, with its sorted-order requirement.
                return
                    ((QueryResultCollection)_collection).BinarySearch(
                value);
            }
            /// <summary>
            /// Clearing, removing and reordering cannot create duplicates, so these overrides
            /// forward without any check.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Clear()
            {
                ((QueryResultCollection)_collection).Clear();
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override object Clone()
            {
                // Wraps a clone of the wrapped list; the clone holds the same distinct elements,
                // so no rescan is done.
                return new UniqueList(
                        (QueryResultCollection)
                        ((QueryResultCollection)_collection).Clone());
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void CopyTo(
                QueryResult[] array)
            {
                ((QueryResultCollection)_collection).CopyTo(array);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void CopyTo(
                QueryResult[] array, int arrayIndex)
            {
                ((QueryResultCollection)_collection).CopyTo(array, arrayIndex);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override IQueryResultEnumerator GetEnumerator()
            {
                // The enumerator tracks the wrapped list's version.
                return ((QueryResultCollection)_collection).GetEnumerator();
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override int IndexOf(
                QueryResult value)
            {
                return
                    ((QueryResultCollection)_collection).IndexOf(
                value);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Insert(
                int index, QueryResult
                value)
            {
                // Any existing equal element blocks the insert, wherever it is. The wrapped list
                // validates the index afterwards, so a bad index combined with a duplicate value
                // reports the duplicate.
                CheckUnique(value);
                ((QueryResultCollection)_collection).Insert(index, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Remove(
                QueryResult value)
            {
                ((QueryResultCollection)_collection).Remove(
                value);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void RemoveAt(int
                index)
            {
                ((QueryResultCollection)_collection).RemoveAt(index);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void RemoveRange(int
                index, int count)
            {
                ((QueryResultCollection)_collection).RemoveRange(
                    index, count);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Reverse()
            {
                ((QueryResultCollection)_collection).Reverse();
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Reverse(int index, int
                count)
            {
                ((QueryResultCollection)_collection).Reverse(
                    index, count);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Sort()
            {
                ((QueryResultCollection)_collection).Sort();
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Sort(
                System.Collections.IComparer comparer)
            {
                ((QueryResultCollection)_collection).Sort(comparer);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void Sort(int
                index, int count,
                System.Collections.IComparer comparer)
            {
                ((QueryResultCollection)_collection).Sort(index, count,
                comparer);
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override QueryResult[] ToArray()
            {
                // A new array from the wrapped list; since the list holds no duplicates, neither
                // does the result.
                return ((QueryResultCollection)_collection).ToArray();
            }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public override void TrimToSize()
            {
                ((QueryResultCollection)_collection).TrimToSize();
            }

            /// <summary>
            /// Uses this wrapper's IndexOf override, so the search runs over the wrapped list's
            /// live elements only.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void CheckUnique(
                QueryResult value)
            {
                if ((IndexOf(value) >=
                            0))
                {
                    throw new System.NotSupportedException(
                        "collection cannot contain duplicates");
                }
            }

            /// <summary>
            /// existing is the first match; since the list holds no duplicates it is the only
            /// match, so comparing it with index is enough.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private void CheckUnique(
                int index,
                QueryResult value)
            {
                int existing;
                if ((0 <=
                    (existing = IndexOf(value))
                    && existing != index))
                {
                    throw new System.NotSupportedException(
                        "collection cannot contain duplicates");
                }
            }
        }
    }
}
