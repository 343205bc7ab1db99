/*
 * Wraps a licensed COM media player in a WPF control that plays a file or a DVD title or chapter
 * and lets the user mark a cut range on the position slider. The constructor creates the player
 * before the XAML content is built. Open then resets the cut state, loads the media and restores
 * any cut stored on the item. The cut buttons store slider positions in seconds. UpdateCut formats
 * them and moves the marker, and ApplyCut writes them back to the same item object. ClosePlayer
 * clears this state and disables the controls until the next Open.
 */
namespace FreeTunes4
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media.Imaging;
	using HDX4MediaPlayer2Lib;

	public partial class ucMediaPlayer : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Created once per control by InitializePlayer; every playback call below goes through it.
		/// </summary>
		private HDX4MediaPlayer2Impl mediaPlayer;
		private bool isSliderDragging;
		/// <summary>
		/// Cut points are in seconds, on the slider's scale, whose Maximum is the duration the
		/// player reports; zero means the point is unset.
		/// </summary>
		private double dCutStartPosition;
		private double dCutStopPosition;
		private double dCutLength;
		/// <summary>
		/// Display forms of the cut points and length, rebuilt by UpdateCut only for points above
		/// zero.
		/// </summary>
		private string cutStartString;
		private string cutStopString;
		private string cutLengthString;
		private System.Windows.Forms.Integration.WindowsFormsHost windowsFormsHost;
		private System.Windows.Forms.PictureBox pictureBox;
		private IntPtr videoHandle;
		/// <summary>
		/// Holds the ucInputItem, ucInputDVDTitle or ucInputDVDChapter last opened, or null after
		/// ClosePlayer; ApplyCut and ResetCut write the cut back to it.
		/// </summary>
		private object currentItem;

		/// <summary>
		/// PreserveSig is false, so a failing HRESULT is raised as an exception, which
		/// InitializePlayer's catch turns into its own exception.
		/// </summary>
		[DllImport("ole32.dll", EntryPoint = "CoGetClassObject", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern object CoGetClassObject([In] [MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, CLSCTX dwClsContext, IntPtr pServerInfo, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid riid);

		/// <summary>
		/// Creates the licensed player through its class factory, as MediaReveal creates the
		/// analyser; the factory's runtime key is passed on as it comes. Any failure is reported as
		/// a MissingComponentException.
		/// </summary>
		private static void InitializePlayer(ucMediaPlayer player)
		{
			try
			{
				// If the object is not an IClassFactory2, the 'as' gives null and the next line
				// throws, which also ends in the catch block.
				IClassFactory2 objClassFactory2 = CoGetClassObject(typeof(HDX4MediaPlayer2ImplClass).GUID, CLSCTX.CLSCTX_INPROC_SERVER, IntPtr.Zero, typeof(IClassFactory2).GUID) as IClassFactory2;
				string licKey = objClassFactory2.RequestLicKey(0);
				player.mediaPlayer = (HDX4MediaPlayer2Impl)objClassFactory2.CreateInstanceLic(null, null, typeof(IHDX4MediaPlayer2).GUID, licKey);
			}
			catch (Exception ex)
			{
				// The original message is only traced at Critical level, because the exception
				// thrown next carries none of it.
				Ralbevel.ApplicationUtils.AppHelper.Instance.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, ex.Message);
				throw new Ralbevel.Exceptions.MissingComponentException("HDX4 Dynamite", Ralbevel.Exceptions.ActionType.BurningProcess);
			}
		}

		public ucMediaPlayer()
		{
			// Runs first; if InitializePlayer then throws, InitializeComponent never runs and the
			// control is left without its XAML content.
			ACPPCMENJGPGCDHJKLNHLBELJIOBPHFGJPHM.ACOEDEPHFDOLCKBOMDBFLJMOHMAOLMDCGIFD.KEPEDMECJFJCLAHLMKFGOOMAGNFCAMFOMFCI();
			InitializePlayer(this);
			InitializeComponent();
		}

		/// <summary>
		/// Item types are matched by exact GetType equality, so subclasses of the three types open
		/// nothing; a null inputItem throws at the first GetType call.
		/// </summary>
		public void Open(object inputItem)
		{
			currentItem = inputItem;
			dCutStartPosition = 0.0;
			dCutStopPosition = 0.0;
			dCutLength = 0.0;
			// All three cut strings start from the same lookup value, which UpdateCut keeps for
			// any point still at zero.
			cutStartString = cutStopString = cutLengthString = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			// Enables the controls that ClosePlayer disables.
			sliderPlayer.IsEnabled = true;
			stackPlay.IsEnabled = true;
			stackCut.IsEnabled = true;
			if (currentItem.GetType() == typeof(ucInputItem))
			{
				ucInputItem item = (ucInputItem)currentItem;
				OpenFile(item.FileLink);
				txtTitle.Text = item.FileName;
				((Image)borderPlayer.Child).Source = null;
				if (item.CoverLink != null)
				{
					((Image)borderPlayer.Child).Source = new BitmapImage(new Uri(item.CoverLink));
				}
				// The marker is hidden first, so an item with no stored cut shows none; UpdateCut
				// shows it again only when stop is greater than start.
				HideCutMarker();
				if (item.dCutStartPosition > 0.0 || item.dCutStopPosition > 0.0)
				{
					dCutStartPosition = item.dCutStartPosition;
					dCutStopPosition = item.dCutStopPosition;
					UpdateCut();
				}
			}
			if (currentItem.GetType() == typeof(ucInputDVDTitle))
			{
				ucInputDVDTitle title = (ucInputDVDTitle)currentItem;
				// The audio stream is the selected entry of ColLanguageIDs, or -1 when the index
				// is out of range, which makes OpenDVD skip selection. The subpicture argument is
				// always -1. The start time is whole seconds by integer division, e.g. 905,000,000
				// ticks give 90.
				OpenDVD(title.FileLink, title.iTitle, title.iSelectedLanguage >= 0 && title.iSelectedLanguage < title.ColLanguageIDs.Count ? (int)title.ColLanguageIDs[title.iSelectedLanguage] : -1, -1, title.lStartTime / TimeSpan.TicksPerSecond);
				txtTitle.Text = title.FileName;
				((Image)borderPlayer.Child).Source = null;
				if (title.CoverLink != null)
				{
					((Image)borderPlayer.Child).Source = new BitmapImage(new Uri(title.CoverLink));
				}
				HideCutMarker();
				if (title.dCutStartPosition > 0.0 || title.dCutStopPosition > 0.0)
				{
					dCutStartPosition = title.dCutStartPosition;
					dCutStopPosition = title.dCutStopPosition;
					UpdateCut();
				}
			}
			if (currentItem.GetType() == typeof(ucInputDVDChapter))
			{
				ucInputDVDChapter chapter = (ucInputDVDChapter)currentItem;
				OpenDVD(chapter.FileLink, chapter.iTitle, chapter.iSelectedLanguage >= 0 && chapter.iSelectedLanguage < chapter.ColLanguageIDs.Count ? (int)chapter.ColLanguageIDs[chapter.iSelectedLanguage] : -1, -1, chapter.lStartTime / TimeSpan.TicksPerSecond);
				txtTitle.Text = chapter.FileName;
				((Image)borderPlayer.Child).Source = null;
				if (chapter.CoverLink != null)
				{
					((Image)borderPlayer.Child).Source = new BitmapImage(new Uri(chapter.CoverLink));
				}
				HideCutMarker();
				if (chapter.dCutStartPosition > 0.0 || chapter.dCutStopPosition > 0.0)
				{
					dCutStartPosition = chapter.dCutStartPosition;
					dCutStopPosition = chapter.dCutStopPosition;
					UpdateCut();
				}
			}
		}

		/// <summary>
		/// Loads a file and shows its duration; any player error is ignored, leaving the duration
		/// text at its reset value and the slider maximum unchanged.
		/// </summary>
		public void OpenFile(string filename)
		{
			sliderPlayer.Value = 0.0;
			txtDuration.Text = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			txtCurPosition.Text = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			try
			{
				mediaPlayer.Open(filename);
				double duration = 0.0;
				mediaPlayer.GetPlayDuration(out duration);
				sliderPlayer.Maximum = duration;
				// Fractions are dropped and the seconds split into parts, e.g. 3725.8 gives 1
				// hour, 2 minutes and 5 seconds, each passed through the same format string.
				int seconds = (int)duration;
				int minutes = seconds / 60;
				seconds %= 60;
				int hours = minutes / 60;
				minutes %= 60;
				string format = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3364);
				string separator = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3380);
				txtDuration.Text = string.Concat(new string[5]
				{
					string.Format(format, hours),
					separator,
					string.Format(format, minutes),
					separator,
					string.Format(format, seconds)
				});
			}
			catch
			{
			}
		}

		/// <summary>
		/// Same as OpenFile, but also selects streams and seeks, each only for a non-negative index
		/// or a start above zero. Errors are ignored; a failure part way leaves the earlier steps
		/// in effect.
		/// </summary>
		public void OpenDVD(string dvdpath, int titel, int langIndex, int subpicIndex, double start)
		{
			sliderPlayer.Value = 0.0;
			txtDuration.Text = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			txtCurPosition.Text = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			try
			{
				mediaPlayer.OpenDVD(dvdpath, titel);
				double duration = 0.0;
				mediaPlayer.GetPlayDuration(out duration);
				sliderPlayer.Maximum = duration;
				int seconds = (int)duration;
				int minutes = seconds / 60;
				seconds %= 60;
				int hours = minutes / 60;
				minutes %= 60;
				string format = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3364);
				string separator = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3380);
				txtDuration.Text = string.Concat(new string[5]
				{
					string.Format(format, hours),
					separator,
					string.Format(format, minutes),
					separator,
					string.Format(format, seconds)
				});
				if (langIndex >= 0)
				{
					mediaPlayer.SelectAudioStream(langIndex);
				}
				if (subpicIndex >= 0)
				{
					mediaPlayer.SelectSubpictureStream(subpicIndex);
				}
				// Seeking happens after the duration is read, so the slider maximum is always the
				// whole title's length.
				if (start > 0.0)
				{
					mediaPlayer.SetPlayPosition(start);
				}
			}
			catch (Exception)
			{
			}
		}

		public void btnPlay_Click(object sender, RoutedEventArgs e)
		{
			mediaPlayer.Play();
		}

		public void btnPause_Click(object sender, RoutedEventArgs e)
		{
			mediaPlayer.Pause();
		}

		public void btnStop_Click(object sender, RoutedEventArgs e)
		{
			mediaPlayer.Stop();
		}

		/// <summary>
		/// Takes the slider value at the moment of the click, then formats it and writes it to the
		/// item, so the item is updated on every cut button click.
		/// </summary>
		private void btnCutStart_Click(object sender, RoutedEventArgs e)
		{
			dCutStartPosition = sliderPlayer.Value;
			UpdateCut();
			ApplyCut();
		}

		private void btnCutStop_Click(object sender, RoutedEventArgs e)
		{
			dCutStopPosition = sliderPlayer.Value;
			UpdateCut();
			ApplyCut();
		}

		private void btnCutReset_Click(object sender, RoutedEventArgs e)
		{
			ResetCut();
		}

		/// <summary>
		/// Only formats and shows the marker; it does not write to the item, so Open can call it to
		/// restore a stored cut without touching the item.
		/// </summary>
		private void UpdateCut()
		{
			string format = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3364);
			string separator = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3380);
			// A point at zero keeps its previous text, which Open and ResetCut set to zero.
			if (dCutStartPosition > 0.0)
			{
				int seconds = (int)dCutStartPosition;
				int minutes = seconds / 60;
				seconds %= 60;
				int hours = minutes / 60;
				minutes %= 60;
				cutStartString = string.Concat(new string[5]
				{
					string.Format(format, hours),
					separator,
					string.Format(format, minutes),
					separator,
					string.Format(format, seconds)
				});
			}
			if (dCutStopPosition > 0.0)
			{
				int seconds = (int)dCutStopPosition;
				int minutes = seconds / 60;
				seconds %= 60;
				int hours = minutes / 60;
				minutes %= 60;
				cutStopString = string.Concat(new string[5]
				{
					string.Format(format, hours),
					separator,
					string.Format(format, minutes),
					separator,
					string.Format(format, seconds)
				});
			}
			// With neither point set, dCutLength keeps its old value; ApplyCut ignores it because
			// its test also requires a point above zero.
			if (!(dCutStartPosition > 0.0) && !(dCutStopPosition > 0.0))
			{
				HideCutMarker();
				return;
			}
			// An unset start counts as zero, so stop 30 alone gives a length of 30 seconds and a
			// marker from the left edge.
			dCutLength = dCutStopPosition - dCutStartPosition;
			// A start at or after stop hides the marker and leaves dCutLength at zero or below,
			// which ApplyCut treats as no cut.
			if (!(dCutLength > 0.0))
			{
				HideCutMarker();
				return;
			}
			int lengthSeconds = (int)dCutLength;
			int lengthMinutes = lengthSeconds / 60;
			lengthSeconds %= 60;
			int lengthHours = lengthMinutes / 60;
			lengthMinutes %= 60;
			cutLengthString = string.Concat(new string[5]
			{
				string.Format(format, lengthHours),
				separator,
				string.Format(format, lengthMinutes),
				separator,
				string.Format(format, lengthSeconds)
			});
			ShowCutMarker();
		}

		/// <summary>
		/// Maps seconds to pixels with ActualWidth / Maximum, e.g. width 400, maximum 200, start 50
		/// and stop 150 give left and right margins of 100.
		/// </summary>
		private void ShowCutMarker()
		{
			double start = dCutStartPosition;
			double stop = dCutStopPosition;
			Thickness margin = default(Thickness);
			int left = (int)(sliderPlayer.ActualWidth / sliderPlayer.Maximum * start);
			int right = (int)(sliderPlayer.ActualWidth - sliderPlayer.ActualWidth / sliderPlayer.Maximum * stop);
			margin.Left = left;
			margin.Right = right;
			// A stop beyond the slider maximum would give a negative right margin, so it is
			// clamped to zero.
			if (margin.Right < 0.0)
			{
				margin.Right = 0.0;
			}
			rectCutmarker.Margin = margin;
			rectCutmarker.Visibility = Visibility.Visible;
		}

		private void HideCutMarker()
		{
			rectCutmarker.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Clears the item's cut first and sets it only for a valid range, so an invalid or empty
		/// range always leaves the item with the no-cut text.
		/// </summary>
		private void ApplyCut()
		{
			if (currentItem == null)
			{
				return;
			}
			string noCut = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(2574);
			string rangeSeparator = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(7182);
			bool hasCut = (dCutStartPosition > 0.0 || dCutStopPosition > 0.0) && dCutLength > 0.0;
			if (currentItem.GetType() == typeof(ucInputItem))
			{
				ucInputItem item = (ucInputItem)currentItem;
				item.dCutStopPosition = 0.0;
				item.dCutStartPosition = 0.0;
				item.CutString = noCut;
				if (hasCut)
				{
					item.dCutStopPosition = dCutStopPosition;
					item.dCutStartPosition = dCutStartPosition;
					// The stored text joins the start and stop strings; a start still at zero
					// contributes the reset value set by Open or ResetCut.
					item.CutString = cutStartString + rangeSeparator + cutStopString;
				}
			}
			if (currentItem.GetType() == typeof(ucInputDVDTitle))
			{
				ucInputDVDTitle title = (ucInputDVDTitle)currentItem;
				title.dCutStopPosition = 0.0;
				title.dCutStartPosition = 0.0;
				title.CutString = noCut;
				if (hasCut)
				{
					title.dCutStopPosition = dCutStopPosition;
					title.dCutStartPosition = dCutStartPosition;
					title.CutString = cutStartString + rangeSeparator + cutStopString;
				}
			}
			if (currentItem.GetType() == typeof(ucInputDVDChapter))
			{
				ucInputDVDChapter chapter = (ucInputDVDChapter)currentItem;
				chapter.dCutStopPosition = 0.0;
				chapter.dCutStartPosition = 0.0;
				chapter.CutString = noCut;
				if (hasCut)
				{
					chapter.dCutStopPosition = dCutStopPosition;
					chapter.dCutStartPosition = dCutStartPosition;
					chapter.CutString = cutStartString + rangeSeparator + cutStopString;
				}
			}
		}

		/// <summary>
		/// Clears the local cut state and strings even when no item is open, and writes the no-cut
		/// state to the item when there is one.
		/// </summary>
		private void ResetCut()
		{
			HideCutMarker();
			dCutStartPosition = 0.0;
			dCutStopPosition = 0.0;
			dCutLength = 0.0;
			cutStartString = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			cutStopString = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			cutLengthString = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			if (currentItem == null)
			{
				return;
			}
			string noCut = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(2574);
			if (currentItem.GetType() == typeof(ucInputItem))
			{
				ucInputItem item = (ucInputItem)currentItem;
				item.dCutStopPosition = 0.0;
				item.dCutStartPosition = 0.0;
				item.CutString = noCut;
			}
			if (currentItem.GetType() == typeof(ucInputDVDTitle))
			{
				ucInputDVDTitle title = (ucInputDVDTitle)currentItem;
				title.dCutStopPosition = 0.0;
				title.dCutStartPosition = 0.0;
				title.CutString = noCut;
			}
			if (currentItem.GetType() == typeof(ucInputDVDChapter))
			{
				ucInputDVDChapter chapter = (ucInputDVDChapter)currentItem;
				chapter.dCutStopPosition = 0.0;
				chapter.dCutStartPosition = 0.0;
				chapter.CutString = noCut;
			}
		}

		private void sliderPlayer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			isSliderDragging = true;
		}

		/// <summary>
		/// On release the player seeks to the slider value in seconds; seek errors are ignored, so
		/// the slider may then show a position the player did not reach.
		/// </summary>
		private void sliderPlayer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				mediaPlayer.SetPlayPosition(sliderPlayer.Value);
			}
			catch (Exception)
			{
			}
			isSliderDragging = false;
		}

		public void PlayerSetVolume()
		{
		}

		/// <summary>
		/// Errors from the player are ignored, and there is no check that an item is open.
		/// </summary>
		public void SetAudioStream(int audioindex)
		{
			try
			{
				mediaPlayer.SelectAudioStream(audioindex);
			}
			catch
			{
			}
		}

		public void SetSubtitleStream(int subindex)
		{
			try
			{
				mediaPlayer.SelectSubpictureStream(subindex);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Does not reset the cut strings, because Open resets them before any cut can be made
		/// again.
		/// </summary>
		public void ClosePlayer()
		{
			currentItem = null;
			dCutStartPosition = 0.0;
			dCutStopPosition = 0.0;
			dCutLength = 0.0;
			((Image)borderPlayer.Child).Source = null;
			txtTitle.Text = null;
			txtCurPosition.Text = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			txtDuration.Text = HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3386);
			try
			{
				// Stop comes before Close; an error in Stop skips Close, and either error is
				// ignored so the control is still reset and disabled below.
				mediaPlayer.Stop();
				mediaPlayer.Close();
			}
			catch
			{
			}
			sliderPlayer.Value = 0.0;
			// With these controls disabled, the player buttons and slider cannot reach the closed
			// player until Open enables them again.
			sliderPlayer.IsEnabled = false;
			stackPlay.IsEnabled = false;
			stackCut.IsEnabled = false;
		}

		/// <summary>
		/// The methods must stay in this order, because COM calls go through the vtable: the three
		/// IUnknown methods, then those of IClassFactory, then those added by IClassFactory2.
		/// </summary>
		[ComImport]
		[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		[Guid("B196B28F-BAB4-101A-B69C-00AA00341D07")]
		private interface IClassFactory2
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			object CreateInstance([In] [MarshalAs(UnmanagedType.Interface)] object unused, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid);

			void LockServer(int fLock);

			IntPtr GetLicInfo();

			/// <summary>
			/// RequestLicKey returns the runtime key as a BSTR; the reserved argument must be zero.
			/// </summary>
			[return: MarshalAs(UnmanagedType.BStr)]
			string RequestLicKey([In] [MarshalAs(UnmanagedType.U4)] int reserved);

			[return: MarshalAs(UnmanagedType.Interface)]
			object CreateInstanceLic([In] [MarshalAs(UnmanagedType.Interface)] object pUnkOuter, [In] [MarshalAs(UnmanagedType.Interface)] object pUnkReserved, [In] [MarshalAs(UnmanagedType.LPStruct)] Guid iid, [In] [MarshalAs(UnmanagedType.BStr)] string bstrKey);
		}
	}
}
