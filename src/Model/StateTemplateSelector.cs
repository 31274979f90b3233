/*
 * Chooses how a deployment's state cell is drawn: the progress template while the item is
 * Downloading, and the text template for every other state. The item is cast directly to
 * DeploymentModel.
 */
using System.Windows;
using System.Windows.Controls;
using QuadaRo.Update.Dialogs;
using QuadaRo.Update.Enums;

namespace QuadaRo.Update.Model
{
    public class StateTemplateSelector : DataTemplateSelector
    {
        public DataTemplate StateProgress { get; set; }
        public DataTemplate StateText { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var deploymentItem = (DeploymentModel) item;
            if (deploymentItem.State == UpdateItemState.Downloading)
                return StateProgress;

            return StateText;
        }
    }
}
