/*
 * Calls a few client methods against the service at args[1] with licence args[0], printing each
 * result as JSON. It returns exit code 0 when every call succeeds, and 1 when any call throws
 * VelvatroApiException.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using CalleNo;
using CalleNo.Exceptions;

namespace Quickstart
{
    internal static class Program
    {
        /// <summary>Usage: Quickstart LICENCE BASE_URL</summary>
        private static async Task<int> Main(string[] args)
        {
            // The using declaration disposes the client when Main returns, on both the success
            // path and the error path.
            using var client = new VelvatroClient(args[0], args[1]);
            try
            {
                Print("StockListAsync", await client.StockListAsync());
                Print("StockHistoryAsync", await client.StockHistoryAsync(
                    "sh600000", q: new TimeRangeQuery { St = "20240101", Et = "20240131", Lt = 20 }));
                Print("StockMacdAsync", await client.StockMacdAsync("sh600000", period: "w"));
                Print("StockSsjyMoreAsync", await client.StockSsjyMoreAsync(new List<string> { "sh600000", "sz000002" }));
                // The items are typed object?, so the delegate casts each one back to string. Two
                // requests run at a time, and the results come back in the order of the list.
                var quotes = await client.MapAsync(
                    code => client.StockRealTimeAsync((string)code!), new List<object?> { "sh600000", "sz000002" }, maxWorkers: 2);
                Print("MapAsync(StockRealTimeAsync)", quotes);
                return 0;
            }
            catch (VelvatroApiException e)
            {
                Console.Error.WriteLine("请求被拒绝或失败: " + e.Message);
                return 1;
            }
        }

        private static void Print(string name, object json)
        {
            // The argument's declared type is object, so System.Text.Json serializes it by its
            // runtime type and writes a JsonElement back as its JSON text.
            Console.WriteLine(name + ": " + JsonSerializer.Serialize(json));
        }
    }
}
