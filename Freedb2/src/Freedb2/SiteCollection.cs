using System;
using System.Collections;

namespace Freedb2
{
	/// <summary>
	/// Collection that contains values of type Site.
	/// </summary>
	[Serializable()]
	public partial class SiteCollection : ISiteList, ISiteCollection, IList, ICollection, IEnumerable, ICloneable
	{
		/// <summary>
		/// Backing store. Only the first count slots hold entries, and every slot from count up to
		/// the array length is kept null.
		/// </summary>
		private Site[] InnerList;
		/// <summary>
		/// Number of slots in use. It is always between 0 and InnerList.Length.
		/// </summary>
		private int count = 0;
		/// <summary>
		/// Bumped on every change so that live enumerators can detect it. It is not serialized, so
		/// it starts at 0 again after deserialization.
		/// </summary>
		[NonSerialized]
		private int version;

		/// <summary>
		/// Method that is used internally to create wrappers.
		/// </summary>
		private SiteCollection(Tag tag) {
		}

		/// <summary>
		/// Initializes a new instance of the SiteCollection class
		/// that is empty and has the default initial capacity.
		/// </summary>
		public SiteCollection() {
			// A new empty collection starts with 16 slots. This is the same size that Capacity and
			// EnsureCapacity fall back to.
			InnerList = new Site[16];
		}

		public virtual bool IsUnique {
			get {
				return false;
			}
		}

		/// <summary>
		/// Initializes a new instance of the SiteCollection class
		/// that is empty and has the specified initial capacity.
		/// </summary>
		public SiteCollection(int capacity) {
			// A capacity of 0 is allowed here and gives an empty array. The first Add then grows
			// it to 16 through EnsureCapacity.
			if (capacity < 0)
				throw new ArgumentOutOfRangeException("capacity", capacity, "capacity is less than 0.");
			InnerList = new Site[capacity];
		}

		/// <summary>
		/// Initializes a new instance of the SiteCollection class
		/// that contains elements copied from the specified SiteCollection.
		/// </summary>
		public SiteCollection(SiteCollection collection) {
			if (collection == null)
				throw new ArgumentNullException("collection");
			// The array is sized exactly to the source, so AddRange never needs to grow it.
			InnerList = new Site[collection.Count];
			AddRange(collection);
		}

		/// <summary>
		/// Initializes a new instance of the SiteCollection class
		/// that contains elements copied from the specified array.
		/// </summary>
		public SiteCollection(Site[] array) {
			if (array == null)
				throw new ArgumentNullException("array");
			InnerList = new Site[array.Length];
			AddRange(array);
		}

		protected virtual Site[] InnerArray {
			get {
				return InnerList;
			}
		}

		/// <summary>
		/// Gets or sets the number of elements the SiteCollection can contain.
		/// </summary>
		public virtual int Capacity {
			get {
				return InnerList.Length;
			}

			set {
				Site[] temp;
				// Setting the current length again is a no-op and leaves version unchanged.
				if (value == InnerList.Length)
					return;
				// Shrinking below count would drop entries, so it is refused.
				if (value < count)
					throw new ArgumentOutOfRangeException("value", value, "value is less than Count.");
				// Asking for 0 is only reachable when count is 0. It gives a fresh 16-slot array
				// instead of an empty one, so TrimToSize on an empty collection leaves 16 slots.
				if (value == 0) {
					InnerList = new Site[16];
					return;
				}
				// Only the used slots are copied. The tail of the new array stays null.
				temp = new Site[value];
				// Resizing does not bump version, because the visible contents do not change.
				Array.Copy(InnerList, temp, count);
				InnerList = temp;
			}
		}

		/// <summary>
		/// Gets the number of elements actually contained in the SiteCollection.
		/// </summary>
		public virtual int Count {
			get {
				return count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the SiteCollection has a fixed size.
		/// </summary>
		public virtual bool IsFixedSize {
			get {
				return false;
			}
		}
        
		/// <summary>
		/// Gets a value indicating whether the SiteCollection is read-only.
		/// </summary>
		public virtual bool IsReadOnly {
			get {
				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether access to the SiteCollection is synchronized
		/// (thread-safe).
		/// </summary>
		public virtual bool IsSynchronized {
			get {
				return false;
			}
		}

		/// <summary>
		/// Gets or sets the Site at the specified index.
		/// </summary>
		public virtual Site this[int index] {
			get {
				// The index must be in [0, count). Slots past count exist in the array but are
				// never exposed.
				ValidateIndex(index); // throws
				return InnerList[index];
			}
			set {
				ValidateIndex(index); // throws
				// Changes can occur doing CopyTo or foreach.
				version++;
				// Null is accepted and stored as is.
				InnerList[index] = value;
			}
		}

		object IList.this[int index] {
			get {
				// The cast to Site throws InvalidCastException for any other type, while null
				// passes through.
				return this[index];
			}
			set {
				this[index] = (Site)value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether access to the SiteCollection is synchronized (thread-safe).
		/// </summary>
		public virtual object SyncRoot {
			get {
				// The collection itself is the lock object. The synchronized wrapper hands out its
				// own root instead.
				return this;
			}
		}

		/// <summary>
		/// Adds an Site to the end of the SiteCollection.
		/// </summary>
		public virtual int Add(Site value) {
			// The array only grows when it is full. For example, with 16 of 16 slots used, it
			// grows to 32.
			if (count == InnerList.Length) EnsureCapacity(count + 1);
			version++;
			InnerList[count] = value;
			// Returns the index the value went into, then advances count. With count 3 this
			// returns 3 and leaves count at 4.
			return count++;
		}

		int IList.Add(object value) {
			return Add((Site)value);
		}

		/// <summary>
		/// Adds the elements of a SiteCollection to the end of the SiteCollection.
		/// </summary>
		public virtual void AddRange(SiteCollection collection) {
			if (collection == null)
				throw new ArgumentNullException("collection");
			// An empty source changes nothing and does not bump version.
			if (collection.Count == 0) return;
			// The array grows once to fit the whole batch. With 16 slots, 10 used and 30 incoming,
			// it grows to 40, because doubling to 32 would be too small.
			if (count + collection.Count > InnerList.Length)
				EnsureCapacity(count + collection.Count);
			version++;
			// This reads through InnerArray so that a wrapper passed as the source yields its
			// inner collection's array.
			Array.Copy(collection.InnerArray, 0, InnerList, count, collection.Count);
			count += collection.Count;
		}

		/// <summary>
		/// Adds the elements of an Site array to the end of the SiteCollection.
		/// </summary>
		public virtual void AddRange(Site[] array) {
			if (array == null)
				throw new ArgumentNullException("array");
			// An empty array changes nothing and does not bump version.
			if (array.Length == 0) return;
			if (count + array.Length > InnerList.Length)
				EnsureCapacity(count + array.Length);
			version++;
			Array.Copy(array, 0, InnerList, count, array.Length);
			count += array.Length;
		}

		/// <summary>
		/// Searches the entire sorted SiteCollection for an Site
		/// using the IComparable interface implemented by
		/// each element of the SiteCollection and by the specified value.
		/// </summary>
		public virtual int BinarySearch(Site value) {
			// The list must already be sorted by the elements' IComparable order, or the result is
			// undefined. If the value is not found, the result is negative: the bitwise complement
			// of where it would go.
			return Array.BinarySearch(InnerList, 0, count, value);
		}

		/// <summary>
		/// Removes all elements from the SiteCollection.
		/// </summary>
		public virtual void Clear() {
			// Clearing an empty list does not bump version, so enumerators survive it.
			if (count == 0) return; // optimization
			version++;
			// The used slots are nulled so that removed entries are no longer referenced.
			Array.Clear(InnerList, 0, count);
			count = 0;
		}

		/// <summary>
		/// Creates a shallow copy of the SiteCollection.
		/// </summary>
		public virtual object Clone() {
			// Makes a shallow copy: the new collection holds the same Site references, not copies
			// of them. Its capacity equals count, or 16 when count is 0.
			SiteCollection tmp = new SiteCollection(count);
			Array.Copy(InnerList, 0, tmp.InnerList, 0, count);
			tmp.count = count;
			// The clone keeps this version number, but enumerators are tied to one instance, so
			// the two never share checks.
			tmp.version = version;
			return tmp;
		}

		/// <summary>
		/// Determines whether a specfic Site value is in the SiteCollection.
		/// </summary>
		public bool Contains(Site value) {
			// Matching is done through Array.IndexOf, so it uses the element's Equals.
			return IndexOf(value) >= 0;
		}

		bool IList.Contains(object value) {
			return Contains((Site)value);
		}

		/// <summary>
		/// Copies the SiteCollection to a one-dimensional Array instance at the
		/// beginning of the Array.
		/// </summary>
		public virtual void CopyTo(Site[] array) {
			// This check throws when the target has length 0, even if the collection is empty.
			ValidateCopyTarget(array, 0);
			Array.Copy(InnerList, array, count);
		}

		/// <summary>
		/// Copies the SiteCollection to a one-dimensional Array instance at the
		/// specified index.
		/// </summary>
		public virtual void CopyTo(Site[] array, int arrayIndex) {
			ValidateCopyTarget(array, arrayIndex);
			Array.Copy(InnerList, 0, array, arrayIndex, count);
		}

		void ICollection.CopyTo(Array array, int arrayIndex) {
			// Any array that is not a Site[] fails this cast with InvalidCastException.
			CopyTo((Site[])array, arrayIndex);
		}

		/// <summary>
		/// Returns an enumerator that can iterate through the SiteCollection.
		/// </summary>
		public virtual ISiteEnumerator GetEnumerator() {
			return new Enumerator(this);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			// The enumerator fails as soon as this collection changes through any path that bumps
			// version.
			return (IEnumerator) this.GetEnumerator();
		}

		/// <summary>
		/// Searches for the specified Site and returns the zero-based index of
		/// the first occurrence within the enitre SiteCollection.
		/// </summary>
		public virtual int IndexOf(Site value) {
			// The search covers only the used slots, so the null tail is never matched.
			return Array.IndexOf(InnerList, value, 0, count);
		}

		int IList.IndexOf(object value) {
			return IndexOf((Site)value);
		}

		/// <summary>
		/// Inserts an element into the SiteCollection at the specified index.
		/// </summary>
		public virtual void Insert(int index, Site value) {
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", index, "index is less than 0.");
			// An index equal to count is allowed and appends to the end.
			if (index > count)
				throw new ArgumentOutOfRangeException("index", index, "index is greater than Count.");
			if (count == InnerList.Length) EnsureCapacity(count + 1);
			// Changes can occur doing CopyTo or foreach.
			version++;
			// Array.Copy handles the overlap, so shifting the tail right by one keeps every entry.
			// With count 5 and index 2, entries 2..4 move to 3..5.
			if (index < count) Array.Copy(InnerList, index, InnerList, index + 1, count - index);
			InnerList[index] = value;
			count++;
		}

		void IList.Insert(int index, object value) {
			Insert(index, (Site)value);
		}

		/// <summary>
		/// Gets a read-only SiteCollection wrapper for the specified collection.
		/// </summary>
		public static SiteCollection ReadOnly(SiteCollection collection) {
			if (collection == null)
				throw new ArgumentNullException("collection");
			return new ReadOnlySiteCollection(collection);
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the Collection.
		/// </summary>
		public virtual void Remove(Site value) {
			int index = IndexOf(value);
			// A missing value is ignored rather than thrown.
			if (index < 0) return; // just like IList
			RemoveAt(index);
		}

		void IList.Remove(object value) {
			Remove((Site)value);
		}
        
		/// <summary>
		/// Removes the element at the specified index of the SiteCollection.
		/// </summary>
		public virtual void RemoveAt(int index) {
			ValidateIndex(index); // throws
			// Changes can occur doing CopyTo or foreach.
			version++;
			// Count is decremented before the comparison. With count 5 and index 2, count becomes
			// 4, entries 3..4 move to 2..3, and slot 4 is nulled.
			if (index < --count) Array.Copy(InnerList, index + 1, InnerList, index, count - index);
			// The vacated last slot is nulled to keep the rule that slots past count are null.
			InnerList[count] = null;
		}

		/// <summary>
		/// Removes a range of elements from the SiteCollection.
		/// </summary>
		public virtual void RemoveRange(int index, int count) {
			// The parameter count shadows the field, so this.count is the number of entries.
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", index, "index is less than 0.");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", count, "count is less than 0.");
			// With 10 entries, index 8 and count 3 fail here because 8 + 3 > 10.
			if (index + count > this.count)
				throw new ArgumentException("count is greater than Count - index.");
			// Removing nothing does not bump version.
			if (count == 0) return; // optimization
			// Changes can occur doing CopyTo or foreach.
			version++;
			// The field is reduced first so that the copy length and the clear start can both use
			// the new size.
			this.count -= count;
			// With 10 entries, removing 3 at index 2 leaves 7. Entries 5..9 move to 2..6, then
			// slots 7..9 are nulled.
			if (index < this.count) Array.Copy(InnerList, index + count, InnerList, index, this.count - index);
			Array.Clear(InnerList, this.count, count);
		}

		/// <summary>
		/// Reverses the order of the elements in the entire SiteCollection.
		/// </summary>
		public virtual void Reverse() {
			// Zero or one entries look the same reversed, so version is not bumped.
			if (count <= 1) return; // optimization
			version++;
			Array.Reverse(InnerList, 0, count);
		}

		/// <summary>
		/// Reverses the order of the elements in the specified range.
		/// </summary>
		public virtual void Reverse(int index, int count) {
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", index, "index is less than 0.");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", count, "count is less than 0.");
			if (index + count > this.count)
				throw new ArgumentException("count is greater than Count - index.");

			// A range of 0 or 1 entries is unchanged by reversing, so version is not bumped.
			if (count <= 1 || this.count <= 1) return; // optimization
			// Changes can occur doing CopyTo or foreach.
			version++;
			Array.Reverse(InnerList, index, count);
		}
        
		/// <summary>
		/// Sorts the elements in the entire SiteCollection using
		/// the IComparable interface implemented by each element of
		/// the SiteCollection.
		/// </summary>
		public virtual void Sort() {
			// The sort uses each element's IComparable. It throws InvalidOperationException if an
			// element does not implement it.
			if (count <= 1) return; // optimization
			version++;
			Array.Sort(InnerList, 0, count);
		}
        
		/// <summary>
		/// Sorts the elements in the entire SiteCollection using
		/// the specified IComparer.
		/// </summary>
		public virtual void Sort(IComparer comparer) {
			if (count <= 1) return; // optimization
			version++;
			// With a null comparer, Array.Sort falls back to the elements' IComparable.
			Array.Sort(InnerList, 0, count, comparer);
		}
        
		/// <summary>
		/// Sorts the elements in a range of elements in SiteCollection using the
		/// specified IComparer.
		/// </summary>
		public virtual void Sort(int index, int count, IComparer comparer) {
			if (index < 0)
				throw new ArgumentOutOfRangeException("index", index, "index is less than 0.");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", count, "count is less than 0.");
			if (index + count > this.count)
				throw new ArgumentException("count is greater than Count - index.");
			// A range of 0 or 1 entries is already sorted, so version is not bumped.
			if (count <= 1 || this.count <= 1) return; // optimization
			version++;
			Array.Sort(InnerList, index, count, comparer);
		}

		/// <summary>
		/// Gets a wrapper for the specified SiteCollection that is synchronized
		/// (thread-safe).
		/// </summary>
		public static SiteCollection Synchronized(SiteCollection collection) {
			if (collection == null)
				throw new ArgumentNullException("collection");
			return new SynchronizedSiteCollection(collection);
		}

		/// <summary>
		/// Copies the elements of the SiteCollection to a new Site array.
		/// </summary>
		public virtual Site[] ToArray() {
			// Returns an array of exactly count entries, independent of this list's backing array.
			Site[] tmp = new Site[count];
			Array.Copy(InnerList, tmp, count);
			return tmp;
		}

		/// <summary>
		/// Sets the capacity of the SiteCollection to the actual number of elements it contains,
		/// rounded up to a nearby, implementation-specific value.
		/// </summary>
		public virtual void TrimToSize() {
			// Goes through the Capacity setter. When the list is empty, this leaves 16 slots, not
			// 0.
			Capacity = count;
		}

		public static SiteCollection Unique(SiteCollection collection) {
			if (collection == null)
				throw new ArgumentNullException("collection");
			// The scan runs from the end. If IndexOf finds an earlier index for an element, an
			// equal element sits before it. Index 0 has nothing before it and is skipped.
			int last = collection.Count - 1;
			while (last > 0) {
				if (collection.IndexOf(collection[last]) < last) throw new ArgumentException("cannot contain duplicate entries", "collection");
				--last;
			}
			return new UniqueSiteCollection(collection);
		}

		private void ActiveEnumeratorPositionCheck(int i) {
			// Current is invalid before the first MoveNext and after MoveNext has returned false.
			if (i < 0 || i >= count) throw new InvalidOperationException("Collection was modified; enumeration operation may not execute.");
		}

		private void ActiveEnumeratorRestartCheck(int i) {
			// Any change that bumped version since the enumerator was made is reported here.
			if (i != version) throw new InvalidOperationException("Collection was modified; enumeration operation may not execute.");
		}

		private void ValidateCopyTarget(Array array, int arrayIndex) {
			if (array == null)
				throw new ArgumentNullException("array");
			if (array.Rank > 1)
				throw new ArgumentException("array is multidimensional.", "array");
			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "arrayIndex is less than 0.");
			// An index equal to the target length throws even when there is nothing to copy.
			if (arrayIndex >= array.Length) throw new ArgumentException("Destination array is not long enough to copy all the items in the collection. Check array index and length.", "arrayIndex");
			// The remaining room from arrayIndex must hold every entry. With a length of 10 and
			// arrayIndex 7, at most 3 entries fit.
			if (count > array.Length - arrayIndex) throw new ArgumentException("Destination array is not long enough to copy all the items in the collection. Check array index and length.", "array");
		}

		private void EnsureCapacity(int capacity) {
			int newCapacity;
			
			// The capacity doubles, or starts at 16 from an empty array, so repeated Adds cost
			// amortized constant time.
			if (InnerList.Length == 0) newCapacity = 16; else newCapacity = InnerList.Length * 2;
			// If doubling is not enough for the requested size, the requested size is used as is.
			if (newCapacity < capacity) newCapacity = capacity;
			
			Capacity = newCapacity;
		}

		private void ValidateIndex(int index) {
			if ( index < 0 ) throw new ArgumentOutOfRangeException("index", index, "index is less than 0.");
			if ( index >= count ) throw new ArgumentOutOfRangeException("index", index, "index is equal to or greater than Count.");
		}

		/// <summary>
		/// Enables a SiteCollection to be treated as read-only.
		/// </summary>
		[Serializable()]
		private sealed partial class ReadOnlySiteCollection : SiteCollection
		{
			private object innerobject;

			/// <summary>
			/// Other collections read the array through InnerArray (see AddRange), so this exposes
			/// the wrapped list's storage.
			/// </summary>
			protected override Site[] InnerArray {
				get {
					return ((SiteCollection)innerobject).InnerArray;
				}
			}

			public override int Capacity {
				get {
					return ((SiteCollection)innerobject).Capacity;
				}

				set {
					throw new NotSupportedException("This is a Read-Only collection and can not be modified");
				}
			}

			public override int Count {
				get {
					return ((SiteCollection)innerobject).Count;
				}
			}

			/// <summary>
			/// The wrapper always reports fixed size and read-only, whatever the wrapped list
			/// reports.
			/// </summary>
			public override bool IsFixedSize {
				get {
					return true;
				}
			}

			public override bool IsReadOnly {
				get {
					return true;
				}
			}

			public override bool IsSynchronized {
				get {
					return ((SiteCollection)innerobject).IsSynchronized;
				}
			}

			public override bool IsUnique {
				get {
					return ((SiteCollection)innerobject).IsUnique;
				}
			}

			public override Site this[int index] {
				get {
					return ((SiteCollection)innerobject)[index];
				}

				set {
					throw new NotSupportedException("This is a Read-Only collection and can not be modified");
				}
			}

			public override object SyncRoot {
				get {
					return ((SiteCollection)innerobject).SyncRoot;
				}
			}

			public override int Add(Site value) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override void AddRange(SiteCollection collection) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override void AddRange(Site[] array) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override int BinarySearch(Site value) {
				return ((SiteCollection)innerobject).BinarySearch(value);
			}

			public override void Clear() {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override object Clone() {
				// The clone is of the wrapped list, and it is wrapped again so that it stays
				// read-only.
				return new ReadOnlySiteCollection((SiteCollection)((SiteCollection)innerobject).Clone());
			}

			public override void CopyTo(Site[] array) {
				((SiteCollection)innerobject).CopyTo(array);
			}

			public override void CopyTo(Site[] array, int arrayIndex) {
				((SiteCollection)innerobject).CopyTo(array, arrayIndex);
			}

			public override ISiteEnumerator GetEnumerator() {
				// The enumerator belongs to the wrapped list. Changes made to that list directly
				// still invalidate it.
				return ((SiteCollection)innerobject).GetEnumerator();
			}

			public override int IndexOf(Site value) {
				return ((SiteCollection)innerobject).IndexOf(value);
			}

			public override void Insert(int index, Site value) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override void Remove(Site value) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}
            
			public override void RemoveAt(int index) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override void RemoveRange(int index, int count) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override void Reverse() {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override void Reverse(int index, int count) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override void Sort() {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}
			
			public override void Sort(IComparer comparer) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override void Sort(int index, int count, IComparer comparer) {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}

			public override Site[] ToArray() {
				return ((SiteCollection)innerobject).ToArray();
			}

			public override void TrimToSize() {
				throw new NotSupportedException("This is a Read-Only collection and can not be modified");
			}
		}

		/// <summary>
		/// Enables a SiteCollection to guarantee that all values are unique.
		/// </summary>
		[Serializable()]
		private sealed partial class UniqueSiteCollection : SiteCollection
		{
			private void CheckUniqueness(Site value) {
				if (IndexOf(value) >= 0) throw new NotSupportedException("This is a Unique collection and can not contain duplicates");
			}
			/// <summary>
			/// Writing a value over itself at the same index is allowed. The value only clashes if
			/// it sits at another position.
			/// </summary>
			private void CheckUniqueness(int index, Site value) {
				int i = IndexOf(value);
				if (i < 0 || i == index) return;
				throw new NotSupportedException("This is a Unique collection and can not contain duplicates");
			}

			private object innerobject;

			protected override Site[] InnerArray {
				get {
					return ((SiteCollection)innerobject).InnerArray;
				}
			}

			public override int Capacity {
				get {
					return ((SiteCollection)innerobject).Capacity;
				}

				set {
					((SiteCollection)innerobject).Capacity = value;
				}
			}

			public override int Count {
				get {
					return ((SiteCollection)innerobject).Count;
				}
			}

			public override bool IsFixedSize {
				get {
					return ((SiteCollection)innerobject).IsFixedSize;
				}
			}

			public override bool IsReadOnly {
				get {
					return ((SiteCollection)innerobject).IsReadOnly;
				}
			}

			public override bool IsSynchronized {
				get {
					return ((SiteCollection)innerobject).IsSynchronized;
				}
			}

			public override bool IsUnique {
				get {
					// Only this wrapper reports unique. The list it wraps reports false.
					return true;
				}
			}

			public override Site this[int index] {
				get {
					return ((SiteCollection)innerobject)[index];
				}

				set {
					// The check runs before the write, so a duplicate leaves the slot unchanged.
					CheckUniqueness(index, value);
					((SiteCollection)innerobject)[index] = value;
				}
			}

			public override object SyncRoot {
				get {
					return ((SiteCollection)innerobject).SyncRoot;
				}
			}

			public override int Add(Site value) {
				CheckUniqueness(value);
				return ((SiteCollection)innerobject).Add(value);
			}

			public override void AddRange(SiteCollection collection) {
				// Every value is checked against the contents and the values before it before any
				// is added, so one duplicate rejects the whole batch.
				int position = 0;
				foreach (Site value in collection) {
					CheckUniqueness(value);
					if (collection.IndexOf(value) != position++) throw new NotSupportedException("This is a Unique collection and can not contain duplicates");
				}
				((SiteCollection)innerobject).AddRange(collection);
			}

			public override void AddRange(Site[] array) {
				int index = 0;
				// The array is checked in full first, so a rejected batch adds nothing.
				while (index < array.Length) {
					Site value = array[index];
					CheckUniqueness(value);
					if (Array.IndexOf(array, value) != index) throw new NotSupportedException("This is a Unique collection and can not contain duplicates");
					index++;
				}
				((SiteCollection)innerobject).AddRange(array);
			}

			public override int BinarySearch(Site value) {
				return ((SiteCollection)innerobject).BinarySearch(value);
			}

			public override void Clear() {
				((SiteCollection)innerobject).Clear();
			}

			public override object Clone() {
				return new UniqueSiteCollection((SiteCollection)((SiteCollection)innerobject).Clone());
			}

			public override void CopyTo(Site[] array) {
				((SiteCollection)innerobject).CopyTo(array);
			}

			public override void CopyTo(Site[] array, int arrayIndex) {
				((SiteCollection)innerobject).CopyTo(array, arrayIndex);
			}

			public override ISiteEnumerator GetEnumerator() {
				return ((SiteCollection)innerobject).GetEnumerator();
			}

			public override int IndexOf(Site value) {
				return ((SiteCollection)innerobject).IndexOf(value);
			}

			public override void Insert(int index, Site value) {
				// Values are checked against current entries, so a duplicate throws and the list
				// stays unchanged.
				CheckUniqueness(value);
				((SiteCollection)innerobject).Insert(index, value);
			}

			public override void Remove(Site value) {
				((SiteCollection)innerobject).Remove(value);
			}
            
			public override void RemoveAt(int index) {
				((SiteCollection)innerobject).RemoveAt(index);
			}

			public override void RemoveRange(int index, int count) {
				((SiteCollection)innerobject).RemoveRange(index, count);
			}

			public override void Reverse() {
				((SiteCollection)innerobject).Reverse();
			}

			public override void Reverse(int index, int count) {
				((SiteCollection)innerobject).Reverse(index, count);
			}

			public override void Sort() {
				((SiteCollection)innerobject).Sort();
			}
			
			public override void Sort(IComparer comparer) {
				((SiteCollection)innerobject).Sort(comparer);
			}

			public override void Sort(int index, int count, IComparer comparer) {
				((SiteCollection)innerobject).Sort(index, count, comparer);
			}

			public override Site[] ToArray() {
				return ((SiteCollection)innerobject).ToArray();
			}

			public override void TrimToSize() {
				((SiteCollection)innerobject).TrimToSize();
			}
		}

		/// <summary>
		/// Enables a SiteCollection to be synchronized.
		/// </summary>
		[Serializable()]
		private sealed partial class SynchronizedSiteCollection : SiteCollection
		{
			/// <summary>
			/// This is the lock shared by every call on this wrapper, and it is exposed through
			/// SyncRoot.
			/// </summary>
			private object root;
			private object innerobject;

			protected override Site[] InnerArray {
				get {
					lock (root) {
						return ((SiteCollection)innerobject).InnerArray;
					}
				}
			}

			public override int Capacity {
				get {
					lock (root) {
						return ((SiteCollection)innerobject).Capacity;
					}
				}

				set {
					lock (root) {
						((SiteCollection)innerobject).Capacity = value;
					}
				}
			}

			public override int Count {
				get {
					lock (root) {
						return ((SiteCollection)innerobject).Count;
					}
				}
			}

			public override bool IsFixedSize {
				get {
					// These flags are read without the lock.
					return ((SiteCollection)innerobject).IsFixedSize;
				}
			}

			public override bool IsReadOnly {
				get {
					return ((SiteCollection)innerobject).IsReadOnly;
				}
			}

			public override bool IsSynchronized {
				get {
					return true;
				}
			}

			public override bool IsUnique {
				get {
					return ((SiteCollection)innerobject).IsUnique;
				}
			}

			public override Site this[int index] {
				get {
					lock (root) {
						return ((SiteCollection)innerobject)[index];
					}
				}

				set {
					lock (root) {
						((SiteCollection)innerobject)[index] = value;
					}
				}
			}

			public override object SyncRoot {
				get {
					return root;
				}
			}

			public override int Add(Site value) {
				lock (root) {
					return ((SiteCollection)innerobject).Add(value);
				}
			}

			public override void AddRange(SiteCollection collection) {
				lock (root) {
					((SiteCollection)innerobject).AddRange(collection);
				}
			}

			public override void AddRange(Site[] array) {
				lock (root) {
					((SiteCollection)innerobject).AddRange(array);
				}
			}

			public override int BinarySearch(Site value) {
				lock (root) {
					return ((SiteCollection)innerobject).BinarySearch(value);
				}
			}

			public override void Clear() {
				lock (root) {
					((SiteCollection)innerobject).Clear();
				}
			}

			public override object Clone() {
				lock (root) {
					// The clone gets a new wrapper, and that wrapper has its own root.
					return new SynchronizedSiteCollection((SiteCollection)((SiteCollection)innerobject).Clone());
				}
			}

			public override void CopyTo(Site[] array) {
				lock (root) {
					((SiteCollection)innerobject).CopyTo(array);
				}
			}

			public override void CopyTo(Site[] array, int arrayIndex) {
				lock (root) {
					((SiteCollection)innerobject).CopyTo(array, arrayIndex);
				}
			}

			public override ISiteEnumerator GetEnumerator() {
				lock (root) {
					// Only creating the enumerator is locked. Walking it afterwards is not
					// guarded, so callers must hold SyncRoot while iterating.
					return ((SiteCollection)innerobject).GetEnumerator();
				}
			}

			public override int IndexOf(Site value) {
				lock (root) {
					return ((SiteCollection)innerobject).IndexOf(value);
				}
			}

			public override void Insert(int index, Site value) {
				lock (root) {
					((SiteCollection)innerobject).Insert(index, value);
				}
			}

			public override void Remove(Site value) {
				lock (root) {
					((SiteCollection)innerobject).Remove(value);
				}
			}
            
			public override void RemoveAt(int index) {
				lock (root) {
					((SiteCollection)innerobject).RemoveAt(index);
				}
			}

			public override void RemoveRange(int index, int count) {
				lock (root) {
					((SiteCollection)innerobject).RemoveRange(index, count);
				}
			}

			public override void Reverse() {
				lock (root) {
					((SiteCollection)innerobject).Reverse();
				}
			}

			public override void Reverse(int index, int count) {
				lock (root) {
					((SiteCollection)innerobject).Reverse(index, count);
				}
			}

			public override void Sort() {
				lock (root) {
					((SiteCollection)innerobject).Sort();
				}
			}
         
			public override void Sort(IComparer comparer) {
				lock (root) {
					((SiteCollection)innerobject).Sort(comparer);
				}
			}

			public override void Sort(int index, int count, IComparer comparer) {
				lock (root) {
					((SiteCollection)innerobject).Sort(index, count, comparer);
				}
			}

			public override Site[] ToArray() {
				lock (root) {
					return ((SiteCollection)innerobject).ToArray();
				}
			}

			public override void TrimToSize() {
				lock (root) {
					((SiteCollection)innerobject).TrimToSize();
				}
			}
		}

		/// <summary>
		/// Enumerator that iterates through a SiteCollection.
		/// </summary>
		[Serializable()]
		private sealed class Enumerator : ISiteEnumerator, IEnumerator
		{
			private readonly object innerobject;
            
			/// <summary>
			/// A snapshot of the list's version taken at creation. Any later change makes every
			/// call throw.
			/// </summary>
			private readonly int version;
			/// <summary>
			/// Starts before the first element, so MoveNext must be called before Current.
			/// </summary>
			private int current = -1;

			internal Enumerator(SiteCollection o) {
				innerobject = o;
				version = o.version;
			}

			public Site Current {
				get {
					((SiteCollection)innerobject).ActiveEnumeratorPositionCheck(current); // just like real IEnumerator
					((SiteCollection)innerobject).ActiveEnumeratorRestartCheck(version); // just like real IEnumerator
					// This goes through the checked indexer, so the wrapped list's bounds rules
					// apply again.
					return ((SiteCollection)innerobject)[current];
				}
			}

			object IEnumerator.Current {
				get {
					return Current;
				}
			}

			public bool MoveNext() {
				((SiteCollection)innerobject).ActiveEnumeratorRestartCheck(version); // just like real IEnumerator
				// The position still advances past the end on each call. Current then throws until
				// Reset.
				return ++current < ((SiteCollection)innerobject).Count;
			}
            
			public void Reset() {
				((SiteCollection)innerobject).ActiveEnumeratorRestartCheck(version); // just like real IEnumerator
				// Reset also refuses to work after a change, so a stale enumerator cannot be
				// restarted.
				current = -1;
			}
		}
	}
}
