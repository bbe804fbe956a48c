/*
 * Carries an int date, a close and filePathUrl from the constructor, which overrides close's
 * default of 10; eodFilePath and balance keep their defaults.
 */
namespace RenneBex.objects
{
    class DCPrice
    {
        public float close = 10;
        public int date;
        public string filePathUrl = "";
        public string eodFilePath = "";
        public bool balance;
        public DCPrice(int date, float close, string filePathUrl)
        {
            this.date = date;
            this.close = close;
            this.filePathUrl = filePathUrl;
        }

    }
}
