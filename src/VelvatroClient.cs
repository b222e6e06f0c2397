/*
 * Wraps a licence-keyed HTTP stock-data API in one client class. Every endpoint method builds a
 * list of literal path segments plus caller values, appends the licence through Lic, and passes it
 * to GetAsync. GetAsync joins the segments into a slash path, builds the query from an optional
 * TimeRangeQuery and extra pairs, and awaits HttpClientTransport.GetJsonAsync. Methods that take a
 * table, indicator, slug or pool name first normalise it and check it against one of the public
 * static lists, throwing VelvatroApiException before any request is made. The client owns one
 * transport for its lifetime and releases it through Dispose or Close. The licence is the only
 * mutable state, and MapAsync runs many calls with a bounded number in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using CalleNo.Exceptions;
using CalleNo.Http;

namespace CalleNo
{
    /// <summary>
    /// HTTP 股票 API 高层客户端。
    /// </summary>
    public class VelvatroClient : IDisposable
    {
        /// <summary>
        /// Allowed values for the table argument of StockFinancialAsync and BjFinancialAsync. Input
        /// is trimmed and lowercased before the lookup, so it must equal one of these strings
        /// exactly after that. The rejection message lists them in this order.
        /// </summary>
        public static readonly IReadOnlyList<string> FinancialTables = new[]
        {
            "balance", "income", "cashflow", "pershareindex", "capital", "hm", "topholder", "flowholder"
        };

        /// <summary>
        /// Allowed indicator names for StockIndicatorAsync and IndexIndicatorAsync. The normalised
        /// name becomes a path segment right after "history".
        /// </summary>
        public static readonly IReadOnlyList<string> Indicators = new[] { "macd", "ma", "boll", "kdj" };

        /// <summary>
        /// Allowed pool names for StockPoolAsync, checked after trimming and lowercasing. The
        /// matched value is used as the second path segment under "hslt".
        /// </summary>
        public static readonly IReadOnlyList<string> PoolTypes = new[] { "ztgc", "dtgc", "qsgc", "cxgc", "zbgc" };

        /// <summary>
        /// Allowed slugs for CompanyAsync. Each Company*Async shortcut passes one of these
        /// literals, so those shortcuts never hit the rejection branch.
        /// </summary>
        public static readonly IReadOnlyList<string> HscpSlugs = new[]
        {
            "gsjj", "sszs", "ljds", "ljgg", "ljjj", "sdgd", "ltgd", "gdbh", "jnfh", "jnzf", "jjxs", "jjcg", "yjyg", "cwzb", "jdlr", "jdxj"
        };

        /// <summary>
        /// Holds the trimmed, non-empty licence. It is not readonly because SetLicence replaces it.
        /// Lic reads it when a request path is built, so a change affects only calls started
        /// afterwards.
        /// </summary>
        private string _licence;
        /// <summary>
        /// Created once in the constructor and never replaced. Every request goes through it, and
        /// Dispose releases it.
        /// </summary>
        private readonly HttpClientTransport _http;

        /// <summary>IDisposable；在 <c>using(var c = new VelvatroClient(...))</c> 中与 <see cref="Close"/> 等价。</summary>
        public void Dispose()
        {
            // Close forwards here, so both release paths end in this single call on the transport.
            _http.Dispose();
        }

        /// <summary>
        /// 请用 <c>using (var c = new VelvatroClient(...)) { ... }</c> 或调用 <see cref="Close"/> 释放 <see cref="HttpClient"/>。
        /// 自定义超时时传入 <paramref name="connectSec"/>、<paramref name="readSec"/> 等。
        /// </summary>
        public VelvatroClient(
            string licence,
            string? baseUrl = null,
            int connectSec = 5,
            int readSec = 60,
            int maxRetries = 3)
        {
            // A null licence is treated as an empty string, so null, "" and whitespace-only input
            // all reach the same rejection below. Surrounding spaces are removed from the stored
            // value.
            var t = (licence ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(t))
            {
                // Validation runs before the transport is created, so a rejected licence leaves no
                // HTTP resources to release.
                throw new VelvatroApiException("licence 不能为空");
            }

            _licence = t;
            // The timeout and retry arguments are forwarded unchanged to the transport; this class
            // does no range checking on them.
            _http = new HttpClientTransport(baseUrl, connectSec, readSec, maxRetries, null);
        }

        /// <summary>释放 <see cref="HttpClient"/>；在 <c>using(var c = new VelvatroClient(...))</c> 结束时 <see cref="Dispose" /> 等价。</summary>
        public void Close()
        {
            // Exists so callers without a using block have an explicit release call. It behaves
            // exactly like Dispose.
            Dispose();
        }

        /// <summary>
        /// Applies the same trim-and-reject rule as the constructor. If the new value is rejected,
        /// the exception is thrown before assignment and the old licence stays in effect.
        /// </summary>
        public void SetLicence(string licence)
        {
            var t = (licence ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(t))
            {
                throw new VelvatroApiException("licence 不能为空");
            }

            _licence = t;
        }

        /// <summary>
        /// Returns the stored, already-trimmed value, so " abc " passed in reads back as "abc".
        /// </summary>
        public string Licence => _licence;

        /// <summary>
        /// The single request path shared by every endpoint method: parts become the URL path, q
        /// supplies the St/Et/Lt query values, extra supplies any other query pairs, and ct is
        /// passed straight to the transport.
        /// </summary>
        private async Task<object> GetAsync(
            IEnumerable<string> parts, TimeRangeQuery? q, IDictionary<string, string>? extra, CancellationToken ct)
        {
            // Null or empty segments are dropped before joining, so no "//" appears. This also
            // means an empty code shortens the path instead of leaving a gap. Each remaining
            // segment goes through QuotePath. Example: parts hsstock, history, sh600000, d, n, L
            // become "/hsstock/history/sh600000/d/n/L", with each segment as QuotePath returns it.
            var path = "/" + string.Join("/", parts.Where(p => !string.IsNullOrEmpty(p)).Select(HttpClientTransport.QuotePath));
            // When q is null, all three time values are passed as null, so only extra can
            // contribute query pairs.
            var query = HttpClientTransport.BuildQuery(q?.St, q?.Et, q?.Lt, extra);
            // An empty query is passed as null rather than as an empty collection.
            // ConfigureAwait(false) keeps the continuation off any captured context.
            return await _http.GetJsonAsync(path, query.Count > 0 ? query : null, ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the caller's segments into a new list and appends the current licence, which
        /// makes the licence the final path segment of every endpoint.
        /// </summary>
        private List<string> Lic(params string[] parts)
        {
            var list = parts.ToList();
            // Added after all caller segments. With GetAsync dropping empty entries, the licence
            // is always last, but its position shifts left if an earlier segment is empty.
            list.Add(_licence);
            return list;
        }

        /// <summary>
        /// 有限并发执行异步函数。适用于批量拉取多只股票/多个指标。
        /// </summary>
        /// <example>
        /// <code>
        /// var codes = new[] { "sh600000", "sz000002" };
        /// var list = await client.MapAsync(
        ///     code => client.StockHistoryAsync((string)code!),
        ///     codes, maxWorkers: 4).ConfigureAwait(false);
        /// </code>
        /// </example>
        public async Task<List<T>> MapAsync<T>(
            Func<object?, Task<T>> fn,
            IList<object?> items,
            int maxWorkers = 8,
            CancellationToken ct = default)
        {
            // A null or empty list returns an empty result immediately; fn is never called and no
            // semaphore is created.
            if (items == null || items.Count == 0)
            {
                return new List<T>();
            }

            // Clamps concurrency to between 1 and the item count. For example, maxWorkers 8 with 3
            // items gives 3, and maxWorkers 0 or negative with 5 items gives 1.
            var workers = Math.Max(1, Math.Min(maxWorkers, items.Count));
            // Disposed only after WhenAll below has finished, so no task can touch it after
            // disposal.
            using var sem = new SemaphoreSlim(workers);
            // Select is lazy; WhenAll enumerates it and starts one task per item right away. Each
            // task then blocks on the semaphore, so at most `workers` calls to fn run at the same
            // time.
            var tasks = items.Select(async (item, i) =>
            {
                // The token only cancels waiting for a free slot. fn itself never receives ct, so
                // a call that is already running is not cancelled by it.
                await sem.WaitAsync(ct).ConfigureAwait(false);
                try
                {
                    // The item is passed through as an object, so fn must cast it back (the
                    // example casts to string).
                    return await fn(item).ConfigureAwait(false);
                }
                finally
                {
                    // Released in finally, so a call that throws still frees its slot and the
                    // remaining items keep running.
                    sem.Release();
                }
            });
            // WhenAll returns results in the same order as items, regardless of completion order.
            // If any fn call faulted, awaiting rethrows an exception and no list is returned.
            var results = await Task.WhenAll(tasks).ConfigureAwait(false);
            return results.ToList();
        }

        /// <summary>
        /// Parameterless catalogue endpoints under "hslt": the path is just the two literals plus
        /// the licence, with no query.
        /// </summary>
        public Task<object> StockListAsync(CancellationToken ct = default) => GetAsync(Lic("hslt", "list"), null, null, ct);

        public Task<object> NewStockCalendarAsync(CancellationToken ct = default) => GetAsync(Lic("hslt", "new"), null, null, ct);

        public Task<object> SectorsListAsync(CancellationToken ct = default) => GetAsync(Lic("hslt", "sectorslist"), null, null, ct);

        public Task<object> PrimarySectorsListAsync(CancellationToken ct = default) => GetAsync(Lic("hslt", "primarylist"), null, null, ct);

        /// <summary>
        /// sectorName is inserted verbatim as a segment; if it is empty, it is dropped and the path
        /// becomes /hslt/sectors/{licence}.
        /// </summary>
        public Task<object> SectorDetailAsync(string sectorName, CancellationToken ct = default)
            => GetAsync(Lic("hslt", "sectors", sectorName), null, null, ct);

        /// <summary>
        /// Path is hsstock/history/code/period/dividend/licence. Null or empty period and dividend
        /// become "d" and "n" through PeriodOr and DivOr, so those two segments are never dropped.
        /// </summary>
        public Task<object> StockHistoryAsync(
            string code,
            string period = "d",
            string dividend = "n",
            TimeRangeQuery? q = null,
            CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "history", code, PeriodOr(period), DivOr(dividend)), q, null, ct);

        /// <summary>
        /// Only Lt is set on the query; St and Et stay null. When lt is null, the query holds no
        /// time values at all.
        /// </summary>
        public Task<object> StockLatestAsync(
            string code,
            string period = "d",
            string dividend = "n",
            int? lt = null,
            CancellationToken ct = default)
        {
            var q = new TimeRangeQuery { Lt = lt };
            return GetAsync(Lic("hsstock", "latest", code, PeriodOr(period), DivOr(dividend)), q, null, ct);
        }

        /// <summary>
        /// Same segment layout and defaults as StockHistoryAsync, with "vip" in place of "history".
        /// </summary>
        public Task<object> StockVipHistoryAsync(
            string code,
            string period = "d",
            string dividend = "n",
            TimeRangeQuery? q = null,
            CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "vip", code, PeriodOr(period), DivOr(dividend)), q, null, ct);

        /// <summary>
        /// Two literal segments precede the code here, giving
        /// /hsstock/stopprice/history/{code}/{licence}.
        /// </summary>
        public Task<object> StockStoppriceAsync(
            string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "stopprice", "history", code), q, null, ct);

        /// <summary>
        /// Takes no period or dividend segments, unlike StockIndicatorAsync, whose path is built
        /// under "history".
        /// </summary>
        public Task<object> StockIndicatorsAsync(
            string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "indicators", code), q, null, ct);

        /// <summary>
        /// Accepts any casing and surrounding spaces for indicator, but the path always carries the
        /// normalised form. A null indicator fails at Trim, before the list check.
        /// </summary>
        public Task<object> StockIndicatorAsync(
            string indicator,
            string code,
            string period = "d",
            string dividend = "n",
            TimeRangeQuery? q = null,
            CancellationToken ct = default)
        {
            // Example: " MACD " becomes "macd", which passes the check and yields
            // /hsstock/history/macd/{code}/d/n/{licence} with the default period and dividend.
            var ind = indicator.Trim().ToLowerInvariant();
            if (!Indicators.Contains(ind))
            {
                // The message echoes the raw argument, not the normalised one, so the caller sees
                // exactly what was passed.
                throw new VelvatroApiException("indicator 须为 " + string.Join(",", Indicators) + "，收到: " + indicator);
            }

            // The indicator segment comes between "history" and the code, which separates these
            // paths from plain StockHistoryAsync paths.
            return GetAsync(
                Lic("hsstock", "history", ind, code, PeriodOr(period), DivOr(dividend)),
                q,
                null,
                ct);
        }

        /// <summary>
        /// These four shortcuts pass lowercase literals that are already in Indicators, so they
        /// only fail on the code-related path, never on validation.
        /// </summary>
        public Task<object> StockMacdAsync(
            string code, string period = "d", string dividend = "n", TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockIndicatorAsync("macd", code, period, dividend, q, ct);

        public Task<object> StockMaAsync(
            string code, string period = "d", string dividend = "n", TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockIndicatorAsync("ma", code, period, dividend, q, ct);

        public Task<object> StockBollAsync(
            string code, string period = "d", string dividend = "n", TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockIndicatorAsync("boll", code, period, dividend, q, ct);

        public Task<object> StockKdjAsync(
            string code, string period = "d", string dividend = "n", TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockIndicatorAsync("kdj", code, period, dividend, q, ct);

        /// <summary>
        /// Real-time quote endpoints; "time" and "five" are literal segments placed before the
        /// code.
        /// </summary>
        public Task<object> StockRealTimeAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "real", "time", code), null, null, ct);

        public Task<object> StockRealFiveAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "real", "five", code), null, null, ct);

        /// <summary>
        /// Endpoints under "hsrl" take only a code, or the literal "all" where no code is given.
        /// </summary>
        public Task<object> StockSsjyAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("hsrl", "ssjy", code), null, null, ct);

        public Task<object> StockSsjyAllAsync(CancellationToken ct = default) => GetAsync(Lic("hsrl", "ssjy", "all"), null, null, ct);

        public Task<object> StockRealAllAsync(CancellationToken ct = default) => GetAsync(Lic("hsrl", "real", "all"), null, null, ct);

        /// <summary>
        /// Accepts either a single comma-separated string or a sequence of codes. The value is sent
        /// as the stock_codes query parameter, not as a path segment.
        /// </summary>
        public Task<object> StockSsjyMoreAsync(object stockCodes, CancellationToken ct = default)
        {
            string commaJoined;
            // A string is forwarded exactly as given: no trimming and no removal of empty entries.
            if (stockCodes is string s)
            {
                commaJoined = s;
            }
            else if (stockCodes is IEnumerable<string> e)
            {
                // Each code is trimmed and blanks are dropped before joining. For example, ["
                // sh600000", "", "sz000002 "] becomes "sh600000,sz000002". A null element throws
                // at Trim.
                commaJoined = string.Join(",", e.Select(x => x.Trim()).Where(x => x.Length > 0));
            }
            else
            {
                // Any other type, including a null stockCodes, is rejected before a request is
                // built.
                throw new VelvatroApiException("stock_codes 须为 string 或 IEnumerable<string>");
            }

            // This is the only call here that passes extra query pairs; the path itself is just
            // /hsrl/ssjy_more/{licence}.
            return GetAsync(Lic("hsrl", "ssjy_more"), null, new Dictionary<string, string> { { "stock_codes", commaJoined } }, ct);
        }

        public Task<object> StockZbjyAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("hsrl", "zbjy", code), null, null, ct);

        /// <summary>
        /// Shares the hsstock/history prefix with the bar-history methods, with "transaction"
        /// inserted before the code.
        /// </summary>
        public Task<object> StockTransactionAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "history", "transaction", code), q, null, ct);

        /// <summary>
        /// Same normalise-then-check pattern as StockIndicatorAsync, against FinancialTables. The
        /// validated table name becomes the third segment:
        /// /hsstock/financial/{table}/{code}/{licence}.
        /// </summary>
        public Task<object> StockFinancialAsync(
            string table, string code, TimeRangeQuery? q = null, CancellationToken ct = default)
        {
            var ft = table.Trim().ToLowerInvariant();
            if (!FinancialTables.Contains(ft))
            {
                throw new VelvatroApiException("table 须为 " + string.Join(",", FinancialTables) + "，收到: " + table);
            }

            // Passes q through, so callers can bound the financial rows by time.
            return GetAsync(Lic("hsstock", "financial", ft, code), q, null, ct);
        }

        /// <summary>
        /// Fixed-table shortcuts; each literal is a member of FinancialTables, so validation always
        /// passes for them.
        /// </summary>
        public Task<object> StockBalanceAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockFinancialAsync("balance", code, q, ct);

        public Task<object> StockIncomeAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockFinancialAsync("income", code, q, ct);

        public Task<object> StockCashflowAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockFinancialAsync("cashflow", code, q, ct);

        public Task<object> StockPershareindexAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockFinancialAsync("pershareindex", code, q, ct);

        public Task<object> StockCapitalAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockFinancialAsync("capital", code, q, ct);

        /// <summary>
        /// This wrapper sends the table name "hm".
        /// </summary>
        public Task<object> StockShareholderCountAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockFinancialAsync("hm", code, q, ct);

        public Task<object> StockTopHoldersAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockFinancialAsync("topholder", code, q, ct);

        public Task<object> StockFlowHoldersAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => StockFinancialAsync("flowholder", code, q, ct);

        /// <summary>
        /// A single-code lookup with no time range or period.
        /// </summary>
        public Task<object> StockInstrumentAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "instrument", code), null, null, ct);

        /// <summary>
        /// A null slug fails at Trim. Otherwise the trimmed, lowercased slug must be in HscpSlugs,
        /// and the resulting path is /hscp/{slug}/{code}/{licence}.
        /// </summary>
        public Task<object> CompanyAsync(string slug, string code, CancellationToken ct = default)
        {
            var s = slug.Trim().ToLowerInvariant();
            if (!HscpSlugs.Contains(s))
            {
                throw new VelvatroApiException("slug 须为 " + string.Join(",", HscpSlugs) + "，收到: " + slug);
            }

            // No TimeRangeQuery is taken, so company endpoints never carry a query string.
            return GetAsync(Lic("hscp", s, code), null, null, ct);
        }

        /// <summary>
        /// Each shortcut below binds one HscpSlugs entry and forwards the code unchanged.
        /// </summary>
        public Task<object> CompanyProfileAsync(string code, CancellationToken ct = default) => CompanyAsync("gsjj", code, ct);

        public Task<object> CompanyIndexesAsync(string code, CancellationToken ct = default) => CompanyAsync("sszs", code, ct);

        public Task<object> CompanyDirectorsAsync(string code, CancellationToken ct = default) => CompanyAsync("ljds", code, ct);

        public Task<object> CompanyExecutivesAsync(string code, CancellationToken ct = default) => CompanyAsync("ljgg", code, ct);

        public Task<object> CompanySupervisorsAsync(string code, CancellationToken ct = default) => CompanyAsync("ljjj", code, ct);

        public Task<object> CompanyTop10HoldersAsync(string code, CancellationToken ct = default) => CompanyAsync("sdgd", code, ct);

        public Task<object> CompanyTop10FloatHoldersAsync(string code, CancellationToken ct = default) => CompanyAsync("ltgd", code, ct);

        public Task<object> CompanyHolderChangeAsync(string code, CancellationToken ct = default) => CompanyAsync("gdbh", code, ct);

        public Task<object> CompanyDividendsAsync(string code, CancellationToken ct = default) => CompanyAsync("jnfh", code, ct);

        public Task<object> CompanySeoAsync(string code, CancellationToken ct = default) => CompanyAsync("jnzf", code, ct);

        public Task<object> CompanyUnlockAsync(string code, CancellationToken ct = default) => CompanyAsync("jjxs", code, ct);

        public Task<object> CompanyFundHoldingAsync(string code, CancellationToken ct = default) => CompanyAsync("jjcg", code, ct);

        public Task<object> CompanyEarningsForecastAsync(string code, CancellationToken ct = default) => CompanyAsync("yjyg", code, ct);

        public Task<object> CompanyFinancialIndexAsync(string code, CancellationToken ct = default) => CompanyAsync("cwzb", code, ct);

        public Task<object> CompanyQuarterProfitAsync(string code, CancellationToken ct = default) => CompanyAsync("jdlr", code, ct);

        public Task<object> CompanyQuarterCashflowAsync(string code, CancellationToken ct = default) => CompanyAsync("jdxj", code, ct);

        /// <summary>
        /// date is inserted as a path segment without parsing or format checks; its format is left
        /// entirely to the server. An empty date is dropped from the path by GetAsync.
        /// </summary>
        public Task<object> StockPoolAsync(string pool, string date, CancellationToken ct = default)
        {
            var p = pool.Trim().ToLowerInvariant();
            if (!PoolTypes.Contains(p))
            {
                throw new VelvatroApiException("pool 须为 " + string.Join(",", PoolTypes) + "，收到: " + pool);
            }

            // The pool segment comes directly under "hslt", alongside the catalogue endpoints that
            // use the same prefix.
            return GetAsync(Lic("hslt", p, date), null, null, ct);
        }

        /// <summary>
        /// Fixed-pool shortcuts; each literal is a PoolTypes member.
        /// </summary>
        public Task<object> LimitUpPoolAsync(string date, CancellationToken ct = default) => StockPoolAsync("ztgc", date, ct);

        public Task<object> LimitDownPoolAsync(string date, CancellationToken ct = default) => StockPoolAsync("dtgc", date, ct);

        public Task<object> StrongPoolAsync(string date, CancellationToken ct = default) => StockPoolAsync("qsgc", date, ct);

        public Task<object> NewStockPoolAsync(string date, CancellationToken ct = default) => StockPoolAsync("cxgc", date, ct);

        public Task<object> BrokenBoardPoolAsync(string date, CancellationToken ct = default) => StockPoolAsync("zbgc", date, ct);

        /// <summary>
        /// Concept endpoints under "hszg": "zg" takes a stock code, and "gg" takes a concept code.
        /// </summary>
        public Task<object> ConceptTreeAsync(CancellationToken ct = default) => GetAsync(Lic("hszg", "list"), null, null, ct);

        public Task<object> ConceptsOfStockAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("hszg", "zg", code), null, null, ct);

        public Task<object> StocksOfConceptAsync(string conceptCode, CancellationToken ct = default)
            => GetAsync(Lic("hszg", "gg", conceptCode), null, null, ct);

        /// <summary>
        /// Text-data endpoints that accept an optional TimeRangeQuery to bound the results.
        /// </summary>
        public Task<object> StockInteractiveqaAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "interactiveqa", code), q, null, ct);

        public Task<object> StockAnnouncementAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => GetAsync(Lic("hsstock", "announcement", code), q, null, ct);

        /// <summary>
        /// Index endpoints mirror the stock ones under "hsindex" but have no dividend segment.
        /// </summary>
        public Task<object> IndexListAsync(CancellationToken ct = default) => GetAsync(Lic("hsindex", "list"), null, null, ct);

        /// <summary>
        /// Path is hsindex/history/code/period/licence, with period defaulting to "d" when it is
        /// null or empty.
        /// </summary>
        public Task<object> IndexHistoryAsync(string code, string period = "d", TimeRangeQuery? q = null, CancellationToken ct = default)
            => GetAsync(Lic("hsindex", "history", code, PeriodOr(period)), q, null, ct);

        /// <summary>
        /// As with StockLatestAsync, only Lt is set on the query.
        /// </summary>
        public Task<object> IndexLatestAsync(string code, string period = "d", int? lt = null, CancellationToken ct = default)
        {
            var q = new TimeRangeQuery { Lt = lt };
            return GetAsync(Lic("hsindex", "latest", code, PeriodOr(period)), q, null, ct);
        }

        /// <summary>
        /// Same validation and error text as StockIndicatorAsync. The path differs in its "hsindex"
        /// prefix and in having no dividend segment.
        /// </summary>
        public Task<object> IndexIndicatorAsync(
            string indicator, string code, string period = "d", TimeRangeQuery? q = null, CancellationToken ct = default)
        {
            var ind = indicator.Trim().ToLowerInvariant();
            if (!Indicators.Contains(ind))
            {
                throw new VelvatroApiException("indicator 须为 " + string.Join(",", Indicators) + "，收到: " + indicator);
            }

            // Example: IndexIndicatorAsync("kdj", "000001") yields
            // /hsindex/history/kdj/000001/d/{licence}.
            return GetAsync(Lic("hsindex", "history", ind, code, PeriodOr(period)), q, null, ct);
        }

        /// <summary>
        /// Shortcuts that pass lowercase literals already present in Indicators.
        /// </summary>
        public Task<object> IndexMacdAsync(string code, string period = "d", TimeRangeQuery? q = null, CancellationToken ct = default)
            => IndexIndicatorAsync("macd", code, period, q, ct);

        public Task<object> IndexMaAsync(string code, string period = "d", TimeRangeQuery? q = null, CancellationToken ct = default)
            => IndexIndicatorAsync("ma", code, period, q, ct);

        public Task<object> IndexBollAsync(string code, string period = "d", TimeRangeQuery? q = null, CancellationToken ct = default)
            => IndexIndicatorAsync("boll", code, period, q, ct);

        public Task<object> IndexKdjAsync(string code, string period = "d", TimeRangeQuery? q = null, CancellationToken ct = default)
            => IndexIndicatorAsync("kdj", code, period, q, ct);

        /// <summary>
        /// Index real-time quote; there is no "five" variant for indices in this group.
        /// </summary>
        public Task<object> IndexRealTimeAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("hsindex", "real", "time", code), null, null, ct);

        /// <summary>
        /// Endpoints under "bj" use a literal second segment ("list", "stock", "index") to pick the
        /// resource; the list calls add "all" or "index".
        /// </summary>
        public Task<object> BjStockListAsync(CancellationToken ct = default) => GetAsync(Lic("bj", "list", "all"), null, null, ct);

        public Task<object> BjIndexListAsync(CancellationToken ct = default) => GetAsync(Lic("bj", "list", "index"), null, null, ct);

        /// <summary>
        /// "stock" or "index" comes before "real" here, unlike the hsstock real-time paths.
        /// </summary>
        public Task<object> BjStockRealTimeAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("bj", "stock", "real", "time", code), null, null, ct);

        public Task<object> BjStockRealFiveAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("bj", "stock", "real", "five", code), null, null, ct);

        public Task<object> BjIndexRealTimeAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("bj", "index", "real", "time", code), null, null, ct);

        /// <summary>
        /// Same segment order and defaults as StockHistoryAsync, under the "bj" prefix.
        /// </summary>
        public Task<object> BjHistoryAsync(
            string code,
            string period = "d",
            string dividend = "n",
            TimeRangeQuery? q = null,
            CancellationToken ct = default)
            => GetAsync(Lic("bj", "history", code, PeriodOr(period), DivOr(dividend)), q, null, ct);

        /// <summary>
        /// Repeats the FinancialTables check from StockFinancialAsync; only the first path segment
        /// differs.
        /// </summary>
        public Task<object> BjFinancialAsync(
            string table, string code, TimeRangeQuery? q = null, CancellationToken ct = default)
        {
            var ft = table.Trim().ToLowerInvariant();
            if (!FinancialTables.Contains(ft))
            {
                throw new VelvatroApiException("table 须为 " + string.Join(",", FinancialTables) + "，收到: " + table);
            }

            // Resulting path: /bj/financial/{table}/{code}/{licence}.
            return GetAsync(Lic("bj", "financial", ft, code), q, null, ct);
        }

        /// <summary>
        /// Fixed-table shortcuts for the "bj" financial endpoint.
        /// </summary>
        public Task<object> BjBalanceAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => BjFinancialAsync("balance", code, q, ct);

        public Task<object> BjIncomeAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => BjFinancialAsync("income", code, q, ct);

        public Task<object> BjCashflowAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => BjFinancialAsync("cashflow", code, q, ct);

        public Task<object> BjPershareindexAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => BjFinancialAsync("pershareindex", code, q, ct);

        public Task<object> BjCapitalAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => BjFinancialAsync("capital", code, q, ct);

        public Task<object> BjShareholderCountAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => BjFinancialAsync("hm", code, q, ct);

        public Task<object> BjTopHoldersAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => BjFinancialAsync("topholder", code, q, ct);

        public Task<object> BjFlowHoldersAsync(string code, TimeRangeQuery? q = null, CancellationToken ct = default)
            => BjFinancialAsync("flowholder", code, q, ct);

        /// <summary>
        /// Fund endpoints under "fd"; the list variants differ only in the final literal before the
        /// licence.
        /// </summary>
        public Task<object> FundListAsync(CancellationToken ct = default) => GetAsync(Lic("fd", "list", "all"), null, null, ct);

        public Task<object> EtfListAsync(CancellationToken ct = default) => GetAsync(Lic("fd", "list", "etf"), null, null, ct);

        public Task<object> FundRealTimeAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("fd", "real", "time", code), null, null, ct);

        /// <summary>
        /// Endpoints under the "kc" prefix, with the same list/real/time/five layout as the fund
        /// and bj groups.
        /// </summary>
        public Task<object> StarStockListAsync(CancellationToken ct = default) => GetAsync(Lic("kc", "list", "all"), null, null, ct);

        public Task<object> StarRealTimeAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("kc", "real", "time", code), null, null, ct);

        public Task<object> StarRealFiveAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("kc", "real", "five", code), null, null, ct);

        /// <summary>
        /// The Hsdc* methods below take no arguments and send no query. Their prefixes vary
        /// ("hitc", "hilh", "himk", "hicw", "hibk", "higg", "hizj", "ht", "kzz"), and the path
        /// comes only from these literals, not from the method name.
        /// </summary>
        public Task<object> HsdcJrtsAsync(CancellationToken ct = default) => GetAsync(Lic("hitc", "jrts"), null, null, ct);

        public Task<object> HsdcRzrqzlAsync(CancellationToken ct = default) => GetAsync(Lic("hitc", "rzrqzl"), null, null, ct);

        public Task<object> HsdcRzrqmxAsync(CancellationToken ct = default) => GetAsync(Lic("hitc", "rzrqmx"), null, null, ct);

        public Task<object> HsdcDzjyAsync(CancellationToken ct = default) => GetAsync(Lic("hitc", "dzjy"), null, null, ct);

        public Task<object> HsdcJjxsAsync(CancellationToken ct = default) => GetAsync(Lic("hitc", "jjxs"), null, null, ct);

        public Task<object> HsdcDxsyAsync(CancellationToken ct = default) => GetAsync(Lic("hitc", "dxsy"), null, null, ct);

        public Task<object> HsdcLsfhAsync(CancellationToken ct = default) => GetAsync(Lic("hitc", "lsfh"), null, null, ct);

        /// <summary>
        /// These two use the "hilh" prefix even though they share the Hsdc naming.
        /// </summary>
        public Task<object> HsdcHilhMrxqAsync(CancellationToken ct = default) => GetAsync(Lic("hilh", "mrxq"), null, null, ct);

        public Task<object> HsdcHilhXwmxAsync(CancellationToken ct = default) => GetAsync(Lic("hilh", "xwmx"), null, null, ct);

        /// <summary>
        /// The "himk" group: each method is one literal segment plus the licence.
        /// </summary>
        public Task<object> HsdcHimkJdzgzdAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "jdzgzd"), null, null, ct);

        public Task<object> HsdcHimkPzxgAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "pzxg"), null, null, ct);

        public Task<object> HsdcHimkPzxdAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "pzxd"), null, null, ct);

        public Task<object> HsdcHimkCjzzAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "cjzz"), null, null, ct);

        public Task<object> HsdcHimkCjzjAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "cjzj"), null, null, ct);

        public Task<object> HsdcHimkLxflAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "lxfl"), null, null, ct);

        public Task<object> HsdcHimkLxslAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "lxsl"), null, null, ct);

        public Task<object> HsdcHimkLxszAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "lxsz"), null, null, ct);

        public Task<object> HsdcHimkLxxdAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "lxxd"), null, null, ct);

        public Task<object> HsdcHimkZzdAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "zzd"), null, null, ct);

        public Task<object> HsdcHimkYzdAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "yzd"), null, null, ct);

        public Task<object> HsdcHimkZqsgAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "zqsg"), null, null, ct);

        public Task<object> HsdcHimkMqsgAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "mqsg"), null, null, ct);

        public Task<object> HsdcHimkLtszphAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "ltszph"), null, null, ct);

        public Task<object> HsdcHimkSylAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "syl"), null, null, ct);

        public Task<object> HsdcHimkSjlAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "sjl"), null, null, ct);

        public Task<object> HsdcHimkRoeAsync(CancellationToken ct = default) => GetAsync(Lic("himk", "roe"), null, null, ct);

        /// <summary>
        /// Single-method groups under "hicw" and "hibk".
        /// </summary>
        public Task<object> HsdcHicwLrAsync(CancellationToken ct = default) => GetAsync(Lic("hicw", "lr"), null, null, ct);

        public Task<object> HsdcHibkZjhhyAsync(CancellationToken ct = default) => GetAsync(Lic("hibk", "zjhhy"), null, null, ct);

        public Task<object> HsdcHibkGnbkAsync(CancellationToken ct = default) => GetAsync(Lic("hibk", "gnbk"), null, null, ct);

        /// <summary>
        /// The "higg" group: each path has two literals plus the licence.
        /// </summary>
        public Task<object> HsdcJlrAsync(CancellationToken ct = default) => GetAsync(Lic("higg", "jlr"), null, null, ct);

        public Task<object> HsdcJlrlAsync(CancellationToken ct = default) => GetAsync(Lic("higg", "jlrl"), null, null, ct);

        public Task<object> HsdcZljlrAsync(CancellationToken ct = default) => GetAsync(Lic("higg", "zljlr"), null, null, ct);

        public Task<object> HsdcZljlrlAsync(CancellationToken ct = default) => GetAsync(Lic("higg", "zljlrl"), null, null, ct);

        public Task<object> HsdcShzlrAsync(CancellationToken ct = default) => GetAsync(Lic("higg", "shzlr"), null, null, ct);

        public Task<object> HsdcShjlrlAsync(CancellationToken ct = default) => GetAsync(Lic("higg", "shjlrl"), null, null, ct);

        /// <summary>
        /// The "hizj" group: same two-segment pattern as "higg".
        /// </summary>
        public Task<object> HsdcZjhAsync(CancellationToken ct = default) => GetAsync(Lic("hizj", "zjh"), null, null, ct);

        public Task<object> HsdcBkAsync(CancellationToken ct = default) => GetAsync(Lic("hizj", "bk"), null, null, ct);

        public Task<object> HsdcGgzlAsync(CancellationToken ct = default) => GetAsync(Lic("hizj", "ggzl"), null, null, ct);

        public Task<object> HsdcLxlrAsync(CancellationToken ct = default) => GetAsync(Lic("hizj", "lxlr"), null, null, ct);

        /// <summary>
        /// The "ht/nbzj" group: most methods have a fixed third segment. A few append one caller
        /// value before the licence.
        /// </summary>
        public Task<object> HsdcNbzjLxglAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "lxgl"), null, null, ct);

        /// <summary>
        /// jd is inserted verbatim after "bxls"; an empty value is dropped, leaving
        /// /ht/nbzj/bxls/{licence}.
        /// </summary>
        public Task<object> HsdcNbzjBxlsAsync(string jd, CancellationToken ct = default)
            => GetAsync(Lic("ht", "nbzj", "bxls", jd), null, null, ct);

        public Task<object> HsdcNbzjNxlsAsync(string jd, CancellationToken ct = default)
            => GetAsync(Lic("ht", "nbzj", "nxls", jd), null, null, ct);

        public Task<object> HsdcNbzjBxzlAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "bxzl"), null, null, ct);

        public Task<object> HsdcNbzjNxzlAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "nxzl"), null, null, ct);

        public Task<object> HsdcNbzjHgtcAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "hgtc"), null, null, ct);

        public Task<object> HsdcNbzjSgtcAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "sgtc"), null, null, ct);

        public Task<object> HsdcNbzjGgthAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "ggth"), null, null, ct);

        public Task<object> HsdcNbzjGgtsAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "ggts"), null, null, ct);

        public Task<object> HsdcNbzjAhAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "ah"), null, null, ct);

        public Task<object> HsdcNbzjHgtsAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "hgts"), null, null, ct);

        public Task<object> HsdcNbzjSgtsAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "sgts"), null, null, ct);

        public Task<object> HsdcNbzjHcjdAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "hcjd"), null, null, ct);

        public Task<object> HsdcNbzjScjdAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "scjd"), null, null, ct);

        /// <summary>
        /// The *pm variants append the caller's zq after the fixed segment, in the same way the
        /// bxls/nxls variants append jd.
        /// </summary>
        public Task<object> HsdcNbzjBxpmAsync(string zq, CancellationToken ct = default)
            => GetAsync(Lic("ht", "nbzj", "bxpm", zq), null, null, ct);

        public Task<object> HsdcNbzjHgpmAsync(string zq, CancellationToken ct = default)
            => GetAsync(Lic("ht", "nbzj", "hgpm", zq), null, null, ct);

        public Task<object> HsdcNbzjSgpmAsync(string zq, CancellationToken ct = default)
            => GetAsync(Lic("ht", "nbzj", "sgpm", zq), null, null, ct);

        /// <summary>
        /// Parameterless tail of the "ht/nbzj" group.
        /// </summary>
        public Task<object> HsdcNbzjHglsAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "hgls"), null, null, ct);

        public Task<object> HsdcNbzjShlsAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "shls"), null, null, ct);

        public Task<object> HsdcNbzjGhlsAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "ghls"), null, null, ct);

        public Task<object> HsdcNbzjGslsAsync(CancellationToken ct = default) => GetAsync(Lic("ht", "nbzj", "gsls"), null, null, ct);

        /// <summary>
        /// These three methods use the "kzz" prefix despite their Hsdc names.
        /// </summary>
        public Task<object> HsdcListAsync(CancellationToken ct = default) => GetAsync(Lic("kzz", "list"), null, null, ct);

        public Task<object> HsdcComparisonAsync(CancellationToken ct = default) => GetAsync(Lic("kzz", "comparison"), null, null, ct);

        public Task<object> HsdcSpotAsync(CancellationToken ct = default) => GetAsync(Lic("kzz", "spot"), null, null, ct);

        /// <summary>
        /// Fundc* methods use the "js" prefix followed by three fixed literals, so each maps to
        /// exactly one path with no caller input.
        /// </summary>
        public Task<object> FundcPmKfjzgAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "pm", "kfjzg", "kfsjj_gpxjj_zsx"), null, null, ct);

        public Task<object> FundcPmKfjzqAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "pm", "kfjzq", "kfsjj_hbxjj_hba"), null, null, ct);

        public Task<object> FundcPmFbjzAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "pm", "fbjz", "kfsjj_fbqy_ctfj"), null, null, ct);

        public Task<object> FundcPmKfpmAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "pm", "kfpm", "kfsjj_gpxjj_zsx"), null, null, ct);

        public Task<object> FundcPmFbpmAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "pm", "fbpm", "kfsjj_fbqy_ctfj"), null, null, ct);

        public Task<object> FundcPmFzyjAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "pm", "fzyj", "kfsjj_fjgs_wjzqx"), null, null, ct);

        public Task<object> FundcJfKffhAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "jf", "kffh", "kfsjj_gpxjj_zsx"), null, null, ct);

        public Task<object> FundcJfFzfhAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "jf", "fzfh", "kfsjj_fjgs_wjzqx"), null, null, ct);

        public Task<object> FundcGmKfgmAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "gm", "kfgm", "kfsjj_gpxjj_zsx"), null, null, ct);

        public Task<object> FundcGmFbgmAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "gm", "fbgm", "kfsjj_fbqy_ctfj"), null, null, ct);

        public Task<object> FundcGmFzgmAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "gm", "fzgm", "kfsjj_fjgs_wjzqx"), null, null, ct);

        /// <summary>
        /// yyyy_j is inserted verbatim as the fourth segment; no format check is made here.
        /// </summary>
        public Task<object> FundcOtherJjzcAsync(string yyyy_j, CancellationToken ct = default)
            => GetAsync(Lic("js", "other", "jjzc", yyyy_j), null, null, ct);

        public Task<object> FundcOtherZcbdAsync(string yyyy_j, CancellationToken ct = default)
            => GetAsync(Lic("js", "other", "zcbd", yyyy_j), null, null, ct);

        /// <summary>
        /// Unlike the other FundcOther*Async methods, this one has a fixed trailing segment and takes
        /// no argument.
        /// </summary>
        public Task<object> FundcOtherDxjgAsync(CancellationToken ct = default)
            => GetAsync(Lic("js", "other", "dxjg", "yh"), null, null, ct);

        /// <summary>
        /// Fundf10* methods use the "jj" prefix: parameterless list endpoints have one literal, and
        /// per-fund endpoints append the code.
        /// </summary>
        public Task<object> Fundf10AllAsync(CancellationToken ct = default) => GetAsync(Lic("jj", "all"), null, null, ct);

        public Task<object> Fundf10GzlbAsync(CancellationToken ct = default) => GetAsync(Lic("jj", "gzlb"), null, null, ct);

        /// <summary>
        /// Per-fund endpoints: /jj/{literal}/{code}/{licence}, with no query or time range.
        /// </summary>
        public Task<object> Fundf10PzzzgzAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "pzzzgz", code), null, null, ct);

        public Task<object> Fundf10HqzksjzAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "hqzksjz", code), null, null, ct);

        public Task<object> Fundf10JjyjAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "jjyj", code), null, null, ct);

        public Task<object> Fundf10JjfhAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "jjfh", code), null, null, ct);

        public Task<object> Fundf10JjgmAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "jjgm", code), null, null, ct);

        public Task<object> Fundf10FbsAsync(CancellationToken ct = default) => GetAsync(Lic("jj", "fbs"), null, null, ct);

        public Task<object> Fundf10EtfAsync(CancellationToken ct = default) => GetAsync(Lic("jj", "etf"), null, null, ct);

        public Task<object> Fundf10LofAsync(CancellationToken ct = default) => GetAsync(Lic("jj", "lof"), null, null, ct);

        public Task<object> Fundf10JjgkAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "jjgk", code), null, null, ct);

        public Task<object> Fundf10ZrjlAsync(CancellationToken ct = default) => GetAsync(Lic("jj", "zrjl"), null, null, ct);

        public Task<object> Fundf10LsjzAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "lsjz", code), null, null, ct);

        public Task<object> Fundf10FhpsAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "fhps", code), null, null, ct);

        public Task<object> Fundf10JdtjAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "jdtj", code), null, null, ct);

        public Task<object> Fundf10JdzfmxAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "jdzfmx", code), null, null, ct);

        public Task<object> Fundf10GpccAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "gpcc", code), null, null, ct);

        public Task<object> Fundf10ZqccAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "zqcc", code), null, null, ct);

        public Task<object> Fundf10HypzAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "hypz", code), null, null, ct);

        public Task<object> Fundf10ZcpzAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "zcpz", code), null, null, ct);

        public Task<object> Fundf10GmbdAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "gmbd", code), null, null, ct);

        public Task<object> Fundf10CyrjgAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("jj", "cyrjg", code), null, null, ct);

        /// <summary>
        /// Factor catalogue endpoints; no code is taken.
        /// </summary>
        public Task<object> FactorListAsync(CancellationToken ct = default) => GetAsync(Lic("factor", "list"), null, null, ct);

        public Task<object> FactorCategoriesAsync(CancellationToken ct = default)
            => GetAsync(Lic("factor", "categories"), null, null, ct);

        public Task<object> FactorValuationAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "valuation", code), null, null, ct);

        public Task<object> FactorQualityAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "quality", code), null, null, ct);

        public Task<object> FactorGrowthAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "growth", code), null, null, ct);

        public Task<object> FactorMomentumAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "momentum", code), null, null, ct);

        public Task<object> FactorCapitalAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "capital", code), null, null, ct);

        public Task<object> FactorSignalAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "signal", code), null, null, ct);

        public Task<object> FactorRiskAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "risk", code), null, null, ct);

        public Task<object> FactorDividendAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "dividend", code), null, null, ct);

        public Task<object> FactorScaleAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "scale", code), null, null, ct);

        public Task<object> FactorSentimentAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "sentiment", code), null, null, ct);

        public Task<object> FactorAllAsync(string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "all", code), null, null, ct);

        /// <summary>
        /// factor_id is placed directly after "rank", and after "top", "history" or "percentile" in
        /// the methods below.
        /// </summary>
        public Task<object> FactorRankAsync(string factor_id, CancellationToken ct = default)
            => GetAsync(Lic("factor", "rank", factor_id), null, null, ct);

        /// <summary>
        /// The two arguments are appended in order: factor_id first, then arg. If either is empty
        /// it is dropped, which shifts the other segments left.
        /// </summary>
        public Task<object> FactorTopAsync(string factor_id, string arg, CancellationToken ct = default)
            => GetAsync(Lic("factor", "top", factor_id, arg), null, null, ct);

        /// <summary>
        /// Path is /factor/history/{factor_id}/{code}/{licence}; percentile uses the same layout.
        /// </summary>
        public Task<object> FactorHistoryAsync(string factor_id, string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "history", factor_id, code), null, null, ct);

        public Task<object> FactorPercentileAsync(string factor_id, string code, CancellationToken ct = default)
            => GetAsync(Lic("factor", "percentile", factor_id, code), null, null, ct);

        /// <summary>
        /// Supplies the default period for history and latest paths, so that segment is never
        /// dropped by GetAsync.
        /// </summary>
        private static string PeriodOr(string? period)
        {
            // Only null and "" fall back to "d"; whitespace such as " " is kept and sent as given.
            return string.IsNullOrEmpty(period) ? "d" : period;
        }

        /// <summary>
        /// Same fallback rule as PeriodOr, for the dividend segment.
        /// </summary>
        private static string DivOr(string? dividend)
        {
            // Null or "" becomes "n"; any other value, including ones that are not recognised,
            // passes through unchanged.
            return string.IsNullOrEmpty(dividend) ? "n" : dividend;
        }
    }
}
