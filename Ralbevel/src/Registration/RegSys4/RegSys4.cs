/*
 * Wraps a COM registration object behind a .NET class that turns its replies into booleans,
 * counts, dates, strings and an ApplicationState value, and rethrows its failures as
 * RegSys4Exception built from the exception message. Many numeric replies arrive as a double that
 * carries the current day and month in fixed digit positions beside a small payload. Each such
 * method checks those digits against DateTime.Now and falls back to false, 0, null or UNREGISTERED
 * when they differ. EvaluateCondition builds on the same queries: private MatchEvaluator callbacks
 * replace &(...) tokens in a condition string with live answers, and DataTable.Compute then
 * evaluates the rewritten text. A few text queries swallow errors and return a localized no-data
 * message instead of throwing.
 */
namespace Ralbevel.Registration.RegSys4
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using EMRegSys42;
    using Ralbevel.ApplicationUtils;
    using Ralbevel.ClassFactory2;
    using Ralbevel.Localization;

    /// <summary>
    /// Gets its COM creation helper from ComObject. Nothing here caches a COM reply, so each query
    /// method calls _regSys again and its answer follows the current license state and the current
    /// clock.
    /// </summary>
    public class RegSys4 : ComObject, IDisposable
    {
        private static RegSys4 _instance;

        /// <summary>
        /// The COM object behind every query; assigned once in the constructor and never reassigned
        /// or released in this class.
        /// </summary>
        private IEMRegSys3 _regSys;

        public RegSys4()
        {
            // Asks the base class helper for the IEMRegSys3 interface on the EMRegSysClass type;
            // there is no try here, so a creation failure leaves the constructor as the original
            // exception, not as RegSys4Exception.
            _regSys = CreateComObject<IEMRegSys3>(typeof(EMRegSysClass));
        }

        /// <summary>
        /// Same value as AppState; each read runs a fresh GetApplicationState call and can throw
        /// RegSys4Exception.
        /// </summary>
        public ApplicationState State { get { return AppState; } }

        /// <summary>
        /// The two-argument form goes through PreRegisterSerial with the email, the one-argument
        /// form below through RegisterSerial; both return the result text from the COM object.
        /// </summary>
        public string ActivateLicense(string sSerial, string sEmail) { return PreRegisterSerial(sSerial, sEmail); }

        public string ActivateLicense(string sSerial) { return RegisterSerial(sSerial); }

        #region Enums
        /// <summary>
        /// Statuses come in pairs: each active status is followed by its expired variant at the
        /// next value, from FREE_DEMO = 1 up to PREACTIVATED_EXPIRED = 20. GetApplicationState
        /// casts the decoded payload into this enum without a range check.
        /// </summary>
        public enum ApplicationState
        {
            /// <summary>
            /// status unregistered
            /// </summary>
            UNREGISTERED = 0,

            /// <summary>
            /// UNINIT and NONE share value 0 with UNREGISTERED, so the name ToString gives for 0 is
            /// not guaranteed to be UNREGISTERED; keep this in mind where the state is turned into
            /// text, as EvaluateCondition does.
            /// </summary>
            UNINIT = UNREGISTERED,

            NONE = UNREGISTERED,

            /// <summary>
            /// status free demo
            /// </summary>
            FREE_DEMO = 1,

            /// <summary>
            /// status free demo expired
            /// </summary>
            FREE_DEMO_EXPIRED = 2,

            /// <summary>
            /// status registered demo
            /// </summary>
            REGISTERED_DEMO = 3,

            /// <summary>
            /// status registered demo expired
            /// </summary>
            REGISTERED_DEMO_EXPIRED = 4,

            /// <summary>
            /// status free trial
            /// </summary>
            FREE_TRIAL = 5,

            /// <summary>
            /// status free trial expired
            /// </summary>
            FREE_TRIAL_EXPIRED = 6,

            /// <summary>
            /// status registered trial
            /// </summary>
            REGISTERED_TRIAL = 7,

            /// <summary>
            /// status registered trial expired
            /// </summary>
            REGISTERED_TRIAL_EXPIRED = 8,

            /// <summary>
            /// status full 
            /// </summary>
            FULL = 9,

            /// <summary>
            /// status full expired
            /// </summary>
            FULL_EXPIRED = 10,

            /// <summary>
            /// status beta
            /// </summary>
            BETA = 11,

            /// <summary>
            /// status beta expired
            /// </summary>
            BETA_EXPIRED = 12,

            /// <summary>
            /// status pure feature
            /// </summary>
            PURE_FEATURE = 13,

            /// <summary>
            /// status pure feature expired
            /// </summary>
            PURE_FEATURE_EXPIRED = 14,

            /// <summary>
            /// status subscription
            /// </summary>
            SUBSCRIPTION = 15,

            /// <summary>
            /// status subscription expired
            /// </summary>
            SUBSCRIPTION_EXPIRED = 16,

            /// <summary>
            /// status press
            /// </summary>
            PRESS = 17,

            /// <summary>
            /// status press expired
            /// </summary>
            PRESS_EXPIRED = 18,

            /// <summary>
            /// status preactivate
            /// </summary>
            PREACTIVATED = 19,

            /// <summary>
            /// status preactivate expired
            /// </summary>
            PREACTIVATED_EXPIRED = 20
        }

        /// <summary>
        /// Names the three notifier kinds; the request methods GetServiceNotifier,
        /// GetUpgradeNotifier and GetPluginNotifier each pick their COM request type directly
        /// rather than taking this enum.
        /// </summary>
        public enum NotifierType
        {
            /// <summary>
            /// type service notifier
            /// </summary>
            SERVICE = 0,

            /// <summary>
            /// type upgrade notifier
            /// </summary>
            UPGRADE = 1,

            /// <summary>
            /// type plugin notifier
            /// </summary>
            PLUGIN = 2,
        }
        #endregion

        public ApplicationState AppState
        {
            get
            {
                // No caching: every read goes to the COM object and applies the day-and-month
                // check described in GetApplicationState.
                return this.GetApplicationState();
            }
        }

        #region Functions
        /// <summary>
        /// Suppresses finalization of this instance
        /// </summary>
        public void Dispose()
        {
            // Only suppresses finalization; _regSys is neither released nor cleared here, so the
            // wrapper's methods still reach the COM object after Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Evaluates a condition after replacing license tokens with live values. Literal
        /// TRUE/FALSE and 1/0 conditions short-circuit; otherwise each token family is rewritten
        /// with Regex.Replace and a MatchEvaluator, and the resulting text goes to
        /// DataTable.Compute. A null sCondition throws NullReferenceException at the first Trim.
        /// The replacements run outside the try block, so a RegSys4Exception raised by a callback's
        /// COM query reaches the caller instead of turning into false.
        /// </summary>
        public bool EvaluateCondition(String sCondition)
        {
            // Stays false unless Compute returns a value whose text parses as a boolean.
            bool bResult = false;
            string sPattern = string.Empty;
            DataTable dtExpression;
            MatchEvaluator mMatch1;
            MatchEvaluator mMatch2;
            MatchEvaluator mMatch3;
            MatchEvaluator mMatch4;
            MatchEvaluator mMatch5;

            // The shortcuts compare the whole trimmed string, so a condition such as "&(TRUE) AND
            // 1" matches none of them and goes through full evaluation.
            if (sCondition.Trim().ToUpper() == "&(TRUE)")
                return true;
            else if (sCondition.Trim() == "1")
                return true;
            else if (sCondition.Trim().ToUpper() == "&(FALSE)")
                return false;
            else if (sCondition.Trim() == "0")
                return false;

            // Each family is rewritten only when its prefix occurs, so a condition without tokens
            // reaches Compute unchanged.
            if (sCondition.Contains("&(FUNCTION_BUILDVERSION_"))
            {
                sPattern = "(&[(]FUNCTION_BUILDVERSION_[0-9]{0,40}=[0-9]{0,3}[.][0-9]{0,3}[.][0-9]{0,3}.[0-9]{0,4}[)])";
                mMatch3 = new MatchEvaluator(this.ReplaceApplicationState);
                // Each matching token is replaced by the current application state's enum text,
                // with one COM state query per match.
                sCondition = Regex.Replace(sCondition, sPattern, mMatch3);
                // Runs after the replacement, so the ApplicationState names just inserted, and any
                // others already written in the condition, are in the text it receives together
                // with the enum type.
                sCondition = StringExtensionsClass.ReplaceEnumNamesWithValues(sCondition, typeof(ApplicationState));
            }

            if (sCondition.Contains("&(DATE_"))
            {
                // Name and value must be letters and digits only, as in &(DATE_X=Y); an underscore
                // or space after DATE_ stops the match and leaves the token in the text.
                sPattern = "(&[(]DATE_[a-zA-Z0-9]{0,40}=[a-zA-Z0-9]{0,40}[)])";
                mMatch2 = new MatchEvaluator(this.ReplaceSubscriptionActive);
                // Every matching DATE_ token becomes the True or False text of
                // IsSubscriptionActive, whatever name and value it carried.
                sCondition = Regex.Replace(sCondition, sPattern, mMatch2);
            }

            if (sCondition.Contains("&(FEATURE_RUNS_"))
            {
                // For &(FEATURE_RUNS_ABC_AVAILABLE(3)) the whole token is replaced with a run
                // count from GetFeatureRunsAvailable, so the expression can compare that number
                // with operators such as > or =.
                sPattern = "(&[(]FEATURE_RUNS_[a-zA-Z0-9]{0,40}_AVAILABLE[(][0-9]{0,3}[)][)])";
                mMatch5 = new MatchEvaluator(this.ReplaceFeatureRuns);
                sCondition = Regex.Replace(sCondition, sPattern, mMatch5);
            }

            if (sCondition.Contains("&(FEATURE_"))
            {
                // The plain FEATURE_ pattern needs "=" right after an unbroken run of letters and
                // digits, so it cannot match a FEATURE_RUNS_..._AVAILABLE(n) token: the underscore
                // after RUNS ends the run before any "=".
                sPattern = "(&[(]FEATURE_[a-zA-Z0-9]{0,40}=[a-zA-Z0-9]{0,40}[)])";
                mMatch1 = new MatchEvaluator(this.ReplaceFeatureAvailable);
                // Each match becomes True or False text from IsFeatureAvailable.
                sCondition = Regex.Replace(sCondition, sPattern, mMatch1);
            }

            if (sCondition.Contains("&(EXPERT_LICENSE_"))
            {
                // Regex matching here is case-sensitive, so only upper-case TRUE or FALSE after
                // "=" matches; a token with any other value stays in the text unchanged.
                sPattern = "(&[(]EXPERT_LICENSE_[a-zA-Z0-9]{0,40}=(TRUE|FALSE)[)])";
                mMatch4 = new MatchEvaluator(this.ReplaceNamedLicense);
                sCondition = Regex.Replace(sCondition, sPattern, mMatch4);
            }

            // A fresh table with no columns, used only for its expression evaluator; the empty
            // filter passed to Compute applies no row filter.
            dtExpression = new DataTable();

            try
            {
                // Compute parses the rewritten text as a DataTable expression, so the inserted
                // True/False text and numbers combine with operators such as AND, OR, NOT and
                // comparisons written in the condition.
                var oResult = dtExpression.Compute(sCondition, "");
                // A non-boolean result fails TryParse and leaves bResult false: a condition
                // rewritten to "5 > 3" yields boolean true, but one rewritten to "5" yields the
                // number 5, whose text "5" does not parse, so the method returns false.
                bool.TryParse(oResult.ToString(), out bResult);
            }
            catch (Exception e)
            {
                // Any error from Compute is traced at Error level with its message and reported as
                // false rather than thrown.
                AppHelper.Instance.Tracer.TraceEvent(TraceEventType.Error, 0, e.Message);
                bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Returns the COM update XML, or on any failure a localized no-data message with today's
        /// date text; the exception details are dropped.
        /// </summary>
        public string GetUpdateInfoXML()
        {
            try
            {
                return (string)_regSys.GetUpdateInfoXML();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            catch (Exception)
            {
            }
            // Two resources combine here: the date text is formatted with DateTime.Now first and
            // then inserted into the no-data message.
            return string.Format(Resources.RegSys4Resources.EM_NO_DATA_AT_THIS_TIME, string.Format(Resources.RegSys4Resources.TODAY_DATE_TEXT, DateTime.Now));
        }

        public string GetNewsXML()
        {
            string sCurrentLG = string.Empty;
            int iCurrentLGID = 0;

            // The news is requested in the current UI language, identified by its numeric LCID.
            iCurrentLGID = TranslationManager.Instance.CurrentLanguage.LCID;

            // The LCID is sent as its decimal digits in a string because the COM method takes the
            // language by ref as text.
            sCurrentLG = iCurrentLGID.ToString();

            try
            {
                string xmlNews = _regSys.GetNewsXML(ref sCurrentLG, 3);
                return xmlNews;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            catch (Exception)
            {
            }

            // Failures of either kind fall through to the same no-data message GetUpdateInfoXML
            // returns.
            return string.Format(Resources.RegSys4Resources.EM_NO_DATA_AT_THIS_TIME, string.Format(Resources.RegSys4Resources.TODAY_DATE_TEXT, DateTime.Now));
        }

        /// <summary>
        /// Unlike the two methods above, the error text also receives the exception message as a
        /// further format argument; it shows up only if the resource string has a placeholder for
        /// it, because string.Format ignores unused arguments.
        /// </summary>
        public string GetAvailableLicenseInfoXML()
        {
            try
            {
                string sResults = (string)_regSys.GetAvailableLicenseInfoXML();
                return sResults;
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                string sError = string.Format(Resources.RegSys4Resources.EM_NO_DATA_AT_THIS_TIME, string.Format(Resources.RegSys4Resources.TODAY_DATE_TEXT, DateTime.Now), exception.Message);
                return sError;
            }
            catch (Exception exception)
            {
                string sError = string.Format(Resources.RegSys4Resources.EM_NO_DATA_AT_THIS_TIME, string.Format(Resources.RegSys4Resources.TODAY_DATE_TEXT, DateTime.Now), exception.Message);
                return sError;
            }
        }

        /// <summary>
        /// Decodes the COM double with the day-and-month check most methods here share; the named
        /// license counts as available only when the payload digits are above 0.
        /// </summary>
        public bool IsNamedLicenseAvailable(string sLicenseName)
        {
            bool bResult = false;
            double dbValue = 0;

            try
            {
                dbValue = _regSys.IsNamedLicenseAvailable(ref sLicenseName);

                DateTime dtNow = DateTime.Now;
                // For a reply of 3000905 on day 5 of month 3: 3000905 % 100 = 5 matches the day,
                // 3000905 / 1000000 = 3.000905 truncates to 3 and matches the month, and (3000905
                // / 100) % 100 = 9.05 truncates to a payload of 9, so the result is true. If
                // either check fails the result stays false.
                if ((int)(dbValue % 100) == dtNow.Day && (int)(dbValue / 1000000) % 100 == dtNow.Month)
                {
                    bResult = (int)((dbValue / 100) % 100) > 0;
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                // Only the message text reaches GetRegSys4Error, so the original exception object
                // is not passed on to the caller.
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return bResult;
        }

        public string GetServiceNotifier()
        {
            try
            {
                // The notifier XML comes back exactly as the COM object gives it, with no
                // decoding; any failure becomes RegSys4Exception.
                string sXMLNotifier = (string)this._regSys.RequestService(EMRegSys42.ERequestType.RequestServiceNotifier);
                return sXMLNotifier;
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
        }

        public string GetUpgradeNotifier()
        {
            try
            {
                // Same shape as GetServiceNotifier, with the upgrade request type.
                string sXMLNotifier = (string)this._regSys.RequestService(EMRegSys42.ERequestType.RequestUpgradeNotifier);
                return sXMLNotifier;
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
        }

        public string GetPluginNotifier()
        {
            try
            {
                // Same shape as GetServiceNotifier, with the plugin request type.
                string sXMLNotifier = (string)this._regSys.RequestService(EMRegSys42.ERequestType.RequestPluginNotifier);
                return sXMLNotifier;
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
        }

        public string GetLicenseInfoXML()
        {
            string sLicenseInfoXML = string.Empty;
            try
            {
                // The license XML text is returned unchanged; any failure, in the COM call or in
                // the cast, is rethrown as RegSys4Exception.
                sLicenseInfoXML = (string)this._regSys.GetLicenseInfoXML();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            return sLicenseInfoXML;
        }

        public string GetBuildVersion()
        {
            string sBuildVersion = string.Empty;
            try
            {
                // The build version text is returned as the COM object gives it, without parsing.
                sBuildVersion = (string)this._regSys.GetBuildVersion();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            return sBuildVersion;
        }

        /// <summary>
        /// Returns the two payload digits of the COM double as an integer from 0 to 99, or 0 when
        /// the day or month digits do not match today, so 0 does not tell a failed check from a
        /// real 0.
        /// </summary>
        public int GetFeatureInfo(string sFeature)
        {
            int iResult = 0;
            double dbValue = 0;

            try
            {
                IEMRegSys3 oRegSys = this._regSys;
                string sValue = "";
                // sValue goes in empty and is not read after the call, so any text the COM object
                // writes into it is dropped.
                dbValue = oRegSys.GetFeatureInfo(ref sFeature, ref sValue);

                DateTime dtNow = DateTime.Now;
                if ((int)(dbValue % 100) == dtNow.Day && (int)(dbValue / 1000000) % 100 == dtNow.Month)
                {
                    iResult = (int)((dbValue / 100) % 100);
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return iResult;
        }

        public ApplicationState GetApplicationState()
        {
            DateTime dtNow;
            // UNREGISTERED is also the answer when the day or month check fails, not only when the
            // COM object reports that state.
            ApplicationState appState = ApplicationState.UNREGISTERED;

            double dbValue = 0;
            dtNow = DateTime.Now;

            try
            {
                dbValue = _regSys.GetApplicationState();

                if ((int)(dbValue % 100) == dtNow.Day && (int)(dbValue / 1000000) % 100 == dtNow.Month)
                {
                    // The payload is cast without a range check, so digits 21 to 99 give
                    // ApplicationState values with no named member; a payload of 9 becomes FULL,
                    // one of 0 becomes the shared value of UNREGISTERED, UNINIT and NONE.
                    int iVal = (int)((dbValue / 100) % 100);
                    appState = (ApplicationState)iVal;
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return appState;
        }

        public void RemoveLicenseFile()
        {
            try
            {
                // Every failure of the removal is swallowed, so callers get no signal whether the
                // license file was removed.
                this._regSys.RemoveLicenseFile();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
            }
            catch (Exception)
            {
            }
        }

        public string PreRegisterSerial(string sSerial, string sEmail)
        {
            string sResults = string.Empty;
            try
            {
                // The COM object writes its result text into sResults through the out parameter;
                // serial and email are passed by ref and any changes it makes to them are not
                // read.
                this._regSys.PreRegisterSerial(ref sSerial, ref sEmail, out sResults);
                // Queries the state once more right after registering and discards the value; a
                // failure of that query is still rethrown as RegSys4Exception, so the call can
                // throw after the registration step itself has succeeded.
                this.GetApplicationState();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            return sResults;
        }

        public string RegisterSerial(string sSerial)
        {
            string sResults = string.Empty;

            try
            {
                // Same flow as PreRegisterSerial without the email, including the follow-up state
                // query whose value is discarded.
                this._regSys.RegisterSerial(ref sSerial, out sResults);
                this.GetApplicationState();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            return sResults;
        }

        public bool RegisterFeatureUID(string sFeatureName, string sFeatureUID)
        {
            double iResult = 0;

            try
            {
                iResult = this._regSys.RegisterFeatureUID(ref sFeatureName, ref sFeatureUID);
                // The double is truncated, so any reply from 1.0 up to just below 2.0 counts as
                // success and everything else, including 0 and negative values, as failure. No
                // day-or-month check applies here.
                if ((int)iResult == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
        }

        public bool IsFeatureAvailable(string sFeature)
        {
            bool bResult = false;
            double dbValue = 0;

            try
            {
                dbValue = this._regSys.IsFeatureAvailable(ref sFeature);

                DateTime dtNow = DateTime.Now;
                // Same decoding as IsNamedLicenseAvailable: a nonzero payload in a reply that
                // carries today's day and month means the feature is available.
                if ((int)(dbValue % 100) == dtNow.Day && (int)(dbValue / 1000000) % 100 == dtNow.Month)
                {
                    bResult = (int)((dbValue / 100) % 100) > 0;
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return bResult;
        }

        public bool IsFeatureUIDRegistered(string sFeatureName, string sFeatureUID)
        {
            double iResult = 0;

            try
            {
                iResult = this._regSys.IsFeatureUIDRegistered(ref sFeatureName, ref sFeatureUID);
                // Same truncating test as RegisterFeatureUID: only a reply whose integer part is 1
                // returns true.
                if ((int)iResult == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
        }

        public int GetNamedFeaturesAvailable(string sFeatureName)
        {
            double iResult = 0;

            try
            {
                iResult = this._regSys.GetNamedFeaturesAvailable(ref sFeatureName);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            // Like the other raw counts below, the COM double is truncated to int with no
            // day-or-month check, so 2.9 becomes 2.
            return (int)iResult;
        }

        public string GetNamedFeatureValues(string sFeatureName, string sTagName)
        {
            string sResult = "";

            try
            {
                // The text for the given feature and tag is returned as the COM object gives it.
                sResult = this._regSys.GetNamedFeatureValues(ref sFeatureName, ref sTagName);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return sResult;
        }

        public int GetFeatureRunsUsed(string sFeatureName)
        {
            double iResult = 0;

            try
            {
                iResult = this._regSys.GetFeatureRunsUsed(ref sFeatureName);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            // Raw truncated count, decoded the same way as GetNamedFeaturesAvailable.
            return (int)iResult;
        }

        public int GetNamedFeaturesTotal(string sFeatureName)
        {
            double iResult = 0;

            try
            {
                iResult = this._regSys.GetNamedFeaturesTotal(ref sFeatureName);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            // Raw truncated count with no date check, like GetFeatureRunsUsed.
            return (int)iResult;
        }

        /// <summary>
        /// Uses a different layout from the rest of the class: the integer part holds today's day
        /// in its last two digits, the count in the hundreds digit and today's month from the
        /// thousands digit up, while the first four digits after the decimal point, less 456, must
        /// equal the current year.
        /// </summary>
        public int GetFeatureCountTotal(string feature)
        {
            DateTime now = DateTime.Now;
            double result = 0;

            try
            {
                result = this._regSys.GetFeatureCountTotal(ref feature);
                // For an integer part of 3705 on day 5 of month 3: 3705 % 100 = 5 matches the day,
                // 3705 / 1000 = 3.705 truncates to 3 and matches the month, and (3705 / 100) % 10
                // = 37 % 10 = 7 is the count. Day, month and year must all pass, or the method
                // returns 0.
                if ((int)result % 100 == now.Day && (int)(result / 1000) % 100 == now.Month && (int)(result % 1 * 10000) % 10000 - 456 == now.Year)
                {
                    // % 10 keeps a single digit, so a reply that passes the checks yields a count
                    // of at most 9.
                    int count = (int)(result / 100) % 10;
                    return count;
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return 0;
        }

        public int GetFeatureCountAvailable(string feature)
        {
            DateTime now = DateTime.Now;
            double result = 0;

            try
            {
                result = this._regSys.GetFeatureCountAvailable(ref feature);
                // Same layout and three checks as GetFeatureCountTotal, here returning the
                // available count.
                if ((int)result % 100 == now.Day && (int)(result / 1000) % 100 == now.Month && (int)(result % 1 * 10000) % 10000 - 456 == now.Year)
                {
                    int iVal = (int)(result / 100) % 10;
                    return iVal;
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return 0;
        }

        public int DecrementFeatureCount(string feature, int count)
        {
            DateTime now = DateTime.Now;
            double result = 0;

            try
            {
                // The decrement count is passed by value and the reply is decoded like
                // GetFeatureCountTotal; 0 comes back when any check fails, so 0 does not tell a
                // failed check from a count of zero.
                result = this._regSys.DecrementFeatureCount(ref feature, count);
                if ((int)result % 100 == now.Day && (int)(result / 1000) % 100 == now.Month && (int)(result % 1 * 10000) % 10000 - 456 == now.Year)
                {
                    int iVal = (int)(result / 100) % 10;
                    return iVal;
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return 0;
        }

        public int GetFeatureRunsAvailable(string feature)
        {
            try
            {
                double result = this._regSys.GetFeatureRunsAvailable(ref feature);
                // No date check: the raw double is truncated to int. EvaluateCondition inserts
                // this number for each FEATURE_RUNS_ token.
                return (int)result;
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
        }

        public int GetFeatureRunsTotal(string feature)
        {
            try
            {
                double result = this._regSys.GetFeatureRunsTotal(ref feature);
                // Raw truncated total, with no date check, like GetFeatureRunsAvailable.
                return (int)result;
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
        }

        public int DecrementFeatureRuns(string feature, int count)
        {
            try
            {
                // Unlike DecrementFeatureCount, the reply is not decoded; the truncated double is
                // returned as is.
                double result = this._regSys.DecrementFeatureRuns(ref feature, count);
                return (int)result;
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
        }

        public bool IsSubscriptionActive()
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int iVal = 1;

            try
            {
                // Only the COM call is inside the try; the decoding below runs after it and cannot
                // raise RegSys4Exception.
                result = this._regSys.IsSubscriptionActive();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            iVal = (int)(result / 100 % 100);

            // True needs today's day, today's month and a payload of exactly 1; a payload of 2
            // returns false just as a failed check does.
            if (iVal != 1)
            {
                return false;
            }

            return true;
        }

        public string GetSubscriptionId()
        {
            string sResult = "";

            try
            {
                // The subscription id text is returned as the COM object gives it.
                sResult = (string)this._regSys.GetSubscriptionId();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return sResult;
        }

        public string GetSubscriptionCurrency()
        {
            string sResult = "";

            try
            {
                // The currency text is returned as the COM object gives it.
                sResult = (string)this._regSys.GetSubscriptionCurrency();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return sResult;
        }

        public int GetRemainingSubscriptionDays()
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int count = 0;

            try
            {
                result = this._regSys.GetRemainingSubscriptionDays();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            // A failed day or month check returns 0, indistinguishable from zero days left.
            if ((int)(result % 100) != now.Day)
            {
                return 0;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return 0;
            }

            // Two payload digits only, so the remaining days range from 0 to 99.
            count = (int)(result / 100 % 100);
            return count;
        }

        public DateTime? GetSubscriptionStartDate()
        {
            string sResult = null;

            try
            {
                sResult = this._regSys.GetSubscriptionStartDate();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            // The COM text is parsed with DateTime.Parse under the current culture; null or
            // unparseable text yields an empty DateTime? instead of an exception, while COM
            // failures above still throw.
            if (sResult != null)
            {
                try
                {
                    return new DateTime?(DateTime.Parse(sResult));
                }
                catch
                {
                    return new DateTime?();
                }
            }

            return new DateTime?();
        }

        public DateTime? GetSubscriptionEndDate()
        {
            string result = null;

            try
            {
                result = this._regSys.GetSubscriptionEndDate();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            // Same parsing rules as GetSubscriptionStartDate: null or unparseable text gives an
            // empty result.
            if (result != null)
            {
                try
                {
                    return new DateTime?(DateTime.Parse(result));
                }
                catch
                {
                    return new DateTime?();
                }
            }

            return new DateTime?();
        }

        public int GetSubscriptionQuantityTotal()
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int count = 0;

            try
            {
                result = this._regSys.GetSubscriptionQuantityTotal();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            // Decoded like GetRemainingSubscriptionDays: a payload from 0 to 99, or 0 on a failed
            // day or month check.
            if ((int)(result % 100) != now.Day)
            {
                return 0;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return 0;
            }

            count = (int)(result / 100 % 100);
            return count;
        }

        public int GetSubscriptionQuantityAvailable()
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int count = 0;

            try
            {
                result = this._regSys.GetSubscriptionQuantityAvailable();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            // Same decoding as GetSubscriptionQuantityTotal, here for the available quantity.
            if ((int)(result % 100) != now.Day)
            {
                return 0;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return 0;
            }

            count = (int)((result / 100) % 100);
            return count;
        }

        public DateTime? GetSubscriptionQuantityEndDate(string number)
        {
            string result = null;

            try
            {
                // The quantity number goes to the COM object by ref as text; the returned date
                // text is parsed as in GetSubscriptionStartDate.
                result = this._regSys.GetSubscriptionQuantityEndDate(ref number);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if (result != null)
            {
                try
                {
                    return new DateTime?(DateTime.Parse(result));
                }
                catch
                {
                    return new DateTime?();
                }
            }

            return new DateTime?();
        }

        public bool IsSubscriptionQuantityRemovable(string number)
        {
            DateTime now = DateTime.Now;
            double result = 0;
            // The initial 1 is only read after being reassigned from the payload; a failed day or
            // month check returns false before that.
            int value = 1;

            try
            {
                result = this._regSys.IsSubscriptionQuantityRemovable(ref number);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            // Only a payload of exactly 1 in a reply carrying today's day and month gives true;
            // the next three methods use the same test.
            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public bool IsSubscriptionQuantityExisting(string number)
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int value = 0;

            try
            {
                // Same day, month and payload-of-1 test as IsSubscriptionQuantityRemovable.
                result = this._regSys.IsSubscriptionQuantityExisting(ref number);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public bool IsSubscriptionQuantityRemoved(string number)
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int value = 1;

            try
            {
                // Same day, month and payload-of-1 test as IsSubscriptionQuantityRemovable.
                result = this._regSys.IsSubscriptionQuantityRemoved(ref number);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public bool ReactivateSubscriptionQuantity(string number)
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int value = 0;

            try
            {
                // Same test as IsSubscriptionQuantityRemovable; false also covers a reply whose
                // day or month does not match today.
                result = this._regSys.ReactivateSubscriptionQuantity(ref number);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public string GetSubscriptionQuantityNumbers()
        {
            string sResult = "";

            try
            {
                // The list of quantity numbers comes back as one text value from the COM object,
                // without splitting or parsing.
                sResult = (string)this._regSys.GetSubscriptionQuantityNumbers();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return sResult;
        }

        public string GetSubscriptionQuantityFeatures()
        {
            string sResult = "";
            try
            {
                // The features text is returned as the COM object gives it.
                sResult = (string)this._regSys.GetSubscriptionQuantityFeatures();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            return sResult;
        }

        public string GetSubscriptionQuantityPrice(int count)
        {
            string sResult = "";
            try
            {
                // The int is copied into a local double because the COM method takes it by ref as
                // a double; anything written back into it is ignored.
                double dCount = count;
                sResult = this._regSys.GetSubscriptionQuantityPrice(ref dCount);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            return sResult;
        }

        public bool AddSubscriptionQuantity(int count)
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int value = 0;

            try
            {
                // Same by-ref double copy as GetSubscriptionQuantityPrice. Success here, as in the
                // quantity changes below, means the reply carries today's day and month and a
                // payload of exactly 1.
                double dCount = count;
                result = this._regSys.AddSubscriptionQuantity(ref dCount);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public bool DecrementSubscriptionQuantity(int count)
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int value = 0;

            try
            {
                // Same by-ref double copy and payload-of-1 success test as
                // AddSubscriptionQuantity.
                double dCount = count;
                result = this._regSys.DecrementSubscriptionQuantity(ref dCount);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public bool RegisterSubscriptionQuantity(string number, string name)
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int value = 0;

            try
            {
                // Number and name are passed by ref as text; success uses the payload-of-1 test.
                result = this._regSys.RegisterSubscriptionQuantity(ref number, ref name);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public bool RemoveSusbscriptionQuantity(string number)
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int value = 0;

            try
            {
                // Removes one quantity by number; success uses the payload-of-1 test.
                result = this._regSys.RemoveSusbscriptionQuantity(ref number);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public bool RemoveSusbscriptionQuantities(string[] names)
        {
            DateTime now;
            double result = 0;
            int value = 0;

            // A null or empty array returns false before any COM call or clock read.
            if (names == null)
            {
                return false;
            }

            if (names.Length == 0)
            {
                return false;
            }

            // The clock is read only after the argument checks, right before the COM call whose
            // reply it is compared with.
            now = DateTime.Now;

            try
            {
                result = this._regSys.RemoveSusbscriptionQuantities(names);
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public bool CancelSusbscription()
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int value = 0;

            try
            {
                // Success uses the payload-of-1 test; a reply with another day or month returns
                // false, not an error.
                result = this._regSys.CancelSubscription();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public bool ActivateSusbscription()
        {
            DateTime now = DateTime.Now;
            double result = 0;
            int value = 0;

            try
            {
                // Same payload-of-1 success test as CancelSusbscription.
                result = this._regSys.ActivateSubscription();
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            if ((int)(result % 100) != now.Day)
            {
                return false;
            }

            if ((int)(result / 1000000) % 100 != now.Month)
            {
                return false;
            }

            value = (int)(result / 100 % 100);

            if (value == 1)
            {
                return true;
            }

            return false;
        }

        public DateTime? GetLicenseStartDate()
        {
            DateTime now = DateTime.Now;
            double sResult;

            try
            {
                // Decodes a date from one double: from the right, two digits of today's day, two
                // of the month, two of the day of month, two of today's month and two of the year
                // after 2000.
                sResult = (double)this._regSys.GetLicenseStartDate();
                if ((int)(sResult % 100) == now.Day)
                {
                    if ((int)(sResult / 1000000 % 100) == now.Month)
                    {
                        int iDay = (int)(sResult / 10000 % 100);
                        int iMonth = (int)(sResult / 100 % 100);
                        // Only two year digits are read, so the decoded year runs from 2000 to
                        // 2099.
                        int iYear = 2000 + (int)(sResult / 100000000 % 100);

                        // Month 14 cannot form a valid DateTime, so this exact combination returns
                        // an empty result before the constructor would throw; any other
                        // out-of-range day or month reaches the constructor, whose exception is
                        // rethrown as RegSys4Exception.
                        if (iYear == 2001 && iMonth == 14 && iDay == 66)
                        {
                            return new DateTime?();
                        }

                        return new DateTime?(new DateTime(iYear, iMonth, iDay));
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            // A failed day or month check also ends here with an empty result.
            return new DateTime?();
        }

        public DateTime? GetLicenseEndDate()
        {
            DateTime now = DateTime.Now;
            double sResult;

            try
            {
                // Same digit layout, sentinel check and failure handling as GetLicenseStartDate.
                sResult = (double)this._regSys.GetLicenseEndDate();
                if ((int)(sResult % 100) == now.Day)
                {
                    if ((int)(sResult / 1000000 % 100) == now.Month)
                    {
                        int iDay = (int)(sResult / 10000 % 100);
                        int iMonth = (int)(sResult / 100 % 100);
                        int iYear = 2000 + (int)(sResult / 100000000 % 100);

                        if (iYear == 2001 && iMonth == 14 && iDay == 66)
                        {
                            return new DateTime?();
                        }

                        return new DateTime?(new DateTime(iYear, iMonth, iDay));
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return new DateTime?();
        }

        public int? GetRemainingRuntimeDays()
        {
            int iResult = 0;
            DateTime now = DateTime.Now;
            double sResult;

            try
            {
                sResult = (double)this._regSys.GetRemainingRuntimeDays();
                if ((int)(sResult % 100) == now.Day)
                {
                    if ((int)(sResult / 1000000) % 100 == now.Month)
                    {
                        // The payload digits give the days, 0 to 99; iResult stays 0 when the day
                        // or month check fails.
                        iResult = (int)((sResult / 100) % 100);
                    }
                }

                // This size test runs after the decoding and overrides it: any raw reply above
                // this bound returns null whatever the day and month digits say.
                if (sResult > (double)3000000000000)
                {
                    return null;
                }
            }
            catch (System.Runtime.InteropServices.COMException exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }
            catch (Exception exc)
            {
                throw RegSys4Exception.GetRegSys4Error(exc.Message);
            }

            return new int?(iResult);
        }

        /// <summary>
        /// MatchEvaluator for FUNCTION_BUILDVERSION_ tokens: ignores the match and returns the
        /// current state's enum text, which is digits when the value has no named member.
        /// </summary>
        private string ReplaceApplicationState(Match c)
        {
            return this.GetApplicationState().ToString();
        }

        /// <summary>
        /// Ignores the match and returns the True or False text of IsSubscriptionActive.
        /// </summary>
        private string ReplaceSubscriptionActive(Match c)
        {
            return this.IsSubscriptionActive().ToString();
        }

        private string ReplaceFeatureRuns(Match c)
        {
            // A count of 2 means the whole match plus the pattern's one capture group; with any
            // other count the token becomes 0 in the expression.
            if (c.Groups.Count != 2)
            {
                return "0";
            }

            string sFeature = c.Groups[1].Value;
            // A RegSys4Exception from this COM query is not caught here or in EvaluateCondition,
            // so it reaches the caller of EvaluateCondition.
            int iRuns = this.GetFeatureRunsAvailable(sFeature.ToString());
            return iRuns.ToString();
        }

        private string ReplaceFeatureAvailable(Match c)
        {
            // With any group count other than 2 the token becomes FALSE; otherwise the text of
            // group 1 goes to IsFeatureAvailable and its answer becomes True or False text.
            if (c.Groups.Count != 2)
            {
                return "FALSE";
            }

            string sFeature = c.Groups[1].Value;
            bool bResult = this.IsFeatureAvailable(sFeature.ToString());
            return bResult.ToString();
        }

        private string ReplaceNamedLicense(Match c)
        {
            // Same shape as ReplaceFeatureAvailable, backed by IsNamedLicenseAvailable, whose COM
            // failures also propagate out of EvaluateCondition.
            if (c.Groups.Count != 2)
            {
                return "FALSE";
            }

            string sLicense = c.Groups[1].Value;
            bool bLicense = this.IsNamedLicenseAvailable(sLicense.ToString());
            return bLicense.ToString();
        }

        #endregion
    }
}
