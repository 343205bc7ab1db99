/*
 * Models audio files and a list of them for data binding. MediaFileItem has four writable state
 * properties: check state, expansion state, a converting flag and a progress value. Each of them
 * goes through the base class SetProperty helper. Its metadata and cover properties are read-only
 * and cast untyped backing fields to their declared types on each read. MediaListViewModel holds a
 * replaceable collection of IMediaItem values and announces when the whole collection is swapped.
 * Constructing a MediaFileItem calls ProtectionRuntime.Loader.Initialize, and each class has a
 * static InitializeRuntime that makes that same call.
 */
namespace FreeTunes4
{
    /// <summary>
    /// Implements IMediaItem so it can sit in the MediaListViewModel collection next to other
    /// IMediaItem kinds.
    /// </summary>
    internal class MediaFileItem : ObservableObject, IMediaItem
    {
        /// <summary>
        /// Nullable so the check state has three values, true, false and null, which a bound
        /// three-state control can show as indeterminate.
        /// </summary>
        global::System.Nullable<bool> isChecked;
        global::System.Nullable<bool> isExpanded;
        private bool isConverting;
        private double convertProgress;
        /// <summary>
        /// The metadata fields are typed object and their properties cast them on read, so whatever
        /// is stored here must be a string (a BitmapImage for cover) or null.
        /// </summary>
        private global::System.Object path;
        private global::System.Object artist;
        private global::System.Object title;
        private global::System.Object album;
        private global::System.Object albumArtist;
        private global::System.Object genre;
        private global::System.Object trackNo;
        private global::System.Object year;
        private global::System.Object comment;
        private global::System.Object cover;
        public global::System.Nullable<bool> IsChecked
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return isChecked;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // The field is passed by reference so SetProperty can write the new value into it;
                // the third argument is the string returned by StringTable.Get.
                SetProperty(ref isChecked, value, global::Protection.StringTable.Get(4586));
            }
        }
        public global::System.Nullable<bool> IsExpanded
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return isExpanded;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // Same pattern as IsChecked, so expansion state also has three values, including
                // null.
                SetProperty(ref isExpanded, value, global::Protection.StringTable.Get(4608));
            }
        }
        public bool IsConverting
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return isConverting;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                SetProperty(ref isConverting, value, global::Protection.StringTable.Get(4632));
            }
        }
        public double ConvertProgress
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return convertProgress;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // The progress value is stored as given; nothing here limits its range, so callers
                // decide what scale it uses.
                SetProperty(ref convertProgress, value, global::Protection.StringTable.Get(4660));
            }
        }
        public global::System.String Path
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // An explicit cast: null reads back as null, while a stored non-string value
                // throws InvalidCastException here on read rather than when it was stored.
                return (global::System.String) path;
            }
        }
        
        public global::System.String Artist
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (global::System.String) artist;
            }
        }
        
        public global::System.String Title
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (global::System.String) title;
            }
        }
        
        public global::System.String Album
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (global::System.String) album;
            }
        }
        
        public global::System.String AlbumArtist
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (global::System.String) albumArtist;
            }
        }
        
        public global::System.String Genre
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (global::System.String) genre;
            }
        }
        
        public global::System.String TrackNo
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (global::System.String) trackNo;
            }
        }
        
        public global::System.String Year
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (global::System.String) year;
            }
        }
        
        public global::System.String Comment
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return (global::System.String) comment;
            }
        }
        
        public global::System.Windows.Media.Imaging.BitmapImage Cover
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Same cast rule as the string properties, with BitmapImage as the target type, so
                // a non-image value in cover throws on this read.
                return (global::System.Windows.Media.Imaging.BitmapImage) cover;
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MediaFileItem()
        {
            // The loader call sits in the constructor, so it runs on every new instance before any
            // of its properties can be read.
            InitializeRuntime();
            return;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            global::FreeTunes4.ProtectionRuntime.Loader.Initialize();
            return;
        }
    }

    internal class MediaListViewModel : global::FreeTunes4.ObservableObject
    {
        /// <summary>
        /// Holds the current collection; the class replaces it only through the Items setter below.
        /// </summary>
        private global::System.Collections.ObjectModel.ObservableCollection<global::FreeTunes4.IMediaItem> items;

        public global::System.Collections.ObjectModel.ObservableCollection<global::FreeTunes4.IMediaItem> Items
        {
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return items;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // This != compares references, because ObservableCollection defines no equality
                // operator. Assigning the same instance again raises no notification, while a
                // different instance with identical contents still does.
                if (Items != value)
                {
                    items = value;
                    // Covers only the swap of the whole collection; items added to or removed from
                    // it are reported by the collection's own CollectionChanged event instead.
                    OnPropertyChanged(global::Protection.StringTable.Get(4852));
                }
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            global::FreeTunes4.ProtectionRuntime.Loader.Initialize();
            return;
        }
    }
}
