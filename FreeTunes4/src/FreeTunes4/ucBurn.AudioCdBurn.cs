/*
 * Burns the items of the burn list to an audio CD. Items that can be written as they are keep
 * their own path, and the others are queued for conversion into a temporary folder. When
 * conversions are queued, only the converter is started here, and the disc write does not begin in
 * this method. Otherwise each item's path becomes an AudioTrackSource and the background worker
 * receives m_burnAudio. While tracks are written, the progress handler runs on the status
 * control's thread, copies the event data into m_burnAudio, and shows an overall percentage and a
 * time estimate.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IMAPI2.Interop;
using HDX4MediaConverter2;

namespace FreeTunes4
{
	/// <summary>
	/// Burn panel: an audio CD, its tracks converted first where needed.
	/// </summary>
	public partial class ucBurn : UserControl
	{
		/// <summary>
		/// Progress callback for track-at-once writing. It also cancels the current track when the
		/// background worker has a cancellation pending.
		/// </summary>
		private void discFormat2TrackAtOnce_Update(object sender, object args)
		{
			if (!this.m_mainWindow.ctrlBurnProgress.txtStatus.CheckAccess())
			{
				// Runs this same handler synchronously on the UI thread and then returns, so the
				// updates below happen once, on the thread that owns the controls.
				this.m_mainWindow.ctrlBurnProgress.txtStatus.Dispatcher.Invoke(DispatcherPriority.Normal, new DiscFormat2TrackAtOnce_EventHandler(this.discFormat2TrackAtOnce_Update), sender, new object[] { args });
				return;
			}
			if (this.backgroundAudioWorker.CancellationPending)
			{
				IDiscFormat2TrackAtOnce trackAtOnce = (IDiscFormat2TrackAtOnce)sender;
				try
				{
					// Any exception from cancelling is ignored, and no progress is shown for this
					// event.
					trackAtOnce.CancelAddTrack();
				}
				catch
				{
				}
				return;
			}
			IDiscFormat2TrackAtOnceEventArgs eventArgs = (IDiscFormat2TrackAtOnceEventArgs)args;
			this.m_burnAudio.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_WRITING;
			this.m_burnAudio.currentTrackNumber = eventArgs.CurrentTrackNumber;
			this.m_burnAudio.elapsedTime = eventArgs.ElapsedTime;
			this.m_burnAudio.remainingTime = eventArgs.RemainingTime;
			this.m_burnAudio.currentAction = eventArgs.CurrentAction;
			this.m_burnAudio.startLba = eventArgs.StartLba;
			this.m_burnAudio.sectorCount = eventArgs.SectorCount;
			this.m_burnAudio.lastReadLba = eventArgs.LastReadLba;
			this.m_burnAudio.lastWrittenLba = eventArgs.LastWrittenLba;
			this.m_burnAudio.totalSystemBuffer = eventArgs.TotalSystemBuffer;
			this.m_burnAudio.usedSystemBuffer = eventArgs.UsedSystemBuffer;
			this.m_burnAudio.freeSystemBuffer = eventArgs.FreeSystemBuffer;
			ucBurn.BurnAudio progress = this.m_burnAudio;
			switch (progress.currentAction)
			{
				case IMAPI_FORMAT2_TAO_WRITE_ACTION.IMAPI_FORMAT2_TAO_WRITE_ACTION_FINISHING:
					{
						this.m_mainWindow.ctrlBurnProgress.txtStatus.Text = (string)Application.Current.TryFindResource(EncodedStrings.Get(3460));
						break;
					}
				case IMAPI_FORMAT2_TAO_WRITE_ACTION.IMAPI_FORMAT2_TAO_WRITE_ACTION_WRITING:
					{
						// Sectors of the current track written so far, counted from the track's
						// starting LBA.
						long written = progress.lastWrittenLba - progress.startLba;
						if (written > 0L)
						{
							if (progress.sectorCount > 0L)
							{
								// Percent of the current track. Integer division truncates the
								// result.
								int num = (int)(100L * written / progress.sectorCount);
								// Spreads the track percentage over the whole disc. For example,
								// track 2 of 4 at 50% gives (1*100+50)/4 = 37.
								num = (((int)progress.currentTrackNumber - 1) * 100 + num) / progress.totalTracks;
								this.m_mainWindow.ctrlBurnProgress.txtStatus.Text = (string)Application.Current.TryFindResource(EncodedStrings.Get(3810));
								this.m_lastUpdate = DateTime.Now;
								TimeSpan timeSpan = this.m_lastUpdate - this.m_startTime;
								double totalSeconds = timeSpan.TotalSeconds;
								double percent = num;
								if (percent > 0.0)
								{
									// Elapsed seconds per percent, times the percent still left.
									// For example, 74 s at 37% is 2 s per percent, and 2 × 63
									// gives 126 s, shown as 00:02:06.
									double num2 = totalSeconds / percent * (100.0 - percent);
									this.m_mainWindow.ctrlBurnProgress.txtTimeRemaining.Text = new TimeSpan(0, 0, (int)num2).ToString();
								}
								this.m_mainWindow.ctrlBurnProgress.txtProgressAll.Text = EncodedStrings.Get(3874) + num;
								this.m_mainWindow.ctrlBurnProgress.progressAll.Value = num;
								this.m_mainWindow.ctrlBurnProgress.progressAll.Maximum = 100.0;
							}
							else
							{
								// The status is blanked while the track reports no sectors.
								this.m_mainWindow.ctrlBurnProgress.txtStatus.Text = "";
							}
						}
						else
						{
							this.m_mainWindow.ctrlBurnProgress.txtStatus.Text = "";
						}
						break;
					}
			}
		}

		/// <summary>
		/// Reads the conversion script from an embedded resource, gives the item a free output path
		/// in the temporary folder, and queues a converter job for it. An exception from AddJob is
		/// ignored, and the item keeps its TempPath.
		/// </summary>
		private void ConvertItem(ucBurnItem item)
		{
			string scriptString = string.Empty;
			using (Stream stream = this.GetType().Assembly.GetManifestResourceStream(EncodedStrings.Get(3946)))
			using (StreamReader streamReader = new StreamReader(stream))
			{
				scriptString = streamReader.ReadToEnd();
			}
			string extension = EncodedStrings.Get(760);
			string outputPath = Path.Combine(this.m_tempFolder, item.FileName + EncodedStrings.Get(320) + extension);
			FileInfo fileInfo = new FileInfo(outputPath);
			int i = 0;
			// Adds a counter after the file name until the name is free (1, 2, ...), so two items
			// with the same name never share an output file. The earlier items' conversions have
			// not run yet, so the paths they were given count as taken too.
			while (fileInfo.Exists || this.burnList.Items.OfType<ucBurnItem>().TakeWhile(other => other != item).Any(other => other.TempPath == outputPath))
			{
				i++;
				outputPath = Path.Combine(this.m_tempFolder, string.Concat(new object[] { item.FileName, EncodedStrings.Get(704), i, EncodedStrings.Get(320), extension }));
				fileInfo = new FileInfo(outputPath);
			}
			item.TempPath = outputPath;
			CHDX4MediaConverterJobImpl cHDX4MediaConverterJobImpl = new CHDX4MediaConverterJobImplClass();
			cHDX4MediaConverterJobImpl.ScriptString = scriptString;
			// The job's first argument is the output (TempPath) and its second is the source song.
			cHDX4MediaConverterJobImpl.Init(item.TempPath, item.songPath, 0.0, -1.0);
			cHDX4MediaConverterJobImpl.SetOption(0, 0);
			try
			{
				this.m_mediaConverter.AddJob(cHDX4MediaConverterJobImpl);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Clears the abort and error flags, marks conversion as running, and starts the queued
		/// jobs. An exception from Start is ignored.
		/// </summary>
		public void StartConvert()
		{
			this.bConverting = true;
			this.bAbortConvert = false;
			this.bErrorConvert = false;
			try
			{
				this.m_mediaConverter.Start();
			}
			catch
			{
			}
		}

		public void CancelConvert()
		{
			this.bConverting = false;
			this.bAbortConvert = true;
			try
			{
				this.m_mediaConverter.Cancel();
			}
			catch
			{
			}
		}

		private void StartAudioBurn()
		{
			// Set by the first item that needs conversion. It makes the folder reset happen once
			// and decides below whether to convert or burn.
			bool flag = false;
			for (int num = 0; num < this.burnList.Items.Count; num++)
			{
				ucBurnItem ucBurnItem = (ucBurnItem)this.burnList.Items[num];
				if (ucBurnItem.canBurnDirectly)
				{
					// A directly burnable item is written from its source file.
					ucBurnItem.TempPath = ucBurnItem.songPath;
				}
				else
				{
					// The temporary folder is emptied before the first converted name is chosen in it.
					if (!flag)
					{
						if (Directory.Exists(this.m_tempFolder))
						{
							try
							{
								// A failed delete is ignored. CreateDirectory then uses whatever
								// folder is left.
								Directory.Delete(this.m_tempFolder, true);
							}
							catch
							{
							}
						}
						Directory.CreateDirectory(this.m_tempFolder);
					}
					flag = true;
					this.ConvertItem(ucBurnItem);
				}
			}
			// When conversions are queued, the burn is not started from here.
			if (flag)
			{
				this.StartConvert();
				return;
			}
			// One track source per list item, in list order, from each item's TempPath.
			this.m_audioTracks = new AudioTrackSource[this.burnList.Items.Count];
			for (int num2 = 0; num2 < this.burnList.Items.Count; num2++)
			{
				ucBurnItem ucBurnItem2 = (ucBurnItem)this.burnList.Items[num2];
				this.m_audioTracks[num2] = new AudioTrackSource(ucBurnItem2.TempPath);
			}
			this.m_mainWindow.ctrlBurnProgress.txtStatus.Text = (string)Application.Current.TryFindResource(EncodedStrings.Get(3764));
			this.backgroundAudioWorker.RunWorkerAsync(this.m_burnAudio);
		}
	}
}
