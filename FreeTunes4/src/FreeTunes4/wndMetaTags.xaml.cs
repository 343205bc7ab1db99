/*
 * A modal WPF dialog shows the file properties and editable tags (artist, title, album, track,
 * year) of one entry in the main window's input list, and writes edits back to that entry. The
 * constructor hands the entry to the loader, which fills the boxes, remembers the entry, resets
 * Apply and enables Previous/Next by the entry's place in the list. Apply copies the boxes back
 * onto the entry; for a DVD title it also copies them onto the chapter entries that follow it.
 * Previous and Next first offer to save unsaved edits, then load the neighbouring entry, so the
 * remembered entry and the list order link every step.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Threading;


using System.Security.Cryptography;

using FreeTunes4;

using Freedb2;

namespace FreeTunes4
{
    /// <summary>
    /// Interaktionslogik für wndMetaTags.xaml
    /// </summary>
    public partial class wndMetaTags : System.Windows.Window
    {
        /// <summary>
        /// Main window whose input list supplies the entries to edit, to navigate between and to
        /// select; taken from the application at construction.
        /// </summary>
        MainWindow MainForm;

        private System.ComponentModel.BackgroundWorker m_oBackgroundWorker;

        private string sMeta = string.Empty;

        /// <summary>
        /// Entry now shown in the boxes; the loader sets it, and ApplyMetaTags and the
        /// Previous/Next search by reference read it.
        /// </summary>
        private object CurrentSelectedInput = null;

        public wndMetaTags(object inputitem)
        {
            // The main window becomes the owner, so the dialog stays above it.
            MainForm = (Application.Current.MainWindow as MainWindow);
            this.Owner = MainForm;

            this.InitializeComponent();
            txtHeaderProduct.Text = Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle;

            // The constructor's own entry goes through the same loader that Previous and Next use.
            this.wndMetaTags_EditMetaTags_Event(inputitem);
        }

        private void wndMetaTags_EditMetaTags_Event(object inputitem)
        {
            this.CurrentSelectedInput = inputitem;
            this.BtnApply.IsEnabled = false;

            // Exact type comparison: a subclass of these types matches no branch, and the boxes
            // keep their earlier text while the entry is still remembered.
            if (inputitem.GetType() == typeof(ucInputItem))
            {
                txtFileSamplerate.Text = (inputitem as ucInputItem).FileSamplerate;
                txtFileDuration.Text = (inputitem as ucInputItem).FileDuration;
                txtFileBitrate.Text = (inputitem as ucInputItem).FileBitrate;
                txtFileChannels.Text = (inputitem as ucInputItem).FileChannels;
                txtFileFormat.Text = (inputitem as ucInputItem).FileFormat;

                txtMetaArtist.Text = (inputitem as ucInputItem).MetaArtist;
                txtMetaTitle.Text = (inputitem as ucInputItem).MetaTitle;
                txtMetaAlbum.Text = (inputitem as ucInputItem).MetaAlbum;
                txtMetaTrack.Text = (inputitem as ucInputItem).MetaTrack;
                txtMetaYear.Text = (inputitem as ucInputItem).MetaYear;
            }
            else if (inputitem.GetType() == typeof(ucInputDVDTitle))
            {
                // DVD entries have no sample rate, bitrate or format, so placeholders fill those
                // boxes.
                txtFileSamplerate.Text = "---";
                txtFileDuration.Text = (inputitem as ucInputDVDTitle).FileDuration;
                txtFileBitrate.Text = "---";
                // For a DVD title the channels box shows the text of the title's language combo
                // box.
                txtFileChannels.Text = (inputitem as ucInputDVDTitle).cbLanguage.Text;
                txtFileFormat.Text = "---";

                txtMetaArtist.Text = (inputitem as ucInputDVDTitle).MetaArtist;
                txtMetaTitle.Text = (inputitem as ucInputDVDTitle).MetaTitle;
                txtMetaAlbum.Text = (inputitem as ucInputDVDTitle).MetaAlbum;
                txtMetaTrack.Text = (inputitem as ucInputDVDTitle).MetaTrack;
                txtMetaYear.Text = (inputitem as ucInputDVDTitle).MetaYear;
            }
            else if (inputitem.GetType() == typeof(ucInputDVDChapter))
            {
                txtFileSamplerate.Text = "---";
                txtFileDuration.Text = (inputitem as ucInputDVDChapter).FileDuration;
                txtFileBitrate.Text = "---";
                txtFileChannels.Text = "---";
                txtFileFormat.Text = "---";

                txtMetaArtist.Text = (inputitem as ucInputDVDChapter).MetaArtist;
                txtMetaTitle.Text = (inputitem as ucInputDVDChapter).MetaTitle;
                txtMetaAlbum.Text = (inputitem as ucInputDVDChapter).MetaAlbum;
                txtMetaTrack.Text = (inputitem as ucInputDVDChapter).MetaTrack;
                txtMetaYear.Text = (inputitem as ucInputDVDChapter).MetaYear;
            }

            // Both buttons start enabled, and each is then turned off at its end of the list. A
            // list of one entry disables both.
            BtnPrevious.IsEnabled = true;
            BtnNext.IsEnabled = true;

            if (this.MainForm.ctrlInputList.inputList.Items[0] == inputitem)
                BtnPrevious.IsEnabled = false;

            if (this.MainForm.ctrlInputList.inputList.Items[this.MainForm.ctrlInputList.inputList.Items.Count - 1] == inputitem)
                BtnNext.IsEnabled = false;

            // Clearing first leaves the edited entry as the only selection in the main list, which
            // follows the dialog as it moves.
            this.MainForm.ctrlInputList.inputList.SelectedItems.Clear();
            this.MainForm.ctrlInputList.inputList.SelectedItem = inputitem;
        }

        private void btn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The window can be dragged by this element; DragMove works only while the left mouse
            // button is down.
            this.DragMove();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void txtMeta_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key press in a tag box enables Apply, and AskToApplyChanges treats that enabled
            // state as the sign of unsaved edits. Text set from code does not enable it.
            this.BtnApply.IsEnabled = true;
        }

        private void txtMetaTrack_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps only digits and '/' in the track box. For example, "3a/12" becomes "3/12".
            TextBox txtBox = (sender as TextBox);

            String txtsText = string.Empty;

            for (int i = 0; i < txtBox.Text.Length; i++)
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[0-9/]");

                System.Text.RegularExpressions.Match match = regex.Match(txtBox.Text[i].ToString());

                if (match.Success)
                    txtsText += txtBox.Text[i];
            }

            // Assigning the text raises TextChanged again, but the second pass finds nothing to
            // remove. The caret is then moved to the end so typing continues after the kept text.
            txtBox.Text = txtsText;
            txtBox.SelectionStart = txtBox.Text.Length;
        }

        private void txtMetaYear_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Uses the same filter as the track box, so "'99" becomes "99". Slashes are kept here
            // too.
            TextBox txtBox = (sender as TextBox);

            String txtsText = string.Empty;

            for (int i = 0; i < txtBox.Text.Length; i++)
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[0-9/]");

                System.Text.RegularExpressions.Match match = regex.Match(txtBox.Text[i].ToString());

                if (match.Success)
                    txtsText += txtBox.Text[i];
            }

            txtBox.Text = txtsText;
            txtBox.SelectionStart = txtBox.Text.Length;
        }

        /// <summary>
        /// Writes the five tag boxes onto the remembered entry, chosen by its exact type; file
        /// property boxes are never written back.
        /// </summary>
        private void ApplyMetaTags()
        {
            if (this.CurrentSelectedInput.GetType() == typeof(ucInputItem))
            {
                (this.CurrentSelectedInput as ucInputItem).MetaArtist = this.txtMetaArtist.Text;
                (this.CurrentSelectedInput as ucInputItem).MetaTitle = this.txtMetaTitle.Text;
                (this.CurrentSelectedInput as ucInputItem).MetaAlbum = this.txtMetaAlbum.Text;
                (this.CurrentSelectedInput as ucInputItem).MetaTrack = this.txtMetaTrack.Text;
                (this.CurrentSelectedInput as ucInputItem).MetaYear = this.txtMetaYear.Text;
            }
            else if (this.CurrentSelectedInput.GetType() == typeof(ucInputDVDTitle))
            {
                (this.CurrentSelectedInput as ucInputDVDTitle).MetaArtist = this.txtMetaArtist.Text;
                (this.CurrentSelectedInput as ucInputDVDTitle).MetaTitle = this.txtMetaTitle.Text;
                (this.CurrentSelectedInput as ucInputDVDTitle).MetaAlbum = this.txtMetaAlbum.Text;
                (this.CurrentSelectedInput as ucInputDVDTitle).MetaTrack = this.txtMetaTrack.Text;
                (this.CurrentSelectedInput as ucInputDVDTitle).MetaYear = this.txtMetaYear.Text;

                // Finds the title's index by reference, then treats the next iNumberOfChapters
                // entries as its chapters. For example, a title at index 4 with 3 chapters passes
                // its tags to entries 5, 6 and 7.
                try
                {
                    int iCount = 0;
                    for (int i = 0; i < this.MainForm.ctrlInputList.inputList.Items.Count; i++)
                    {
                        if (this.MainForm.ctrlInputList.inputList.Items[i] == this.CurrentSelectedInput)
                        {
                            iCount = i;
                            break;
                        }

                    }

                    ucInputDVDChapter temp_inputitem;

                    for (int i = 0; i < ((ucInputDVDTitle)this.CurrentSelectedInput).iNumberOfChapters; i++)
                    {
                        // If an entry in that range is not a chapter, the cast yields null and the
                        // assignment throws. Running past the list end also throws. Either
                        // exception ends the loop inside the try, so earlier chapters keep the new
                        // tags and later ones do not.
                        temp_inputitem = (this.MainForm.ctrlInputList.inputList.Items[iCount + i + 1] as ucInputDVDChapter);
                        temp_inputitem.MetaArtist = this.txtMetaArtist.Text;
                        temp_inputitem.MetaTitle = this.txtMetaTitle.Text;
                        temp_inputitem.MetaAlbum = this.txtMetaAlbum.Text;
                        temp_inputitem.MetaTrack = this.txtMetaTrack.Text;
                        temp_inputitem.MetaYear = this.txtMetaYear.Text;
                    }
                }
                catch (Exception)
                {
                }
            }
            else if (this.CurrentSelectedInput.GetType() == typeof(ucInputDVDChapter))
            {
                (this.CurrentSelectedInput as ucInputDVDChapter).MetaArtist = this.txtMetaArtist.Text;
                (this.CurrentSelectedInput as ucInputDVDChapter).MetaTitle = this.txtMetaTitle.Text;
                (this.CurrentSelectedInput as ucInputDVDChapter).MetaAlbum = this.txtMetaAlbum.Text;
                (this.CurrentSelectedInput as ucInputDVDChapter).MetaTrack = this.txtMetaTrack.Text;
                (this.CurrentSelectedInput as ucInputDVDChapter).MetaYear = this.txtMetaYear.Text;
            }
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Tags are written before DialogResult is set, because setting it closes the modal
            // dialog.
            this.ApplyMetaTags();

            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Does nothing unless Apply is enabled. Otherwise it asks with a localized question, and
        /// "No" drops the edits because the next load overwrites the boxes.
        /// </summary>
        private void AskToApplyChanges()
        {
            if (!this.BtnApply.IsEnabled)
                return;

            // The question text comes from the translation manager under the key
            // "msgApplyMetaTags".
            string sQuestion = Ralbevel.Localization.TranslationManager.Instance.GetString("msgApplyMetaTags");

            if (MessageBox.Show(sQuestion, Ralbevel.ApplicationUtils.AppHelper.Instance.ProductTitle, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                this.ApplyMetaTags();
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            this.AskToApplyChanges();

            // Searches the list by reference for the current entry and loads the entry before it.
            // At index 0 nothing is loaded, though the button is already disabled there.
            for (int i = 0; i < this.MainForm.ctrlInputList.inputList.Items.Count; i++)
            {
                if (this.MainForm.ctrlInputList.inputList.Items[i] == this.CurrentSelectedInput)
                {
                    if (i > 0)
                        this.wndMetaTags_EditMetaTags_Event(this.MainForm.ctrlInputList.inputList.Items[i - 1]);
                    return;
                }
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            this.AskToApplyChanges();

            // Works like Previous, loading the following entry unless the current one is last.
            // Because the loader runs again, Apply is disabled and the selection moves with it.
            for (int i = 0; i < this.MainForm.ctrlInputList.inputList.Items.Count; i++)
            {
                if (this.MainForm.ctrlInputList.inputList.Items[i] == this.CurrentSelectedInput)
                {
                    if (i < this.MainForm.ctrlInputList.inputList.Items.Count - 1)
                        this.wndMetaTags_EditMetaTags_Event(this.MainForm.ctrlInputList.inputList.Items[i + 1]);
                    return;
                }
            }
        }
    }
}
