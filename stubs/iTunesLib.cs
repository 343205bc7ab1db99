// Stand-in for iTunesLib, the iTunes host program (COM), which cannot be had here. Plain
// stand-in: it keeps the list of files added to its library; Quit does nothing else.
// Only the members the program calls (AudioRecorder.cs).
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace iTunesLib
{
    public interface IITLibraryPlaylist
    {
        void AddFile(string filePath);
    }

    public interface iTunesApp
    {
        IITLibraryPlaylist LibraryPlaylist { get; }
        void Quit();
    }

    public class iTunesAppClass : iTunesApp
    {
        private static readonly LibraryPlaylistImpl library = new LibraryPlaylistImpl();

        /// <summary>The files added to the library so far, in the order they were added.</summary>
        public static IList<string> LibraryFiles
        {
            get { lock (library.files) { return library.files.ToArray(); } }
        }

        public IITLibraryPlaylist LibraryPlaylist
        {
            get { return library; }
        }

        public void Quit()
        {
        }

        private sealed class LibraryPlaylistImpl : IITLibraryPlaylist
        {
            internal readonly List<string> files = new List<string>();

            public void AddFile(string filePath)
            {
                if (!File.Exists(filePath))
                    throw new COMException("File not found: " + filePath, unchecked((int)0x80070002));
                lock (files)
                {
                    files.Add(Path.GetFullPath(filePath));
                }
            }
        }
    }
}
