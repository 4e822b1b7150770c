namespace Sydenor.UI.Subscription
{
    /// <summary>
    /// Subscription purchasing dialog of the dashboard. The restore purchase button is shown only where the store
    /// allows restoring.
    /// </summary>
    public class SubscriptionDialog : SubscriptionDialogBase
    {
        public void ShowRestoreButton(bool show)
        {
            this.RestorePurchaseButton.Active = show;
            this.NeedsLayoutChildren = true;
        }
    }
}
