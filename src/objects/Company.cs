/*
 * Holds one traded symbol with its display name, exchange id, file paths, write offsets and last
 * seen bar values, which start at zero, "000000" or -1. The constructor derives intradayPath, a
 * short category string, from the symbol and the flags.
 */
using System;

namespace RenneBex.objects
{
    public class Company
    {
        public string id = "";
        public string stock_exchange_company_id = "8";
        public string symbol = "";
        public string company = "";
        public long intradayOffset = 0;
        public long m1Offset = 0;
        public long intradayMetastockOffset = 0;
        public bool isCommondity = false;

        public float lastClose =  0, lastHight =  0, lastLow =  0, lastOpen =  0, lastVolume =  0;
        public float lastCloseMetastock =  0, lastHightMetastock =  0, lastLowMetastock =  0, lastOpenMetastock =  0, lastVolumeMetastock =  0;
        public string lastTimeIntraday =  "000000", lastTimeM1 =  "000000";
        public string intradayPath =  "";
        public string lastTimeMetastockIntraday = "000000";
        public string intradayMetastockPath = "";
        public string eodMetastockPath = "";
        public int eodfileNumber = -1;
        public int intradayFileNumber = -1;

        /// <summary>
        /// The five index symbols take priority over the flags, then isPhaiSinh, isCW and
        /// isCommondity; e.g. " VNM " becomes "VNM" with path "v", while "VN30" gets "index" even
        /// with isCW set.
        /// </summary>
        public Company(string id, string symbol, string company, string stock_exchange_company_id,
            bool isCommondity = false, bool isCW = false, bool isPhaiSinh=false)
        {
            this.isCommondity = isCommondity;
            this.id = id;
            this.symbol = symbol.Trim();
            // An empty or all-space symbol makes Substring throw here.
            this.intradayPath = this.symbol.Substring(0, 1).ToLower();
            if (this.symbol == "HNX" || this.symbol == "HNX30" || this.symbol == "VN30" || this.symbol == "VNINDEX" || this.symbol == "UPCOM")
            {
                this.intradayPath = "index";
            }else if (isPhaiSinh)
            {
                this.intradayPath = "phaisinh";
            }
            else if (isCW)
            {
                this.intradayPath = "chungquyen";
            }
            else if (isCommondity)
            {
                this.intradayPath = "forex_commondity";
            }
            this.company = company;
            this.stock_exchange_company_id = stock_exchange_company_id;
        }
    }
}
