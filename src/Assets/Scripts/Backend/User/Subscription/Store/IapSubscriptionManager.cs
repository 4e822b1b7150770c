/*
 * Wraps Unity IAP for a single monthly subscription product on iOS, tvOS and Android. The
 * constructor registers the product and starts initialization, and the IStoreListener callbacks
 * later store the controller, the platform extension and the localized price. Purchase and Restore
 * each keep a callback, and a stored callback is itself the in-progress flag that blocks further
 * calls. A completed purchase's receipt is encrypted and saved locally, then bound to the user's
 * account through the API, and only after that confirmed with the store. Each outcome reaches the
 * purchase callback through InvokePurchaseCallback, which clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using fastJSON;
using Sydenor.Backend.Api;
using Sydenor.Backend.User.Subscription.Store.Exceptions;
using Sydenor.Backend.Utils;
using PeldaRia;
using PeldaRia.Logging;
using UnityEngine;
using UnityEngine.Purchasing;
using Object = UnityEngine.Object;

namespace Sydenor.Backend.User.Subscription.Store
{
    public class IapSubscriptionManager : IStoreListener
    {
        /// <summary>
        /// Unity-side product id, identical to the App Store id; the IDs table maps it to the
        /// separate Play Store id.
        /// </summary>
        private const string ProductIdUnity = "eu.evrinia.sydenor.ios_subscription_monthly_v2";
        private const string ProductIdAppStore = "eu.evrinia.sydenor.ios_subscription_monthly_v2";
        private const string ProductIdPlayStore = "eu.evrinia.sydenor.android_subscription_monthly_v2";
        
        /// <summary>
        /// Both stay null on unsupported platforms, because the constructor returns before
        /// assigning them.
        /// </summary>
        private readonly IUserManager userManager;
        private readonly IapDao iapDao;

        /// <summary>
        /// Null until OnInitialized runs; Initialized tests exactly this.
        /// </summary>
        private IStoreController storeController;
        /// <summary>
        /// Set in OnInitialized for the build platform; Restore uses whichever is non-null,
        /// checking the Apple one first.
        /// </summary>
        private IAppleExtensions appleExtensions;
        private IGooglePlayStoreExtensions playExtensions;

        /// <summary>
        /// A non-null callback marks that operation as in progress; the Invoke helpers call it and
        /// then reset it to null.
        /// </summary>
        private Action<IapSubscriptionResult> purchaseCallback;
        private Action<bool> restoreCallback;

        private static readonly NLogger log = SydenorLogger.GetLogger();

        public IapSubscriptionManager(IUserManager manager)
        {
            // An unsupported platform leaves the manager uninitialized, and later Purchase or
            // Restore calls throw PlatformNotSupportedException.
            if (!IsCurrentPlatformSupported)
            {
                log.Info($"IAP not initialized, platform {Application.platform} not supported.");
                return;
            }

            log.Info("IAP initializing");
            
            // A null manager is rejected only on supported platforms, since the check above
            // returns first.
            userManager = manager ?? throw new ArgumentNullException(nameof(manager));
            iapDao = new IapDao();
            
            // Registers one subscription product under the Unity id, mapped to the App Store and
            // Google Play ids.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            builder.AddProduct(
                ProductIdUnity,
                ProductType.Subscription, 
                new IDs
                {
                    {ProductIdAppStore, AppleAppStore.Name},
                    {ProductIdPlayStore, GooglePlay.Name}
                });

            // Only logs the failure; initialization still reports its result through OnInitialized
            // or OnInitializeFailed.
            builder.Configure<IGooglePlayConfiguration>().SetServiceDisconnectAtInitializeListener(() =>
            {
                log.Error("Unable to connect to the Google Play Billing service. User may not have a Google account on their device.");
            });

            // Initialization finishes later, through OnInitialized or OnInitializeFailed on this
            // instance.
            UnityPurchasing.Initialize(this, builder);
        }

        /// <summary>
        /// Null until OnInitialized runs, and stays null if the product or its metadata is not
        /// found.
        /// </summary>
        public string LocalizedPriceString { get; private set; }
        public static bool IsCurrentPlatformSupported => BuildConfig.IsIOs || BuildConfig.IsTvOs || BuildConfig.IsAndroid;

        private bool Initialized => storeController != null;
        private bool Purchasing => purchaseCallback != null;
        private bool Restoring => restoreCallback != null;

        /// <summary>
        /// Throws if the platform is unsupported, the store isn't initialized, or a purchase or
        /// restore is pending. The result arrives later through ProcessPurchase, OnPurchaseFailed
        /// or the deferred listener, and each of these reaches the callback through
        /// InvokePurchaseCallback.
        /// </summary>
        public void Purchase(Action<IapSubscriptionResult> callback)
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            CheckCanPurchaseOrRestore();
            // Stored before InitiatePurchase so that any store callback, even one raised during
            // that call, finds it.
            purchaseCallback = callback;

            storeController.InitiatePurchase(ProductIdUnity);
        }

        /// <summary>
        /// Uses the Apple extension if present, otherwise Google Play; the store's bool result goes
        /// to the callback, which is then cleared.
        /// </summary>
        public void Restore(Action<bool> callback)
        {
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            CheckCanPurchaseOrRestore();
            restoreCallback = callback;

            if (appleExtensions != null)
            {
                appleExtensions.RestoreTransactions(InvokeRestoreCallback);
                return;
            }
            
            if (playExtensions != null)
            {
                playExtensions.RestoreTransactions(InvokeRestoreCallback);
                return;
            }

            // Reached when OnInitialized obtained neither extension.
            throw new NotSupportedException("Platform not supported for restore");
        }

        /// <summary>
        /// The checks run in this order, so the first failing one decides which exception the
        /// caller sees; a pending purchase blocks restores and a pending restore blocks purchases.
        /// </summary>
        private void CheckCanPurchaseOrRestore()
        {
            CheckPlatformSupported();
            CheckInitialized();
            CheckPurchasingInProgress();
            CheckRestoringInProgress();
        }

        private static void CheckPlatformSupported()
        {
            if (!IsCurrentPlatformSupported)
            {
                throw new PlatformNotSupportedException(
                    I18n.Backend.Get("iapNotAvailableOnPlatformErrorMessage", Application.platform));
            }
        }
        
        private void CheckInitialized()
        {
            if (!Initialized)
            {
                throw new PurchaseNotInitializedException(I18n.Backend.Get("iapNotInitializedErrorMessage"));
            }
        }
        
        private void CheckPurchasingInProgress()
        {
            if (Purchasing)
            {
                throw new PurchaseInProgressException(I18n.Backend.Get("iapPurchaseAlreadyInProgressErrorMessage"));
            }
        }

        private void CheckRestoringInProgress()
        {
            if (Restoring)
            {
                throw new RestoreInProgressException(I18n.Backend.Get("iapRestoreAlreadyInProgressErrorMessage"));
            }
        }

        /// <summary>
        /// A purchase failure reason is checked first; its message wins over any binding reason.
        /// Returns null for success and deferred results, for enum values no case matches, and for
        /// the two user-not-found and soft-deleted binding codes.
        /// </summary>
        public static string GetErrorMessage(IapSubscriptionResult result)
        {
            if (result.PurchaseFailureReason.HasValue)
            {
                switch (result.PurchaseFailureReason.Value)
                {
                    case PurchaseFailureReason.PurchasingUnavailable:
                        return I18n.Backend.Get("iapPurchaseFailureReasonPurchasingUnavailableErrorMessage");
                    case PurchaseFailureReason.ExistingPurchasePending:
                        return I18n.Backend.Get("iapPurchaseFailureExistingPurchasePendingUnavailableErrorMessage");
                    case PurchaseFailureReason.ProductUnavailable:
                        return I18n.Backend.Get("iapPurchaseFailureReasonProductUnavailableErrorMessage");
                    case PurchaseFailureReason.SignatureInvalid:
                        return I18n.Backend.Get("iapPurchaseFailureReasonSignatureInvalidErrorMessage");
                    case PurchaseFailureReason.UserCancelled:
                        return I18n.Backend.Get("iapPurchaseFailureReasonUserCancelledErrorMessage");
                    case PurchaseFailureReason.PaymentDeclined:
                        return I18n.Backend.Get("iapPurchaseFailureReasonPaymentDeclinedErrorMessage");
                    case PurchaseFailureReason.DuplicateTransaction:
                        return I18n.Backend.Get("iapPurchaseFailureReasonDuplicateTransactionErrorMessage");
                    case PurchaseFailureReason.Unknown:
                        return I18n.Backend.Get("iapPurchaseFailureReasonUnknownErrorMessage");
                }
            }

            if (result.BindingFailureReason.HasValue)
            {
                switch (result.BindingFailureReason.Value)
                {
                    // These two codes produce no text: the break leads to the final null return.
                    case BindingFailureReason.ErrorApiSubscriptionUserIsSoftDeleted:
                    case BindingFailureReason.ErrorApiSubscriptionUserNotFound:
                        break;
                    case BindingFailureReason.Unspecified:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonUnspecifiedErrorMessage");
                    case BindingFailureReason.SubscriptionExpired:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonSubscriptionExpiredErrorMessage");
                    case BindingFailureReason.ReceiptIsEmpty:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonReceiptIsEmptyErrorMessage");
                    case BindingFailureReason.DeviceIgnored:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonDeviceIgnoredErrorMessage");
                    case BindingFailureReason.UserHasSubscription:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonUserHasSubscriptionErrorMessage");
                    case BindingFailureReason.SubscriptionVerificationFailed:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonSubscriptionVerificationFailedErrorMessage");
                    case BindingFailureReason.SubscriptionVerificationFailed2:
                        return I18n.Backend.Get("iapPurchaseBindingFailureReasonSubscriptionVerificationFailed2ErrorMessage");
                }
            }
            
            return null;
        }

        #region IStoreListener

        /// <summary>
        /// Storing the controller is what makes Initialized true; after that the extension for the
        /// build platform is taken and the deferred-purchase listener is registered with it.
        /// </summary>
        void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            log.Info("IAP initialized, version: " + StandardPurchasingModule.Instance().Version);
            storeController = controller;

            if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
            {
                appleExtensions = extensions.GetExtension<IAppleExtensions>();
                log.Info("Store: AppleAppStore, extension type: " + appleExtensions?.GetType().Name);
                appleExtensions?.RegisterPurchaseDeferredListener(PurchaseDeferredListener);
            }

            if (BuildConfig.IsAndroid)
            {
                playExtensions = extensions.GetExtension<IGooglePlayStoreExtensions>();
                log.Info("Store: GooglePlay, extension type: " + playExtensions?.GetType().Name);
                playExtensions?.SetDeferredPurchaseListener(PurchaseDeferredListener);
            }

            // The null-conditional chain leaves LocalizedPriceString null if the product or its
            // metadata is missing.
            var product = storeController.products.WithID(ProductIdUnity);
            LocalizedPriceString = product?.metadata?.localizedPriceString;
        }

        void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
        {
            log.Error($"IAP initialization failed: {error}");
        }

        /// <summary>
        /// Unity IAP calls this for new purchases and again at initialization for ones still
        /// unconfirmed. In that second case purchaseCallback can be null, so the result is only
        /// logged, but binding still runs.
        /// </summary>
        PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs e)
        {
            log.Info("Product purchased: " + e.purchasedProduct.definition.storeSpecificId);

            var receipt = GetReceipt(e);
            if (string.IsNullOrEmpty(receipt))
            {
                log.Error("Empty receipt from GetReceipt");
                // With no receipt nothing can be bound; the purchase stays pending with the store
                // and the caller gets an Unknown purchase failure.
                var result = IapSubscriptionResult.CreateError(PurchaseFailureReason.Unknown);
                InvokePurchaseCallback(result);
            }
            else
            {
                // Saved before binding so that GetReceipt can fall back to this copy if the
                // purchase is processed again with an empty receipt.
                SaveReceipt(receipt);
                // Not awaited: Pending is returned at once while BindReceipt finishes and reports
                // through the callback.
                BindReceipt(receipt, e.purchasedProduct);
            }

            // Return pending so unconfirmed purchase is stored
            // ProcessPurchase will be called again during initialization
            // Confirmation is then done in BindReceipt after successful bind to API
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// The store's failure reason becomes an error result, and sending it clears the pending
        /// purchase callback.
        /// </summary>
        void IStoreListener.OnPurchaseFailed(Product i, PurchaseFailureReason p)
        {
            log.Warn($"Purchase failed: {p}");
            var result = IapSubscriptionResult.CreateError(p);
            InvokePurchaseCallback(result);
        }

        #endregion

        /// <summary>
        /// Prefers the platform receipt and falls back to the saved encrypted copy; returns null
        /// when both are empty or loading throws.
        /// </summary>
        private string GetReceipt(PurchaseEventArgs e)
        {
            var receipt = GetReceiptByPlatform(e);

            // receipt is empty on some android devices (don't know why)
            if (string.IsNullOrEmpty(receipt))
            {
                log.Warn("Empty receipt from GetReceiptByPlatform");

                // try to load receipt from storage
                receipt = LoadReceipt();
            }

            return receipt;
        }

        /// <summary>
        /// Apple platforms read the transaction receipt through the extension, giving null if it
        /// wasn't obtained; other platforms use the product's receipt string.
        /// </summary>
        private string GetReceiptByPlatform(PurchaseEventArgs e)
        {
            if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
            {
                return appleExtensions?.GetTransactionReceiptForProduct(e.purchasedProduct);
            }

            return e.purchasedProduct.receipt;
        }

        /// <summary>
        /// Sends the receipt to the bind operation for the platform. On success it confirms the
        /// pending purchase, deletes the saved receipt, refreshes the user and reports the bound
        /// user id. Any exception, including the NotSupportedException below, becomes an error
        /// result and leaves the purchase unconfirmed, so the store hands it to ProcessPurchase
        /// again later.
        /// </summary>
        private async Task BindReceipt(string receipt, Product product)
        {
            try
            {
                int subscribedUserId;

                if (BuildConfig.IsAndroid)
                {
                    // The Play Store bind call takes only the inner json value pulled out by
                    // GetAndroidReceiptForBind, not the whole receipt.
                    var androidReceipt = GetAndroidReceiptForBind(receipt);
                    subscribedUserId = await new ApiOperationBindPlayStoreSubscription(androidReceipt)
                        .SendAsync(true);
                }
                else if (BuildConfig.IsIOs || BuildConfig.IsTvOs)
                {
                    subscribedUserId = await new ApiOperationBindAppStoreSubscription(receipt)
                        .SendAsync(true);
                }
                else
                {
                    throw new NotSupportedException("Platform not supported for purchase");
                }

                log.Info($"IAP subscription bound for user: {subscribedUserId}");
                // Confirmed only after the API accepted the receipt; until then the purchase stays
                // pending with the store.
                storeController.ConfirmPendingPurchase(product);

                DeleteReceipt();
                userManager.RefreshUser();

                InvokePurchaseCallback(IapSubscriptionResult.CreateSuccess(subscribedUserId));
            }
            catch (ApiErrorException e)
            {
                log.Warn(e, "BindReceipt failed with: " + e.Message);
                // The API error code is cast straight to BindingFailureReason; a code with no
                // matching case gets no message from GetErrorMessage.
                InvokePurchaseCallback(IapSubscriptionResult.CreateError((BindingFailureReason) e.Error.Code));
            }
            catch (Exception e)
            {
                log.Warn(e, "BindReceipt failed with: " + e.Message);
                InvokePurchaseCallback(IapSubscriptionResult.CreateError(BindingFailureReason.Unspecified));
            }
        }

        /// <summary>
        /// A deferred purchase ends the current attempt with a deferred result and clears the
        /// callback, so a later completion through ProcessPurchase has no callback to report to.
        /// </summary>
        private void PurchaseDeferredListener(Product product)
        {
            InvokePurchaseCallback(IapSubscriptionResult.CreateDeferred());
        }

        /// <summary>
        /// Calls the callback at most once per Purchase; clearing it drops any later result for the
        /// same purchase and lets a new Purchase or Restore start.
        /// </summary>
        private void InvokePurchaseCallback(IapSubscriptionResult result)
        {
            purchaseCallback?.Invoke(result);
            purchaseCallback = null;
        }

        private void InvokeRestoreCallback(bool result)
        {
            restoreCallback?.Invoke(result);
            restoreCallback = null;
        }

        #region Receipt

        /// <summary>
        /// Decrypts the stored receipt; any failure is logged and the string default, null, is
        /// returned.
        /// </summary>
        private string LoadReceipt()
        {
            try
            {
                return SimpleCryptor.DecryptAscii(iapDao.LoadReceipt());
            }
            catch (System.Exception e)
            {
                log.Warn(e, "LoadReceipt failed with: " + e.Message);
            }

            return default;
        }

        /// <summary>
        /// A save failure is only logged, and ProcessPurchase goes on to bind the receipt.
        /// </summary>
        private void SaveReceipt(string receipt)
        {
            try
            {
                var encryptedReceipt = SimpleCryptor.EncryptAscii(receipt);
                iapDao.SaveReceipt(encryptedReceipt);
            }
            catch (System.Exception e)
            {
                log.Warn(e, "SaveReceipt failed with: " + e.Message);
            }
        }

        /// <summary>
        /// Called after a successful bind; a failure here is only logged.
        /// </summary>
        private void DeleteReceipt()
        {
            try
            {
                iapDao.DeleteReceipt();
            }
            catch (System.Exception e)
            {
                log.Warn(e, "DeleteReceipt failed with: " + e.Message);
            }
        }

        /// <summary>
        /// The receipt is JSON whose Payload field is itself a JSON string, and that inner object's
        /// json field is returned; for example {"Payload":"{\"json\":\"X\"}"} gives "X".
        /// </summary>
        public static string GetAndroidReceiptForBind(string receipt)
        {
            var receiptJson = (IDictionary<string, object>) JSON.Parse(receipt);

            // for some reason it is in Payload
            var payload = JsonConvertor.GetString(receiptJson, "Payload", null);
            var payloadJson = (IDictionary<string, object>) JSON.Parse(payload);

            // we need "json" value
            var json = JsonConvertor.GetString(payloadJson, "json", null);
            return json;
        }

        #endregion
    }
}
