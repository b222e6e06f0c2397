/*
 * Builds a GET URL from the base URL, a path and a query, sends it through one HttpClient, and
 * returns a successful body parsed as a JsonElement boxed as object. Each failure becomes a
 * VelvatroApiException. Network errors, timeouts that the caller did not cancel, 429 and 5xx are
 * retried up to maxRetries more times, with waits of 200 ms, 400 ms and so on. Any other status,
 * or a body that is not JSON, fails at once. QuotePath and BuildQuery help callers prepare the
 * path segments and the query dictionary passed to GetJsonAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CalleNo.Exceptions;

namespace CalleNo.Http
{
    /// <summary>
    /// 发送 GET 请求并把 JSON 响应解析为对象；网络错误、超时、429 与 5xx 按 maxRetries 重试。
    /// </summary>
    public sealed class HttpClientTransport : IDisposable
    {
        /// <summary>
        /// Placeholder used when no base URL is given. The service's real address is not part of
        /// this code, so callers pass their own.
        /// </summary>
        public const string DefaultBaseUrl = "https://api.velvatro.example";

        private readonly HttpClient _client;
        private readonly string _baseUrl;
        private readonly int _maxRetries;

        public HttpClientTransport(string? baseUrl, int connectSec, int readSec, int maxRetries, HttpMessageHandler? handler)
        {
            _baseUrl = (baseUrl ?? DefaultBaseUrl).TrimEnd('/');
            _maxRetries = maxRetries;
            // When a handler is supplied, connectSec is not used, because only the default
            // SocketsHttpHandler gets a connect timeout.
            _client = new HttpClient(handler ?? new SocketsHttpHandler { ConnectTimeout = TimeSpan.FromSeconds(connectSec) })
            {
                // This bounds each attempt as a whole. When it expires, HttpClient throws
                // TaskCanceledException, which the loop treats as a timeout.
                Timeout = TimeSpan.FromSeconds(readSec)
            };
        }

        /// <summary>
        /// Escapes one path segment, so "/" and spaces stay inside it.
        /// </summary>
        public static string QuotePath(string segment)
        {
            // Data escaping turns "/" into %2F and a space into %20, so "a/b c" stays one segment.
            return Uri.EscapeDataString(segment);
        }

        /// <summary>
        /// st and et are added when not null or empty, lt when it has a value, then every entry of
        /// extra.
        /// </summary>
        public static Dictionary<string, string> BuildQuery(string? st, string? et, int? lt, IDictionary<string, string>? extra)
        {
            // extra is applied last, so an extra entry keyed st, et or lt replaces the value set
            // above.
            var query = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(st))
            {
                query["st"] = st;
            }

            if (!string.IsNullOrEmpty(et))
            {
                query["et"] = et;
            }

            if (lt.HasValue)
            {
                // Invariant culture keeps the number's text independent of the machine's culture
                // settings.
                query["lt"] = lt.Value.ToString(CultureInfo.InvariantCulture);
            }

            if (extra != null)
            {
                foreach (var kv in extra)
                {
                    query[kv.Key] = kv.Value;
                }
            }

            return query;
        }

        public async Task<object> GetJsonAsync(string path, IDictionary<string, string>? query, CancellationToken ct)
        {
            // The path is appended unescaped, so callers must escape each segment first, as
            // QuotePath does.
            var url = _baseUrl + path;
            if (query != null && query.Count > 0)
            {
                // Keys and values are data-escaped, and an empty value is sent as "key=".
                url += "?" + string.Join("&", query.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            }

            // attempt counts the retries already made, so there are at most maxRetries + 1
            // requests. With maxRetries 2 a server that keeps answering 503 is called 3 times.
            for (var attempt = 0; ; attempt++)
            {
                // Every path that reaches the retry check below has set failure, either from the
                // status line or in one of the catch blocks.
                string failure;
                Exception? inner = null;
                try
                {
                    using var response = await _client.GetAsync(url, ct).ConfigureAwait(false);
                    // The body is read even on failure, so the error message can quote its start.
                    var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                    var status = (int)response.StatusCode;
                    if (response.IsSuccessStatusCode)
                    {
                        // A JSON parse error surfaces as VelvatroApiException, which the catch
                        // blocks below do not match, so it is never retried.
                        return Parse(body, status);
                    }

                    failure = "HTTP " + status + "：" + Head(body);
                    // Only 429 and 5xx may pass; any other status is final.
                    if (response.StatusCode != HttpStatusCode.TooManyRequests && status < 500)
                    {
                        // This exception is not an HttpRequestException, so it leaves the loop at
                        // once. A 404, for example, makes exactly one request.
                        throw new VelvatroApiException("请求失败，" + failure);
                    }
                }
                catch (HttpRequestException e)
                {
                    // A refused connection arrives here. It is kept as the inner exception of the
                    // final error.
                    failure = "网络错误：" + e.Message;
                    inner = e;
                }
                catch (TaskCanceledException e) when (!ct.IsCancellationRequested)
                {
                    // The filter separates an HttpClient timeout from cancellation by the caller's
                    // token. Caller cancellation is not caught and propagates without a retry.
                    failure = "请求超时";
                    inner = e;
                }

                // With maxRetries 0, the first failure throws, and its message reports 0 retries.
                if (attempt >= _maxRetries)
                {
                    throw new VelvatroApiException("请求失败（已重试 " + attempt + " 次），" + failure, inner);
                }

                // The wait grows linearly: 200 ms after the first failure, then 400 ms, then 600
                // ms. The caller's token also cancels the wait, which throws outside the try
                // block.
                await Task.Delay(TimeSpan.FromMilliseconds(200 * (attempt + 1)), ct).ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        private static object Parse(string body, int status)
        {
            try
            {
                // An empty or non-JSON body makes Deserialize throw JsonException, and that
                // exception is wrapped below with the status code.
                return JsonSerializer.Deserialize<JsonElement>(body);
            }
            catch (JsonException e)
            {
                throw new VelvatroApiException("HTTP " + status + " 返回的内容不是 JSON：" + Head(body), e);
            }
        }

        private static string Head(string body)
        {
            // Bodies longer than 200 characters are cut to their first 200, which keeps error
            // messages short.
            return body.Length <= 200 ? body : body.Substring(0, 200);
        }
    }
}
