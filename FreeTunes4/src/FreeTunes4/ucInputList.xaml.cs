/*
 * Collects media input files from drag-and-drop, a multi-select file dialog or a recursive folder
 * scan, and hands each one to addInput. Paths that addInput answers with 4 are gathered, and one
 * warning dialog is shown per action if any were. Drops and the folder scan first check each
 * file's extension against stdFileFilter; the file dialog relies on that same string as its
 * filter. The last input file and folder locations are stored in settings and reused.
 * LoadOutputPath sets mainWindow, which the warning dialogs use, and picks the default output
 * folder.
 */
#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ralbevel.ApplicationUtils;
using Ralbevel.Util;
using MediaRevealWrapper;

#nullable disable
namespace FreeTunes4;

public partial class ucInputList : UserControl {
  private MainWindow mainWindow;
  /// <summary>
  /// Pipe-separated description and pattern pairs, used both as the file dialog filter and as the
  /// text that candidate extensions must appear in.
  /// </summary>
  public string stdFileFilter = "Windows Media Audio File (*.wma)|*.wma|Windows Media File (*.wmv)|*.wmv|Wave (WAV-Standard) (*.wav)|*.wav|MP3-Audio/Media File (*.mp3)|*.mp3|MPEG-4 Audio-/Mediafile (AAC) (*.m4a)|*.m4a|MPEG-4 Apple Lossless Audio-/Mediafile (AAC) (*.m4a)|*.m4a|Windows DVD-Video File (*.vob)|*.vob|MPEG 2 (*.mpg)|*.mpg|Windows Audio File (*.avi)|*.avi|MPEG 4 (*.mp4)|*.mp4|VCD-MPEG (*.mpg)|*.mpg|SVCD-MPEG (*.mpg)|*.mpg|MacroMedia Flash File (*.swf)|*.swf|Ogg Vorbis (*.ogg)|*.ogg";
  public MediaReveal cMedia = new MediaReveal();
  private string tagArtist;
  private string tagAlbum;
  private string tagTitle;
  private string tagYear;
  private string tagTrack;
  private string tagCoverLink;
  private string tagGenre;

  /// <summary>
  /// Starts from the user's Music folder, falling back to the Personal folder only if the Music
  /// lookup throws. A saved LastOutputPath overrides both, but only when that directory still
  /// exists.
  /// </summary>
  private void LoadOutputPath() {
    this.mainWindow = Application.Current.MainWindow as MainWindow;

    var musicFolder = (string)null;
    try
    {
      musicFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
    }
    catch
    {
      musicFolder = null;
    }

    if (musicFolder == null)
    {
      try
      {
        musicFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }
      catch {}
    }

    txtOutputPath.Text = musicFolder;

    var savedOutputPath = Properties.Settings.Default.LastOutputPath;
    if (savedOutputPath != null && Directory.Exists(savedOutputPath))
      txtOutputPath.Text = savedOutputPath;
  }

  /// <summary>
  /// Closes the player first, then replaces the border's content with an empty Image so no previous
  /// frame stays visible.
  /// </summary>
  private void ResetMediaPlayer(object sender, EventArgs e) {
    this.ctrlMediaPlayer.ClosePlayer();
    this.ctrlMediaPlayer.borderPlayer.Child = new Image();
  }

  /// <summary>
  /// Dropped items are either folders or single files; only FileDrop data is handled.
  /// </summary>
  private void inputList_Drop(object sender, DragEventArgs e) {
    if (!e.Data.GetDataPresent(DataFormats.FileDrop))
      return;

    var list = new List<string>();
    var droppedPaths = (string[])e.Data.GetData(DataFormats.FileDrop, false);

    for (int index = 0; index < droppedPaths.Length; index++)
    {
      var path = droppedPaths[index];

      if (Directory.Exists(path))
      {
        // Only the folder's top level is read here, unlike BtnOpenFolder_Click, which searches
        // subfolders too.
        var folderFiles = Directory.GetFiles(path);
        for (int fileIndex = 0; fileIndex < folderFiles.Length; fileIndex++)
        {
          var file = folderFiles[fileIndex];
          // Keeps the text after the last occurrence of the separator string. If the separator is
          // absent, LastIndexOf gives -1, so Remove(0, 0) keeps the whole path.
          var extension = file.Remove(0, file.LastIndexOf(EncryptedStrings.Get(320)) + 1);
          // The extension check runs first, so addInput is only called for files whose lowercased
          // extension appears in stdFileFilter.
          if (stdFileFilter.Contains(extension.ToLower()) && addInput(file) == 4)
            list.Add(file);
        }
      }
      else
      {
        var extension = path.Remove(0, path.LastIndexOf(EncryptedStrings.Get(320)) + 1);
        if (stdFileFilter.Contains(extension.ToLower()) && addInput(path) == 4)
          list.Add(path);
      }
    }

    // Accepted files are added by addInput; the list holds the refused duplicates, and a
    // nonempty result raises the warning notice.
    if (list.Count > 0)
    {
      var message = (string)Application.Current.FindResource(EncryptedStrings.Get(9486));
      mainWindow.appAssembly.ShowMessageDialog(message, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Exclamation);
    }
  }

  /// <summary>
  /// The dialog opens in the remembered input folder when it still exists.
  /// </summary>
  private void BtnOpenFile_Click(object sender, RoutedEventArgs e) {
    var openFileDialog = new System.Windows.Forms.OpenFileDialog();
    openFileDialog.Multiselect = true;
    openFileDialog.Filter = stdFileFilter;

    if (Directory.Exists(Properties.Settings.Default.LastInputFilePath))
      openFileDialog.InitialDirectory = Properties.Settings.Default.LastInputFilePath;

    if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
      return;

    // FileName is the first selected file, so its directory becomes the remembered input folder.
    var fileInfo = new FileInfo(openFileDialog.FileName);
    Properties.Settings.Default.LastInputFilePath = fileInfo.DirectoryName;

    var list = new List<string>();
    // No extension check here, since the dialog filter already limits the choice.
    for (int index = 0; index < openFileDialog.FileNames.Length; index++)
    {
      var fileName = openFileDialog.FileNames[index];
      if (addInput(fileName) == 4)
        list.Add(fileName);
    }

    if (list.Count > 0)
    {
      var message = (string)Application.Current.FindResource(EncryptedStrings.Get(9486));
      mainWindow.appAssembly.ShowMessageDialog(message, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Exclamation);
    }
  }

  private void BtnOpenFolder_Click(object sender, RoutedEventArgs e) {
    var folderBrowserDialog = new EMFolderBrowserDialog();
    // Dialog text comes from application resources, looked up by key.
    folderBrowserDialog.Description = (string)Application.Current.FindResource(EncryptedStrings.Get(9566));
    folderBrowserDialog.Title = (string)Application.Current.FindResource(EncryptedStrings.Get(9618));
    folderBrowserDialog.ShowNewFolderButton = false;
    folderBrowserDialog.ShowEditBox = false;
    folderBrowserDialog.ShowFiles = false;
    folderBrowserDialog.RootFolder = Environment.SpecialFolder.MyComputer;

    if (Directory.Exists(Properties.Settings.Default.LastInputFolderPath))
      folderBrowserDialog.SelectedPath = Properties.Settings.Default.LastInputFolderPath;

    AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Information, 0, EncryptedStrings.Get(9670), new object[] { folderBrowserDialog.SelectedPath });

    if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
      return;

    // Returns without changing settings if the chosen folder no longer exists.
    var directoryInfo = new DirectoryInfo(folderBrowserDialog.SelectedPath);
    if (!directoryInfo.Exists)
      return;

    Properties.Settings.Default.LastInputFolderPath = folderBrowserDialog.SelectedPath;

    var fileInfos = (FileInfo[]) null;
    try
    {
      // Searches all subfolders. Any exception, for example an unreadable subfolder, leaves
      // fileInfos null, and the whole scan is dropped.
      fileInfos = directoryInfo.GetFiles(EncryptedStrings.Get(9710), SearchOption.AllDirectories);
    }
    catch {}

    if (fileInfos == null)
      return;

    var list = new List<string>();
    for (int index = 0; index < fileInfos.Length; index++)
    {
      var fileInfo = fileInfos[index];
      // Extension includes its leading dot, for example ".mp3", which matches the "*.mp3" pattern
      // text in the filter.
      if (!stdFileFilter.Contains(fileInfo.Extension.ToLower()))
        continue;

      var fullName = fileInfo.FullName;
      if (addInput(fullName) == 4)
        list.Add(fullName);
    }

    if (list.Count > 0)
    {
      var message = (string)Application.Current.FindResource(EncryptedStrings.Get(9486));
      mainWindow.appAssembly.ShowMessageDialog(message, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageDialogButtons.ButtonOk, Ralbevel.ApplicationAssembly.SyreFenAssembly.EMMessageBoxImage.Exclamation);
    }
  }
}
