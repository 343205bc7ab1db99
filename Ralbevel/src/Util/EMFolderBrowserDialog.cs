using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ralbevel.Util
{
    /// <summary>
    /// Folder picker over the Windows Forms FolderBrowserDialog. The Forms dialog has no caption,
    /// edit box or file view of its own, so Title, ShowEditBox and ShowFiles are only kept.
    /// </summary>
    public class EMFolderBrowserDialog
    {
        private DriveType[] driveTypes;

        public string Description { get; set; }
        public string Title { get; set; }
        public string SelectedPath { get; set; }
        public bool ShowNewFolderButton { get; set; } = true;
        public bool ShowEditBox { get; set; }
        public bool ShowFiles { get; set; }
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;

        /// <summary>
        /// A browser for the drives of the given types: it opens under My Computer at the first
        /// ready drive of those types. The Forms dialog cannot hide the other drives, so the
        /// caller checks the chosen folder's drive.
        /// </summary>
        public static EMFolderBrowserDialog DrivesBrowser(DriveType[] types)
        {
            EMFolderBrowserDialog dialog = new EMFolderBrowserDialog();
            dialog.driveTypes = types;
            dialog.RootFolder = Environment.SpecialFolder.MyComputer;
            dialog.ShowNewFolderButton = false;
            return dialog;
        }

        public DialogResult ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Description;
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                dialog.RootFolder = RootFolder;

                string start = SelectedPath;
                if (string.IsNullOrEmpty(start) && driveTypes != null)
                {
                    DriveInfo first = DriveInfo.GetDrives().FirstOrDefault(drive => driveTypes.Contains(drive.DriveType) && drive.IsReady);
                    if (first != null) start = first.Name;
                }
                if (!string.IsNullOrEmpty(start)) dialog.SelectedPath = start;

                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK) SelectedPath = dialog.SelectedPath;
                return result;
            }
        }


        public class InitializedEventArgs : EventArgs
        {
            public IntPtr hwnd;

            public InitializedEventArgs(IntPtr hwnd)
            {
                this.hwnd = hwnd;
            }
        }
    }

    /// <summary>
    /// user32 calls for the folder dialog's controls.
    /// </summary>
    public static class SafeNativeMethods
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetDlgItem(HandleRef hDlg, int nIDDlgItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, string lParam);
    }
}
