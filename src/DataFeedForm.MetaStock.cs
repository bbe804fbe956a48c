/*
 * Downloads the MetaStock archive into the current generation folder, then scans its EOD and
 * Intraday subfolders and passes each file named MASTER to Master.readOldMasterMetaStock, which
 * updates the shared companies collection by reference. A failed download is only logged, so
 * folders already on disk are still read.
 */
using System;
using System.IO;
using System.Windows.Forms;
using RenneBex.io;

namespace RenneBex
{
    public partial class DataFeedForm : Form
    {
        // WriteMetaStockData -- unpacks the MetaStock archive into the
        // generation's MetaStock subtree, then reads the MASTER files found
        // in the EOD and Intraday subfolders.
        private void WriteMetaStockData()
        {
            // Read once so the download and the scan use the same root.
            string generationRoot = generationOutputRoot;

            try
            {
                FeedTransfer.GetArchive(
                    METASTOCK_ZIP_URL,
                    generationRoot,
                    "MetaStock",
                    null,
                    FeedCancelled,
                    null,
                    PriceHistory.PrepareMetaStock);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during the download skips the scan.
                return;
            }
            catch (Exception error)
            {
                FeedLog.Error("archive.metastock.failed", error,
                    "Existing snapshot retained; see validation reason.");
            }

            // Checked again so a cancellation that did not throw still stops the scan.
            if (FeedCancelled())
                return;

            try
            {
                string eodMasterPath = Path.Combine(generationRoot, "MetaStock", "EOD");
                string intradayMasterPath = Path.Combine(generationRoot, "MetaStock", "Intraday");
                // A missing subfolder is skipped without error.
                if (Directory.Exists(eodMasterPath))
                {
                    foreach (string masterFile in Directory.EnumerateFiles(eodMasterPath, "MASTER"
                        , SearchOption.AllDirectories))
                    {
                        // Nested MASTER files are included; the flag is true here and false for
                        // intraday.
                        Master.readOldMasterMetaStock(ref companies,masterFile ,true);
                    }
                }
                if (Directory.Exists(intradayMasterPath))
                {
                    foreach (string masterFile in Directory.EnumerateFiles(intradayMasterPath, "MASTER"
                        , SearchOption.AllDirectories))
                    {
                        Master.readOldMasterMetaStock(ref companies,masterFile ,false);
                    }
                }
            }
            catch (Exception error)
            {
                // One failure ends the scan; entries already added to companies remain.
                FeedLog.Error("master.metastock.read-failed", error, "");
            }
        }
    }
}
