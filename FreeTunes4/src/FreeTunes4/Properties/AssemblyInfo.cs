using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using Ralbevel.ApplicationUtils;

// Title, company and description are read by the main window (title bar, product id) and by
// AppHelper, which builds the program's data folder and registry key from company and title.
[assembly: AssemblyTitle("FreeTunes4")]
[assembly: AssemblyDescription("FREETUNES4")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Ralbevel")]
[assembly: AssemblyProduct("FreeTunes4")]
[assembly: AssemblyCopyright("Copyright © Ralbevel")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// The licence-server model: the older serial model, which the main window's RegSys gate uses.
[assembly: AssemblyEMRegSysVersion(EMREGSYSMODEL.EMRegSysModelSerial)]

// The language TranslationManager picks when the user has chosen none.
[assembly: NeutralResourcesLanguage("en-US")]

[assembly: ComVisible(false)]

[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]
