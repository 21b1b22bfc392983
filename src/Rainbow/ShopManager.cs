/*
 * Sells coin packs through Unity IAP and runs the popups around each purchase. A shop button
 * stores a one-based pack number in SelectedPack and opens a connecting popup, and BuyCoinPack
 * then looks up the matching product id and starts the store purchase. The store answers through
 * ProcessPurchase or OnPurchaseFailed, which lead to PurchaseSuccess or PurchaseFailed. Each of
 * these hides the connecting popup, waits until GameManager no longer lists it, then spawns a
 * result popup from the PoolBoss pool. SelectedPack is shared by the whole flow and has to hold a
 * valid pack until the store answers; only the success path clears it to zero at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

using DarkTonic.PoolBoss;
using TMPro;

namespace Rainbow
{
    public class ShopManager : Singleton<ShopManager>, IStoreListener
    {
        /// <summary>
        /// One-based pack number: pack 1 maps to mProductIds[0] and to Configuration.Coin[0]. Zero
        /// means no pack is selected.
        /// </summary>
        [SerializeField]
        private int mSelectedPack;

        /// <summary>
        /// Static, so every instance shares one store connection, and Start does not initialize the
        /// store again once a controller is set.
        /// </summary>
        private static IStoreController mStoreController;
        private static IExtensionProvider mStoreExtensionProvider;

        /// <summary>
        /// Start fills this with mTotalProduct ids whose trailing number runs from 1 upward, so
        /// index i holds pack i + 1.
        /// </summary>
        private List<string> mProductIds = new List<string>();
        private int mTotalProduct = 6;

        protected ShopManager() {}

        public int SelectedPack
        {
            get { return mSelectedPack; }
            set { mSelectedPack = value; }
        }

        /// <summary>
        /// Only starts the coroutine, which waits for the shop popup to close before showing
        /// anything.
        /// </summary>
        public void ShowConnectingStorePopup()
        {
            StartCoroutine(StartShowConnectingStorePopup());
        }

        private IEnumerator StartShowConnectingStorePopup()
        {
            // ShopPopup.BuyButtonOnClick hides the shop popup right after calling this, and the
            // hide takes frames. The loop waits until GameManager drops the shop popup so the two
            // popups do not overlap.
            while (Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.ShopPopup) != null)
            {
                yield return new WaitForEndOfFrame();
            }

            // The parent depends on the scene. In any scene other than these two, canvas stays
            // null and no popup is shown.
            GameObject canvas = null;
            if (Singleton<GameManager>.Instance.ActiveSceneName == "Map Scene")
            {
                canvas = Utility.FindCanvas();
            }
            else if (Singleton<GameManager>.Instance.ActiveSceneName == "Gameplay")
            {
                canvas = Utility.FindGameUI();
            }

            if (canvas)
            {
                // The spawned popup is parented to the canvas, then its scale and local position
                // are set so it sits centred at normal size.
                Transform popup = PoolBoss.Spawn("Connecting Store Popup", Vector3.zero, Quaternion.identity, canvas.transform);
                popup.GetComponent<RectTransform>().localScale = Vector3.one;
                popup.GetComponent<RectTransform>().localPosition = Vector3.zero;

                popup.GetComponent<ConnectingStorePopup>().Show();
            }
        }

        private void PurchaseSuccess()
        {
            // The coin amount is looked up by the one-based pack: pack 3 adds
            // Configuration.Coin[2]. The new total is then handed to SetCoin.
            Singleton<GameManager>.Instance.Coin += Configuration.Coin[mSelectedPack - 1];
            Singleton<GameManager>.Instance.SetCoin(Singleton<GameManager>.Instance.Coin);

            // Any purchase sets ShowAd to zero, which makes Utility.CanShowAd return false for as
            // long as it stays zero.
            Singleton<GameManager>.Instance.ShowAd = 0;
            Singleton<GameManager>.Instance.SetShowAd(Singleton<GameManager>.Instance.ShowAd);

            PopupObject popupObject = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.ConnectingStorePopup);
            if (popupObject != null)
            {
                popupObject.Popup.Hide();
            }

            // The result popup is shown from a coroutine so it can wait until the connecting popup
            // has finished hiding.
            StartCoroutine(HandleUi());
        }

        /// <summary>
        /// Shows the success popup for one second and waits for it to close. It then refreshes the
        /// coin labels of the current scene, and for packs above 2 it also refills lives and starts
        /// the unlimited-life period.
        /// </summary>
        private IEnumerator HandleUi()
        {
            while (Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.ConnectingStorePopup) != null)
            {
                yield return new WaitForEndOfFrame();
            }

            GameObject canvas = null;
            if (Singleton<GameManager>.Instance.ActiveSceneName == "Map Scene")
            {
                canvas = Utility.FindCanvas();
            }
            else if (Singleton<GameManager>.Instance.ActiveSceneName == "Gameplay")
            {
                canvas = Utility.FindGameUI();
            }

            if (canvas)
            {
                Transform popup = PoolBoss.Spawn("Purchase Success Popup", Vector3.zero, Quaternion.identity, canvas.transform);
                popup.GetComponent<RectTransform>().localScale = Vector3.one;
                popup.GetComponent<RectTransform>().localPosition = Vector3.zero;

                popup.GetComponent<PurchaseSuccessPopup>().Show();
            }

			dortatia.Singleton<dortatia.SoundManager>.Instance.playBuyCoin();

            // The success popup stays up for one second before it is hidden.
            yield return new WaitForSeconds(1);

            PopupObject purchaseSuccessPopup = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.PurchaseSuccessPopup);
            if (purchaseSuccessPopup != null)
            {
                purchaseSuccessPopup.Popup.Hide();
            }

            // Coin labels are refreshed only once the success popup is gone; the check repeats
            // every 0.1 seconds.
            while (Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.PurchaseSuccessPopup) != null)
            {
                yield return new WaitForSeconds(0.1f);
            }

            if (Singleton<GameManager>.Instance.ActiveSceneName == "Map Scene")
            {
                if (Utility.FindHeaderBarGroup())
                {
                    Utility.FindHeaderBarGroup().GetComponent<HeaderBarGroup>().UpdateCoinAmount();
                }
            }
            else if (Singleton<GameManager>.Instance.ActiveSceneName == "Gameplay")
            {
                // In Gameplay, each open popup that shows coins is updated. Its component sits on
                // the parent of the registered Popup transform.
                PopupObject outOfMovePopupObject = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.OutOfMovePopup);
                if (outOfMovePopupObject != null)
                {
                    Transform parent = outOfMovePopupObject.Popup.transform.parent;
                    parent.GetComponent<OutOfMovePopup>().UpdateCoinAmount();
                }

                PopupObject singleBoosterPopup = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.SingleBoosterPopup);
                if (singleBoosterPopup != null)
                {
                    Transform parent = singleBoosterPopup.Popup.transform.parent;
                    parent.GetComponent<BoosterPopup>().MyCoinTextMeshPro.SetText(Singleton<GameManager>.Instance.Coin.ToString());
                }

                PopupObject horizontalBoosterPopup = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.HorizontalBoosterPopup);
                if (horizontalBoosterPopup != null)
                {
                    Transform parent = horizontalBoosterPopup.Popup.transform.parent;
                    parent.GetComponent<BoosterPopup>().MyCoinTextMeshPro.SetText(Singleton<GameManager>.Instance.Coin.ToString());
                }

                PopupObject verticalBoosterPopup = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.VerticalBoosterPopup);
                if (verticalBoosterPopup != null)
                {
                    Transform parent = verticalBoosterPopup.Popup.transform.parent;
                    parent.GetComponent<BoosterPopup>().MyCoinTextMeshPro.SetText(Singleton<GameManager>.Instance.Coin.ToString());
                }
            }

            // Packs 3 and up also grant lives. The life count is set to 5, the exit time, life
            // timer and count are written to PlayerPrefs, and the current time is saved as the
            // start of the two-hour period that Utility.IsLifeUnlimited measures.
            if (mSelectedPack > 2)
            {
                if (Singleton<GameManager>.Instance.ActiveSceneName == "Map Scene")
                {
                    // The header bar's LifeManager is updated only in the map scene; in Gameplay
                    // only GameManager and the saved values change.
                    Utility.FindHeaderBarGroup().GetComponent<LifeManager>().AddLife(5);
                }

                Singleton<GameManager>.Instance.LifeCount = 5;
                PlayerPrefs.SetString(ResourcePrefab.PrefsExitDateTime, Utility.Now().ToString());
                PlayerPrefs.SetFloat(ResourcePrefab.PrefsLifeTimer, Singleton<GameManager>.Instance.LifeTimer);
                PlayerPrefs.SetInt(ResourcePrefab.PrefsLifeCount, Singleton<GameManager>.Instance.LifeCount);
                PlayerPrefs.Save();

                // Saved as DateTime text; IsLifeUnlimited parses this text back to work out the
                // elapsed time.
                Singleton<GameManager>.Instance.LifeUnlimitedStartTime = Utility.Now().ToString();
                PlayerPrefs.SetString(ResourcePrefab.PrefsLifeUnlimitedStartTime, Singleton<GameManager>.Instance.LifeUnlimitedStartTime);
                PlayerPrefs.Save();
            }

            // Cleared last, after every branch above has read it.
            mSelectedPack = 0;
        }

        /// <summary>
        /// Shared failure path for store errors, failed initialization and a store that is not
        /// ready: it closes the connecting popup and then shows the failed popup.
        /// </summary>
        private void PurchaseFailed()
        {
            PopupObject popupObject = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.ConnectingStorePopup);
            if (popupObject != null)
            {
                popupObject.Popup.Hide();
            }

            StartCoroutine(StartPurchaseFailed());
        }

        private IEnumerator StartPurchaseFailed()
        {
            while (Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.ConnectingStorePopup) != null)
            {
                yield return new WaitForEndOfFrame();
            }

            GameObject canvas = null;
            if (Singleton<GameManager>.Instance.ActiveSceneName == "Map Scene")
            {
                canvas = Utility.FindCanvas();
            }
            else if (Singleton<GameManager>.Instance.ActiveSceneName == "Gameplay")
            {
                canvas = Utility.FindGameUI();
            }

            if (canvas)
            {
                Transform popup = PoolBoss.Spawn("Purchase Failed Popup", Vector3.zero, Quaternion.identity, canvas.transform);
                popup.GetComponent<RectTransform>().localScale = Vector3.one;
                popup.GetComponent<RectTransform>().localPosition = Vector3.zero;

                popup.GetComponent<PurchaseFailedPopup>().Show();
            }

            // The failed popup is hidden after one second. Nothing waits for it to close, and
            // SelectedPack keeps its value.
            yield return new WaitForSeconds(1);

            PopupObject purchaseFailedPopup = Singleton<GameManager>.Instance.GetPopupObject(PopupObjectType.PurchaseFailedPopup);
            if (purchaseFailedPopup != null)
            {
                purchaseFailedPopup.Popup.Hide();
            }
        }

        /// <summary>
        /// The ids are built before initializing because InitializePurchasing registers every id in
        /// mProductIds with the store.
        /// </summary>
        private void Start()
        {
            for (int i = 0; i < mTotalProduct; i++)
            {
                mProductIds.Add("com.calvorix.juicedash.coinpack" + (i + 1));
            }

            if (mStoreController == null)
            {
                InitializePurchasing();
            }
        }

        private void InitializePurchasing()
        {
            if (IsInitialized())
            {
                return;
            }

            // Every pack is registered as consumable, so each can be bought again. Initialize
            // answers through OnInitialized or OnInitializeFailed on this object.
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (string productId in mProductIds)
            {
                builder.AddProduct(productId, ProductType.Consumable);
            }

            UnityPurchasing.Initialize(this, builder);
        }

        private bool IsInitialized()
        {
            return mStoreController != null && mStoreExtensionProvider != null;
        }

        public void BuyCoinPack()
        {
            // Returns without action if Start has not filled the ids yet.
            if (mProductIds.Count == 0)
            {
                return;
            }

            // SelectedPack is one-based: pack 1 buys mProductIds[0].
            string productId = mProductIds[mSelectedPack - 1];
            if (IsInitialized())
            {
                Product product = mStoreController.products.WithID(productId);

                if (product != null && product.availableToPurchase)
                {
                    mStoreController.InitiatePurchase(product);
                }
                else
                {
                    Debug.LogWarning("[SHOP MANAGER] BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                }
            }
            else
            {
                Debug.LogWarning("[SHOP MANAGER] BuyProductID FAIL. Not initialized.");
                PurchaseFailed();
            }
        }

        /// <summary>
        /// Restores transactions through the Apple extension on iPhone and macOS players only, and
        /// ignores the callback's result. On other platforms it only logs.
        /// </summary>
        public void RestorePurchases()
        {
            if (!IsInitialized())
            {
                Debug.LogWarning("[SHOP MANAGER] RestorePurchases FAIL. Not initialized.");
                return;
            }

            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
            {
                IAppleExtensions apple = mStoreExtensionProvider.GetExtension<IAppleExtensions>();
                apple.RestoreTransactions((result) => { return; });
            }
            else
            {
                Debug.LogWarning("[SHOP MANAGER] RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
            }
        }

        /// <summary>
        /// Store callback on success. Setting both static fields makes IsInitialized return true.
        /// </summary>
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            mStoreController = controller;
            mStoreExtensionProvider = extensions;
        }

        /// <summary>
        /// Goes through the failure path, so a player waiting on the connecting popup sees the
        /// failed popup.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.LogWarning("[SHOP MANAGER] OnInitializeFailed InitializationFailureReason: " + error);
            PurchaseFailed();
        }

        /// <summary>
        /// The purchased id has to match the currently selected pack: with SelectedPack 2, only the
        /// id at index 1 counts as a success, and any other id takes the failure path. Complete is
        /// returned in both cases, which tells the store the transaction is finished.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
        {
            if (String.Equals(args.purchasedProduct.definition.id, mProductIds[mSelectedPack - 1], StringComparison.Ordinal))
            {
                PurchaseSuccess();
            }
            else
            {
                Debug.LogWarning(String.Format("[SHOP MANAGER] ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
                PurchaseFailed();
            }
            return PurchaseProcessingResult.Complete;
        }

        /// <summary>
        /// Logs the store-specific id, then takes the same failure path as the other errors.
        /// </summary>
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.LogWarning(String.Format("[SHOP MANAGER] OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
            PurchaseFailed();
        }
    }
}
