namespace Freedb2;

public partial class DataReadEventArgs
{
	// Start-up hook of the obfuscator's runtime; it does nothing here.
	static partial void InitializeInstance(DataReadEventArgs instance);
}

public partial class ReadProgressEventArgs
{
	// Start-up hook of the obfuscator's runtime; it does nothing here.
	static partial void InitializeInstance(ReadProgressEventArgs instance);
}
