/*
 * Wraps a COM registration component to report the product's licence state, demo and update day
 * counts, key validity, notifier and update URLs, feature flags and news. The constructor stores
 * the free and registered demo day limits, reads the product ID and creates the COM object. Each
 * public property then calls a private method that queries that object on every read, passing the
 * shared product ID. Licence and key answers come back as doubles whose digits carry an issue date
 * and a state digit, and they are accepted only when that date matches today's local date.
 * GetRegState caches its result in _regState, which IsLocked reads without querying.
 */
using Ralbevel.ApplicationUtils;
using Ralbevel.ClassFactory2;
using Ralbevel.ClassFactory2.Tools;
using Ralbevel.ClassFactory2.VBInterop;
using EMRegSysLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Data;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Ralbevel.Registration.RegSys
{
	public class RegSys : ComObject, IDisposable
	{
		/// <summary>
		/// Registration COM object created in the constructor; every query in this class goes
		/// through it.
		/// </summary>
		private IEMRegSys7 _regSys;
		/// <summary>
		/// Last state computed by GetRegState; it stays REGISTERED, the enum's zero, until RegState
		/// or State is first read.
		/// </summary>
		private RegStates _regState;
		/// <summary>
		/// Passed by ref to each COM call, so the component is able to write back to it.
		/// </summary>
		private string _productId;
		private int _demoFreeDays;
		private int _demoRegDays;
		private int _demoDays;

		public enum RegStates
		{
			REGISTERED = 0,
			REGISTEREDDEMO = 1,
			FREEDEMO = 2,
			FREEDEMO_EXPIRED = 3,
			REGISTEREDDEMO_EXPIRED = 4,
			UNREGISTERED = 5
		}

		public enum KeyType
		{
			DEMOKEY = 0,
			FULLKEY = 1,
			INVALID = 2,
			ALREADYDEMO = 3,
			PLUGINKEY = 4,

			//RegServer is not available => we can not decide
			UNKOWN_BECAUSE_OFFLINE = 5
		}

		public enum NotifierType
		{
			SERVICE = 0,
			UPGRADE = 1,
			PLUGIN = 2
		}
#pragma warning restore 1591


		// This check the current state of the product
		// It can be:
		//		Demo Expired
		//		Demo
		//		Registered

		#region current_and_new

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RegSys(int demoFreeDays, int demoRegDays)
		{
			// These limits are forwarded to the state and remaining-day queries, and both at zero
			// or below turn a state digit of 0 into UNREGISTERED.
			_demoFreeDays = demoFreeDays;
			_demoRegDays = demoRegDays;
			_productId = AppHelper.Instance.ProductID;
			_regSys = CreateComObject<IEMRegSys7>(typeof(EMRegSysClass));
		}

		public RegStates State { get { return RegState; } }

		/// <summary>
		/// Reports the configured registered-demo limit, not a value queried from the component.
		/// </summary>
		public int TRIALDURATION { get { return MaxRegisteredDemoDays; } }

		public int GetRemainingRuntimeDays() { return RemainingUpdateDays; }

		public KeyType CheckKey(string sSerial) { return registerSerial(sSerial); }

		// Dispose() calls Dispose(true)
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void Dispose(bool disposing) { }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// The disposing overload has an empty body, so any cleanup belongs in a derived
			// override.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region current

		#region Demo Properties

		/// <summary>
		/// Returns -1 unless registered, and 0 when the component's answer is not stamped for
		/// today.
		/// </summary>
		public int RemainingUpdateDays
		{
			get
			{
				return GetRemainingUpdateDays();
			}
		}

		public int MaxFreeDemoDays
		{
			get
			{
				return _demoFreeDays;
			}
		}

		public int MaxRegisteredDemoDays
		{
			get
			{
				return _demoRegDays;
			}
		}

		#endregion

		/// <summary>
		/// Each read queries the component again and overwrites _regState.
		/// </summary>
		public RegStates RegState
		{
			get
			{
				return GetRegState();
			}
		}

		public int OverallDemoDays
		{
			get
			{
				return GetOverallProductDemoDays();
			}
		}

		public int RemainingDemoDays
		{
			get
			{
				return GetRemainingProductDemoDays();
			}
		}

		public string UpdateUrl
		{
			get
			{
				return GetUpdateUrl();
			}
		}

		public UpdateInfo GetUpdateInfo
		{
			get
			{
				return RetrieveUpdateInfo();
			}
		}

		public string ServiceNotifierUrl
		{
			get
			{
				return RequestServiceNotifierUrl();
			}
		}

		public string UpgradeNotifierUrl
		{
			get
			{
				return RequestUpgradeNotifierUrl();
			}
		}

		public string PluginNotifierUrl
		{
			get
			{
				return RequestPluginNotifierUrl();
			}
		}

		public double FeatureFlags
		{
			get
			{
				return GetFeatureFlags();
			}
		}
		
		/// <summary>
		/// Uses the cached _regState, so read RegState first for a current answer; expired demos
		/// and UNREGISTERED count as locked.
		/// </summary>
		public bool IsLocked
		{
			get
			{
				switch (_regState)
				{
					case RegStates.REGISTERED:
					case RegStates.FREEDEMO:
					case RegStates.REGISTEREDDEMO:
						return false;

					default:
						return true;
				}
			}
		}

		#endregion // current

		// required for minimal update wizard
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetUpdateInfoXML()
		{
			return RetrieveUpdateInfoXML();
		}

		// required for minimal update wizard
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetNewsXML()
		{
			return RetrieveNewsXML();
		}

		public System.ComponentModel.ICollectionView News
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				String newsXml = RetrieveNewsXML();

				// The first News element anywhere is taken as the container and its direct News
				// children become the items; a missing container, or the non-XML error fallback of
				// RetrieveNewsXML, throws here.
				IEnumerable<XElement> newsCollection = XElement.Parse(newsXml).XPathSelectElement("//News").Elements("News");

				return (CollectionViewSource.GetDefaultView(newsCollection));
			}
		}

		#region private_methods
		[MethodImpl(MethodImplOptions.NoInlining)]
		RegStates GetRegState()
		{
			DateTime curTime = DateTime.Now;

			int demoState;
			double dwProdState;

			// Set before the query so every early return below reports an expired free demo.
			_regState = RegStates.FREEDEMO_EXPIRED;

			// The last two integer digits must be today's day, the hundreds digit is the state,
			// the next two digits must be the month, and the fraction times 10000 minus 456 must
			// be the year; for example 3415.x on 15 March passes day and month and yields state 4.
			dwProdState = _regSys.GetProductStateEx(ref _productId, _demoFreeDays, _demoRegDays);

			// the product state is only valid on the day it was issued
			if ((int)dwProdState % 100 != curTime.Day)
				return _regState;

			if ((int)(dwProdState / 1000) % 100 != curTime.Month)
				return _regState;

			if ((int)(dwProdState % 1 * 10000) % 10000 - 456 != curTime.Year)
				return _regState;

			// Digits 4 and above mean fully registered; 0 falls through to the day-limit check.
			demoState = (int)(dwProdState / 100) % 10;

			if (demoState >= 4)
				_regState = RegStates.REGISTERED;
			else if (demoState == 3)
				_regState = RegStates.REGISTEREDDEMO;
			else if (demoState == 2)
				_regState = RegStates.REGISTEREDDEMO_EXPIRED;
			else if (demoState == 1)
				_regState = RegStates.FREEDEMO;
			else if (_demoFreeDays <= 0 && _demoRegDays <= 0)
				_regState = RegStates.UNREGISTERED;
			else
				_regState = RegStates.FREEDEMO_EXPIRED;

			return _regState;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		int GetRemainingUpdateDays()
		{
			int result = 0;
			DateTime curTime;
			double dwProdState;

			curTime = DateTime.Now;

			// Reading RegState runs a full state query and refreshes _regState.
			if (this.RegState != RegStates.REGISTERED)
				return -1;

			dwProdState = _regSys.GetRemainingUpdateDays(ref _productId);
			// The integer part divided by 1000 must equal month times day, and the last three
			// digits give the count: on 15 March, 45030 gives 30.
			int updateDate = (int)(dwProdState / 1000);

			if (updateDate != (curTime.Month * curTime.Day))
				result = 0;
			else
				result = (int)(dwProdState % 1000);

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		int GetOverallProductDemoDays()
		{
			// Only the free-demo limit is passed; the total comes from the component.
			return _regSys.GetMaxDemoDays(ref _productId, _demoFreeDays);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		int GetRemainingProductDemoDays()
		{
			return _regSys.GetProductRemainigDemoDays(ref _productId, _demoFreeDays, _demoRegDays);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public KeyType registerSerial(string sSerial)
        {
            // Only 34-character serials reach the component; a null serial throws here.
            if (sSerial.Length != 34)
                return KeyType.INVALID;

            double keyDetailsDateSeed = _regSys.RegisterProduct(ref sSerial, ref _productId);

            // this value is returned when the RegServer can not be reached
            if (keyDetailsDateSeed == 45657.798365)
                return KeyType.UNKOWN_BECAUSE_OFFLINE;

            var dateNow = DateTime.Now;

            // Same date stamp layout as GetRegState; a reply not stamped with today's date is
            // treated as an invalid key.
            if ((int)keyDetailsDateSeed % 100 != dateNow.Day)
                return KeyType.INVALID;
            if ((int)(keyDetailsDateSeed / 1000) % 100 != dateNow.Month)
                return KeyType.INVALID;
            if ((int)(keyDetailsDateSeed % 1 * 10000) % 10000 - 456 != dateNow.Year)
                return KeyType.INVALID;

            // The hundreds digit picks the key type; any digit other than 5, 7, 3 or 1 is invalid.
            switch ((int)(keyDetailsDateSeed / 100) % 10)
            {
                case 5:
                    return KeyType.FULLKEY;
                case 7:
                    return KeyType.PLUGINKEY;
                case 3:
                    return KeyType.ALREADYDEMO;
                case 1:
                    return KeyType.DEMOKEY;
                default:
                    return KeyType.INVALID;
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		string GetUpdateUrl()
		{
			try
			{
				// On any COM failure the message is traced and a fixed default update URL is
				// returned instead.
				string updateURL = _regSys.GetUpdateURL(ref _productId);
				return updateURL;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}

			return "http://www.update-server.example/updates/";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		string RequestServiceNotifierUrl()
		{
			// The three notifier URLs differ only in request type; exceptions from the component
			// are not caught here.
			string returnUrl = _regSys.RequestService(ref _productId, EMRegSysLib.ERequestType.REQ_SERVICE);
			return returnUrl;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		string RequestUpgradeNotifierUrl()
		{
			string returnUrl = _regSys.RequestService(ref _productId, EMRegSysLib.ERequestType.REQ_UPGRADE);
			return returnUrl;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		string RequestPluginNotifierUrl()
		{
			string returnUrl = _regSys.RequestService(ref _productId, EMRegSysLib.ERequestType.REQ_PLUGIN);
			return returnUrl;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		double GetFeatureFlags()
		{
			// Returned unchanged as a double; no decoding of the flags happens in this class.
			double flags = _regSys.GetFeatureFlags(ref _productId);
			return flags;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		string RetrieveUpdateInfoXML()
		{
			string result;

			try
			{
				string productName = String.Empty;
				string productVersion = String.Empty;

				// Empty name and version are passed by ref; whatever the component writes to them
				// is discarded.
				result = _regSys.GetUpdateInfoXML(ref productName, ref productVersion);
			}
			catch (Exception E)
			{
			    // Failures are shown to the user with the thread id, and the result becomes the
			    // current date and time as text, which is not XML.
			    MessageBox.Show(Thread.CurrentThread.ManagedThreadId + " " + "EXCEPTION :: " + E.ToString());
			    result = String.Format("{0}", String.Format("{0}", DateTime.Now));
			}

            return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		string RetrieveNewsXML()
		{
			// The UI culture's numeric locale id is sent to the component as a string.
			string lngIDS = Thread.CurrentThread.CurrentUICulture.LCID.ToString();

			string result;

			try
			{
				result = _regSys.GetNewsXML(ref _productId, ref lngIDS, 3);
			}
			catch (Exception E)
			{
				MessageBox.Show(Thread.CurrentThread.ManagedThreadId + " " + "EXCEPTION :: " + E.ToString());
				result = String.Format("{0}", String.Format("{0}", DateTime.Now));
			}

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		UpdateInfo RetrieveUpdateInfo()
		{
            UpdateInfo result;

            try
            {
                // A non-XML reply from RetrieveUpdateInfoXML makes Parse throw, which the catch
                // below turns into a null result.
                string text = RetrieveUpdateInfoXML();

                XElement xml = XElement.Parse(text);
                var infoElement = (XElement)xml.XPathSelectElement("//UpdateInfo");
                if (infoElement != null)
                {
                    // Missing Version, ClickOnceURL or ChangelogURL elements become empty strings;
                    // the upgrade code always comes from AppHelper.
                    string shortInfo = ((infoElement.Element("Version") != null) ? infoElement.Element("Version").Value : "");
                    result = new UpdateInfo(shortInfo,
                        (infoElement.Element("ClickOnceURL") != null) ? infoElement.Element("ClickOnceURL").Value : "",
                        (infoElement.Element("ChangelogURL") != null) ? infoElement.Element("ChangelogURL").Value : "",
                        AppHelper.Instance.SetupUpgradeCode);
                }
                else
                    result = new UpdateInfo();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                return null;
            }

			return result;    
		}
		#endregion
	}
}
