// Stand-in for the obfuscator's start-up hook as FreeTunes4.cs calls it, in the program's own
// namespace (global::FreeTunes4.ProtectionRuntime.Loader.Initialize()); see stubs/ObfuscatorRuntime.cs
// for the other hooks and string tables. The hook does nothing.
namespace FreeTunes4.ProtectionRuntime
{
    internal static class Loader
    {
        internal static void Initialize() { }
    }
}
