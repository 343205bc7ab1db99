using System;
using System.IO;
using IMAPI2.Interop;

namespace BurnMedia
{
    /// <summary>
    /// An entry of a data disc: it adds itself to the file system image and tells its size.
    /// </summary>
    public interface IMediaItem
    {
        bool AddToFileSystem(IFsiDirectoryItem rootItem);
        System.Drawing.Icon FileIcon { get; }
        long GetSizeOnDisc();
    }

    public class FileItem : FreeTunes4.FreeMediaObject.FileItem
    {
        public FileItem(string path) : base(path)
        {
        }
    }

    public class DirectoryItem : FreeTunes4.FreeMediaObject.DirectoryItem
    {
        public DirectoryItem(string path) : base(path)
        {
        }
    }
}

namespace FreeTunes4.FreeMediaObject
{
    /// <summary>A file or a folder of the data-disc list (ucBurn.Burn.cs, StartBurn).</summary>
    public abstract class MediaItem : BurnMedia.IMediaItem
    {
        private readonly string path;

        protected MediaItem(string path)
        {
            this.path = path;
        }

        public string FilePath
        {
            get { return path; }
        }

        public abstract System.Drawing.Icon FileIcon { get; }

        public abstract long GetSizeOnDisc();

        /// <summary>Adds the item under the root of the image.</summary>
        public abstract bool AddToFileSystem(IFsiDirectoryItem rootItem);

        public override string ToString()
        {
            return Path.GetFileName(path);
        }
    }

    /// <summary>A file: added under its name, its data read from the file when the image is made.</summary>
    public class FileItem : MediaItem
    {
        public FileItem(string path) : base(path)
        {
        }

        public override System.Drawing.Icon FileIcon
        {
            get { return new ShellIcons.FileIcon(FilePath).Icon; }
        }

        public override long GetSizeOnDisc()
        {
            return new FileInfo(FilePath).Length;
        }

        public override bool AddToFileSystem(IFsiDirectoryItem rootItem)
        {
            Stream data = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            rootItem.AddFile(Path.GetFileName(FilePath), new BurnStream(data));
            return true;
        }
    }

    /// <summary>A folder: added with its name and everything in it.</summary>
    public class DirectoryItem : MediaItem
    {
        public DirectoryItem(string path) : base(path)
        {
        }

        public override System.Drawing.Icon FileIcon
        {
            get { return new ShellIcons.FolderIcon(FilePath).Icon; }
        }

        public override long GetSizeOnDisc()
        {
            return ucBurn.DirSize(new DirectoryInfo(FilePath));
        }

        public override bool AddToFileSystem(IFsiDirectoryItem rootItem)
        {
            rootItem.AddTree(FilePath, true);
            return true;
        }
    }
}
