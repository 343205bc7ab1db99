namespace Freedb2
{
	/// <summary>
	/// A strongly typed collection of Site objects.
	/// </summary>
	public interface ISiteCollection
	{
		int Count { get; }
		bool IsSynchronized { get; }
		object SyncRoot { get; }
		void CopyTo(Site[] array, int arrayIndex);
		ISiteEnumerator GetEnumerator();
	}

	/// <summary>
	/// A strongly typed list of Site objects.
	/// </summary>
	public interface ISiteList : ISiteCollection
	{
		bool IsFixedSize { get; }
		bool IsReadOnly { get; }
		Site this[int index] { get; set; }
		int Add(Site value);
		void Clear();
		bool Contains(Site value);
		int IndexOf(Site value);
		void Insert(int index, Site value);
		void Remove(Site value);
		void RemoveAt(int index);
	}

	/// <summary>
	/// Iterates over a strongly typed collection of Site objects.
	/// </summary>
	public interface ISiteEnumerator
	{
		Site Current { get; }
		bool MoveNext();
		void Reset();
	}

	public partial class SiteCollection
	{
		/// <summary>
		/// Marks the constructor that wrappers use: it leaves the base storage unassigned.
		/// </summary>
		private enum Tag
		{
			Default
		}

		private sealed partial class ReadOnlySiteCollection
		{
			internal ReadOnlySiteCollection(SiteCollection c) : base(Tag.Default) {
				innerobject = c;
			}
		}

		private sealed partial class UniqueSiteCollection
		{
			internal UniqueSiteCollection(SiteCollection c) : base(Tag.Default) {
				innerobject = c;
			}
		}

		private sealed partial class SynchronizedSiteCollection
		{
			internal SynchronizedSiteCollection(SiteCollection c) : base(Tag.Default) {
				root = c.SyncRoot;
				innerobject = c;
			}
		}
	}
}
