//------------------------------------------------------------------------------
// The program's user settings (Settings.settings), written by hand in the form the settings
// designer generates. Saved per user by Settings.Default.Save().
//------------------------------------------------------------------------------

namespace FreeTunes4.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        // the main colour: a brush key of App.xaml (Blue, Red, Orange, Yellow)
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Blue")]
        public string GuiMainColor
        {
            get
            {
                return ((string)(this["GuiMainColor"]));
            }
            set
            {
                this["GuiMainColor"] = value;
            }
        }

        // the window was maximized when it was closed
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsMaximized
        {
            get
            {
                return ((bool)(this["IsMaximized"]));
            }
            set
            {
                this["IsMaximized"] = value;
            }
        }

        // monitor size the window geometry was saved on; 0 = nothing saved
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LastMonitorWidth
        {
            get
            {
                return ((double)(this["LastMonitorWidth"]));
            }
            set
            {
                this["LastMonitorWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LastMonitorHeight
        {
            get
            {
                return ((double)(this["LastMonitorHeight"]));
            }
            set
            {
                this["LastMonitorHeight"] = value;
            }
        }

        // window size and position when it was closed
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LastWidth
        {
            get
            {
                return ((double)(this["LastWidth"]));
            }
            set
            {
                this["LastWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LastHeight
        {
            get
            {
                return ((double)(this["LastHeight"]));
            }
            set
            {
                this["LastHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LastX
        {
            get
            {
                return ((double)(this["LastX"]));
            }
            set
            {
                this["LastX"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double LastY
        {
            get
            {
                return ((double)(this["LastY"]));
            }
            set
            {
                this["LastY"] = value;
            }
        }

        // settings page: maximize the window at start
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool StartMaximized
        {
            get
            {
                return ((bool)(this["StartMaximized"]));
            }
            set
            {
                this["StartMaximized"] = value;
            }
        }

        // settings page: look for an update at start
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoUpdate
        {
            get
            {
                return ((bool)(this["AutoUpdate"]));
            }
            set
            {
                this["AutoUpdate"] = value;
            }
        }

        // settings page: name converted files by the output pattern
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Rename
        {
            get
            {
                return ((bool)(this["Rename"]));
            }
            set
            {
                this["Rename"] = value;
            }
        }

        // settings page: mute the system sounds while converting
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SystemSounds
        {
            get
            {
                return ((bool)(this["SystemSounds"]));
            }
            set
            {
                this["SystemSounds"] = value;
            }
        }

        // settings page: search a cover automatically
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CoverAutoSearch
        {
            get
            {
                return ((bool)(this["CoverAutoSearch"]));
            }
            set
            {
                this["CoverAutoSearch"] = value;
            }
        }

        // settings page: write the cover into the tags
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EmbedCover
        {
            get
            {
                return ((bool)(this["EmbedCover"]));
            }
            set
            {
                this["EmbedCover"] = value;
            }
        }

        // the output folder
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastOutputPath
        {
            get
            {
                return ((string)(this["LastOutputPath"]));
            }
            set
            {
                this["LastOutputPath"] = value;
            }
        }

        // folder of the last added file
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastInputFilePath
        {
            get
            {
                return ((string)(this["LastInputFilePath"]));
            }
            set
            {
                this["LastInputFilePath"] = value;
            }
        }

        // last added folder
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastInputFolderPath
        {
            get
            {
                return ((string)(this["LastInputFolderPath"]));
            }
            set
            {
                this["LastInputFolderPath"] = value;
            }
        }

        // last folder chosen for an audio CD or a DVD
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastInputFolder
        {
            get
            {
                return ((string)(this["LastInputFolder"]));
            }
            set
            {
                this["LastInputFolder"] = value;
            }
        }

        // files smaller than this many bytes are not added
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long MinFileSize
        {
            get
            {
                return ((long)(this["MinFileSize"]));
            }
            set
            {
                this["MinFileSize"] = value;
            }
        }

        // a file already listed may be added again
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AllowDuplicates
        {
            get
            {
                return ((bool)(this["AllowDuplicates"]));
            }
            set
            {
                this["AllowDuplicates"] = value;
            }
        }

        // the chosen output profile, counted from 1
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int CurrentAudioProfileIndex
        {
            get
            {
                return ((int)(this["CurrentAudioProfileIndex"]));
            }
            set
            {
                this["CurrentAudioProfileIndex"] = value;
            }
        }

        // the chosen sound card and its input line
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SoundcardSelectedIndex
        {
            get
            {
                return ((int)(this["SoundcardSelectedIndex"]));
            }
            set
            {
                this["SoundcardSelectedIndex"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AudioInputSelectedIndex
        {
            get
            {
                return ((int)(this["AudioInputSelectedIndex"]));
            }
            set
            {
                this["AudioInputSelectedIndex"] = value;
            }
        }

        // the output file name pattern: tags joined with |; empty = the settings page's default
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OutputPattern
        {
            get
            {
                return ((string)(this["OutputPattern"]));
            }
            set
            {
                this["OutputPattern"] = value;
            }
        }

        // size of a searched cover, NxN
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300x300")]
        public string CoverSize
        {
            get
            {
                return ((string)(this["CoverSize"]));
            }
            set
            {
                this["CoverSize"] = value;
            }
        }

        // copy the cover beside the converted files
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SaveCover
        {
            get
            {
                return ((bool)(this["SaveCover"]));
            }
            set
            {
                this["SaveCover"] = value;
            }
        }

        // name of that cover copy
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("cover")]
        public string CoverFileName
        {
            get
            {
                return ((string)(this["CoverFileName"]));
            }
            set
            {
                this["CoverFileName"] = value;
            }
        }

        // the CDDB server asked for CD names and covers
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:8880/~cddb/cddb.cgi")]
        public string CddbServer
        {
            get
            {
                return ((string)(this["CddbServer"]));
            }
            set
            {
                this["CddbServer"] = value;
            }
        }
    }
}
