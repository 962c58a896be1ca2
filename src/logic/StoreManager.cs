using System;
using System.Collections.Generic;
using UnityEngine;
using Billing;

namespace logic
{
    /// <summary>
    /// Billing wrapper: registers the paid diamond packs of ProductsList with the store and buys
    /// them. A paid purchase is logged to the backend and to analytics here; the diamonds are granted
    /// by the caller (Shop). The store answers each purchase through the callbacks.
    /// </summary>
    public class StoreManager
    {
        /// <summary>
        /// The currency of ProductsList prices.
        /// </summary>
        public static readonly string Currency = "KRW";

        static StoreManager _instance = null;

        bool _isInitialized = false;

        private StoreManager()
        {
        }

        public static StoreManager Instance()
        {
            if (_instance == null)
            {
                _instance = new StoreManager();
            }
            return _instance;
        }

        public void initialize()
        {
            List<string> ids = new List<string>();
            foreach (ProductsList.Diamond d in ProductsList.diamonds)
            {
                if (d.id != string.Empty)
                {
                    ids.Add(d.id);
                }
            }
            BillingStore.Initialize(ids.ToArray(), (bool success) => { _isInitialized = success; });
        }

        /// <summary>
        /// Buys a paid diamond pack of ProductsList.diamonds. onPaid gets the receipt, onFailed the
        /// store's error text.
        /// </summary>
        public void buy(ProductsList.Diamond product, Action<string> onPaid, Action<string> onFailed)
        {
            if (!_isInitialized)
            {
                onFailed("billing is not ready");
                return;
            }

            BillingStore.Purchase(product.id, (bool success, string receipt, string error) =>
            {
                if (!success)
                {
                    Debug.Log("Purchase failed : " + product.id + " " + error);
                    onFailed(error);
                    return;
                }

                Networks.Instance().logPurchase(product.id, product.price);
                AnalyticsManager.newBusinessEventBuyDiamonds(Currency, product.price, product.id, "shop", receipt);
                onPaid(receipt);
            });
        }
    }
}
