/*
 * Adds audio files to the input list and lets the user choose a folder on a CD drive to import.
 * addInput checks a path, then builds an item from the fields ReadTags leaves in the tag variables
 * and from the values cMedia reports after AnalyzeFile. BtnOpenCD_Click makes sure a CD drive
 * exists and opens a folder browser limited to CD drives. It then checks that the chosen folder
 * lies on one of those drives and holds files, stores it as LastInputFolder and passes it to
 * AddCDTracks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using Ralbevel.ApplicationUtils;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;

using Ralbevel.Util;

namespace FreeTunes4
{
	/// <summary>
	/// Interaction logic for ucInputList.xaml
	/// </summary>
	public partial class ucInputList : UserControl
	{
		/// <summary>
		/// Returns 0 when an item was added. Otherwise nothing is added and it returns 1 for an
		/// empty name, 2 for a missing file, 3 for a file shorter than MinFileSize bytes, or 4 for
		/// a path already listed while duplicates are not allowed.
		/// </summary>
		private int addInput(string filename)
		{
			ucInputItem x;
			string sTitle;
			string sAlbum;

			if (string.IsNullOrEmpty(filename))
				return 1;

			if (!File.Exists(filename))
				return 2;

			if (new FileInfo(filename).Length < Properties.Settings.Default.MinFileSize)
				return 3;

			//Doppelt abfangen
			if (!Properties.Settings.Default.AllowDuplicates)
			{
				// FileLink is compared by exact string, so the same file written with different
				// case or another path form counts as a new entry.
				IQueryable<ucInputItem> v = (from c in inputList.Items.OfType<ucInputItem>().AsQueryable()
											 where c.FileLink == filename
											 select c);

				if (v.Count() > 0)
					return 4;
			}

			ReadTags(filename);

			x = new ucInputItem();
			x.FileLink = filename;

			// The name between the last backslash and the last dot: C:\Music\a.mp3 gives "a".
			sTitle = filename.Substring(0, filename.LastIndexOf("."));
			sTitle = sTitle.Substring(sTitle.LastIndexOf(@"\") + 1);
			x.FileName = sTitle;

			// This keeps the path up to and including the last backslash, and GetDirectoryName
			// then drops that trailing backslash, so C:\Music\a.mp3 gives C:\Music.
			sAlbum = filename.Substring(0, filename.LastIndexOf(@"\") + 1);
			x.MetaAlbum = System.IO.Path.GetDirectoryName(sAlbum);

			x.IsItemSelected = true;
			// Analysing the file must come before the reads below, because they take the file's
			// values from cMedia.
			cMedia.AnalyzeFile(filename);
			x.FileDuration = cMedia.sFileDuration;
			x.FileDRM = cMedia.sDRM;
			// A protected file is recorded while it plays instead of converted (ucConvert).
			x.IsDRM = cMedia.IsDRM(filename);
			x.FileChannels = cMedia.sChannels;
			x.FileBitrate = cMedia.sFileBitrate;
			x.FileSamplerate = cMedia.sSampleRate;

			// Wenn DRM, dann das ausgeben
			if (x.FileDRM == "DRM" || x.FileDRM == "DRM protected")
			{
				x.FileDRM = "DRM-SCHÜTZ";
			}

			x.MetaArtist = tagArtist;
			x.MetaAlbum = tagAlbum;
			x.MetaTitle = tagTitle;
			x.MetaYear = tagYear;
			x.MetaTrack = tagTrack;
			x.CoverLink = tagCoverLink;
			x.Genre = tagGenre;

			inputList.Items.Add(x);
			return 0;
		}

		private void BtnOpenCD_Click(object sender, RoutedEventArgs e)
		{
			//Neue Dialog-Instanz   
			EMFolderBrowserDialog OpenFolderDlg;
			DirectoryInfo folder;
			FileInfo[] files = null;
			bool hasFiles = false;

			// Only CD-ROM drives count, and without one the user sees an error and no dialog
			// opens.
			IEnumerable<DriveInfo> drives = DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.CDRom);
			if (drives.Count() <= 0)
			{
				mainWindow.appAssembly.ShowMessageDialog(Properties.Resources.ResourceManager.GetString("NoCdDrive"), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
				return;
			}

			OpenFolderDlg = EMFolderBrowserDialog.DrivesBrowser(new DriveType[] { DriveType.CDRom });
			OpenFolderDlg.Description = Properties.Resources.ResourceManager.GetString("FolderDialogDescription");
			OpenFolderDlg.Title = Properties.Resources.ResourceManager.GetString("FolderDialogTitle");

			if (Directory.Exists(Properties.Settings.Default.LastInputFolder))
			{
				OpenFolderDlg.SelectedPath = Properties.Settings.Default.LastInputFolder;
			}

			// Starts at the root of the first CD drive when no saved folder exists.
			if (string.IsNullOrEmpty(OpenFolderDlg.SelectedPath) && drives.Count() > 0)
			{
				OpenFolderDlg.SelectedPath = drives.FirstOrDefault().Name;
			}

			AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, 0, "Selected folder: {0}", OpenFolderDlg.SelectedPath);

			if (OpenFolderDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return;

			folder = new DirectoryInfo(OpenFolderDlg.SelectedPath);

			// The path must start with a CD drive's root name, so D:\Album passes when D:\ is a CD
			// drive.
			if (!drives.Any(drive => OpenFolderDlg.SelectedPath.StartsWith(drive.Name)))
			{
				mainWindow.appAssembly.ShowMessageDialog(Properties.Resources.ResourceManager.GetString("FolderNotUsable"), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
				return;
			}

			// This is saved before the existence and file checks, so a folder refused below still
			// becomes the next starting point.
			Properties.Settings.Default.LastInputFolder = OpenFolderDlg.SelectedPath;

			if (!folder.Exists)
			{
				mainWindow.appAssembly.ShowMessageDialog(Properties.Resources.ResourceManager.GetString("FolderNotUsable"), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
				return;
			}

			// Any error while listing files is treated the same as an empty folder.
			try
			{
				files = folder.GetFiles("*.*");
				hasFiles = files.Length > 0;
			}
			catch
			{
				hasFiles = false;
			}

			if (!hasFiles)
			{
				mainWindow.appAssembly.ShowMessageDialog(Properties.Resources.ResourceManager.GetString("FolderNotUsable"), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
				return;
			}

			AddCDTracks(OpenFolderDlg.SelectedPath);
		}

		/// <summary>
		/// Runs when the folder browser is initialized: it looks up a dialog control by its ID and
		/// sends that control a message carrying an empty string.
		/// </summary>
		private void FolderBrowserInitialized(EMFolderBrowserDialog d, EMFolderBrowserDialog.InitializedEventArgs e)
		{
			string path = "";
			IntPtr wParam = SafeNativeMethods.GetDlgItem(new HandleRef(null, e.hwnd), 14153);
			HandleRef lParam = new HandleRef(null, wParam);
			SafeNativeMethods.SendMessage(lParam, 12, 0, path);
		}
	}
}
