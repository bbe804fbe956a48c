/*
 * Declares MWD, whose constructor and static write take a Company by reference and do nothing with
 * it.
 */
using RenneBex.objects;

namespace RenneBex.io
{
    internal class MWD
    {
        public MWD(ref Company company)
        {
        }

        public static void write(ref Company company, string FolderPath)
        {
        }
    }
}
