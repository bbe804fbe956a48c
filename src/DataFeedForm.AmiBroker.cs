/*
 * Pushes per-ticker fundamentals into the automation server registered as Broker.Application
 * through late-bound COM calls, then saves its database. WriteAmiData creates the server object,
 * downloads icb.txt next to the running Broker executable, renames markets from a pipe-separated
 * download, and copies values from the metadata tables onto each stock whose ticker matches. The
 * cancelled callback is polled between stages and before each stock. Any exception ends the run
 * and is logged under worker=ami.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.AccessControl;
using System.Windows.Forms;
using Microsoft.CSharp;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;

namespace RenneBex
{
    public partial class DataFeedForm : Form
    {
        private void WriteAmiData(Hashtable[] metadata, Func<bool> cancelled)
        {
            // metadata needs at least 12 tables, all keyed by lowercased, trimmed ticker. Fields
            // are filled by index. For example, index 8 sets FullName and index 0 sets
            // BookValuePerShare.
            var bookValuePerShareMap = metadata[0];
            var epsMap = metadata[1];
            var epsEstCurrentYearMap = metadata[2];
            var epsEstNextQuarterMap = metadata[3];
            var epsEstNextYearMap = metadata[4];
            var marketIdMap = metadata[5];
            var forwardEpsMap = metadata[6];
            var icbMap = metadata[7];
            var fullNameMap = metadata[8];
            var profitMarginMap = metadata[9];
            var returnOnAssetsMap = metadata[10];
            var returnOnEquityMap = metadata[11];
            try
            {
                if (cancelled()) return;
                // Members are resolved at run time through dynamic dispatch. If the ProgID is not
                // registered, GetTypeFromProgID returns null and CreateInstance throws, which goes
                // straight to the catch block.
                dynamic trader = Activator.CreateInstance(Type.GetTypeFromProgID("Broker.Application"));
                var processes = Process.GetProcessesByName("Broker");
                // The download repeats once per process named Broker. With none running, nothing
                // is downloaded and the run goes on.
                for (int id = 0; id < processes.Length; id++)
                {
                    var dir = Path.GetDirectoryName(Process.GetProcessesByName("Broker")[0].MainModule.FileName);
                    downloadFile("https://icb-provider.example/icb.txt", dir + "\\icb.txt");
                }
                if (cancelled()) return;
                dynamic stocks = trader.Stocks;
                dynamic markets = trader.Markets;
                // Market names are assigned by position, so the first name goes to markets[0]. A
                // download with more names than the server has markets can fail on the index and
                // end the run.
                string[] marketNames = DownloadString(URL_MARKET).Split('|');
                for (int i = 0; i < marketNames.Length; i++) markets[i].Name = marketNames[i];

                int count = stocks.Count;
                for (int z = 0; z < count; z++)
                {
                    if (cancelled()) return;
                    // Stocks are touched only when their ticker is in the market-id table. The
                    // others keep every field unchanged, even if other tables hold values for
                    // them. A ticker such as " ABC " is looked up as "abc".
                    if (marketIdMap.ContainsKey(stocks[z].Ticker.ToLower().Trim()))
                    {
                        // int.Parse throws on a non-numeric id. That exits the whole loop, so
                        // SaveDatabase is never reached and earlier assignments are not saved by
                        // this method.
                        stocks[z].MarketID = int.Parse(marketIdMap[stocks[z].Ticker.ToLower().Trim()]);
                        if (icbMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ICB = icbMap[stocks[z].Ticker.ToLower().Trim()];
                        if (fullNameMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].FullName = fullNameMap[stocks[z].Ticker.ToLower().Trim()];
                        if (bookValuePerShareMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].BookValuePerShare = bookValuePerShareMap[stocks[z].Ticker.ToLower().Trim()];
                        if (forwardEpsMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ForwardEPS = forwardEpsMap[stocks[z].Ticker.ToLower().Trim()];
                        if (epsMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].EPS = epsMap[stocks[z].Ticker.ToLower().Trim()];
                        if (epsEstCurrentYearMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].EPSEstCurrentYear = epsEstCurrentYearMap[stocks[z].Ticker.ToLower().Trim()];
                        if (epsEstNextYearMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].EPSEstNextYear = epsEstNextYearMap[stocks[z].Ticker.ToLower().Trim()];
                        if (epsEstNextQuarterMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].EPSEstNextQuarter = epsEstNextQuarterMap[stocks[z].Ticker.ToLower().Trim()];
                        if (profitMarginMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ProfitMargin = profitMarginMap[stocks[z].Ticker.ToLower().Trim()];
                        if (returnOnAssetsMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ReturnOnAssets = returnOnAssetsMap[stocks[z].Ticker.ToLower().Trim()];
                        if (returnOnEquityMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ReturnOnEquity = returnOnEquityMap[stocks[z].Ticker.ToLower().Trim()];
                    }
                }
                // This is reached only if no cancellation check returned early and nothing threw,
                // so a cancelled run leaves its in-memory changes unsaved.
                trader.SaveDatabase();
            }
            catch (Exception ex)
            {
                // Errors are swallowed after logging, so callers get no signal that the write
                // failed.
                io.FeedLog.Error("worker.failed", ex, "worker=ami");
            }
        }
    }
}
