/*
 * Choice taken from an expiry prompt: continue, download, or update manager.
 */
namespace QuadaRo.Update.Enums;

public enum ExpireOptionSelected
{
    Continue,

    GotoDownload,

    GotoUpdateManager
}
