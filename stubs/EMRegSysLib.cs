// Stand-in for EMRegSysLib, the maker's licence and registration server (COM, interface
// IEMRegSys7) used by Ralbevel's RegSys. It always refuses: every answer is stamped with today's
// date in the number formats RegSys decodes and says "not registered, no demo days left";
// a serial is refused, and update, news and notifier requests return nothing.
using System;

namespace EMRegSysLib
{
    public enum ERequestType
    {
        REQ_SERVICE = 0,
        REQ_UPGRADE = 1,
        REQ_PLUGIN = 2
    }

    public interface IEMRegSys7
    {
        double GetProductStateEx(ref string productId, int demoFreeDays, int demoRegDays);
        double GetRemainingUpdateDays(ref string productId);
        int GetMaxDemoDays(ref string productId, int demoFreeDays);
        int GetProductRemainigDemoDays(ref string productId, int demoFreeDays, int demoRegDays);
        double RegisterProduct(ref string serial, ref string productId);
        string GetUpdateURL(ref string productId);
        string RequestService(ref string productId, ERequestType requestType);
        double GetFeatureFlags(ref string productId);
        string GetUpdateInfoXML(ref string productName, ref string productVersion);
        string GetNewsXML(ref string productId, ref string languageId, int count);
    }

    /// <summary>
    /// The creatable server class.
    /// </summary>
    public class EMRegSysClass : IEMRegSys7
    {
        /// <summary>
        /// State or key answer: month * 1000 + code * 100 + day, the year + 456 in the fraction.
        /// Code 0 = no demo days, not registered; as a key answer, an invalid key.
        /// </summary>
        static double StampedCode(int code)
        {
            DateTime now = DateTime.Now;
            return now.Month * 1000 + code * 100 + now.Day + (now.Year + 456 + 0.5) / 10000;
        }

        public double GetProductStateEx(ref string productId, int demoFreeDays, int demoRegDays)
        {
            return StampedCode(0);
        }

        /// <summary>
        /// (month * day) * 1000 + days: no update days.
        /// </summary>
        public double GetRemainingUpdateDays(ref string productId)
        {
            DateTime now = DateTime.Now;
            return (now.Month * now.Day) * 1000 + 0;
        }

        public int GetMaxDemoDays(ref string productId, int demoFreeDays)
        {
            return demoFreeDays;
        }

        public int GetProductRemainigDemoDays(ref string productId, int demoFreeDays, int demoRegDays)
        {
            return 0;
        }

        public double RegisterProduct(ref string serial, ref string productId)
        {
            return StampedCode(0);
        }

        public string GetUpdateURL(ref string productId)
        {
            return "";
        }

        public string RequestService(ref string productId, ERequestType requestType)
        {
            return "";
        }

        public double GetFeatureFlags(ref string productId)
        {
            return 0;
        }

        public string GetUpdateInfoXML(ref string productName, ref string productVersion)
        {
            return "<Update />";
        }

        public string GetNewsXML(ref string productId, ref string languageId, int count)
        {
            return "<News>NoNews</News>";
        }
    }
}
