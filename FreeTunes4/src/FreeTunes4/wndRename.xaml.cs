/*
 * A dialog that lets the user build an ordered rename pattern from a fixed set of tags and
 * separator characters. The constructor fills the left list with those entries. If a previous
 * pattern is passed in, it splits it on '|' to rebuild the selected list and the preview. Adding
 * with the button or Enter, and removing with Delete, each rebuild both the visible preview and
 * the pipe-joined pattern that GetTagList returns. OK writes that pattern into the application
 * settings and closes with true, while Close and Cancel close with false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Ralbevel.ApplicationUtils;
using Ralbevel.Localization;

namespace FreeTunes4
{
    /// <summary>
    /// Interaction logic for wndRename.xaml
    /// </summary>
    public partial class wndRename : Window
    {
        #region Private Member Variables
        /// <summary>
        /// Set with an "as" cast, so it is null when the application's main window is not a
        /// MainWindow, and Owner then becomes null too.
        /// </summary>
        private MainWindow m_mainWindow;
        /// <summary>
        /// Raw tag values joined by '|'. It is written only by CreateString and is null while
        /// nothing is selected.
        /// </summary>
        private string m_outputString;
        /// <summary>
        /// Holds the pattern from an earlier run. It is assigned only when non-empty, and the
        /// constructor sets it before calling CreateTags, which splits it.
        /// </summary>
        private string m_lastTags;
        #endregion

        #region Public Functions

        /// <summary>
        /// Returns null until CreateString has run with at least one selected item.
        /// </summary>
        public string GetTagList()
        {
            return m_outputString;
        }

        #endregion

        #region Constructor
        public wndRename(string lastTags)
        {
            InitializeComponent();

            m_mainWindow = Application.Current.MainWindow as MainWindow;
            this.Owner = m_mainWindow;

            /* Some headers */
            /////////////////
            txtHeaderProduct.Text = AppHelper.Instance.ProductTitle;
            ////////////////////////////////////////////////////////////
            FillAvailableTags();
            // When there is no earlier pattern, the selected list starts empty and m_outputString
            // stays null, so pressing OK at once stores null.
            if (lastTags != null && lastTags.Length > 0)
            {
                m_lastTags = lastTags;
                // CreateTags must fill the selected list before CreateString reads it.
                CreateTags();
                CreateString();
            }
        }
        #endregion

        #region Event Handlers
        #region gridHeader_MouseLeftButtonDown
        private void gridHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the header act as a title bar. DragMove needs the left button held down, which
            // this event ensures.
            this.DragMove();
        }
        #endregion

        #region btnMinimize_Click    
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        #endregion

        #region btnClose_Click    
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog and reports false to the caller of
            // ShowDialog.
            this.DialogResult = false;
        }
        #endregion

        #region Function FillAvailableTags
        /// <summary>
        /// The order of the Add calls fixes the list order. Each Tag value is what CreateTags
        /// matches saved patterns against and what the saved pattern stores, so changing a Tag
        /// stops earlier patterns from restoring that entry. The first five labels are translated
        /// and bracketed; Disc, Cover and Composer show the tag value itself.
        /// </summary>
        private void FillAvailableTags()
        {
            ucTagItem currentitem;

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = "<" + TranslationManager.Instance.GetString("wndrename.titel") + ">";
            currentitem.Tag = CustomTags.Titel;
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = "<" + TranslationManager.Instance.GetString("wndrename.artist") + ">";
            currentitem.Tag = CustomTags.Artist;
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = "<" + TranslationManager.Instance.GetString("wndrename.album") + ">";
            currentitem.Tag = CustomTags.Album;
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = "<" + TranslationManager.Instance.GetString("wndrename.comment") + ">";
            currentitem.Tag = CustomTags.Comment;
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = "<" + TranslationManager.Instance.GetString("wndrename.genre") + ">";
            currentitem.Tag = CustomTags.Genre;
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            // Unlike the entries above, year and track have no angle brackets in their text. The
            // preview shows this label as it stands.
            currentitem.txtTagName.Text = TranslationManager.Instance.GetString("wndrename.year");
            currentitem.Tag = CustomTags.Year;
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = TranslationManager.Instance.GetString("wndrename.track");
            currentitem.Tag = CustomTags.Track;
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = CustomTags.Disc;
            currentitem.Tag = CustomTags.Disc;
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = CustomTags.Cover;
            currentitem.Tag = CustomTags.Cover;
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            // The space separator has a blank label. Because patterns are split only on '|', a
            // space or other separator survives a save and restore unchanged.
            currentitem.txtTagName.Text = " ";
            currentitem.Tag = " ";
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = "-";
            currentitem.Tag = "-";
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = "_";
            currentitem.Tag = "_";
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = ".";
            currentitem.Tag = ".";
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = ",";
            currentitem.Tag = ",";
            this.listboxAvailableTags.Items.Add(currentitem);

            currentitem = new ucTagItem(this);
            currentitem.txtTagName.Text = CustomTags.Composer;
            currentitem.Tag = CustomTags.Composer;
            this.listboxAvailableTags.Items.Add(currentitem);
        }
        #endregion

        #region Function CreateTags
        public void CreateTags()
        {
            // Each piece is one entry in saved order. Example: "-| |." gives "-", " " and ".".
            // Empty pieces, as in "-||.", match no item and are dropped.
            String[] separatingChars = m_lastTags.Split(new char[] { '|' });

            /* Select tags already selected on last try */
            for (int i = 0; i < separatingChars.Length; i++)
            {
                string tag = separatingChars[i];
                // The outer loop follows the saved order and the inner loop searches the available
                // list. So the restored order matches the pattern, a tag repeated in the pattern
                // is restored twice, and unknown values are skipped silently.
                foreach (ucTagItem item in listboxAvailableTags.Items)
                {
                    if (tag == (string)item.Tag)
                    {
                        // A new item is built instead of reusing the available one. That way the
                        // left list keeps every entry and each element has a single parent.
                        ucTagItem newitem = new ucTagItem(this);
                        newitem.txtTagName.Text = item.txtTagName.Text;
                        newitem.Tag = item.Tag;
                        // Only copies in the selected list show the move and delete buttons.
                        newitem.BtnMoveUp.Visibility = Visibility.Visible;
                        newitem.BtnMoveDown.Visibility = Visibility.Visible;
                        newitem.BtnDelete.Visibility = Visibility.Visible;
                        this.listboxSelectedTags.Items.Add(newitem);
                    }
                }
            }
        }
        #endregion

        #region BtnAddTag_Click
        /// <summary>
        /// The key handler also calls this with null arguments, so it must not read sender or e.
        /// </summary>
        public void BtnAddTag_Click(object sender, RoutedEventArgs e)
        {
            ucTagItem item;
            // Nothing happens without a selection. With several items selected, only SelectedItem,
            // the first one, is copied.
            if (this.listboxAvailableTags.SelectedItems.Count > 0)
            {
                item = new ucTagItem(this);
                item.txtTagName.Text = ((ucTagItem)listboxAvailableTags.SelectedItem).txtTagName.Text;
                item.Tag = ((ucTagItem)listboxAvailableTags.SelectedItem).Tag;
                item.BtnMoveUp.Visibility = Visibility.Visible;
                item.BtnMoveDown.Visibility = Visibility.Visible;
                item.BtnDelete.Visibility = Visibility.Visible;
                this.listboxSelectedTags.Items.Add(item);
                CreateString();
            }
        }
        #endregion

        #region Function listboxAvailableTags_KeyDown
        private void listboxAvailableTags_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the available list does the same as the add button.
                BtnAddTag_Click(null, null);
            }
        }
        #endregion

        #region Function listboxSelectedTags_KeyDown
        private void listboxSelectedTags_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (listboxSelectedTags.SelectedItems.Count > 0)
                {
                    // Each selected entry is its own instance, so Remove takes out exactly the
                    // highlighted one, even when another entry carries the same tag.
                    listboxSelectedTags.Items.Remove(listboxSelectedTags.SelectedItem);
                    CreateString();
                }
            }
        }
        #endregion

        #region generate string
        /// <summary>
        /// Builds both strings in one pass. Example: selected ".", " ", "," gives the preview ". ,"
        /// and the pattern ".| |,".
        /// </summary>
        public void CreateString()
        {
            // Both start as null. C# treats null as empty in string concatenation, so the first +=
            // just yields the appended text.
            string tmpout = null;
            string outputString = null;
            string tagPart;
            string tagName;

            int length = this.listboxSelectedTags.Items.Count;
            if (length > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    tagName = ((ucTagItem)this.listboxSelectedTags.Items.GetItemAt(i)).txtTagName.Text;
                    tagPart = (string)((ucTagItem)this.listboxSelectedTags.Items.GetItemAt(i)).Tag;
                    // Placeholder tags start with "{", so the preview shows the translated label
                    // for them, while separators and other tags go in as their stored value. The
                    // saved pattern always holds the raw tag values, so changing the display
                    // language does not change a stored pattern.
                    if (tagPart.StartsWith("{"))
                        tmpout += tagName;
                    else
                        tmpout += tagPart;
                    // The pattern always takes the raw Tag value, whatever the label shows.
                    outputString += tagPart;
                    // A pipe goes only between entries, never at the end. This is the format
                    // CreateTags splits back apart.
                    if (i < length - 1)
                        outputString += "|";
                }
                this.txtOutput.Text = tmpout;
                m_outputString = outputString;
            }
            else
            {
                // An empty selection yields null rather than an empty string, both for the preview
                // and for GetTagList.
                this.txtOutput.Text = null;
                m_outputString = null;
            }
        }
        #endregion

        #region Function BtnOk_Click
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Stores the current pattern, which is null if nothing is selected, in the in-memory
            // setting. This method does not call Save.
            Properties.Settings.Default.OutputPattern = m_outputString;
            this.DialogResult = true;
        }
        #endregion

        #region Function BtnCancel_Click
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves the setting untouched, though GetTagList still returns the last built
            // pattern.
            this.DialogResult = false;
        }
        #endregion
        #endregion
    }
}
