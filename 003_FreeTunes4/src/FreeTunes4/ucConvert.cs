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
using Ralbevel.ApplicationAssembly.SyreFenAssembly;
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
		
		public ucConvert()
		{
			this.InitializeComponent();
			
			//Connect event handlers to the converter object
			cEncoder = new MediaConverterWrapper.MediaConverter();
			cEncoder.UcConvertProgress += new global::MediaConverterWrapper.MediaConverterProgressEventHandler(ProcessEncoderProgress);
			cEncoder.UcConvertStop += new global::MediaConverterWrapper.MediaConverterStopEventHandler(ProcessEncoderStop);
			
			//Connect event handlers to the audio recorder object
			cRecorder = new AudioRecorderWrapper.AudioRecorder();
			cRecorder.UcConvertProgress += new global::AudioRecorderWrapper.AudioRecorderProgressEventHandler(ProcessRecorderProgress);
			cRecorder.UcConvertStop += new global::AudioRecorderWrapper.AudioRecorderStopEventHandler(ProcessRecorderStop);
			
			mainWindow = Application.Current.MainWindow as MainWindow;
			
			//Create reg Wrapper
			soundRegWrapper = new RegistrySounds.RegistryWrapper();
			// The current sound settings are read once here, so muting later can be undone on
			// cancel.
			soundRegWrapper.Initialize();
			soundRegWrapper.GetSounds(mainWindow.g_sSoundPath);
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
				mainWindow.appAssembly.ShowMessageDialog((string)Application.Current.FindResource("msgNoInput"), EMMessageDialogButtons.OK, EMMessageBoxImage.Error);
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
				if (mainWindow.ctrlInputList.inputList.Items[z].GetType() == typeof(ucInputItem) && ((ucInputItem)mainWindow.ctrlInputList.inputList.Items[z]).isSelected)
				{
					convertItemCount++;
				}
				
				if (mainWindow.ctrlInputList.inputList.Items[z].GetType() == typeof(ucInputDVDTitle) && ((ucInputDVDTitle)mainWindow.ctrlInputList.inputList.Items[z]).isSelected)
				{
					convertItemCount++;
				}
				
				if (mainWindow.ctrlInputList.inputList.Items[z].GetType() == typeof(ucInputDVDChapter) && ((ucInputDVDChapter)mainWindow.ctrlInputList.inputList.Items[z]).isSelected)
				{
					convertItemCount++;
				}
			}
			
			// Items exist but none is selected, so nothing would be converted.
			if (convertItemCount <= 0)
			{
				mainWindow.appAssembly.ShowMessageDialog((string)Application.Current.FindResource("msgNoSelection"), EMMessageDialogButtons.OK, EMMessageBoxImage.Error);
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
				soundRegWrapper.DisableSound();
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
			mainWindow.ShowControl(mainWindow.ctrlConvert);
			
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
			
			cEncoder.Cancel();
			
			//cancel recording process from disk
			cRecorder.EncodeStop();
			
			systemSounds = mainWindow.ctrlSettings.checkSystemSounds.IsChecked;
			// Restoring reloads the sounds saved to the sound path in the constructor; if that
			// file is gone, nothing is restored.
			if (systemSounds == true && System.IO.File.Exists(mainWindow.g_sSoundPath))
			{
				//do the system sounds
				soundRegWrapper.LoadSounds(mainWindow.g_sSoundPath);
				soundRegWrapper.RestoreSound();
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
			
			profileXml = doc.OuterXml;
			
			profileName = name;
		}
	}
}
