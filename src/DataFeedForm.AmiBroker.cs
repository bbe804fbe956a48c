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
            // are filled by index, not by variable name. For example, index 8 sets FullName and
            // index 0 sets BookValuePerShare.
            var nameMap = metadata[0];
            var displayNameMap = metadata[1];
            var fullNameMap = metadata[2];
            var tickerMap = metadata[3];
            var descriptionMap = metadata[4];
            var opinionMap = metadata[5];
            var offeringMap = metadata[6];
            var tickerSymbolMap = metadata[7];
            var epsMap = metadata[8];
            var epsNextQuarterMap = metadata[9];
            var epsNextYearMap = metadata[10];
            var profitMarginMap = metadata[11];
            try
            {
                // Checked before starting the COM application, so an early cancel launches
                // nothing.
                if (cancelled()) return;
                dynamic trader = Activator.CreateInstance(Type.GetTypeFromProgID("Broker.Application"));
                var processes = Process.GetProcessesByName("Broker");
                for (int id = 0; id < processes.Length; id++)
                {
                    // icb.txt goes into the folder of the running Broker executable. If no Broker
                    // process is found, the file is not refreshed.
                    var dir = Path.GetDirectoryName(Process.GetProcessesByName("Broker")[0].MainModule.FileName);
                    downloadFile("https://icb-provider.example/icb.txt", dir + "\\icb.txt");
                }
                if (cancelled()) return;
                dynamic stocks = trader.Stocks;
                dynamic markets = trader.Markets;
                string[] mask = DownloadString(URL_MARKET).Split('|');
                // Segment i of the downloaded text names market i, so the order of the segments
                // must match the market IDs.
                for (int i = 0; i < mask.Length; i++) markets[i].Name = mask[i];

                int count = stocks.Count;
                for (int z = 0; z < count; z++)
                {
                    if (cancelled()) return;
                    // Only tickers with an entry in metadata[5] are touched, and its value must
                    // parse as an int. A non-numeric value throws, which skips the save, so no
                    // changes are stored.
                    if (opinionMap.ContainsKey(stocks[z].Ticker.ToLower().Trim()))
                    {
                        // The other fields are written only after MarketID has been set.
                        stocks[z].MarketID = int.Parse(opinionMap[stocks[z].Ticker.ToLower().Trim()]);
                        if (tickerSymbolMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ICB = tickerSymbolMap[stocks[z].Ticker.ToLower().Trim()];
                        if (epsMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].FullName = epsMap[stocks[z].Ticker.ToLower().Trim()];
                        if (nameMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].BookValuePerShare = nameMap[stocks[z].Ticker.ToLower().Trim()];
                        if (offeringMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ForwardEPS = offeringMap[stocks[z].Ticker.ToLower().Trim()];
                        if (displayNameMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].EPS = displayNameMap[stocks[z].Ticker.ToLower().Trim()];
                        if (fullNameMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].EPSEstCurrentYear = fullNameMap[stocks[z].Ticker.ToLower().Trim()];
                        if (descriptionMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].EPSEstNextYear = descriptionMap[stocks[z].Ticker.ToLower().Trim()];
                        if (tickerMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].EPSEstNextQuarter = tickerMap[stocks[z].Ticker.ToLower().Trim()];
                        if (epsNextQuarterMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ProfitMargin = epsNextQuarterMap[stocks[z].Ticker.ToLower().Trim()];
                        if (epsNextYearMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ReturnOnAssets = epsNextYearMap[stocks[z].Ticker.ToLower().Trim()];
                        if (profitMarginMap.ContainsKey(stocks[z].Ticker.ToLower().Trim())) stocks[z].ReturnOnEquity = profitMarginMap[stocks[z].Ticker.ToLower().Trim()];
                    }
                }
                // Reached only when the loop finishes. Cancelling or any exception returns without
                // saving the database.
                trader.SaveDatabase();
            }
            catch (Exception ex)
            {
                io.FeedLog.Error("worker.failed", ex, "worker=ami");
            }
        }
    }
}
