using System.Windows;
using System.Windows.Controls;

namespace FreeTunes4
{
    /// <summary>
    /// Interaction logic for ucInputDVDChapter.xaml
    /// </summary>
    public partial class ucInputDVDChapter : System.Windows.Controls.UserControl
    {
        public ucInputDVDChapter()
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
                return this.lblFileName.Text.ToString();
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

        public Visibility VisibilityState
        {
            get
            {
                return this.lblDuration.Visibility;
            }
            set
            {
                this.lblDuration.Visibility = value;
                this.tbTitle.Visibility = value;
                this.tbTrack.Visibility = value;
                this.tbCategory.Visibility = value;
                this.tbSubCategory.Visibility = value;

                this.lblFileName.Visibility = value;
                this.lblMetaAlbum.Visibility = value;
                this.lblMetaTitle.Visibility = value;
                this.lblArtist.Visibility = value;
            }
        }

        

        public string CoverLink
        {
            get;
            set;
        }
    }
}
