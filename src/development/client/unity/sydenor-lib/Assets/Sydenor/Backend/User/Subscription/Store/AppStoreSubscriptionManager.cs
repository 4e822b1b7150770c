/*
 * Drives App Store subscription purchases through Unity IAP on iOS and tvOS and binds each
 * resulting receipt to the backend user. The constructor registers the single subscription product
 * and starts initialization, and OnInitialized then supplies the store controller and Apple
 * extensions that Purchase and Restore need. Purchase and Restore each store a one-shot callback,
 * which also serves as the in-progress flag and is cleared after it is invoked. ProcessPurchase
 * saves an encrypted copy of the receipt, starts BindReceipt without awaiting it and returns
 * Pending, so the transaction is confirmed only after the backend bind succeeds, and the saved
 * copy is deleted after that.
 */
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using Sydenor.UI.Subscription;
using UnityEngine.Purchasing;

namespace Sydenor.Backend.User.Subscription.Store
{
    /// <summary>
    /// IOS AppStore products/transactions/subscriptions management.     
    ///
    /// Used to:
    /// - initialize InAppPurchase
    /// - initiate product purchase by user from store
    /// - track purchase status (success/failed)
    /// - create/update user subscription on backend side based on purchase status
    /// - restore transaction and open subscription for the user if it is missing in backend  
    ///  
    /// https://developer.apple.com/in-app-purchase/
    /// </summary>
    public class AppStoreSubscriptionManager : IStoreListener
    {
        static readonly AiUnity.NLog.Core.NLogger log = PeldaRia.Logging.SydenorLogger.GetLogger();

        /// <summary>
        /// The constructor registers this identifier, Purchase buys it and OnInitialized looks up
        /// its price, so all three use this one value.
        /// </summary>
        private const string ProductId = "eu.evrinia.sydenor.ios_subscription_monthly_v2";
        
        private readonly IUserManager userManager;

        /// <summary>
        /// Null until OnInitialized runs; together with appleExtensions it decides Initialized, so
        /// Purchase and Restore throw PurchaseNotInitializedException before then.
        /// </summary>
        private IStoreController storeController;
        private IAppleExtensions appleExtensions;
        
        private readonly AppStoreDao appStoreDao;
        
        // transient callback from dialog to distinguish purchase/restore flow 
        private System.Action<AppStoreSubscriptionResult> purchaseCallback;
        /// <summary>
        /// Non-null only while a restore runs; Restoring reads it, so setting and clearing it is
        /// what blocks an overlapping purchase or restore.
        /// </summary>
        private System.Action<bool> restoreCallback;
        
        public AppStoreSubscriptionManager(IUserManager manager)
        {
            userManager = manager ?? throw new System.ArgumentNullException(nameof(manager));
            appStoreDao = new AppStoreDao();

            // On any other platform Unity IAP is never initialized, so Initialized stays false,
            // and Purchase or Restore fail with PlatformNotSupportedException because that check
            // runs first.
            if (IsCurrentPlatformSupported)
            {
                var builder = ConfigurationBuilder.Instance(
                    StandardPurchasingModule.Instance());
                builder.AddProduct(ProductId, ProductType.Subscription);
                // Initialization is asynchronous; the outcome arrives later through OnInitialized
                // or OnInitializeFailed on this instance.
                UnityPurchasing.Initialize(this, builder);
            }
        }

        /// <summary>
        /// Localized price string, i.e. "$4.99".
        /// Only set after successful initialization.
        /// </summary>
        public string LocalizedPriceString { get; private set; }

        private static bool IsCurrentPlatformSupported => PeldaRia.BuildConfig.IsIOs || PeldaRia.BuildConfig.IsTvOs;
        /// <summary>
        /// Both are required because Purchase uses the controller and Restore uses the Apple
        /// extensions; if GetExtension yields null, this stays false.
        /// </summary>
        private bool Initialized => storeController != null && appleExtensions != null;
        /// <summary>
        /// A stored callback doubles as the in-progress flag, and InvokePurchaseCallback clears it.
        /// </summary>
        private bool Purchasing => purchaseCallback != null;
        private bool Restoring => restoreCallback != null;

        /// <summary>
        /// Initiate purchase process.
        /// Shows Apple pay confirmation dialog to user with buy product.
        /// </summary>
        /// <param name="callback">Invoked on purchase finish</param>
        /// <exception cref="System.PlatformNotSupportedException">Purchasing is not available on current platform</exception>
        /// <exception cref="PurchaseNotInitializedException">Purchasing is not initialized</exception>
        /// <exception cref="PurchaseInProgressException">Purchasing is already in progress</exception>
        /// <exception cref="RestoreInProgressException">Restoring is already in progress</exception>
        public void Purchase(System.Action<AppStoreSubscriptionResult> callback)
        {
            if (callback == null) throw new System.ArgumentNullException(nameof(callback));
            
            CheckCanPurchaseOrRestore();

            // The callback is set before InitiatePurchase so a result reported during or right
            // after the call still finds it.
            this.purchaseCallback = callback;
            storeController.InitiatePurchase(ProductId);
        }

        /// <summary>
        /// Finds success purchase transaction in User's App store account and enambles subscription.
        /// Shows Apple pay confirmation dialog to user.
        /// </summary>
        /// <param name="callback">Invoked on restore finish</param>
        public void Restore(System.Action<bool> callback)
        {
            if (callback == null) throw new System.ArgumentNullException(nameof(callback));
            
            CheckCanPurchaseOrRestore();

            this.restoreCallback = callback;
            // The restore callback receives only the bool that RestoreTransactions reports, and
            // InvokeRestoreCallback clears it afterwards.
            appleExtensions.RestoreTransactions((bool result) =>
            {
                InvokeRestoreCallback(result);
            });
        }

        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            log.Info("App Store subscription initialized");
            storeController = controller;
            appleExtensions = extensions.GetExtension<IAppleExtensions>();
            // A deferred purchase ends the current Purchase call with a deferred result and clears
            // the callback, so a later ProcessPurchase for that product has no callback to report
            // to.
            appleExtensions?.RegisterPurchaseDeferredListener(
                prod => InvokePurchaseCallback(AppStoreSubscriptionResult.CreateDeferred()));

            var product = storeController.products.WithID(ProductId);
            // Stays null if the product is missing from the store catalog or has no metadata.
            LocalizedPriceString = product?.metadata?.localizedPriceString;
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            // A failed initialization is only logged; the controller stays null, so later Purchase
            // or Restore calls throw PurchaseNotInitializedException.
            log.Error($"Purchase initialization failed: {error}");
        }

        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            var receipt = appleExtensions.GetTransactionReceiptForProduct(e.purchasedProduct);
            if (!string.IsNullOrEmpty(receipt))
            {
                log.Info("Receipt received");
                // The receipt is saved before binding so that a copy survives if the bind fails;
                // it is deleted only after a successful bind.
                SaveReceipt(receipt);
                BindReceipt(receipt, e.purchasedProduct);
            }
            else
            {
                // Falls back to a receipt saved by an earlier ProcessPurchase whose bind did not
                // complete, for example a purchase left pending that Unity IAP delivers again on a
                // later launch.
                log.Warn($"Empty receipt from GetTransactionReceiptForProduct");
                receipt = LoadReceipt();
                if (!string.IsNullOrEmpty(receipt))
                {
                    BindReceipt(receipt, e.purchasedProduct);
                }
                else
                {
                    log.Warn($"Empty receipt from LoadReceipt");
                    // With no receipt at all, the caller gets an Unknown purchase error, but the
                    // purchase is still returned as Pending and is not confirmed here.
                    var result = AppStoreSubscriptionResult.CreateError(PurchaseFailureReason.Unknown);
                    InvokePurchaseCallback(result);
                }
            }

            // Pending keeps the transaction open in Unity IAP; only BindReceipt confirms it, after
            // the backend accepts the receipt, so a failed bind leaves it unfinished.
            return PurchaseProcessingResult.Pending;
        }

        void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            log.Warn($"Purchase failed: {p}");
            var result = AppStoreSubscriptionResult.CreateError(p);
            InvokePurchaseCallback(result);
        }

        /// <summary>
        /// Runs on after ProcessPurchase has returned; each exception is caught and turned into a
        /// failure result, so none escapes the unawaited task.
        /// </summary>
        private async System.Threading.Tasks.Task BindReceipt(string receipt, Product product)
        {
            try
            {
                var userId = await new ApiOperationBindAppStoreSubscription(receipt).SendAsync(true);
                log.Info($"App Store subscription bound for user: {userId}");
                // Confirmation, receipt deletion and user refresh happen only after the bind call
                // returns; if it throws, all three are skipped and the saved receipt remains.
                storeController.ConfirmPendingPurchase(product);
                DeleteReceipt();
                userManager.RefreshUser();
                var result = AppStoreSubscriptionResult.CreateSuccess(userId);
                InvokePurchaseCallback(result);
            }
            catch (Sydenor.Backend.Api.ApiErrorException ex)
            {
                log.Warn(ex, "BindReceipt failed with: " + ex.Message);
                // The backend error code is cast directly to BindingFailureReason, so backend
                // codes and enum values must match; a code with no named member still produces a
                // result, and GetErrorMessage returns null for it.
                var result = AppStoreSubscriptionResult.CreateError((BindingFailureReason)ex.Error.Code);
                InvokePurchaseCallback(result);
            }
            catch (System.Exception ex)
            {
                log.Warn(ex, "BindReceipt failed with: " + ex.Message);
                var result = AppStoreSubscriptionResult.CreateError(BindingFailureReason.Unspecified);
                InvokePurchaseCallback(result);
            }
        }

        private void InvokePurchaseCallback(AppStoreSubscriptionResult result)
        {
            // The callback is cleared after it runs, which ends the in-progress state; with no
            // callback set, the result is dropped.
            purchaseCallback?.Invoke(result);
            purchaseCallback = null;
        }

        private void InvokeRestoreCallback(bool result)
        {
            restoreCallback?.Invoke(result);
            restoreCallback = null;
        }

        private string LoadReceipt()
        {
            try
            {
                // Any exception from loading or decrypting is logged and becomes null, which
                // ProcessPurchase treats like an empty receipt.
                return Utils.SimpleCryptor.DecryptAscii(appStoreDao.LoadReceipt());
            }
            catch (System.Exception ex)
            {
                log.Warn(ex, "LoadReceipt failed with: " + ex.Message);
            }
            
            return null;
        }

        private void SaveReceipt(string receipt)
        {
            try
            {
                // A failed save is only logged; binding still proceeds with the in-memory receipt,
                // but no saved copy is left to fall back on.
                var encryptedReceipt = Utils.SimpleCryptor.EncryptAscii(receipt);
                appStoreDao.SaveReceipt(encryptedReceipt);
            }
            catch (System.Exception ex)
            {
                log.Warn(ex, "SaveReceipt failed with: " + ex.Message);
            }
        }

        private void DeleteReceipt()
        {
            try
            {
                // A failed delete is only logged; the success result is still reported, and the
                // stale receipt may later be reused by the ProcessPurchase fallback.
                appStoreDao.DeleteReceipt();
            }
            catch (System.Exception ex)
            {
                log.Warn(ex, "DeleteReceipt failed with: " + ex.Message);
            }
        }

        private void CheckCanPurchaseOrRestore()
        {
            // The checks run in this order, so on an unsupported platform
            // PlatformNotSupportedException wins over the not-initialized error. Both progress
            // checks run for either entry point, which makes purchase and restore mutually
            // exclusive.
            CheckPlatformSupported();
            CheckInitialized();
            CheckPurchasingInProgress();
            CheckRestoringInProgress();
        }
        
        private void CheckPlatformSupported()
        {
            if (!IsCurrentPlatformSupported)
            {
                throw new System.PlatformNotSupportedException(
                    $"Purchasing subscription is not available on current platform.");
            }
        }
        
        private void CheckInitialized()
        {
            if (!Initialized)
            {
                throw new PurchaseNotInitializedException(
                    $"Purchasing subscription is not initialized.");
            }
        }

        private void CheckPurchasingInProgress()
        {
            if (Purchasing)
            {
                throw new PurchaseInProgressException(
                    $"Purchasing subscription is in progress.");
            }
        }
        
        private void CheckRestoringInProgress()
        {
            if (Restoring)
            {
                throw new RestoreInProgressException(
                    $"Restoring subscription is in progress.");
            }
        }

        public static string GetErrorMessage(AppStoreSubscriptionResult result)
        {
            // A purchase failure reason takes precedence over a binding reason; a result built by
            // CreateError carries only one of them.
            if (result.PurchaseFailureReason.HasValue)
            {
                switch (result.PurchaseFailureReason.Value)
                {
                    case PurchaseFailureReason.PurchasingUnavailable:
                        return "Purchasing Unavailable";
                    case PurchaseFailureReason.ExistingPurchasePending:
                        return "Existing Purchase Pending";
                    case PurchaseFailureReason.ProductUnavailable:
                        return "Product Unavailable";
                    case PurchaseFailureReason.SignatureInvalid:
                        return "Signature Invalid";
                    case PurchaseFailureReason.UserCancelled:
                        return "User Cancelled";
                    case PurchaseFailureReason.PaymentDeclined:
                        return "Payment Declined";
                    case PurchaseFailureReason.DuplicateTransaction:
                        return "Duplicate Transaction";
                    case PurchaseFailureReason.Unknown:
                        return "Unknown";
                }
            }
            if (result.BindingFailureReason.HasValue)
            {
                switch (result.BindingFailureReason.Value)
                {
                    // These two codes break out of the switch and fall through to return null, so
                    // no message is produced for them.
                    case (BindingFailureReason)4087:
                    case (BindingFailureReason)4088:
                        break;
                    case BindingFailureReason.Unspecified :
                        return "Unknown";
                    case BindingFailureReason.SubscriptionExpired:
                        return "Subscription Expired";
                    case BindingFailureReason.ReceiptIsEmpty:
                        return "Receipt Is Empty";
                    case BindingFailureReason.DeviceIgnored:
                        return "Device Ignored";
                    case BindingFailureReason.UserHasSubscription:
                        return "User Has Subscription";
                    case BindingFailureReason.SubscriptionVerificationFailed:
                        return "Subscription Verification Failed";
                    case BindingFailureReason.SubscriptionVerificationFailed2:
                        return "Subscription Verification Failed 2";
                }
            }

            // Reached for success and deferred results, for the two codes above and for any enum
            // value not listed.
            return null;
        }
    }
}
