// Stand-in for a CDDB server (the freedb/gnudb kind of disc database that FreedbHelper asks over
// HTTP), which cannot be had here, together with the cover picture search that
// FreedbHelper.findCoverPicture calls on the same host. An HttpListener on
// http://127.0.0.1:<port>/ answers, from files in two folders:
//   <CddbPath>?cmd=cddb+query+<discid> <n> <offsets...> <seconds>&hello=...&proto=...
//       from xmcd files <xmcd folder>/<category>/<discid>: one file 200, several 210 list, none 202
//   <CddbPath>?cmd=cddb+read+<category>+<discid>   210 + the file + ".", or 401
//   anything else on <CddbPath>                    500
//   /cover?q=<words>[&ratio=<width/height>]        one absolute picture address a line: the image
//       files of the cover folder whose names hold every word (and, with a ratio, whose
//       width/height is within a tenth of it)
//   /covers/<file>                                 the picture itself
// Replies are UTF-8 with CRLF line ends, as CDDB protocol level 6 has them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

namespace Stubs
{
    public sealed class CddbServer : IDisposable
    {
        public const string CddbPath = "/~cddb/cddb.cgi";
        public const string CoverPath = "/cover";
        private const string CoverFilesPath = "/covers/";

        private readonly string xmcdFolder;
        private readonly string coverFolder;
        private readonly HttpListener listener = new HttpListener();

        /// <summary>
        /// Starts answering on http://127.0.0.1:port/; port 0 takes a free one (see Port).
        /// </summary>
        public CddbServer(string xmcdFolder, string coverFolder, int port)
        {
            this.xmcdFolder = xmcdFolder;
            this.coverFolder = coverFolder;
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        public int Port { get; }

        /// <summary>
        /// The CDDB address of this server, e.g. http://127.0.0.1:8880/~cddb/cddb.cgi.
        /// </summary>
        public string CddbUrl
        {
            get { return "http://127.0.0.1:" + Port + CddbPath; }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // closed
            }
            try
            {
                Answer(context);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                Send(context, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            var query = HttpUtility.ParseQueryString(context.Request.Url.Query, Encoding.UTF8);
            if (path == CddbPath)
            {
                SendLines(context, Command((query["cmd"] ?? string.Empty).Trim()));
            }
            else if (path == CoverPath)
            {
                SendLines(context, FindCovers(query["q"] ?? string.Empty, query["ratio"]));
            }
            else if (path.StartsWith(CoverFilesPath) && File.Exists(CoverFile(path)))
            {
                Send(context, "image/" + Path.GetExtension(path).TrimStart('.').ToLowerInvariant(), File.ReadAllBytes(CoverFile(path)));
            }
            else
            {
                context.Response.StatusCode = 404;
                Send(context, "text/plain", new byte[0]);
            }
        }

        private string CoverFile(string path)
        {
            return Path.Combine(coverFolder, Path.GetFileName(Uri.UnescapeDataString(path.Substring(CoverFilesPath.Length))));
        }

        private List<string> Command(string cmd)
        {
            string[] words = cmd.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> reply = new List<string>();
            if (words.Length >= 6 && Is(words, "cddb", "query"))
            {
                int tracks;
                // discid, track count, one offset per track, disc length in seconds
                if (int.TryParse(words[3], out tracks) && words.Length == 5 + tracks)
                {
                    List<string> found = Matches(words[2].ToLowerInvariant());
                    if (found.Count == 0)
                        reply.Add("202 No match for disc ID " + words[2] + ".");
                    else if (found.Count == 1)
                        reply.Add("200 " + found[0]);
                    else
                    {
                        reply.Add("210 Found exact matches, list follows (until terminating `.')");
                        reply.AddRange(found);
                        reply.Add(".");
                    }
                    return reply;
                }
            }
            else if (words.Length == 4 && Is(words, "cddb", "read"))
            {
                string file = XmcdFile(words[2].ToLowerInvariant(), words[3].ToLowerInvariant());
                if (file == null)
                {
                    reply.Add("401 " + words[2] + " " + words[3] + " No such CD entry in database.");
                }
                else
                {
                    reply.Add("210 " + words[2] + " " + words[3] + " CD database entry follows (until terminating `.')");
                    reply.AddRange(File.ReadAllLines(file, Encoding.UTF8));
                    reply.Add(".");
                }
                return reply;
            }
            reply.Add("500 Command syntax error.");
            return reply;
        }

        private static bool Is(string[] words, string first, string second)
        {
            return words[0].Equals(first, StringComparison.OrdinalIgnoreCase) && words[1].Equals(second, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// "category discid DTITLE" for each category folder that holds a file with this disc id.
        /// </summary>
        private List<string> Matches(string discid)
        {
            List<string> found = new List<string>();
            if (discid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || discid.Contains(".."))
                return found;
            foreach (string folder in Directory.GetDirectories(xmcdFolder))
            {
                string file = Path.Combine(folder, discid);
                if (!File.Exists(file))
                    continue;
                string dtitle = string.Empty;
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    if (line.StartsWith("DTITLE="))
                        dtitle += line.Substring(7);
                }
                found.Add(Path.GetFileName(folder) + " " + discid + " " + dtitle);
            }
            found.Sort(StringComparer.Ordinal);
            return found;
        }

        private string XmcdFile(string category, string discid)
        {
            if ((category + discid).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || category.Contains("..") || discid.Contains(".."))
                return null;
            string file = Path.Combine(xmcdFolder, category, discid);
            return File.Exists(file) ? file : null;
        }

        private List<string> FindCovers(string text, string ratio)
        {
            string[] words = text.ToLowerInvariant().Split(new[] { ' ', '-', '_', '/' }, StringSplitOptions.RemoveEmptyEntries);
            double wanted = ratio == null ? 0 : double.Parse(ratio, CultureInfo.InvariantCulture);
            List<string> urls = new List<string>();
            foreach (string file in Directory.GetFiles(coverFolder))
            {
                string name = Path.GetFileNameWithoutExtension(file).ToLowerInvariant();
                bool all = words.Length > 0;
                foreach (string word in words)
                    all &= name.Contains(word);
                int width, height;
                if (!all || !ImageSize(file, out width, out height))
                    continue;
                if (wanted > 0 && Math.Abs((double)width / height - wanted) > wanted / 10)
                    continue;
                urls.Add("http://127.0.0.1:" + Port + CoverFilesPath + Uri.EscapeDataString(Path.GetFileName(file)));
            }
            urls.Sort(StringComparer.Ordinal);
            return urls;
        }

        /// <summary>
        /// Width and height from a PNG's IHDR or a JPEG's start-of-frame; false for other files.
        /// </summary>
        private static bool ImageSize(string file, out int width, out int height)
        {
            width = height = 0;
            byte[] b = File.ReadAllBytes(file);
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return height > 0;
            }
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                // Walk the segments (FF marker, 2-byte big-endian length) to a start-of-frame
                // (C0-CF but C4 DHT, C8 JPG, CC DAC), which holds height then width.
                int i = 2;
                while (i + 9 < b.Length && b[i] == 0xFF)
                {
                    byte marker = b[i + 1];
                    int length = (b[i + 2] << 8) | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (b[i + 5] << 8) | b[i + 6];
                        width = (b[i + 7] << 8) | b[i + 8];
                        return height > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        private static void SendLines(HttpListenerContext context, List<string> lines)
        {
            StringBuilder text = new StringBuilder();
            foreach (string line in lines)
                text.Append(line).Append("\r\n");
            Send(context, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text.ToString()));
        }

        private static void Send(HttpListenerContext context, string contentType, byte[] body)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
