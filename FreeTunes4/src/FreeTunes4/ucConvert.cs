using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using System.Xml;
using static Ralbevel.ApplicationAssembly.SyreFenAssembly;
using RegistrySounds;


namespace FreeTunes4
{	
	//############################################################################################################
	//Methods for Convert
	
	public partial class ucConvert : UserControl
	{
		private MainWindow mainWindow;
	
		public MediaConverterWrapper.MediaConverter cEncoder;
		public AudioRecorderWrapper.AudioRecorder cRecorder;
	
		public RegistrySounds.RegistryWrapper soundRegWrapper;
		
		private bool isConverting = false;
		private bool isCancelled = false;
		private int convertItemCount = 0;
		private int currentItemIndex = 0;
		private int convertedItemCount = 0;
		private string errorText = null;
		private string profileXml = null;
		
		private string profileName;
		
		private string tagAlbumArtist;
		private string tagAlbum;
		private string tagArtist;
		private string tagComment;
		private string tagGenre;
		private string tagYear;
		private string tagTrack;
		
		private DateTime startTime;
		private DateTime endTime;
		private bool isFinished = false;
		
		private string outputFolder;
		
		//Named elements of the layout
		internal ucConvert UserControl;
		internal Grid LayoutRoot;
		internal TextBlock txtConvertFile;
		internal TextBlock txtConvertFormat;
		internal ProgressBar progressCurrent;
		internal ProgressBar progressAll;
		internal TextBlock txtProgressAll;
		internal TextBlock txtTimeStart;
		internal TextBlock txtTimeRemaining;
		internal CheckBox checkBoxShutdown;
		internal Grid gridBtnOpenOutput;
		internal Grid gridBtnDone;
		internal Button BtnDone;
		internal Grid gridBtnCancel;
		internal Button BtnCancel;
		
		//Tag fields of the item being converted, written into its output file when it stops
		private string[] Artists;
		private string Title;
		private byte[] raw_Image;
		private string sCurrentOutputFile;
		private bool bSkipTagging = false;
		private DateTime currentTime;
		
		//Extension of the output files (with the dot), read with the profile
		private string outputExtension;
		
		public ucConvert()
		{
			this.InitializeComponent();
			
			//Connect event handlers to the converter object
			cEncoder = new MediaConverterWrapper.MediaConverter();
			cEncoder.OnMediaConverterProgress += new global::MediaConverterWrapper.MediaConverterProgressEventHandler(ConvertProgressEventHandler);
			cEncoder.OnMediaConverterStop += new global::MediaConverterWrapper.MediaConverterStopEventHandler(ConvertStopEventHandler);
			
			//Connect event handlers to the audio recorder object
			cRecorder = new AudioRecorderWrapper.AudioRecorder();
			cRecorder.OnAudioRecorderProgress += new global::AudioRecorderWrapper.AudioRecorderProgressEventHandler(AudioRecorderProgressEventHandler);
			cRecorder.OnAudioRecorderStop += new global::AudioRecorderWrapper.AudioRecorderStopEventHandler(AudioRecorderStopEventHandler);
			
			//Errors of both are collected and shown when the conversion is done
			cEncoder.OnMediaConverterError += new global::MediaConverterWrapper.MediaConverterErrorEventHandler(ConvertErrorEventHandler);
			cRecorder.OnAudioRecorderError += new global::AudioRecorderWrapper.AudioRecorderErrorEventHandler(AudioRecorderErrorEventHandler);
			
			mainWindow = Application.Current.MainWindow as MainWindow;
			
			//Create reg Wrapper
			soundRegWrapper = new RegistrySounds.RegistryWrapper();
			// The current sound settings are read once here, so muting later can be undone on
			// cancel.
			soundRegWrapper.GetSystemSound();
			soundRegWrapper.SaveSystemSound(mainWindow.g_sSoundPath);
		}
			
		public void StartConvert()
		{
			int z;
			
			bool? systemSounds;
			
			//Check if a conversion is already running
			if (isConverting)
			{
				return;
			}
			
			if (mainWindow.ctrlInputList.inputList.Items.Count <= 0)
			{
				mainWindow.appAssembly.ShowMessageDialog((string)Application.Current.FindResource("msgNoInput"), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
				return;
			}
			
			//Reset the display
			txtConvertFile.Text = "";
			txtConvertFormat.Text = "";
			progressCurrent.Value = 0;
			progressAll.Value = 0;
			txtProgressAll.Text = "";
			txtTimeStart.Text = "--:--:--";
			txtTimeRemaining.Text = "--:--:--";
			
			convertItemCount = 0;
			currentItemIndex = 0;
			errorText = null;
			convertedItemCount = 0;
			
			//Count the items to convert
			for (z = 0; z < mainWindow.ctrlInputList.inputList.Items.Count; z++)
			{
				// Only selected input items, DVD titles and DVD chapters count; other row types in
				// the list are skipped.
				if (mainWindow.ctrlInputList.inputList.Items[z].GetType() == typeof(ucInputItem) && ((ucInputItem)mainWindow.ctrlInputList.inputList.Items[z]).IsItemSelected)
				{
					convertItemCount++;
				}
				
				if (mainWindow.ctrlInputList.inputList.Items[z].GetType() == typeof(ucInputDVDTitle) && ((ucInputDVDTitle)mainWindow.ctrlInputList.inputList.Items[z]).IsItemSelected)
				{
					convertItemCount++;
				}
				
				if (mainWindow.ctrlInputList.inputList.Items[z].GetType() == typeof(ucInputDVDChapter) && ((ucInputDVDChapter)mainWindow.ctrlInputList.inputList.Items[z]).IsItemSelected)
				{
					convertItemCount++;
				}
			}
			
			// Items exist but none is selected, so nothing would be converted.
			if (convertItemCount <= 0)
			{
				mainWindow.appAssembly.ShowMessageDialog((string)Application.Current.FindResource("msgNoSelection"), EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
				return;
			}
			
			// Reads the profile file named by the output format control; a missing file or missing
			// profile_name element throws here, before sounds are muted or the job is flagged as
			// running.
			ReadProfile();
			
			try
			{
				// Builds the format line from the profile name and the audio settings, e.g. "MP3
				// |  Stereo   192kbps  44100Hz"; a failure here is only traced and the conversion
				// still starts.
				txtConvertFormat.Text = profileName.Trim() + "  |  " + mainWindow.ctrlOutputFormat.comboChannelsAudio.Text + "   " + mainWindow.ctrlOutputFormat.sliderBitrateAudio.Value.ToString() + "kbps  " + mainWindow.ctrlOutputFormat.comboSamplerateAudio.Text + "Hz";
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex, "StartConvert");
			}
			
			//do the system sounds
			systemSounds = mainWindow.ctrlSettings.checkSystemSounds.IsChecked;
			// IsChecked is a nullable bool, so an indeterminate checkbox counts as unchecked and
			// sounds stay on.
			if (systemSounds == true)
			{
				soundRegWrapper.MuteSystemSound();
			}
			
			startTime = DateTime.Now;
			// Shows the start time as hh:mm:ss with two digits each, e.g. 09:05:03.
			txtTimeStart.Text = string.Format("{0:00}", startTime.Hour) + ":" + string.Format("{0:00}", startTime.Minute) + ":" + string.Format("{0:00}", startTime.Second);
			
			// Set only after every early return has passed, so a missing input or empty selection
			// leaves no half-started job and a later call can still begin.
			isConverting = true;
			isCancelled = false;
			
			gridBtnDone.Visibility = Visibility.Collapsed;
			gridBtnOpenOutput.Visibility = Visibility.Collapsed;
			gridBtnCancel.Visibility = Visibility.Visible;
			
			mainWindow.btnSettings.IsEnabled = false;
			mainWindow.btnBurn.IsEnabled = false;
			// Clears the list selection so no row stays highlighted while the job runs.
			mainWindow.ctrlInputList.inputList.SelectedIndex = -1;
			
			//Convert Start
			mainWindow.SlideTo(mainWindow.ctrlConvert);
			
			// Starts the first item; later items are expected to follow from the encoder and
			// recorder stop events.
			ConvertNextItem();
		}
		
		public void CancelConvert()
		{
			bool? systemSounds;
			
			// Cleared before stopping the encoder and recorder so that stop events raised by the
			// cancel can see the job was cancelled.
			isConverting = false;
			isCancelled = true;
			
			cEncoder.Abort();
			
			//cancel recording process from disk
			cRecorder.Abort();
			
			systemSounds = mainWindow.ctrlSettings.checkSystemSounds.IsChecked;
			// Restoring reloads the sounds saved to the sound path in the constructor; if that
			// file is gone, nothing is restored.
			if (systemSounds == true && System.IO.File.Exists(mainWindow.g_sSoundPath))
			{
				//do the system sounds
				soundRegWrapper.LoadSystemSound(mainWindow.g_sSoundPath);
				soundRegWrapper.SetSystemSound();
			}
			
			//Enable settings
			mainWindow.btnSettings.IsEnabled = true;
			mainWindow.btnBurn.IsEnabled = true;
		}
		
		//Reads the name of the current output profile
		private void ReadProfile()
		{
			string tempProfileName = mainWindow.ctrlOutputFormat.currentProfile;
			string profileFile;
			XmlElement root;
			string name;
			XmlNode nodeName;
			
			profileXml = "";
			
			XmlDocument doc = new XmlDocument();
			// With no resolver, the profile load does not fetch external entities or DTDs.
			doc.XmlResolver = null;
			profileFile = tempProfileName;
			doc.Load(profileFile);
			
			//RootElement
			root = doc.DocumentElement;
			
			name = null;
			nodeName = root.SelectSingleNode("profile_name");
			// Throws if the profile has no profile_name element directly under the root.
			name = nodeName.InnerText;
			
			//Extension of the output files, e.g. ".mp3"
			outputExtension = root.SelectSingleNode("Extension").InnerText.Trim();
			
			profileXml = doc.OuterXml;
			
			profileName = name;
		}
		
		//Starts the next selected item of the input list; when none is left, the conversion is done
		private void ConvertNextItem()
		{
			int z;
			int selectedCount = 0;
			object item = null;
			object row;
			bool? systemSounds;
			
			// The stop raised by a cancel must not start the next item.
			if (isCancelled)
			{
				return;
			}
			
			//Find the first selected item not yet started; the items count as in StartConvert
			for (z = 0; z < mainWindow.ctrlInputList.inputList.Items.Count && item == null; z++)
			{
				row = mainWindow.ctrlInputList.inputList.Items[z];
				if ((row.GetType() == typeof(ucInputItem) && ((ucInputItem)row).IsItemSelected)
					|| (row.GetType() == typeof(ucInputDVDTitle) && ((ucInputDVDTitle)row).IsItemSelected)
					|| (row.GetType() == typeof(ucInputDVDChapter) && ((ucInputDVDChapter)row).IsItemSelected))
				{
					if (selectedCount == currentItemIndex)
					{
						item = row;
					}
					selectedCount++;
				}
			}
			
			if (item == null || currentItemIndex >= convertItemCount)
			{
				//Conversion done
				isConverting = false;
				gridBtnCancel.Visibility = Visibility.Collapsed;
				gridBtnDone.Visibility = Visibility.Visible;
				gridBtnOpenOutput.Visibility = Visibility.Visible;
				txtTimeRemaining.Text = "00:00:00";
				
				if (mainWindow.TaskbarItemInfo != null)
				{
					mainWindow.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
				}
				
				systemSounds = mainWindow.ctrlSettings.checkSystemSounds.IsChecked;
				if (systemSounds == true && System.IO.File.Exists(mainWindow.g_sSoundPath))
				{
					//do the system sounds
					soundRegWrapper.LoadSystemSound(mainWindow.g_sSoundPath);
					soundRegWrapper.SetSystemSound();
				}
				
				if (errorText != null)
				{
					mainWindow.appAssembly.ShowMessageDialog(errorText, EMMessageDialogButtons.ButtonOk, EMMessageBoxImage.Error);
				}
				return;
			}
			
			currentItemIndex++;
			sCurrentOutputFile = null;
			
			try
			{
				if (item.GetType() == typeof(ucInputItem))
				{
					ucInputItem inputItem = (ucInputItem)item;
					SetTagFields(inputItem.MetaArtist, inputItem.MetaTitle, inputItem.MetaAlbum, inputItem.MetaYear, inputItem.MetaTrack, inputItem.CoverLink);
					
					//DRM protected files are recorded while they play
					if (inputItem.IsDRM)
					{
						beginRecordingProcess(inputItem);
					}
					else
					{
						beginConvertingProcess(inputItem);
					}
				}
				else if (item.GetType() == typeof(ucInputDVDTitle))
				{
					ucInputDVDTitle titleItem = (ucInputDVDTitle)item;
					SetTagFields(titleItem.MetaArtist, titleItem.MetaTitle, titleItem.MetaAlbum, titleItem.MetaYear, titleItem.MetaTrack, titleItem.CoverLink);
					ConvertItem(titleItem);
				}
				else
				{
					ucInputDVDChapter chapterItem = (ucInputDVDChapter)item;
					SetTagFields(chapterItem.MetaArtist, chapterItem.MetaTitle, chapterItem.MetaAlbum, chapterItem.MetaYear, chapterItem.MetaTrack, chapterItem.CoverLink);
					ConvertItem(chapterItem);
				}
			}
			catch (Exception ex)
			{
				// The item could not be queued: its error is shown at the end, and the next item
				// follows.
				OnConvertError(ex.Message);
				ConvertNextItem();
			}
		}
		
		//Fills the tag fields that OnConvertStop writes into the output file
		private void SetTagFields(string artist, string title, string albumName, string year, string track, string coverLink)
		{
			tagArtist = artist;
			Artists = artist != null ? new string[] { artist } : null;
			Title = title;
			tagAlbumArtist = artist;
			tagAlbum = albumName;
			tagYear = year;
			tagTrack = track;
			raw_Image = null;
			if (!string.IsNullOrEmpty(coverLink) && File.Exists(coverLink))
			{
				raw_Image = File.ReadAllBytes(coverLink);
			}
		}
		
		//Keeps an error of the converter or the recorder to show when the conversion is done
		private void OnConvertError(string text)
		{
			Trace.WriteLine(text, "ucConvert");
			errorText = errorText == null ? text : errorText + Environment.NewLine + text;
		}
	}
}
