namespace Ralbevel.Registration
{
	using System;
	using System.Windows;

	using Ralbevel.ApplicationUtils;
	using Ralbevel.Registration;
	using System.Runtime.CompilerServices;

	/// <summary>
	/// Encapsulates all information about available software updates.
	/// </summary>
	public sealed class UpdateInfo
	{
		#region Properties

		/// <summary>
		/// Gets or sets the version name of the downloadable application version.
		/// </summary>
		/// <value>The version.</value>
		public string Version
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the download url.
		/// </summary>
		/// <value>The download url.</value>
		public string Url
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the change log url.
		/// </summary>
		/// <value>The url for change log.</value>
		public string ChangeLogUrl
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the setup upgrade code.
		/// </summary>
		/// <value>The upgrade code.</value>
		public string UpgradeCode
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the version of the installed version of the application.
		/// </summary>
		/// <value>The installed version.</value>
		public string InstalledVersion
		{
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			protected set;
		}
		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateInfo"/> class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UpdateInfo()
		{
			Version = string.Empty;
			// The installed version is read once, at construction, and is not refreshed
			// afterwards.
			InstalledVersion = AppHelper.Instance.SetupVersion;
			UpgradeCode = AppHelper.Instance.SetupUpgradeCode;
			Url = string.Empty;
			ChangeLogUrl = string.Empty;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UpdateInfo"/> class.
		/// </summary>
		/// <param name="sVersion">The version name of the downloadable application version.</param>
		/// <param name="sUrl">The download url.</param>
		/// <param name="sChangeLogUrl">The change log url.</param>
		/// <param name="sUpgradeCode">The setup upgrade code.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UpdateInfo(string sVersion, string sUrl, string sChangeLogUrl, string sUpgradeCode)
		{
			Version = sVersion;
			Url = sUrl;
			UpgradeCode = sUpgradeCode;
			ChangeLogUrl = sChangeLogUrl;
			InstalledVersion = AppHelper.Instance.SetupVersion;
		}

		#endregion
		#region Methods

		/// <summary>
		/// Determines whether there is an update available.
		/// </summary>
		/// <value>
		/// <c>true</c> if update available; otherwise, <c>false</c>.
		/// </value>
		public bool IsUpdateAvailable
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// A missing installed version means no update, rather than a parse failure below.
				if (string.IsNullOrEmpty(InstalledVersion))
				{
					return false;
				}
				if (string.IsNullOrEmpty(Version))
				{
					return false;
				}
				Version setupVersion = new Version(InstalledVersion);
				Version downloadedVersion = new Version(Version);
				// The comparison is numeric per component, so "1.10" is newer than "1.9". Unset
				// components count as lower than zero, so installed "1.2" is older than offered
				// "1.2.0". An equal or older offer is never an update.
				if (!(setupVersion < downloadedVersion))
				{
					return false;
				}
				// The download address is checked only after a newer version is confirmed. A newer
				// version without a valid address still reports no update.
				if (string.IsNullOrEmpty(Url))
				{
					return false;
				}
				return Url.IsValidUrl();
			}
		}
		#endregion
	}
}
