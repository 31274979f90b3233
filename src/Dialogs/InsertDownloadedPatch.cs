/*
 * A callback type taking a downloaded patch's file info and a rolled flag.
 */
namespace QuadaRo.Update.Dialogs
{
    public delegate void InsertDownloadedPatch(QuadaRo.Update.Utils.MSPFileInfo info, bool rolled);
}
