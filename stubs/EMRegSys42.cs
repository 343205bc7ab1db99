// Stand-in for EMRegSys42, the maker's version-4 licence and registration server (COM,
// interface IEMRegSys3) used by Ralbevel's RegSys4. It always refuses: every answer is stamped
// with today's date in the number formats RegSys4 decodes and says "free demo expired", no
// licence, no feature, no subscription, no runtime days; serials are answered "ERROR", and
// update, news, licence and notifier requests return nothing.
using System;

namespace EMRegSys42
{
    public enum ERequestType
    {
        RequestServiceNotifier = 0,
        RequestUpgradeNotifier = 1,
        RequestPluginNotifier = 2
    }

    public interface IEMRegSys3
    {
        double GetApplicationState();
        object GetUpdateInfoXML();
        string GetNewsXML(ref string languageId, int count);
        object GetAvailableLicenseInfoXML();
        object GetLicenseInfoXML();
        object GetBuildVersion();
        object RequestService(ERequestType requestType);
        void RemoveLicenseFile();
        void PreRegisterSerial(ref string serial, ref string email, out string result);
        void RegisterSerial(ref string serial, out string result);

        double IsNamedLicenseAvailable(ref string licenseName);
        double GetFeatureInfo(ref string feature, ref string value);
        double IsFeatureAvailable(ref string feature);
        double RegisterFeatureUID(ref string feature, ref string featureUID);
        double IsFeatureUIDRegistered(ref string feature, ref string featureUID);
        double GetNamedFeaturesAvailable(ref string feature);
        string GetNamedFeatureValues(ref string feature, ref string tagName);
        double GetFeatureRunsUsed(ref string feature);
        double GetNamedFeaturesTotal(ref string feature);
        double GetFeatureCountTotal(ref string feature);
        double GetFeatureCountAvailable(ref string feature);
        double DecrementFeatureCount(ref string feature, int count);
        double GetFeatureRunsAvailable(ref string feature);
        double GetFeatureRunsTotal(ref string feature);
        double DecrementFeatureRuns(ref string feature, int count);

        double IsSubscriptionActive();
        object GetSubscriptionId();
        object GetSubscriptionCurrency();
        double GetRemainingSubscriptionDays();
        string GetSubscriptionStartDate();
        string GetSubscriptionEndDate();
        double GetSubscriptionQuantityTotal();
        double GetSubscriptionQuantityAvailable();
        string GetSubscriptionQuantityEndDate(ref string number);
        double IsSubscriptionQuantityRemovable(ref string number);
        double IsSubscriptionQuantityExisting(ref string number);
        double IsSubscriptionQuantityRemoved(ref string number);
        double ReactivateSubscriptionQuantity(ref string number);
        object GetSubscriptionQuantityNumbers();
        object GetSubscriptionQuantityFeatures();
        string GetSubscriptionQuantityPrice(ref double count);
        double AddSubscriptionQuantity(ref double count);
        double DecrementSubscriptionQuantity(ref double count);
        double RegisterSubscriptionQuantity(ref string number, ref string name);
        double RemoveSusbscriptionQuantity(ref string number);
        double RemoveSusbscriptionQuantities(string[] numbers);
        double CancelSubscription();
        double ActivateSubscription();

        object GetLicenseStartDate();
        object GetLicenseEndDate();
        object GetRemainingRuntimeDays();
    }

    /// <summary>
    /// The creatable server class.
    /// </summary>
    public class EMRegSysClass : IEMRegSys3
    {
        const int FreeDemoExpired = 2;

        /// <summary>
        /// Shared answer: month * 1000000 + value * 100 + day. Value 0 = no, none, refused.
        /// </summary>
        static double Stamped(int value)
        {
            DateTime now = DateTime.Now;
            return now.Month * 1000000 + value * 100 + now.Day;
        }

        /// <summary>
        /// Count answer: month * 1000 + count * 100 + day, the year + 456 in the fraction.
        /// </summary>
        static double StampedCount(int count)
        {
            DateTime now = DateTime.Now;
            return now.Month * 1000 + count * 100 + now.Day + (now.Year + 456 + 0.5) / 10000;
        }

        /// <summary>
        /// Licence date answer for "no date": year 01, month 14, day 66, stamped with today.
        /// </summary>
        static double NoDate()
        {
            DateTime now = DateTime.Now;
            return 1 * 100000000.0 + now.Month * 1000000.0 + 66 * 10000.0 + 14 * 100.0 + now.Day;
        }

        public double GetApplicationState() { return Stamped(FreeDemoExpired); }

        public object GetUpdateInfoXML() { return "<Update />"; }
        public string GetNewsXML(ref string languageId, int count) { return "<News>NoNews</News>"; }
        public object GetAvailableLicenseInfoXML() { return "<Licenses />"; }
        public object GetLicenseInfoXML() { return "<Licenses />"; }
        public object GetBuildVersion() { return ""; }
        public object RequestService(ERequestType requestType) { return ""; }
        public void RemoveLicenseFile() { }
        public void PreRegisterSerial(ref string serial, ref string email, out string result) { result = "ERROR"; }
        public void RegisterSerial(ref string serial, out string result) { result = "ERROR"; }

        public double IsNamedLicenseAvailable(ref string licenseName) { return Stamped(0); }
        public double GetFeatureInfo(ref string feature, ref string value) { return Stamped(0); }
        public double IsFeatureAvailable(ref string feature) { return Stamped(0); }
        public double RegisterFeatureUID(ref string feature, ref string featureUID) { return 0; }
        public double IsFeatureUIDRegistered(ref string feature, ref string featureUID) { return 0; }
        public double GetNamedFeaturesAvailable(ref string feature) { return 0; }
        public string GetNamedFeatureValues(ref string feature, ref string tagName) { return ""; }
        public double GetFeatureRunsUsed(ref string feature) { return 0; }
        public double GetNamedFeaturesTotal(ref string feature) { return 0; }
        public double GetFeatureCountTotal(ref string feature) { return StampedCount(0); }
        public double GetFeatureCountAvailable(ref string feature) { return StampedCount(0); }
        public double DecrementFeatureCount(ref string feature, int count) { return StampedCount(0); }
        public double GetFeatureRunsAvailable(ref string feature) { return 0; }
        public double GetFeatureRunsTotal(ref string feature) { return 0; }
        public double DecrementFeatureRuns(ref string feature, int count) { return 0; }

        public double IsSubscriptionActive() { return Stamped(0); }
        public object GetSubscriptionId() { return ""; }
        public object GetSubscriptionCurrency() { return ""; }
        public double GetRemainingSubscriptionDays() { return Stamped(0); }
        public string GetSubscriptionStartDate() { return null; }
        public string GetSubscriptionEndDate() { return null; }
        public double GetSubscriptionQuantityTotal() { return Stamped(0); }
        public double GetSubscriptionQuantityAvailable() { return Stamped(0); }
        public string GetSubscriptionQuantityEndDate(ref string number) { return null; }
        public double IsSubscriptionQuantityRemovable(ref string number) { return Stamped(0); }
        public double IsSubscriptionQuantityExisting(ref string number) { return Stamped(0); }
        public double IsSubscriptionQuantityRemoved(ref string number) { return Stamped(0); }
        public double ReactivateSubscriptionQuantity(ref string number) { return Stamped(0); }
        public object GetSubscriptionQuantityNumbers() { return ""; }
        public object GetSubscriptionQuantityFeatures() { return ""; }
        public string GetSubscriptionQuantityPrice(ref double count) { return ""; }
        public double AddSubscriptionQuantity(ref double count) { return Stamped(0); }
        public double DecrementSubscriptionQuantity(ref double count) { return Stamped(0); }
        public double RegisterSubscriptionQuantity(ref string number, ref string name) { return Stamped(0); }
        public double RemoveSusbscriptionQuantity(ref string number) { return Stamped(0); }
        public double RemoveSusbscriptionQuantities(string[] numbers) { return Stamped(0); }
        public double CancelSubscription() { return Stamped(0); }
        public double ActivateSubscription() { return Stamped(0); }

        public object GetLicenseStartDate() { return NoDate(); }
        public object GetLicenseEndDate() { return NoDate(); }
        public object GetRemainingRuntimeDays() { return Stamped(0); }
    }
}
