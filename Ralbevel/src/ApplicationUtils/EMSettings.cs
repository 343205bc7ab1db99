using System.Configuration;

namespace Ralbevel.ApplicationUtils
{
	/// <summary>
	/// Provides helper functions for Application Settings
	/// </summary>
	public static class EMSettings
	{
		/// <summary>
		/// Performs an Application Settings upgrade if required
		/// </summary>
		/// <param name="settings">Application Settings</param>
		public static void DoUpgrade(ApplicationSettingsBase settings)
		{
			try
			{
				// Throws SettingsPropertyNotFoundException when the settings lack
				// SettingsUpgradeRequired. Prior values are carried over only while this flag is
				// true.
				var isUpgrade = (bool) settings["SettingsUpgradeRequired"];

				//Falls nein, nichts tun
				//Falls ja, dann Einstellungen updaten

				if (isUpgrade)
				{
					settings.Upgrade();
					// The flag is cleared and saved after Upgrade so the copy runs once and does
					// not overwrite later changes.
					settings["SettingsUpgradeRequired"] = false;
					settings.Save();
				}
			}
			catch (SettingsPropertyNotFoundException ex)
			{
				throw ex;
			}
		}
	}
}
