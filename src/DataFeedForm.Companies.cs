/*
 * Builds the feed's list of instruments from four sources in a fixed order: stocks as JSON,
 * commodities as JSON, then covered warrants and futures as comma-separated text. Each entry
 * becomes a Company, and the form's per-ticker lookup tables are filled along the way. Every table
 * is keyed by the lowercased, trimmed ticker. Each category gets its own eodfileNumber range, so
 * numbers from different sources keep apart.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using RenneBex.io;
using RenneBex.objects;
using Newtonsoft.Json;

namespace RenneBex
{
    public partial class DataFeedForm : Form
    {
        public List<Company> getAllCompany()
        {
            // The tables are cleared first so that a repeated call rebuilds them instead of adding
            // the same tickers a second time.
            hashStockBookValuePerShare.Clear();
            hashStockEPS.Clear();
            hashStockEPSEstCurrentYear.Clear();
            hashStockEPSEstNextQuarter.Clear();
            hashStockEPSEstNextYear.Clear();
            hashStockExchange.Clear();
            hashStockForwardEPS.Clear();
            hashStockIcb.Clear();
            hashStockName.Clear();
            hashStockProfitMargin.Clear();
            hashStockReturnOnAssets.Clear();
            hashStockReturnOnEquity.Clear();
            List<Company> listCompany = new List<Company>();
            // The stock request does not set AllowEmptyText, unlike the warrant and futures
            // requests, and the reply must parse as a JSON object.
            dynamic jsonCompanyName = JObject.Parse(FeedTransfer.GetText(COMPANY_NAME_URL, new TransferPolicy { Operation = "companies-stock" }, FeedCancelled));
            int index = 0;
            // The loop is bounded by the reply's totalCount, not by the length of data, so data is
            // expected to hold at least totalCount entries.
            while (index < int.Parse(jsonCompanyName.totalCount.ToString()))
            {
                string compID = jsonCompanyName["data"][index]["id"].ToString();
                // The id must be an integer string, because int.Parse throws on anything else and
                // the whole build stops.
                int eodNo = int.Parse(compID);
                string ticker = jsonCompanyName["data"][index]["symbol"].ToString();
                string name = jsonCompanyName["data"][index]["company"].ToString();
                string exchange = jsonCompanyName["data"][index]["stock_exchange_company_id"].ToString();

                //stock_exchange_company_id
                hashStockExchange.Add(ticker.ToLower().Trim(), exchange);
                // gan PE/EPS/.. vao các CP
                hashStockIcb.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["icb"].ToString());
                // Holds the same "company" field as name.
                hashStockName.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["company"].ToString());
                // add bo sung de chi so PE/EPS/...
                hashStockBookValuePerShare.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["BookValuePerShare"].ToString());
                hashStockForwardEPS.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["ForwardEPS"].ToString());
                hashStockEPS.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["EPS"].ToString());
                hashStockEPSEstCurrentYear.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["EPSEstCurrentYear"].ToString());
                hashStockEPSEstNextYear.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["EPSEstNextYear"].ToString());
                hashStockEPSEstNextQuarter.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["EPSEstNextQuarter"].ToString());
                hashStockProfitMargin.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["ProfitMargin"].ToString());
                hashStockReturnOnAssets.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["ReturnOnAssets"].ToString());
                hashStockReturnOnEquity.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][index]["ReturnOnEquity"].ToString());

                // For stocks all three flags are false, which is the only thing that sets them
                // apart from the other categories here.
                Company comp = new Company(compID, ticker, name, exchange, false,false,false);
                // Example: id 100123 gives 100123 - 100000 + 3000 = 3123, and id 500 gives 500 +
                // 256 = 756.
                if (eodNo > 100000) comp.eodfileNumber = eodNo - 100000 + 3000;
                else comp.eodfileNumber = eodNo + 256;
                listCompany.Add(comp);
                index++;
            }



                //LIST COMMODITY
                dynamic jsonCommodityName = JObject.Parse(FeedTransfer.GetText(COMMONDITY_NAME_URL, new TransferPolicy { Operation = "companies-commodities" }, FeedCancelled));
            index = 0;
            while (index < int.Parse(jsonCommodityName.totalCount.ToString()))
            {
                string compID = jsonCommodityName["data"][index]["id"].ToString();
                int eodNo = int.Parse(compID);
                // The caret prefix keeps commodity keys in hashStockExchange apart from plain
                // stock tickers.
                string ticker = "^" + jsonCommodityName["data"][index]["symbol"].ToString();
                string name = jsonCommodityName["data"][index]["company"].ToString();
                string exchange = "5";
                hashStockExchange.Add(ticker.ToLower().Trim(), "5");
                Company comp = new Company(compID, ticker, name, exchange, true,false, false);
                // Example: commodity id 12 gets eodfileNumber 4012.
                comp.eodfileNumber = 4000 + eodNo;
                listCompany.Add(comp);
                index++;
            }

            // COVERED WARRANT
            //eodNumber
            string[] listCWName = FeedTransfer.GetText(CW_NAME_URL, new TransferPolicy { Operation = "companies-warrants", AllowEmptyText = true }, FeedCancelled).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // An empty reply is allowed, and RemoveEmptyEntries turns it into an empty array, so
            // no warrants are added and no error is raised.
            for (int i = 0; i < listCWName.Length; i++)
            {
                // Warrant ids are made up from each name's position, 200000 + i. Reordering the
                // list therefore changes both the id and the eodfileNumber of a warrant.
                string compID = (200000 + i).ToString();
                string ticker = listCWName[i];
                string name = listCWName[i];
                string exchange = "6";
                Company comp = new Company(compID, ticker, name, exchange, false,true, false);


                // Only the lookup key is trimmed and lowercased, while the Company keeps the
                // ticker exactly as it appears in the list.
                hashStockExchange.Add(ticker.ToLower().Trim(), "6");
                comp.eodfileNumber = 5000 + i;
                listCompany.Add(comp);
            }

            //PHÁI SINH

            string[] listTDName = FeedTransfer.GetText(PHAISINH_NAME_URL, new TransferPolicy { Operation = "companies-futures", AllowEmptyText = true }, FeedCancelled).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < listTDName.Length; i++)
            {
                // Futures follow the warrant scheme with their own bases: id 300000 + i and
                // eodfileNumber 6000 + i. For example, the third entry gets 300002 and 6002.
                string compID = (300000 + i).ToString();
                string ticker = listTDName[i];
                string name = listTDName[i];
                string exchange = "7";
                Company comp = new Company(compID, ticker, name, exchange, false,false, true);

                hashStockExchange.Add(ticker.ToLower().Trim(), "7");
                comp.eodfileNumber = 6000 + i;
                listCompany.Add(comp);
            }
            // The list order is stocks, commodities, warrants, then futures, each in the order its
            // source returned them.
            return listCompany;

        }
    }
}
