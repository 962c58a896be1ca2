// Stand-in for the in-app billing SDK, for the game's StoreManager to call. It answers UNPAID:
// every purchase fails with "billing is not available", unless a test's own call to
// SetPaysForTest(true) has set it to pay. No payment service is contacted.
using System;
using System.Collections.Generic;

namespace Billing
{
    public static class BillingStore
    {
        private static readonly object _lock = new object();
        private static readonly HashSet<string> _productIds = new HashSet<string>();
        private static bool _pays;
        private static int _receiptCounter;

        public static bool IsInitialized { get; private set; }

        /// <summary>Registers the products and answers true.</summary>
        public static void Initialize(string[] productIds, Action<bool> onDone)
        {
            int count;
            lock (_lock)
            {
                _productIds.Clear();
                if (productIds != null)
                {
                    foreach (string id in productIds)
                    {
                        if (!string.IsNullOrEmpty(id))
                        {
                            _productIds.Add(id);
                        }
                    }
                }
                IsInitialized = true;
                count = _productIds.Count;
            }
            Console.WriteLine("[Billing stand-in] initialized with " + count + " products");
            if (onDone != null)
            {
                onDone(true);
            }
        }

        /// <summary>
        /// Answers (success, receipt, error). Unpaid by default: success=false and an error text.
        /// When a test set it to pay, an initialized store with a known product answers success and
        /// a receipt made from the product id and a counter.
        /// </summary>
        public static void Purchase(string productId, Action<bool, string, string> onDone)
        {
            bool success = false;
            string receipt = null;
            string error;
            lock (_lock)
            {
                if (!_pays)
                {
                    error = "billing is not available";
                }
                else if (!IsInitialized)
                {
                    error = "billing store is not initialized";
                }
                else if (productId == null || !_productIds.Contains(productId))
                {
                    error = "unknown product: " + productId;
                }
                else
                {
                    _receiptCounter++;
                    receipt = "test-receipt:" + productId + ":" + _receiptCounter;
                    error = null;
                    success = true;
                }
            }
            Console.WriteLine("[Billing stand-in] Purchase " + productId + ": "
                + (success ? "paid (test), receipt " + receipt : "failed, " + error));
            if (onDone != null)
            {
                onDone(success, receipt, error);
            }
        }

        /// <summary>For tests only: makes purchases pay (true) or fail as unpaid (false, the default).</summary>
        public static void SetPaysForTest(bool pays)
        {
            lock (_lock)
            {
                _pays = pays;
            }
        }
    }
}
