/*
 * Sends each client method to the in-process StubServer, which echoes back the path segments
 * before the licence and the query it received. This lets each test compare the URL a method built
 * against the expected one. The Job tests cover one area of the client each. The later tests pin
 * down rules those areas share: whitelist names are normalised, blank segments are dropped,
 * StockSsjyMoreAsync accepts only certain argument forms, and MapAsync limits concurrency and
 * keeps order. Helpers Sent and SentAll decode and compare the echo, and RefusedBeforeAnyRequest
 * checks that bad arguments throw synchronously.
 */
using System.Text.Json;
using CalleNo.Exceptions;

namespace CalleNo.Tests
{
    /// <summary>
    /// One test for each job of the client, through the stand-in service, then the rules the jobs
    /// rest on.
    /// </summary>
    public sealed class VelvatroClientTests : IClassFixture<StubFixture>, IDisposable
    {
        private const string Code = "sh600000";

        private readonly StubFixture _stub;
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own client, disposed
        /// by Dispose below.
        /// </summary>
        private readonly VelvatroClient _client;

        public VelvatroClientTests(StubFixture stub)
        {
            _stub = stub;
            // With no retries, any failing request throws on its first attempt and keeps the tests
            // fast.
            _client = new VelvatroClient(StubFixture.Licence, stub.BaseUrl, maxRetries: 0);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>
        /// Checks the path segments before the licence (joined by "/") and the query that the
        /// stand-in received. The stand-in answers only when the licence is the last segment.
        /// </summary>
        private static async Task Sent(Task<object> call, string path, string query = "")
        {
            // The transport returns a JsonElement boxed as object, so the cast recovers it.
            var json = (JsonElement)await call;
            // Segments arrive unescaped and in order. ["hslt", "sectors", "银行"] joins to
            // "hslt/sectors/银行".
            Assert.Equal(path, string.Join("/", Segments(json)));
            // Each query pair becomes "name=value", joined by "&" in the order the JSON lists
            // them. The default "" means the request must carry no query at all. For example, St,
            // Et and Lt give "st=20240101&et=20240131&lt=5".
            Assert.Equal(query, string.Join("&", json.GetProperty("query").EnumerateObject().Select(p => p.Name + "=" + p.Value.GetString())));
        }

        /// <summary>Each call must reach prefix + names[i] + suffix.</summary>
        private static async Task SentAll(string prefix, IReadOnlyList<string> names, string suffix, params Task<object>[] calls)
        {
            // This guards against a name list and a call list of different lengths, which would
            // otherwise pair names with the wrong calls.
            Assert.Equal(names.Count, calls.Length);
            for (var i = 0; i < calls.Length; i++)
            {
                // All the calls were started when the array was built, so they run together and
                // are only checked one by one here.
                await Sent(calls[i], prefix + names[i] + suffix);
            }
        }

        /// <summary>
        /// The call must throw before it returns a task, so no request is made.
        /// </summary>
        private static void RefusedBeforeAnyRequest(Func<Task> call)
        {
            // call() is invoked but its task is never awaited, so only an exception thrown before
            // a task is returned gets recorded. A failure inside the task would leave the record
            // null and fail this check.
            Assert.IsType<VelvatroApiException>(Record.Exception(() => { call(); }));
        }

        private static string?[] Segments(object json)
        {
            // The stub puts the path segments before the licence into "segments"; the licence
            // itself is not included.
            return ((JsonElement)json).GetProperty("segments").EnumerateArray().Select(s => s.GetString()).ToArray();
        }

        [Fact]
        public async Task Job01_ClientAndLicence()
        {
            // A licence that is only whitespace is refused when the client is built.
            Assert.Throws<VelvatroApiException>(() => new VelvatroClient("  ", _stub.BaseUrl));
            // The test expects the licence to be trimmed and a base URL with a trailing slash to
            // be accepted.
            using var client = new VelvatroClient(" old-key ", _stub.BaseUrl + "/", maxRetries: 0);
            Assert.Equal("old-key", client.Licence);

            // The new licence is trimmed before use, as at construction.
            client.SetLicence(" " + StubFixture.Licence + " ");
            // Setting a blank licence throws and leaves the previous licence in place, as the next
            // assertion checks.
            Assert.Throws<VelvatroApiException>(() => client.SetLicence(" "));
            Assert.Equal(StubFixture.Licence, client.Licence);
            // The request succeeds only because the licence now matches the stub's; the old one
            // would get 401.
            await Sent(client.StockListAsync(), "hslt/list");

            // After Close, further calls must throw ObjectDisposedException rather than
            // VelvatroApiException.
            client.Close();
            await Assert.ThrowsAsync<ObjectDisposedException>(() => client.StockListAsync());
        }

        [Fact]
        public async Task Job02_MarketListsAndSectors()
        {
            await Sent(_client.StockListAsync(), "hslt/list");
            await Sent(_client.NewStockCalendarAsync(), "hslt/new");
            await Sent(_client.SectorsListAsync(), "hslt/sectorslist");
            await Sent(_client.PrimarySectorsListAsync(), "hslt/primarylist");
            await Sent(_client.SectorDetailAsync("银行"), "hslt/sectors/银行");
        }

        [Fact]
        public async Task Job03_StockHistory()
        {
            var q = new TimeRangeQuery { St = "20240101", Et = "20240131", Lt = 5 };
            // The test expects the defaults "d" and "n" as the last two path segments, and St, Et
            // and Lt as the query.
            await Sent(_client.StockHistoryAsync(Code, q: q), "hsstock/history/sh600000/d/n", "st=20240101&et=20240131&lt=5");
            // Explicit period and adjust values replace the defaults, and the trailing 3 is sent
            // as lt.
            await Sent(_client.StockLatestAsync(Code, "w", "f", 3), "hsstock/latest/sh600000/w/f", "lt=3");
            await Sent(_client.StockLatestAsync(Code), "hsstock/latest/sh600000/d/n");
            // Null and empty period or adjust values are expected to fall back to the same
            // defaults "d/n".
            await Sent(_client.StockVipHistoryAsync(Code, null!, ""), "hsstock/vip/sh600000/d/n");
            await Sent(_client.StockStoppriceAsync(Code, new TimeRangeQuery { St = "20240101" }), "hsstock/stopprice/history/sh600000", "st=20240101");
            await Sent(_client.StockIndicatorsAsync(Code), "hsstock/indicators/sh600000");
        }

        [Fact]
        public async Task Job04_TechnicalIndicators()
        {
            await Sent(_client.StockIndicatorAsync("boll", Code, "m", "b"), "hsstock/history/boll/sh600000/m/b");
            // The four calls are listed in the same order as the names in
            // VelvatroClient.Indicators, so each call is paired with its own name.
            await SentAll(
                "hsstock/history/", VelvatroClient.Indicators, "/sh600000/d/n",
                _client.StockMacdAsync(Code), _client.StockMaAsync(Code), _client.StockBollAsync(Code), _client.StockKdjAsync(Code));
            // Index indicator paths end at the period and have no adjust segment, unlike stock
            // paths.
            await Sent(_client.IndexIndicatorAsync("kdj", "sh000001", "w"), "hsindex/history/kdj/sh000001/w");
            await SentAll(
                "hsindex/history/", VelvatroClient.Indicators, "/sh000001/d",
                _client.IndexMacdAsync("sh000001"), _client.IndexMaAsync("sh000001"), _client.IndexBollAsync("sh000001"), _client.IndexKdjAsync("sh000001"));
        }

        [Fact]
        public async Task Job05_RealTimeQuotesAndTrades()
        {
            await Sent(_client.StockRealTimeAsync(Code), "hsstock/real/time/sh600000");
            await Sent(_client.StockRealFiveAsync(Code), "hsstock/real/five/sh600000");
            await Sent(_client.StockSsjyAsync(Code), "hsrl/ssjy/sh600000");
            await Sent(_client.StockSsjyAllAsync(), "hsrl/ssjy/all");
            await Sent(_client.StockRealAllAsync(), "hsrl/real/all");
            // Codes are expected to be trimmed and blanks removed before the list is joined with
            // commas: " sh600000", "" and "sz000002 " become "sh600000,sz000002".
            await Sent(_client.StockSsjyMoreAsync(new List<string> { " sh600000", "", "sz000002 " }), "hsrl/ssjy_more", "stock_codes=sh600000,sz000002");
            await Sent(_client.StockZbjyAsync(Code), "hsrl/zbjy/sh600000");
            await Sent(_client.StockTransactionAsync(Code, new TimeRangeQuery { Lt = 10 }), "hsstock/history/transaction/sh600000", "lt=10");
        }

        [Fact]
        public async Task Job06_FinancialStatements()
        {
            await Sent(_client.StockFinancialAsync("income", Code, new TimeRangeQuery { Et = "20231231" }), "hsstock/financial/income/sh600000", "et=20231231");
            // The same FinancialTables list serves both the Shanghai/Shenzhen and the Beijing
            // calls below, in the same order of eight calls.
            await SentAll(
                "hsstock/financial/", VelvatroClient.FinancialTables, "/sh600000",
                _client.StockBalanceAsync(Code), _client.StockIncomeAsync(Code), _client.StockCashflowAsync(Code), _client.StockPershareindexAsync(Code),
                _client.StockCapitalAsync(Code), _client.StockShareholderCountAsync(Code), _client.StockTopHoldersAsync(Code), _client.StockFlowHoldersAsync(Code));
            await Sent(_client.StockInstrumentAsync(Code), "hsstock/instrument/sh600000");
            await Sent(_client.BjFinancialAsync("hm", "bj430047"), "bj/financial/hm/bj430047");
            await SentAll(
                "bj/financial/", VelvatroClient.FinancialTables, "/bj430047",
                _client.BjBalanceAsync("bj430047"), _client.BjIncomeAsync("bj430047"), _client.BjCashflowAsync("bj430047"), _client.BjPershareindexAsync("bj430047"),
                _client.BjCapitalAsync("bj430047"), _client.BjShareholderCountAsync("bj430047"), _client.BjTopHoldersAsync("bj430047"), _client.BjFlowHoldersAsync("bj430047"));
        }

        [Fact]
        public async Task Job07_CompanyProfile()
        {
            await Sent(_client.CompanyAsync("cwzb", Code), "hscp/cwzb/sh600000");
            // HscpSlugs must list its sixteen entries in the order these calls appear.
            await SentAll(
                "hscp/", VelvatroClient.HscpSlugs, "/sh600000",
                _client.CompanyProfileAsync(Code), _client.CompanyIndexesAsync(Code), _client.CompanyDirectorsAsync(Code), _client.CompanyExecutivesAsync(Code),
                _client.CompanySupervisorsAsync(Code), _client.CompanyTop10HoldersAsync(Code), _client.CompanyTop10FloatHoldersAsync(Code), _client.CompanyHolderChangeAsync(Code),
                _client.CompanyDividendsAsync(Code), _client.CompanySeoAsync(Code), _client.CompanyUnlockAsync(Code), _client.CompanyFundHoldingAsync(Code),
                _client.CompanyEarningsForecastAsync(Code), _client.CompanyFinancialIndexAsync(Code), _client.CompanyQuarterProfitAsync(Code), _client.CompanyQuarterCashflowAsync(Code));
        }

        [Fact]
        public async Task Job08_StockPools()
        {
            await Sent(_client.StockPoolAsync("qsgc", "2024-05-10"), "hslt/qsgc/2024-05-10");
            // Each pool method puts its pool type from PoolTypes and then the date into the path.
            await SentAll(
                "hslt/", VelvatroClient.PoolTypes, "/2024-05-10",
                _client.LimitUpPoolAsync("2024-05-10"), _client.LimitDownPoolAsync("2024-05-10"), _client.StrongPoolAsync("2024-05-10"),
                _client.NewStockPoolAsync("2024-05-10"), _client.BrokenBoardPoolAsync("2024-05-10"));
        }

        [Fact]
        public async Task Job09_ConceptsQaAndAnnouncements()
        {
            await Sent(_client.ConceptTreeAsync(), "hszg/list");
            await Sent(_client.ConceptsOfStockAsync(Code), "hszg/zg/sh600000");
            await Sent(_client.StocksOfConceptAsync("BK0001"), "hszg/gg/BK0001");
            await Sent(_client.StockInteractiveqaAsync(Code, new TimeRangeQuery { Lt = 2 }), "hsstock/interactiveqa/sh600000", "lt=2");
            await Sent(_client.StockAnnouncementAsync(Code, new TimeRangeQuery { St = "20240101" }), "hsstock/announcement/sh600000", "st=20240101");
        }

        [Fact]
        public async Task Job10_Indexes()
        {
            await Sent(_client.IndexListAsync(), "hsindex/list");
            await Sent(_client.IndexHistoryAsync("sh000001", "w", new TimeRangeQuery { St = "20240101" }), "hsindex/history/sh000001/w", "st=20240101");
            await Sent(_client.IndexLatestAsync("sh000001", lt: 2), "hsindex/latest/sh000001/d", "lt=2");
            await Sent(_client.IndexRealTimeAsync("sh000001"), "hsindex/real/time/sh000001");
        }

        [Fact]
        public async Task Job11_BeijingExchange()
        {
            await Sent(_client.BjStockListAsync(), "bj/list/all");
            await Sent(_client.BjIndexListAsync(), "bj/list/index");
            await Sent(_client.BjStockRealTimeAsync("bj430047"), "bj/stock/real/time/bj430047");
            await Sent(_client.BjStockRealFiveAsync("bj430047"), "bj/stock/real/five/bj430047");
            await Sent(_client.BjIndexRealTimeAsync("bj899050"), "bj/index/real/time/bj899050");
            await Sent(_client.BjHistoryAsync("bj430047", q: new TimeRangeQuery { Lt = 1 }), "bj/history/bj430047/d/n", "lt=1");
        }

        [Fact]
        public async Task Job12_FundsEtfsAndStarMarket()
        {
            await Sent(_client.FundListAsync(), "fd/list/all");
            await Sent(_client.EtfListAsync(), "fd/list/etf");
            await Sent(_client.FundRealTimeAsync("510300"), "fd/real/time/510300");
            await Sent(_client.StarStockListAsync(), "kc/list/all");
            await Sent(_client.StarRealTimeAsync("sh688001"), "kc/real/time/sh688001");
            await Sent(_client.StarRealFiveAsync("sh688001"), "kc/real/five/sh688001");
        }

        [Fact]
        public async Task Job13_DataCentreRankings()
        {
            // The method names do not spell out their paths, so each expected path is written in
            // full.
            await Sent(_client.HsdcJrtsAsync(), "hitc/jrts");
            await Sent(_client.HsdcHilhXwmxAsync(), "hilh/xwmx");
            await Sent(_client.HsdcHimkRoeAsync(), "himk/roe");
            await Sent(_client.HsdcHicwLrAsync(), "hicw/lr");
            await Sent(_client.HsdcHibkGnbkAsync(), "hibk/gnbk");
            await Sent(_client.HsdcZljlrAsync(), "higg/zljlr");
            await Sent(_client.HsdcLxlrAsync(), "hizj/lxlr");
        }

        [Fact]
        public async Task Job14_NorthboundCapital()
        {
            await Sent(_client.HsdcNbzjLxglAsync(), "ht/nbzj/lxgl");
            await Sent(_client.HsdcNbzjNxlsAsync("3"), "ht/nbzj/nxls/3");
            await Sent(_client.HsdcNbzjSgpmAsync("5"), "ht/nbzj/sgpm/5");
            await Sent(_client.HsdcNbzjGslsAsync(), "ht/nbzj/gsls");
        }

        [Fact]
        public async Task Job15_ConvertibleBonds()
        {
            await Sent(_client.HsdcListAsync(), "kzz/list");
            await Sent(_client.HsdcComparisonAsync(), "kzz/comparison");
            await Sent(_client.HsdcSpotAsync(), "kzz/spot");
        }

        [Fact]
        public async Task Job16_FundCentreRankings()
        {
            // These calls take no argument, and the test expects their full multi-part paths,
            // including the trailing segments.
            await Sent(_client.FundcPmKfjzqAsync(), "js/pm/kfjzq/kfsjj_hbxjj_hba");
            await Sent(_client.FundcJfFzfhAsync(), "js/jf/fzfh/kfsjj_fjgs_wjzqx");
            await Sent(_client.FundcGmFbgmAsync(), "js/gm/fbgm/kfsjj_fbqy_ctfj");
            await Sent(_client.FundcOtherZcbdAsync("2024_1"), "js/other/zcbd/2024_1");
            await Sent(_client.FundcOtherDxjgAsync(), "js/other/dxjg/yh");
        }

        [Fact]
        public async Task Job17_FundF10()
        {
            await Sent(_client.Fundf10AllAsync(), "jj/all");
            await Sent(_client.Fundf10JjgkAsync("000001"), "jj/jjgk/000001");
            await Sent(_client.Fundf10CyrjgAsync("000001"), "jj/cyrjg/000001");
        }

        [Fact]
        public async Task Job18_Factors()
        {
            await Sent(_client.FactorListAsync(), "factor/list");
            await Sent(_client.FactorValuationAsync(Code), "factor/valuation/sh600000");
            await Sent(_client.FactorTopAsync("pe", "10"), "factor/top/pe/10");
            await Sent(_client.FactorPercentileAsync("pe", Code), "factor/percentile/pe/sh600000");
        }

        [Fact]
        public async Task Job19_BatchFetchKeepsOrder()
        {
            var codes = new List<object?> { "sh600000", "sz000002", "sh601318" };

            // Three items with two workers forces at least one item to wait for a free worker.
            var results = await _client.MapAsync(code => _client.StockRealTimeAsync((string)code!), codes, maxWorkers: 2);

            // The last segment of each echo is the code that was requested, so the result at index
            // i must come from item i even though the requests overlap.
            Assert.Equal(codes, results.Select(r => (object?)Segments(r)[^1]));
        }

        [Fact]
        public async Task Job20_ServiceErrorsReachTheCaller()
        {
            // A licence the stub does not know gets 401, which the transport never retries, and
            // the message carries the status.
            using var refused = new VelvatroClient("wrong-licence", _stub.BaseUrl, maxRetries: 0);
            var e = await Assert.ThrowsAsync<VelvatroApiException>(() => refused.StockListAsync());
            Assert.Contains("401", e.Message);

            // FreePort returns a port with nothing listening on it, so each attempt is refused.
            // After one retry the HttpRequestException is kept as the inner exception.
            using var unreachable = new VelvatroClient(StubFixture.Licence, "http://127.0.0.1:" + StubFixture.FreePort(), maxRetries: 1);
            e = await Assert.ThrowsAsync<VelvatroApiException>(() => unreachable.StockListAsync());
            Assert.IsType<HttpRequestException>(e.InnerException);
        }

        [Fact]
        public async Task WhitelistNamesAreNormalisedAndUnknownOnesRefusedBeforeAnyRequest()
        {
            // Whitelist names are expected to be trimmed and lower-cased: " MACD " reaches the
            // path as "macd".
            await Sent(_client.StockIndicatorAsync(" MACD ", Code), "hsstock/history/macd/sh600000/d/n");
            await Sent(_client.IndexIndicatorAsync("Ma", "sh000001"), "hsindex/history/ma/sh000001/d");
            await Sent(_client.StockFinancialAsync(" Balance", Code), "hsstock/financial/balance/sh600000");
            await Sent(_client.BjFinancialAsync("CAPITAL ", "bj430047"), "bj/financial/capital/bj430047");
            await Sent(_client.CompanyAsync(" GSJJ ", Code), "hscp/gsjj/sh600000");
            await Sent(_client.StockPoolAsync("ZTGC", "2024-05-10"), "hslt/ztgc/2024-05-10");

            // Each unknown name must throw synchronously, before any request is made.
            RefusedBeforeAnyRequest(() => _client.StockIndicatorAsync("rsi", Code));
            RefusedBeforeAnyRequest(() => _client.IndexIndicatorAsync("rsi", "sh000001"));
            RefusedBeforeAnyRequest(() => _client.StockFinancialAsync("profit", Code));
            RefusedBeforeAnyRequest(() => _client.BjFinancialAsync("profit", "bj430047"));
            RefusedBeforeAnyRequest(() => _client.CompanyAsync("abc", Code));
            RefusedBeforeAnyRequest(() => _client.StockPoolAsync("xx", "2024-05-10"));
        }

        [Fact]
        public async Task EmptySegmentsAreDroppedAndSlashStaysInsideItsSegment()
        {
            // A null date is expected to drop its segment rather than leave an empty one, giving
            // "hslt/dtgc".
            await Sent(_client.StockPoolAsync("dtgc", null!), "hslt/dtgc");
            // An empty code drops its segment. An empty St and a null Et add no query parameters,
            // as BuildQuery skips them.
            await Sent(_client.StockHistoryAsync("", q: new TimeRangeQuery { St = "", Et = null }), "hsstock/history/d/n");

            // The slash and the space travel escaped inside one segment, and the stub unescapes
            // them only after splitting the path.
            var json = await _client.SectorDetailAsync("a/b c");

            Assert.Equal(new[] { "hslt", "sectors", "a/b c" }, Segments(json));
        }

        [Fact]
        public async Task SsjyMoreSendsStringAsGivenAndRefusesOtherTypes()
        {
            // A string argument is sent unchanged, with its leading space and empty entries kept.
            await Sent(_client.StockSsjyMoreAsync(" sh600000,,sz000002"), "hsrl/ssjy_more", "stock_codes= sh600000,,sz000002");
            // A list of only blanks leaves an empty value, which is still sent as "stock_codes=".
            await Sent(_client.StockSsjyMoreAsync(new[] { " ", "" }), "hsrl/ssjy_more", "stock_codes=");

            // An int and a null are both refused synchronously.
            RefusedBeforeAnyRequest(() => _client.StockSsjyMoreAsync(600000));
            RefusedBeforeAnyRequest(() => _client.StockSsjyMoreAsync(null!));
        }

        [Fact]
        public async Task MapAsyncCapsConcurrencyAndPassesFailuresOn()
        {
            // running and peak are shared by the concurrent delegates; each update locks on items
            // as the common monitor.
            var running = 0;
            var peak = 0;
            var items = Enumerable.Range(0, 8).Select(i => (object?)i).ToList();

            var results = await _client.MapAsync(
                async item =>
                {
                    lock (items)
                    {
                        // peak records the highest number of delegates in flight at once.
                        peak = Math.Max(peak, ++running);
                    }

                    // The delay keeps each delegate busy long enough for the others to overlap
                    // with it.
                    await Task.Delay(30);
                    lock (items)
                    {
                        running--;
                    }

                    return (int)item! * 2;
                },
                items,
                maxWorkers: 3);

            // Order is kept: the result at index i is item i doubled, whatever order the delegates
            // finish in.
            Assert.Equal(items.Select(i => (int)i! * 2), results);
            // No more than maxWorkers, which is 3 here, may run at once.
            Assert.InRange(peak, 1, 3);
            // With no items the delegate is never called, so the throwing delegate is never
            // reached and the result is empty.
            Assert.Empty(await _client.MapAsync<int>(_ => throw new InvalidOperationException(), new List<object?>()));
            // The delegate throws VelvatroApiException for the unknown slug, and MapAsync must
            // pass that same exception type on to its caller.
            await Assert.ThrowsAsync<VelvatroApiException>(
                () => _client.MapAsync(code => _client.CompanyAsync("abc", (string)code!), new List<object?> { Code }));
        }
    }
}
