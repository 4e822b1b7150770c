/*
 * Builds a parentless workout dialog, sets the title and message only when they are given, and
 * adds each action in order. It then sizes the dialog to its preferred size. More than two actions
 * make BaseDialog.AddAction throw.
 */
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Workout.Dialogs
{
    public static class DialogFactory
    {
        public static BaseDialog Create(string title, string message, params DialogAction[] actions)
        {
            var dialog = UIRect.Create<BaseDialog>((string) null);

            if (title != null)
                dialog.SetTitle(title);

            if (message != null)
                dialog.SetMessage(message);

            foreach (var action in actions)
            {
                dialog.AddAction(action);
            }

            dialog.SetPreferredSize();
            return dialog;
        }
    }
}
