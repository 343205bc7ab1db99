using System.Windows;

namespace FreeTunes4
{
    /// <summary>
    /// The program's application object. App.xaml starts the main window and holds the shared
    /// resources (colour brushes, the profile button style, texts).
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // CD names and cover pictures are asked of the CDDB server the settings name.
            Freedb2.FreedbHelper.DefaultSite = new Freedb2.Site(global::FreeTunes4.Properties.Settings.Default.CddbServer);
            base.OnStartup(e);
        }
    }
}
