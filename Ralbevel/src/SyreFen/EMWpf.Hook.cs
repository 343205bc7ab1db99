namespace SyreFen
{
    partial class EMWpf
    {
        /// <summary>
        /// The obfuscator's per-instance start-up hook; does nothing here.
        /// </summary>
        static void AENHFKOMDOELCJJKFJCDPBLMPIFDPLMEIOHL(object o)
        {
        }
    }
}
