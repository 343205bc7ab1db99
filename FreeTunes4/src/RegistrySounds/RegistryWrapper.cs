/*
 * Captures, saves, silences and restores the current user's per-event sound file paths under the
 * default app-event scheme. GetSystemSound fills a shared DataSet with one Event/Path row per
 * event; SaveSystemSound and LoadSystemSound move that DataSet to and from an XML file.
 * SetSystemSound writes each row's path back to the registry, and MuteSystemSound blanks every
 * listed event. SetSystemSound and MuteSystemSound need a table to be present, either from
 * GetSystemSound or from LoadSystemSound.
 */
namespace RegistrySounds
{
    using System;
    using System.Data;
    using Microsoft.Win32;
    using System.Runtime.CompilerServices;

    public class RegistryWrapper
    {
        string eventsKeyPath;
        string eventKeySuffix;

        DataSet soundSet;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RegistryWrapper()
        {
            eventsKeyPath = "AppEvents\\Schemes\\Apps\\.Default";

            eventKeySuffix = @"\.Current";

            soundSet = new DataSet();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetEventKeyPath(string d)
        {
            // For example, event "Notify" gives "AppEvents\Schemes\Apps\.Default\Notify\.Current".
            return eventsKeyPath + "\\" + d + eventKeySuffix;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetSystemSound()
        {
            // OpenSubKey returns null when the key is missing, so reading its names throws and the
            // previously captured table stays in place.
            String[] eventNames;
            using (RegistryKey eventsKey = Registry.CurrentUser.OpenSubKey(eventsKeyPath))
                eventNames = eventsKey.GetSubKeyNames();

            DataTable soundTable = new DataTable("Sounds");
            soundTable.Columns.Add("Event");
            soundTable.Columns.Add("Path");

            foreach (String eventName in eventNames)
            {
                // An event is skipped silently when its .Current key is missing or its default
                // value is not a string, because the null key or the cast throws inside the try.
                try { using (RegistryKey eventKey = Registry.CurrentUser.OpenSubKey(GetEventKeyPath(eventName))) soundTable.Rows.Add(eventName, (string)(eventKey.GetValue(""))); }
                catch { }
            }

            soundSet.Tables.Clear();

            soundSet.Tables.Add(soundTable);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveSystemSound(string savePath)
        {
            // Write errors are swallowed, so the caller gets no signal that the file was not
            // written.
            try { soundSet.WriteXml(savePath); }
            catch(Exception) { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadSystemSound(string savePath)
        {
            // Read errors are swallowed, leaving whatever the DataSet already held.
            try { soundSet.ReadXml(savePath); }
            catch (Exception) { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSystemSound()
        {
            // Tables[0] is read outside the per-row try, so an empty DataSet throws here.
            int count = soundSet.Tables[0].Rows.Count;

            int j = 0;

            for (; j < count; j++)
            {
                try
                {
                    DataRow row = soundSet.Tables[0].Rows[j];

                    // Columns are read by position, matching the Event, Path order set in
                    // GetSystemSound.
                    string EventName = row.ItemArray[0].ToString();
                    string SettingFile = row.ItemArray[1].ToString();

                    using (RegistryKey theKey = Registry.CurrentUser.OpenSubKey(GetEventKeyPath(EventName), true))
                        theKey.SetValue("", SettingFile, RegistryValueKind.String);
                }
                catch { };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MuteSystemSound()
        {
            int count = soundSet.Tables[0].Rows.Count;
            int j = 0;

            for (; j < count; j++)
            {
                try
                {
                    DataRow row = soundSet.Tables[0].Rows[j];
                    string EventName = row.ItemArray[0].ToString();

                    using (RegistryKey theKey = Registry.CurrentUser.OpenSubKey(GetEventKeyPath(EventName), true))
                        theKey.SetValue("", "", RegistryValueKind.String);
                }
                catch { };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RestoreSystemSound(string savePath)
        {
            // The file must be loaded before the rows are written, since SetSystemSound uses
            // whatever table the DataSet holds.
            LoadSystemSound(savePath);
            SetSystemSound();
        }
    }
}
