/*
 * Drives HttpClientTransport through ScriptedHandler, a message handler that answers successive
 * requests from a fixed list of status and body pairs and counts them. Counting the calls shows
 * how many attempts the transport made, with no network involved.
 */
using System.Net;
using System.Text.Json;
using CalleNo.Exceptions;
using CalleNo.Http;

namespace CalleNo.Tests
{
    /// <summary>
    /// The transport's retry and error paths, through a handler that answers from a script.
    /// </summary>
    public class TransportTests
    {
        private sealed class ScriptedHandler : HttpMessageHandler
        {
            /// <summary>
            /// Answers are handed out in order, one per request; the request itself is ignored.
            /// </summary>
            private readonly (HttpStatusCode Status, string Body)[] _answers;

            public ScriptedHandler(params (HttpStatusCode, string)[] answers)
            {
                _answers = answers;
            }

            /// <summary>
            /// Calls equals the number of attempts the transport made.
            /// </summary>
            public int Calls { get; private set; }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
            {
                // The last answer repeats once the script runs out.
                var (status, body) = _answers[Math.Min(Calls++, _answers.Length - 1)];
                return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
            }
        }

        [Fact]
        public async Task PassingFailureIsRetriedThenJsonIsParsed()
        {
            // The first request gets 503, which is retried after a 200 ms wait; the second gets
            // valid JSON.
            var handler = new ScriptedHandler((HttpStatusCode.ServiceUnavailable, "busy"), (HttpStatusCode.OK, "{\"a\":[1,2]}"));
            // The trailing slash exercises the trimming in the constructor; maxRetries 3 leaves
            // room for the one retry needed.
            using var transport = new HttpClientTransport("http://service.test/", 1, 5, 3, handler);

            var json = (JsonElement)await transport.GetJsonAsync("/x", null, default);

            Assert.Equal(2, json.GetProperty("a").GetArrayLength());
            // Two calls means exactly one retry happened before parsing succeeded.
            Assert.Equal(2, handler.Calls);
        }

        /// <summary>
        /// 404 and an unparseable 200 fail on the first call. 503 and 429 are retried, and with
        /// maxRetries 2 they make 3 calls before the final error.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.NotFound, "missing", 1, "404")]
        [InlineData(HttpStatusCode.OK, "not json", 1, "JSON")]
        [InlineData(HttpStatusCode.ServiceUnavailable, "busy", 3, "503")]
        [InlineData(HttpStatusCode.TooManyRequests, "slow down", 3, "429")]
        public async Task FinalFailureThrowsAfterAllowedRetries(HttpStatusCode status, string body, int calls, string inMessage)
        {
            var handler = new ScriptedHandler((status, body));
            // Each case repeats its single answer forever, so the number of calls depends only on
            // the retry rules.
            using var transport = new HttpClientTransport("http://service.test", 1, 5, 2, handler);

            var e = await Assert.ThrowsAsync<VelvatroApiException>(() => transport.GetJsonAsync("/x", null, default));

            Assert.Contains(inMessage, e.Message);
            Assert.Equal(calls, handler.Calls);
        }
    }
}
