using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml;
using FreeTunes4;
using FreeTunes4.Properties;
using Xunit;

/// <summary>
/// The start and the settings, output format and rename jobs: what they read from the program's
/// assembly facts, its settings and its shipped data. The windows themselves are WPF and are not
/// built here.
/// </summary>
public class StartTests
{
    static readonly string OutputFolder = AppDomain.CurrentDomain.BaseDirectory;

    static string SourceFile(string relative, [CallerFilePath] string self = null)
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(self), "..", "..", relative));
    }

    [Fact]
    public void SettingsDefaults_AreValuesTheirReadersAccept()
    {
        var settings = new Settings();

        // MainWindow looks the colour up as a resource key before the window is built.
        var app = new XmlDocument();
        app.Load(SourceFile("FreeTunes4/src/FreeTunes4/App.xaml"));
        var brushes = app.GetElementsByTagName("SolidColorBrush").Cast<XmlElement>()
            .Select(b => b.GetAttribute("Key", "http://schemas.microsoft.com/winfx/2006/xaml")).ToList();
        Assert.Contains(settings.GuiMainColor, brushes);
        foreach (string written in new[] { "Blue", "Red", "Orange", "Yellow" })
            Assert.Contains(written, brushes);

        // wndCoverSearch splits the size at 'x' into two numbers.
        string[] size = settings.CoverSize.Split('x');
        Assert.Equal(2, size.Length);
        Assert.Equal(int.Parse(size[0]), int.Parse(size[1]));

        // The start hands the CDDB server's address to Freedb2 as a site.
        Assert.Equal("127.0.0.1", new Freedb2.Site(settings.CddbServer).Host);

        // The output format panel counts its profile buttons from 1; 0 selects none.
        int profiles = Directory.GetFiles(Path.Combine(OutputFolder, "Profiles", "Audio"), "*.xml").Length;
        Assert.InRange(settings.CurrentAudioProfileIndex, 1, profiles);
    }

    [Fact]
    public void PatternFillIns_FitTheStoredFormat()
    {
        // wndRename joins the chosen tags with "|" and shows a label for a tag starting with "{".
        foreach (FieldInfo tag in typeof(CustomTags).GetFields())
            Assert.Matches(@"^\{[A-Za-z]+\}$", (string)tag.GetValue(null));
    }

    public static IEnumerable<object[]> ShippedProfiles()
    {
        return Directory.GetFiles(Path.Combine(OutputFolder, "Profiles", "Audio"), "*.xml")
            .Select(file => new object[] { Path.GetFileName(file) });
    }

    [Theory]
    [MemberData(nameof(ShippedProfiles))]
    public void ShippedProfile_ReadsAsBothPanelsReadIt(string file)
    {
        var profile = new XmlDocument();
        profile.Load(Path.Combine(OutputFolder, "Profiles", "Audio", file));
        XmlNode root = profile.DocumentElement;

        // ucOutputFormat: the button text, and the channel value it writes back in place.
        Assert.NotEmpty(root.SelectSingleNode("/FreeTunesPro4AudioProfile/Name/text()").Value);
        Assert.Contains(root.SelectSingleNode("/FreeTunesPro4AudioProfile/Channels/Value/text()").Value, new[] { "0", "1" });
        // ucConvert: the profile's name and the extension of the files it writes.
        Assert.NotEmpty(root.SelectSingleNode("profile_name").InnerText);
        Assert.Matches(@"^\.[a-z0-9]+$", root.SelectSingleNode("Extension").InnerText);

        // Rate lists: ascending digit runs, Value a position in them (a text node).
        foreach (string list in new[] { "BitRate", "SampleRate" })
        {
            XmlNode rates = root.SelectSingleNode("/FreeTunesPro4AudioProfile/" + list + "/Rates/text()");
            if (rates == null && list == "BitRate")
                continue; // a fixed 1411 kbit/s (uncompressed or lossless)
            int[] values = Regex.Matches(rates.Value, "[0-9]+").Cast<Match>().Select(m => int.Parse(m.Value)).ToArray();
            Assert.Equal(values.OrderBy(v => v), values);
            int index = int.Parse(root.SelectSingleNode("/FreeTunesPro4AudioProfile/" + list + "/Value/text()").Value);
            Assert.InRange(index, 0, values.Length - 1);
        }
    }

    [Fact]
    public void HelpFile_LiesWhereCallHelpLooks()
    {
        // MainWindow calls CallHelp(null, "Overview"): <exe folder>\Overview\FreeTunes4.<culture>.pdf.
        string help = Path.Combine(OutputFolder, "Overview", "FreeTunes4.en-US.pdf");
        Assert.StartsWith("%PDF-", File.ReadAllText(help));
    }
}
