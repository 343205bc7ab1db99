namespace FreeTunes4
{
    /// <summary>
    /// The fill-ins of the output file name pattern. wndRename stores them joined with "|" in the
    /// OutputPattern setting; the settings page previews them and ucConvert replaces them with
    /// the entry's tags.
    /// </summary>
    public static class CustomTags
    {
        public const string Titel = "{Title}";
        public const string Artist = "{Artist}";
        public const string Album = "{Album}";
        public const string Comment = "{Comment}";
        public const string Genre = "{Genre}";
        public const string Year = "{Year}";
        public const string Track = "{Track}";
        public const string Disc = "{Disc}";
        public const string Cover = "{Cover}";
        public const string Composer = "{Composer}";
    }
}
