using System.Reflection;
using EMRegSys42;
using Ralbevel.ApplicationAssembly;
using Ralbevel.Registration.RegSys4;
using Xunit;

/// <summary>
/// What the dialogs (WPF, not run here) rest on outside WPF.
/// </summary>
public class DialogsTests
{
    public DialogsTests()
    {
        RalbevelTestHost.Ensure();
    }

    /// <summary>The refusing licence server, but with the available licences the test sets.</summary>
    class OfferingServer : EMRegSysClass, IEMRegSys3
    {
        public string Licenses;
        object IEMRegSys3.GetAvailableLicenseInfoXML() { return Licenses; }
    }

    // The registration dialog (version 4 model) shows its add-ons button only when this list has entries.
    [Theory]
    [InlineData("<Licenses><License>Add-on A</License><License> Add-on B </License></Licenses>", new[] { "Add-on A", "Add-on B" })]
    [InlineData("<Licenses />", new string[0])]
    [InlineData("No data at this time", new string[0])]
    public void RegistrationView_ListsTheLicensesTheServerOffers(string answer, string[] expected)
    {
        using (var regSys4 = new RegSys4())
        {
            typeof(RegSys4).GetField("_regSys", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(regSys4, new OfferingServer { Licenses = answer });
            var view = new RegistrationDlgView();
            view.Licenses.Add("left over");
            view.Load(regSys4);
            Assert.Equal(expected, view.Licenses);
        }
    }
}
