// Stand-in for iTunesLib, the iTunes host program (COM), which cannot be had here. Plain
// stand-in: adding a file to its library checks that the file exists; Quit does nothing.
// Only the members the program calls (AudioRecorder.cs).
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

        public IITLibraryPlaylist LibraryPlaylist
        {
            get { return library; }
        }

        public void Quit()
        {
        }

        private sealed class LibraryPlaylistImpl : IITLibraryPlaylist
        {
            public void AddFile(string filePath)
            {
                if (!File.Exists(filePath))
                    throw new COMException("File not found: " + filePath, unchecked((int)0x80070002));
            }
        }
    }
}
