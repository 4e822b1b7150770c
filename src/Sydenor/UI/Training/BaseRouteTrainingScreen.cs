/*
 * Gives route training screens a dialog layer. A dialogs view is created over the screen during
 * initialization and is resized to the screen on every layout. It is used to show a single
 * update-required dialog whose buttons call the controller's update and close actions.
 */
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dialog;
using PeldaRia.UI;

namespace Sydenor.UI.Training
{
    public abstract class BaseRouteTrainingScreen : BaseTrainingScreen
    {
        protected DialogsView dialogsView;
        
        public new BaseRouteTrainingScreenController Controller => controller as BaseRouteTrainingScreenController;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            dialogsView = UIRect.Create<DialogsView>(transform);
            // With raycasts turned off, the dialog layer itself does not take pointer input meant
            // for the screen beneath it.
            dialogsView.RaycastTarget = false;
        }
        
        public void ShowUpdateRequiredDialog()
        {
            // A repeated call while the dialog is already open returns here, so a second copy is
            // never stacked on top.
            if (dialogsView.IsDialogDisplayed<UpdateRequiredDialog>())
            {
                return;
            }
            
            var updateRequiredDialog = dialogsView.ShowDialog<UpdateRequiredDialog>();
            updateRequiredDialog.MainButtonClickAction = Controller.UpdateApp;
            updateRequiredDialog.RightButtonClickAction = Controller.Close;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            dialogsView.Size = Size;
        }
    }
}
