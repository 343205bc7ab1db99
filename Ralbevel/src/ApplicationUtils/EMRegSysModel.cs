using System;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Which licence-server interface the program uses: RegSys (older models) or RegSys4.
    /// </summary>
    public enum EMREGSYSMODEL
    {
        EMRegSysModelSerial = 0,
        EMRegSysModelSerialWithDuration = 1,
        EMRegSysModelVersion4 = 2
    }

    /// <summary>
    /// How AppHelper lays out the program's registry key and data folder.
    /// </summary>
    public enum USE_FEATURES
    {
        USE_DEFAULT_SETTINGS = 0,
        USE_PRODUCTID_FOR_SETTINGS = 1,
        USE_PRODUCTCODE_FOR_SETTINGS = 2
    }

    /// <summary>
    /// Names, on the entry assembly, the licence-server model the program uses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyEMRegSysVersionAttribute : Attribute
    {
        public AssemblyEMRegSysVersionAttribute(EMREGSYSMODEL emRegSysVersion)
        {
            EMRegSysVersion = emRegSysVersion;
        }

        public EMREGSYSMODEL EMRegSysVersion { get; private set; }
    }

    /// <summary>
    /// Names, on the entry assembly, the settings layouts AppHelper applies in turn.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyUseFeaturesAttribute : Attribute
    {
        public AssemblyUseFeaturesAttribute(params USE_FEATURES[] useFeatures)
        {
            UseFeatures = useFeatures;
        }

        public USE_FEATURES[] UseFeatures { get; private set; }
    }
}
