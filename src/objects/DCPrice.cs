namespace RenneBex.objects
{
    /// <summary>
    /// close starts at 10, but the constructor always overwrites it.
    /// </summary>
    class DCPrice
    {
        public float close = 10;
        public int dateOfLove;
        public string filePathUrl = "";
        public string eodFilePath = "";
        public bool balance;
        public DCPrice(int dateOfLove, float close, string filePathUrl)
        {
            this.dateOfLove = dateOfLove;
            this.close = close;
            this.filePathUrl = filePathUrl;
        }

    }
}
