using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using QUAVABEX.CEP;
using QUAVABEX.Collections;
using QUAVABEX.DataModel;
using QUAVABEX.Http;
using QUAVABEX.Tools;
using Xunit;

namespace QUAVABEX.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void WithIsFirstAndIsLastYieldsEveryElement()
        {
            var flags = new[] { "a", "b", "c" }.WithIsFirstAndIsLast().Select(t => (t.Item1, t.Item2, t.Item3));
            Assert.Equal(new[] { ("a", true, false), ("b", false, false), ("c", false, true) }, flags);
        }

        [Fact]
        public void SlidingWindowCounterAvgCountsAnEventAfterAnEarlierRead()
        {
            var counter = new SlidingWindowCounter<object>(SlidingWindowCounter<object>.DateTimeUtcNowGetter,
                TimeSpan.FromHours(1), TimeSpan.FromMinutes(1));
            Assert.Equal(0, counter.Avg);
            counter.ReceiveEvent(null);
            Assert.Equal(1 / 60.0, counter.Avg);
        }

        [Fact]
        public void DefaultVariantGivesTheDefaultOfItsFirstValueType()
        {
            Assert.True(default(VariantValue<int, string>).TryGet(out int zwei));
            Assert.Equal(0, zwei);
            Assert.True(default(VariantValue<int, string, string, string, string, string, string>).TryGet(out int sieben));
            Assert.Equal(0, sieben);
        }

        [Fact]
        public void WaitForExitAsyncCompletesForAnAlreadyExitedProcess()
        {
            using (var process = new Process { StartInfo = new ProcessStartInfo("sh", "-c \"exit 3\"") { UseShellExecute = false }, EnableRaisingEvents = true })
            {
                process.Start();
                process.WaitForExit();
                Assert.True(process.HasExited);
                var exit = process.WaitForExitAsync();
                Assert.True(exit.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(3, exit.Result);
            }
        }

        private class FailsOnceHandler : IHttpReqHandler
        {
            private int _calls;

            public bool ClaimsHandling(HttpListenerRequest request) => true;

            public void Handle(HttpListenerRequest request, HttpListenerResponse response)
            {
                if (_calls++ == 0)
                    throw new IOException("Verbindung getrennt");
                var body = Encoding.UTF8.GetBytes("ok");
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        [Fact]
        public void SimpleHttpServerAnswersAfterAHandlerThrew()
        {
            var server = new SimpleHttpServer(NullLogger.Instance, new FailsOnceHandler());
            var url = $"http://localhost:{server.Port}/datei.txt";
            try { Get(url); } catch (WebException) { }
            Assert.Equal("ok", Get(url));
        }

        private static string Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 10000;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
