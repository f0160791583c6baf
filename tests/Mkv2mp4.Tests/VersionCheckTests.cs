using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Mkv2mp4.Tests
{
    public class VersionCheckTests
    {
        /// <summary>The word that checkNewVersion's pattern looks for, read from the method's own string literals.</summary>
        private static string PatternWord()
        {
            MethodInfo method = typeof(Mkv2mp4Tool).GetMethod("checkNewVersion");
            byte[] il = method.GetMethodBody().GetILAsByteArray();
            for (int i = 0; i + 4 < il.Length; i++)
            {
                if (il[i] != 0x72) continue; // ldstr
                try
                {
                    Match word = Regex.Match(method.Module.ResolveString(BitConverter.ToInt32(il, i + 1)), @"^(\S+) \(\\d\)");
                    if (word.Success) return word.Groups[1].Value;
                }
                catch (ArgumentException)
                {
                }
            }
            throw new InvalidOperationException("no version pattern");
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public async Task CheckNewVersionReadsTheVersionFromThePage()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task serve = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                byte[] page = Encoding.UTF8.GetBytes("<html>\n<p>Download " + PatternWord() + " 9.8.7 now</p>\n</html>\n");
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
            });
            List<string> messages = new List<string>();
            Mkv2mp4Tool tool = new Mkv2mp4Tool((line, flush) => messages.Add(line), () => false);
            try
            {
                Version current, found;
                Assert.True(tool.checkNewVersion(url, out current, out found));
                Assert.Equal(new Version(9, 8, 7, 0), found);
                Assert.Equal(new[] { "$$$$$$ New Version:9.8.7.0 Detected" }, messages);
                await serve;
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void CheckNewVersionFailsWhereNothingAnswers()
        {
            Mkv2mp4Tool tool = new Mkv2mp4Tool((line, flush) => { }, () => false);
            Version current, found;
            Assert.False(tool.checkNewVersion("http://127.0.0.1:" + FreePort() + "/", out current, out found));
            Assert.Equal(new Version(), found);
        }
    }
}
