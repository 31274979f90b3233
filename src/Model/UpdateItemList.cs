using System.Collections.ObjectModel;
using QuadaRo.Update.Dialogs;

namespace QuadaRo.Update.Model
{
    /// <summary>
    /// A non-generic name for the Update Manager's deployment list, for XAML.
    /// </summary>
    public class UpdateItemList : ObservableCollection<DeploymentModel>
    {
    }
}
