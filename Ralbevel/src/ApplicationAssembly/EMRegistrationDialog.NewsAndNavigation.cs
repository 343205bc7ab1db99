/*
 * Fills up to three news slots from a news XML feed, moves focus between the five key boxes as the
 * user types, and switches the dialog between its start and add-ons views. CheckMessage takes the
 * feed from m_regSys4 when the version-4 model is active and that object exists, otherwise from
 * m_regSys. It stores each item's text in a text box and its link in the matching button's Tag,
 * which the three news click handlers read back. The view switches only toggle the Visibility of
 * shared controls and set the header from an application resource, so whichever switch ran last
 * decides what is shown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using Ralbevel.ApplicationUtils;
using Ralbevel.Registration.RegSys4;
using Application = System.Windows.Application;

namespace Ralbevel.ApplicationAssembly
{
	/// <summary>
	/// The news slots, the key boxes' keyboard handling, and the switch between the start,
	/// key and add-ons views.
	/// </summary>
	public partial class EMRegistrationDialog : Window
	{
		private void CheckMessage()
		{
			// Both start visible, and the checks below hide them when the feed contains a fixed
			// string or is missing.
			this.btnMessage.Visibility = Visibility.Visible;
			this.gridMessages.Visibility = Visibility.Visible;
			string data = null;
			if (this.m_regSysModel == EMREGSYSMODEL.EMRegSysModelVersion4 && this.m_regSys4 != null)
			{
				try
				{
					data = this.m_regSys4.GetNewsXML();
				}
				catch (RegSys4Exception)
				{
					// On this failure data stays null, so after the message the null check below
					// hides the news area and returns.
					new EMMessageDialog(this, Application.Current.FindResource(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(10058)).ToString(), SyreFenAssembly.EMMessageDialogButtons.ButtonOk, SyreFenAssembly.EMMessageBoxImage.Error).ShowDialog();
				}
			}
			else
			{
				// This branch also runs under model version 4 when m_regSys4 is null.
				data = this.m_regSys.GetNewsXML();
			}
			if (!string.IsNullOrEmpty(data) && data.Contains(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(14072)))
			{
				// Hiding here does not return, so a non-null feed is still parsed into the slots.
				this.btnMessage.Visibility = Visibility.Hidden;
				this.gridMessages.Visibility = Visibility.Hidden;
			}
			if (data == null)
			{
				this.btnMessage.Visibility = Visibility.Hidden;
				this.gridMessages.Visibility = Visibility.Hidden;
				return;
			}
			XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(data));
			int num = 0;
			string text = null;
			string link = null;
			// After ReadElementContentAsString the reader already stands on the next node, which
			// the next pass takes without reading on.
			bool onNextNode = false;
			try
			{
				while (onNextNode || xmlTextReader.Read())
				{
					onNextNode = false;
					// Each item element raises num, so num names the slot being filled; items past
					// the third are read but never shown.
					if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name.Equals(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(5516)))
					{
						num++;
					}
					if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name.Equals(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(14088)))
					{
						text = xmlTextReader.ReadElementContentAsString();
						onNextNode = true;
					}
					// When the link element directly follows the text element, the reader already
					// stands on it here, so both are read in the same pass.
					if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name.Equals(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(14100)))
					{
						link = xmlTextReader.ReadElementContentAsString();
						onNextNode = true;
					}
					// Slots are written on every pass, so the last text and link seen while num is
					// N stay in slot N; neither value is reset between items, so an item without
					// one of them keeps the previous item's value.
					if (num == 1)
					{
						this.txtNews1.Text = text;
						this.btnNews1.Tag = link;
					}
					else if (num == 2)
					{
						this.txtNews2.Text = text;
						this.btnNews2.Tag = link;
					}
					else if (num == 3)
					{
						this.txtNews3.Text = text;
						this.btnNews3.Tag = link;
					}
				}
			}
			catch (XmlException)
			{
				// A broken feed keeps the slots filled so far.
			}
			finally
			{
				xmlTextReader.Close();
			}
		}

		private void btnNews1_Click(object sender, RoutedEventArgs e)
		{
			string link = (string)this.btnNews1.Tag;
			Uri uri;
			// Only an absolute http or https link is opened; a null Tag from an unfilled slot, a
			// relative link or any other scheme does nothing.
			if (string.IsNullOrEmpty(link) || !Uri.TryCreate(link, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				return;
			}
			Process.Start(link);
		}

		private void btnNews2_Click(object sender, RoutedEventArgs e)
		{
			// Same check as btnNews1_Click, for the second slot.
			string link = (string)this.btnNews2.Tag;
			Uri uri;
			if (string.IsNullOrEmpty(link) || !Uri.TryCreate(link, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				return;
			}
			Process.Start(link);
		}

		private void btnNews3_Click(object sender, RoutedEventArgs e)
		{
			// Same check as btnNews1_Click, for the third slot.
			string link = (string)this.btnNews3.Tag;
			Uri uri;
			if (string.IsNullOrEmpty(link) || !Uri.TryCreate(link, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				return;
			}
			Process.Start(link);
		}

		private void Window_KeyDown(object sender, KeyEventArgs e)
		{
			// Only the left Ctrl key counts, so right Ctrl+V does not paste; the paste runs
			// through btnCopyFromClipboard_Click as if that button were clicked.
			if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.V)
			{
				this.btnCopyFromClipboard_Click(this, new RoutedEventArgs());
			}
		}

		private void txtKeys_KeyDown(object sender, KeyEventArgs e)
		{
			TextBox textBox = null;
			TextBox focusedBox = (TextBox)sender;
			// Backspace with the caret at the start jumps to the end of the previous box, e.g.
			// from txtKey3 to the end of txtKey2; txtKey1 has no predecessor, so focus stays
			// there.
			if (e.Key == Key.Back)
			{
				if (focusedBox == this.txtKey5)
				{
					textBox = this.txtKey4;
				}
				else if (focusedBox == this.txtKey4)
				{
					textBox = this.txtKey3;
				}
				else if (focusedBox == this.txtKey3)
				{
					textBox = this.txtKey2;
				}
				else if (focusedBox == this.txtKey2)
				{
					textBox = this.txtKey1;
				}
				if (textBox != null && focusedBox.CaretIndex == 0)
				{
					textBox.Focus();
					textBox.Select(textBox.Text.Length, 0);
				}
				return;
			}
			// Return registers only from txtKey5 or the email box and is ignored in the other
			// boxes.
			if (e.Key == Key.Return)
			{
				if (focusedBox == this.txtKey5 || focusedBox == this.txtEmailForExistingSerialText)
				{
					this.btnRegister_Click(sender, e);
				}
				return;
			}
			if (focusedBox == this.txtKey4)
			{
				textBox = this.txtKey5;
			}
			else if (focusedBox == this.txtKey3)
			{
				textBox = this.txtKey4;
			}
			else if (focusedBox == this.txtKey2)
			{
				textBox = this.txtKey3;
			}
			else if (focusedBox == this.txtKey1)
			{
				textBox = this.txtKey2;
			}
			// Any other key with the caret after the sixth character moves to the start of the
			// next box, e.g. typing in a full txtKey2 continues in txtKey3; txtKey5 has no
			// successor.
			if (textBox != null && focusedBox.CaretIndex == 6)
			{
				textBox.Focus();
				textBox.Select(0, 0);
			}
		}

		public void ShowLicenseOverview()
		{
			// Public entry that reuses the add-ons button handler to switch views.
			this.btnKeyAddons_Click(this, new RoutedEventArgs());
		}

		private void btnKeyAddons_Click(object sender, RoutedEventArgs e)
		{
			this.btnMessage.Visibility = Visibility.Collapsed;
			this.btnKey.Visibility = Visibility.Collapsed;
			this.borderStart.Visibility = Visibility.Collapsed;
			this.btnKeyAddons.Visibility = Visibility.Visible;
			this.borderAddons.Visibility = Visibility.Visible;
			this.txtHeaderInformation.Text = Application.Current.FindResource(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(14110)).ToString();
		}

		private void btnKey_Click(object sender, RoutedEventArgs e)
		{
			this.txtHeaderInformation.Text = Application.Current.FindResource(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(14148)).ToString();
			this.btnMessage.Visibility = Visibility.Visible;
			this.btnKey.Visibility = Visibility.Visible;
			this.borderStart.Visibility = Visibility.Visible;
			this.btnKeyAddons.Visibility = Visibility.Collapsed;
			this.borderAddons.Visibility = Visibility.Collapsed;
			// Unlike btnMessage_Click, this also runs the enter-license-key handler after
			// restoring the start view.
			this.btnEnterLicenseKey_Click(sender, e);
		}

		private void btnMessage_Click(object sender, RoutedEventArgs e)
		{
			this.txtHeaderInformation.Text = Application.Current.FindResource(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(14148)).ToString();
			// This makes btnMessage visible again even if CheckMessage hid it.
			this.btnMessage.Visibility = Visibility.Visible;
			this.btnKey.Visibility = Visibility.Visible;
			this.borderStart.Visibility = Visibility.Visible;
			this.btnKeyAddons.Visibility = Visibility.Collapsed;
			this.borderAddons.Visibility = Visibility.Collapsed;
		}
	}
}
