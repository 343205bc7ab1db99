/*
 * Tests the Freedb2 client code against a CDDB server from Stubs that serves xmcd files and cover
 * pictures from the test output's data/cddb folder. CddbStandIn is an xUnit class fixture, so one
 * server runs for all tests in the class and is disposed after them. Each test takes a fresh
 * FreedbHelper pointed at that server. The query strings are CDDB queries in the standard form of
 * disc id, track count, start frames and disc length in seconds. The tests cover building the
 * query from a drive's table of contents, query and read answers with their status codes, xmcd
 * parsing, the cover search, and the read-only and unique collection wrappers.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using Freedb.Interop;
using Freedb2;
using Stubs;
using Xunit;

namespace FreeTunes4.Tests
{
    /// <summary>The CDDB server stand-in on a free loopback port, over stubs/data/cddb.</summary>
    public sealed class CddbStandIn : IDisposable
    {
        /// <summary>
        /// Resolved from the base directory, so the data is found wherever the test runner starts.
        /// </summary>
        public static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "cddb");
        /// <summary>
        /// Port 0 lets the server take any free port; CddbUrl carries the port it actually got.
        /// </summary>
        public readonly CddbServer Server = new CddbServer(Path.Combine(Data, "xmcd"), Path.Combine(Data, "covers"), 0);

        public FreedbHelper Helper()
        {
            // A new helper on every call, so no site or state carries over from one test to the
            // next.
            return new FreedbHelper { CurrentSite = new Site(Server.CddbUrl) };
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class Freedb2Tests : IClassFixture<CddbStandIn>
    {
        /// <summary>
        /// Disc id from the standard CDDB sum: track starts of 2, 240, 446 and 693 s have digit
        /// sums 2+6+14+18 = 40 = 0x28; the length 933-2 = 931 s = 0x3a3; 4 tracks gives 2803a304.
        /// </summary>
        private const string OneMatch = "2803a304 4 150 18000 33500 52000 933";
        /// <summary>
        /// Starts of 2 s and 180 s give digit sums 2+9 = 11 = 0x0b; the length 300-2 = 298 =
        /// 0x012a; 2 tracks gives 0b012a02. The server holds two discs with this id.
        /// </summary>
        private const string TwoMatches = "0b012a02 2 150 13510 300";
        /// <summary>
        /// 25000 frames are 333 s, so the digit sums are 2+9 = 11 = 0x0b; the length 813-2 = 811 =
        /// 0x32b; 2 tracks gives 0b032b02.
        /// </summary>
        private const string Sonatas = "0b032b02 2 150 25000 813";
        private readonly CddbStandIn standIn;

        public Freedb2Tests(CddbStandIn standIn)
        {
            this.standIn = standIn;
        }

        // ---- the jobs ----

        [Theory]
        [InlineData(new[] { 150, 13510, 22500 }, TwoMatches)] // 00:02:00, 03:00:10, lead-out 05:00:00
        [InlineData(new[] { 150, 18000, 33500, 52000, 70000 }, OneMatch)]
        public void DiscIdAndQueryStringFromTheDrivesTableOfContents(int[] frames, string query)
        {
            // The drive's Toc is filled directly, so GetCDDBQuery works without a drive. It has to
            // turn the MSF entries back into frames and treat the 0xAA entry as the lead-out.
            CDDrive drive = new CDDrive();
            drive.Toc = TocAsTheDriveFillsIt(frames);
            Assert.Equal(query, drive.GetCDDBQuery());
        }

        [Fact]
        public void QueryWithOneMatchGivesIt()
        {
            QueryResult result;
            QueryResultCollection results;
            // 200 is CDDB's code for one exact match: result is filled in, and the asserts read
            // its category, id, artist and title.
            Assert.Equal("200", standIn.Helper().Query(OneMatch, out result, out results));
            Assert.Equal(new[] { "rock", "2803a304", "Example Band", "Signals at Dawn" },
                new[] { result.Category, result.Discid, result.Artist, result.Title });
        }

        [Fact]
        public void QueryWithSeveralMatchesListsThem()
        {
            QueryResult result;
            QueryResultCollection results;
            // 210 means several matches: the single result stays null and every match is in
            // results.
            Assert.Equal("210", standIn.Helper().Query(TwoMatches, out result, out results));
            Assert.Null(result);
            // walked as wndSelectCD walks it
            IQueryResultEnumerator e = results.GetEnumerator();
            Assert.True(e.MoveNext());
            // A result's ToString is "Artist / Title (category)".
            Assert.Equal("Hollow Creek / Field Recordings (folk)", e.Current.ToString());
            Assert.True(e.MoveNext());
            Assert.Equal("Paper Lanterns", e.Current.Artist);
            Assert.False(e.MoveNext());
        }

        [Fact]
        public void ReadGivesTheDiscWithItsTracks()
        {
            CDEntry entry = Read(OneMatch);
            Assert.Equal(new[] { "Example Band", "Signals at Dawn", "2003", "Rock" },
                new[] { entry.Artist, entry.Title, entry.Year, entry.Genre });
            Assert.Equal(new[] { "Morning Wire", "Low Tide", "Static Bloom", "Last Light" },
                entry.Tracks.ConvertAll(t => t.Title));
        }

        [Fact]
        public void CoverSearchGivesPicturesThatDownload()
        {
            FreedbHelper freedb = standIn.Helper();
            // The second argument limits the search to one picture. The shorter, lower-case search
            // without a limit must return the same list, so the search ignores case.
            string[] urls = freedb.findCoverPicture("Example Band Signals", 1);
            Assert.Single(urls);
            Assert.Equal(urls, freedb.findCoverPicture("example band"));
            // The URL must download exactly the bytes of the PNG the server serves.
            Assert.Equal(File.ReadAllBytes(Path.Combine(CddbStandIn.Data, "covers", "example-band-signals-at-dawn.png")),
                new WebClient().DownloadData(urls[0]));
        }

        // ---- the rules they rest on ----

        [Theory]
        [InlineData("02001801 1 150 26", "202")] // no disc with this id
        [InlineData("2803a304 4 150 18000", "500")] // offsets missing: syntax error
        public void QueryWithoutMatchGivesTheCodeAndNoResult(string query, string code)
        {
            QueryResult result;
            QueryResultCollection results;
            // On these codes no result is set and the collection is empty rather than null, so
            // callers can walk it either way.
            Assert.Equal(code, standIn.Helper().Query(query, out result, out results));
            Assert.Null(result);
            Assert.Empty(results);
        }

        [Fact]
        public void ReadOfAnUnknownDiscGivesTheErrorCodeAndNoEntry()
        {
            CDEntry entry;
            // Reading a disc the server does not hold gives 401 and a null entry.
            Assert.Equal("401", standIn.Helper().Read(new QueryResult("rock 12345678 Nobody / Nothing"), out entry));
            Assert.Null(entry);
        }

        [Fact]
        public void RepeatedXmcdKeysAreJoinedAndUnescaped()
        {
            CDEntry entry = Read(Sonatas);
            // The xmcd file splits the first title over repeated TTITLE0 lines, which are joined
            // in order.
            Assert.Equal("Sonata No. 1 in C major: I. Allegro con brio, II. Andante cantabile, III. Rondo", entry.Tracks[0].Title);
            // An escaped \t in the xmcd text becomes a real tab.
            Assert.Equal("Sonata No. 2\tin A minor", entry.Tracks[1].Title);
        }

        [Fact]
        public void DtitleWithoutSlashIsBothArtistAndTitle()
        {
            QueryResult result;
            QueryResultCollection results;
            standIn.Helper().Query(Sonatas, out result, out results);
            CDEntry entry = Read(Sonatas);
            // A DTITLE without " / " gives the whole text as both artist and title, in the query
            // result and in the read entry alike.
            foreach (string name in new[] { result.Artist, result.Title, entry.Artist, entry.Title })
                Assert.Equal("Collected Sonatas for Piano and Strings", name);
        }

        [Fact]
        public void ReadOnlyAndUniqueQueryResultCollectionsRefuseChanges()
        {
            QueryResult a = new QueryResult("rock 00000001 A / A"), b = new QueryResult("rock 00000002 B / B");
            QueryResultCollection list = new QueryResultCollection(new[] { a });
            // ReadOnly wraps the list and refuses every Add.
            Assert.Throws<NotSupportedException>(() => QueryResultCollection.ReadOnly(list).Add(b));
            // Unique refuses an item that is already present.
            Assert.Throws<NotSupportedException>(() => QueryResultCollection.Unique(list).Add(a));
            // a range that holds one item twice is refused whole
            Assert.Throws<NotSupportedException>(() => QueryResultCollection.Unique(list).AddRange(new[] { b, b }));
            Assert.Throws<NotSupportedException>(() => QueryResultCollection.Unique(list).AddRange(new QueryResultCollection(new[] { b, b })));
            // None of the refused calls changed the list beneath the wrappers.
            Assert.Equal(1, list.Count);
            list.Add(a);
            // Once the list holds a twice, Unique refuses to wrap it at all and names the
            // parameter "collection".
            Assert.Equal("collection", Assert.Throws<ArgumentException>(() => QueryResultCollection.Unique(list)).ParamName);
        }

        [Fact]
        public void ReadOnlyAndUniqueSiteCollectionsRefuseChanges()
        {
            Site a = new Site("http://127.0.0.1:1/a"), b = new Site("http://127.0.0.1:1/b");
            SiteCollection list = new SiteCollection(new[] { a });
            // SiteCollection follows the same rules as QueryResultCollection.
            Assert.Throws<NotSupportedException>(() => SiteCollection.ReadOnly(list).Add(b));
            Assert.Throws<NotSupportedException>(() => SiteCollection.Unique(list).Add(a));
            Assert.Throws<NotSupportedException>(() => SiteCollection.Unique(list).AddRange(new[] { b, b }));
            Assert.Throws<NotSupportedException>(() => SiteCollection.Unique(list).AddRange(new SiteCollection(new[] { b, b })));
            Assert.Equal(1, list.Count);
            list.Add(a);
            Assert.Equal("collection", Assert.Throws<ArgumentException>(() => SiteCollection.Unique(list)).ParamName);
        }

        private CDEntry Read(string query)
        {
            FreedbHelper freedb = standIn.Helper();
            QueryResult result;
            QueryResultCollection results;
            freedb.Query(query, out result, out results);
            CDEntry entry;
            // Query then Read of the first match; 210 is CDDB's code for a successful read. The
            // helper is used only for discs the server is known to hold.
            Assert.Equal("210", freedb.Read(result, out entry));
            return entry;
        }

        /// <summary>The 804-byte CDROM_TOC of IOCTL_CDROM_READ_TOC: header, then per track and lead-out (0xAA) an MSF entry.</summary>
        private static Win32Functions.CdromToc TocAsTheDriveFillsIt(int[] frames)
        {
            // 804 bytes = a 4-byte header (two length bytes, first track, last track) plus 100
            // track descriptors of 8 bytes each.
            byte[] buffer = new byte[804];
            // The last track number comes from the count of entries minus the lead-out, so three
            // frame values make tracks 1 to 2.
            buffer[3] = (byte)(frames.Length - 1);
            buffer[2] = 1;
            for (int i = 0; i < frames.Length; i++)
            {
                // Each descriptor holds reserved, ADR/control, track number, reserved, then a
                // 4-byte address whose last three bytes are minute, second and frame. 0x10 sets
                // ADR 1 with control 0.
                buffer[4 + i * 8 + 1] = 0x10;
                buffer[4 + i * 8 + 2] = (byte)(i < frames.Length - 1 ? i + 1 : 0xAA);
                // 75 frames a second and 4500 a minute: 13510 becomes 3 min, 0 s, 10 frames, the
                // 03:00:10 in the test data.
                buffer[4 + i * 8 + 5] = (byte)(frames[i] / 4500);
                buffer[4 + i * 8 + 6] = (byte)(frames[i] / 75 % 60);
                buffer[4 + i * 8 + 7] = (byte)(frames[i] % 75);
            }
            Win32Functions.CdromToc toc = new Win32Functions.CdromToc();
            // The array is pinned so that PtrToStructure can read from a fixed address; the handle
            // is always freed in finally.
            GCHandle pinned = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), toc);
            }
            finally
            {
                pinned.Free();
            }
            return toc;
        }
    }
}
