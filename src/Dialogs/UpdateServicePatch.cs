/*
 * Callback type for updating a patch entry from service update info.
 */
using System;
using QuadaRo.Update.Services;

namespace QuadaRo.Update.Dialogs
{
    public delegate void UpdateServicePatch(
        Guid guid, 
        Version ver, 
        UpdateInfo serviceInfo, 
        bool required
    );
}
