// Stand-in for the obfuscator's runtime, which cannot be had here: its string tables and its
// start-up hooks. A string table answers an opaque token made from the id ("#4586"), the same
// token for the same id; it never guesses the hidden text. The hooks do nothing.
using System.Globalization;

internal static class HiddenString
{
    internal static string Token(int id)
    {
        return "#" + id.ToString(CultureInfo.InvariantCulture);
    }
}

public static class StringTable
{
    public static string Get(int id) { return HiddenString.Token(id); }
}

public static class EncryptedStrings
{
    public static string Get(int id) { return HiddenString.Token(id); }
}

public static class EncodedStrings
{
    public static string Get(int id) { return HiddenString.Token(id); }
}

public sealed class RuntimeSupport
{
    public static readonly RuntimeSupport Current = new RuntimeSupport();

    public void EnsureInitialized() { }
}

namespace Protection
{
    public static class StringTable
    {
        public static string Get(int id) { return HiddenString.Token(id); }
    }
}

namespace VelbeLio
{
    public static class Strings
    {
        public static string AEHFPKOMDOELCJJKFJCDPBLMPIFDPLMEIOHL(int id) { return HiddenString.Token(id); }
    }
}

namespace HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC
{
    public static class KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP
    {
        public static string HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(int id) { return HiddenString.Token(id); }
    }
}

// FreeTunes4.cs calls this hook in the program's own namespace.
namespace FreeTunes4.ProtectionRuntime
{
    public static class Loader
    {
        public static void Initialize() { }
    }
}

namespace ACPPCMENJGPGCDHJKLNHLBELJIOBPHFGJPHM
{
    public static class ACOEDEPHFDOLCKBOMDBFLJMOHMAOLMDCGIFD
    {
        public static void KEPEDMECJFJCLAHLMKFGOOMAGNFCAMFOMFCI() { }

        public static void CFIGAIEBINAHOFFHLFLEAEINOJNCBKBDHCIG() { }
    }
}
