/*
 * Observable list of Version values that adds nothing to ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;

namespace QuadaRo.Update.Model
{
    public class VersionList : ObservableCollection<Version>
    {
    }
}
