using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace FreeTunes4
{
    /// <summary>
    /// The icons the shell shows for a file or a folder (burn list rows).
    /// </summary>
    public static class ShellIcons
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_SMALLICON = 0x1;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        internal static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The shell's small icon for the path; for a path the shell cannot read, the icon of its
        /// kind (file or folder); where there is no shell, the stock application icon.
        /// </summary>
        private static Icon ShellIcon(string path, uint attributes)
        {
            try
            {
                var info = new SHFILEINFO();
                uint flags = SHGFI_ICON | SHGFI_SMALLICON;
                if (!File.Exists(path) && !Directory.Exists(path))
                    flags |= SHGFI_USEFILEATTRIBUTES;
                SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags);
                if (info.hIcon != IntPtr.Zero)
                {
                    Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
                    DestroyIcon(info.hIcon);
                    return icon;
                }
            }
            catch (Exception)
            {
            }
            return SystemIcons.Application;
        }

        public class FileIcon
        {
            private readonly string path;

            public FileIcon(string path)
            {
                this.path = path;
            }

            public Icon Icon
            {
                get { return ShellIcon(path, FILE_ATTRIBUTE_NORMAL); }
            }
        }

        public class FolderIcon
        {
            private readonly string path;

            public FolderIcon(string path)
            {
                this.path = path;
            }

            public Icon Icon
            {
                get { return ShellIcon(path, FILE_ATTRIBUTE_DIRECTORY); }
            }

            /// <summary>Bytes of all files in the folder and its subfolders.</summary>
            public long Size
            {
                get { return ucBurn.DirSize(new DirectoryInfo(path)); }
            }
        }
    }

    public static class MediaInput
    {
        /// <summary>An audio file of the audio-CD list.</summary>
        public class FileInput
        {
            private readonly string path;

            public FileInput(string path)
            {
                this.path = path;
            }

            /// <summary>
            /// The first picture of the file's tags, else the file's shell icon; never null.
            /// </summary>
            public Icon Artwork
            {
                get
                {
                    try
                    {
                        using (TagLib.File file = TagLib.File.Create(path))
                        {
                            if (file.Tag.Pictures.Length > 0)
                            {
                                using (var data = new MemoryStream(file.Tag.Pictures[0].Data.Data))
                                using (var picture = new Bitmap(data))
                                using (var small = new Bitmap(picture, 32, 32))
                                {
                                    IntPtr handle = small.GetHicon();
                                    Icon icon = (Icon)Icon.FromHandle(handle).Clone();
                                    ShellIcons.DestroyIcon(handle);
                                    return icon;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return new ShellIcons.FileIcon(path).Icon;
                }
            }
        }
    }

    /// <summary>Made for each row when the audio-CD capacity is summed (ucBurn.Media.cs); holds the path only.</summary>
    public class cReaper
    {
        private readonly string path;

        public cReaper(string path)
        {
            this.path = path;
        }
    }

    /// <summary>Server contexts of CoGetClassObject (ucBurn, ucMediaPlayer, MediaConverter), as in MediaReveal.</summary>
    [Flags]
    internal enum CLSCTX
    {
        CLSCTX_INPROC_SERVER = 0x1,
        CLSCTX_INPROC_HANDLER = 0x2,
        CLSCTX_LOCAL_SERVER = 0x4,
        CLSCTX_REMOTE_SERVER = 0x10
    }
}
