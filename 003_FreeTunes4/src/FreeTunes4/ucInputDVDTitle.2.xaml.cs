using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;

namespace FreeTunes4
{
    /// <summary>
    /// Interaction logic for ucInputDVDTitle.xaml
    /// </summary>
    public partial class ucInputDVDTitle : System.Windows.Controls.UserControl
    {
        public int iTitleNumber;
        public int iNumberOfChapters;

        public ucInputDVDTitle()
        {
            InitializeComponent();
        }
        
        public string MetaArtist
        {
            get
            {
                return this.lblArtist.Text.ToString();
            }
            set
            {
                this.lblArtist.Text = value;
            }
        }

        public string MetaAlbum
        {
            get
            {
                return this.lblMetaAlbum.Text.ToString();
            }
            set
            {
                this.lblMetaAlbum.Text = value;
            }
        }

        public string FileLink
        {
            get
            {
                return this.lblFileName.Text.ToString();
            }
            set
            {
                this.lblFileName.Text = value;
            }
        }

        public string FileName
        {
            get
            {
                if (iNumberOfChapters == 1)
                    return "Title " + iTitleNumber.ToString() + "(" + System.IO.Path.GetFileName(this.lblFileName.Text.ToString()) + ")";
                else
                    return "Title " + iTitleNumber.ToString() + "(" + System.IO.Path.GetFileName(this.lblFileName.Text.ToString()) + ") " + iNumberOfChapters.ToString() + " chapters";
                
            }
            set
            {
                this.lblFileName.Text = value;
            }
        }

        public bool IsItemSelected
        {
            get
            {
                return this._SelectItem.IsChecked.Value;
            }
            set
            {
                this._SelectItem.IsChecked = value;
            }
        }

        public string CoverLink
        {
            get;
            set;
        }

        internal void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            ucInputList uc;
            uc = (ucInputList)this.Parent;
            uc.cboInputList.Items.Remove(this);
        }

    }
}
