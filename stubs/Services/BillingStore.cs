// Stand-in for the in-app billing SDK, for the game's StoreManager to call. It answers UNPAID:
// every purchase fails with "billing is not available". No payment service is contacted.
using System;

namespace Billing
{
    public static class BillingStore
    {
        /// <summary>Takes the products and answers true.</summary>
        public static void Initialize(string[] productIds, Action<bool> onDone)
        {
            Console.WriteLine("[Billing stand-in] initialized with " + productIds.Length + " products");
            onDone(true);
        }

        /// <summary>Answers (success, receipt, error): always unpaid, success=false and an error text.</summary>
        public static void Purchase(string productId, Action<bool, string, string> onDone)
        {
            string error = "billing is not available";
            Console.WriteLine("[Billing stand-in] Purchase " + productId + ": failed, " + error);
            onDone(false, null, error);
        }
    }
}
