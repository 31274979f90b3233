using System;
using QuadaRo.Update.Services;

namespace QuadaRo.Update.Dialogs;

// Delegate Declaration

public delegate void InsertServicePatch(
    Guid guid, 
    Version seq, 
    Version version, 
    UpdateInfo serviceInfo, 
    bool required, 
    bool isReleaseTypeAvailable
);
