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
        /// <summary>
        /// Rebuilds every lookup table from the service and returns stocks, then commodities, then
        /// covered warrants, then futures. Keys are the lower-cased, trimmed ticker, and
        /// Dictionary.Add throws on a repeated key, so a ticker appearing twice in any list aborts
        /// the whole load.
        /// </summary>
        public List<Company> getAllCompany()
        {
            // Tables are cleared first because the Add calls below throw on keys left over from an
            // earlier load. hashStockExchange is shared by all four instrument kinds.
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
            dynamic jsonCompanyName = JObject.Parse(FeedTransfer.GetText(COMPANY_NAME_URL, new TransferPolicy { Operation = "companies-stock" }, FeedCancelled));
            int totalCount = 0;
            // Loops on the service's totalCount, not the array length; if totalCount exceeds the
            // entries in data, indexing throws.
            while (totalCount < int.Parse(jsonCompanyName.totalCount.ToString()))
            {
                string compID = jsonCompanyName["data"][totalCount]["id"].ToString();
                // The id must be an integer or int.Parse throws; it also drives the file number
                // below.
                int eodNo = int.Parse(compID);
                string ticker = jsonCompanyName["data"][totalCount]["symbol"].ToString();
                string symbol = jsonCompanyName["data"][totalCount]["company"].ToString();
                string company = jsonCompanyName["data"][totalCount]["stock_exchange_company_id"].ToString();

                //stock_exchange_company_id
                hashStockExchange.Add(ticker.ToLower().Trim(), company);
                // gan PE/EPS/.. vao các CP
                hashStockIcb.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["icb"].ToString());
                // Holds the same "company" field as symbol.
                hashStockName.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["company"].ToString());
                // add bo sung de chi so PE/EPS/...
                hashStockBookValuePerShare.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["BookValuePerShare"].ToString());
                hashStockForwardEPS.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["ForwardEPS"].ToString());
                hashStockEPS.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["EPS"].ToString());
                hashStockEPSEstCurrentYear.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["EPSEstCurrentYear"].ToString());
                hashStockEPSEstNextYear.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["EPSEstNextYear"].ToString());
                hashStockEPSEstNextQuarter.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["EPSEstNextQuarter"].ToString());
                hashStockProfitMargin.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["ProfitMargin"].ToString());
                hashStockReturnOnAssets.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["ReturnOnAssets"].ToString());
                hashStockReturnOnEquity.Add(ticker.ToLower().Trim(), jsonCompanyName["data"][totalCount]["ReturnOnEquity"].ToString());

                Company comp = new Company(compID, ticker, symbol, company, false,false,false);
                // Ids above 100000 map into a band from 3000, e.g. 100050 becomes 3050; others
                // shift by 256, e.g. 12 becomes 268.
                if (eodNo > 100000) comp.eodfileNumber = eodNo - 100000 + 3000;
                else comp.eodfileNumber = eodNo + 256;
                listCompany.Add(comp);
                totalCount++;
            }



                //LIST COMMODITY
                dynamic jsonCommodityName = JObject.Parse(FeedTransfer.GetText(COMMONDITY_NAME_URL, new TransferPolicy { Operation = "companies-commodities" }, FeedCancelled));
            totalCount = 0;
            while (totalCount < int.Parse(jsonCommodityName.totalCount.ToString()))
            {
                // Commodity file numbers are 4000 + id, e.g. id 7 becomes 4007.
                string compID = jsonCommodityName["data"][totalCount]["id"].ToString();
                int eodNo = int.Parse(compID);
                // The "^" prefix keeps commodity keys apart from stock tickers sharing the same
                // symbol.
                string ticker = "^" + jsonCommodityName["data"][totalCount]["symbol"].ToString();
                string symbol = jsonCommodityName["data"][totalCount]["company"].ToString();
                string company = "5";
                hashStockExchange.Add(ticker.ToLower().Trim(), "5");
                Company comp = new Company(compID, ticker, symbol, company, true,false, false);
                comp.eodfileNumber = 4000 + eodNo;
                listCompany.Add(comp);
                totalCount++;
            }

            // COVERED WARRANT
            //eodNumber
            string[] listCWName = FeedTransfer.GetText(CW_NAME_URL, new TransferPolicy { Operation = "companies-warrants", AllowEmptyText = true }, FeedCancelled).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // Covered warrants come as a comma-separated list; empty text yields no entries. Ids
            // count from 200000 and file numbers from 5000 by list position, so they shift if the
            // list order changes.
            for (int i = 0; i < listCWName.Length; i++)
            {
                string compID = (200000 + i).ToString();
                string ticker = listCWName[i];
                string symbol = listCWName[i];
                string company = "6";
                Company comp = new Company(compID, ticker, symbol, company, false,true, false);


                hashStockExchange.Add(ticker.ToLower().Trim(), "6");
                comp.eodfileNumber = 5000 + i;
                listCompany.Add(comp);
            }

            //PHÁI SINH

            string[] listTDName = FeedTransfer.GetText(PHAISINH_NAME_URL, new TransferPolicy { Operation = "companies-futures", AllowEmptyText = true }, FeedCancelled).Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            // Futures follow the warrant pattern with ids from 300000 and file numbers from 6000.
            // Exchange code "7" marks them, as "5" marks commodities and "6" warrants.
            for (int i = 0; i < listTDName.Length; i++)
            {
                string compID = (300000 + i).ToString();
                string ticker = listTDName[i];
                string symbol = listTDName[i];
                string company = "7";
                Company comp = new Company(compID, ticker, symbol, company, false,false, true);

                hashStockExchange.Add(ticker.ToLower().Trim(), "7");
                comp.eodfileNumber = 6000 + i;
                listCompany.Add(comp);
            }
            return listCompany;

        }
    }
}
