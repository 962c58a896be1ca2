namespace logic
{
    /// <summary>
    /// The diamond packs of the diamond store. Index 0 of each list is the free pack, which has no
    /// product id and is not sold; its count comes from the settings (Opening.readSettings). Paid
    /// packs are billing products (StoreManager) priced in won; the packs by coins cost
    /// Common.CoinsForOneDia coins a diamond.
    /// </summary>
    public static class ProductsList
    {
        public class Diamond
        {
            /// <summary>
            /// The billing product id; empty for the free pack.
            /// </summary>
            public string id;
            /// <summary>
            /// The x of the count beside the diamond icon in the store item.
            /// </summary>
            public float posx;
            public int totalDiamonds;
            /// <summary>
            /// The bonus share included in totalDiamonds: 0, 0.05, 0.1 or 0.15.
            /// </summary>
            public float bonus;
            public decimal price;

            public Diamond(string id, float posx, int totalDiamonds, float bonus, decimal price)
            {
                this.id = id;
                this.posx = posx;
                this.totalDiamonds = totalDiamonds;
                this.bonus = bonus;
                this.price = price;
            }

            public void setDiamonds(int diamonds)
            {
                totalDiamonds = diamonds;
            }
        }

        public static Diamond[] diamonds = new Diamond[]
        {
            new Diamond("", 8f, 3, 0f, 0m),
            new Diamond("diamond_12", 8f, 12, 0f, 1200m),
            new Diamond("diamond_63", 8f, 63, 0.05f, 6000m),
            new Diamond("diamond_132", 0f, 132, 0.1f, 12000m),
            new Diamond("diamond_345", 0f, 345, 0.15f, 30000m),
            new Diamond("diamond_690", 0f, 690, 0.15f, 60000m),
        };

        public static Diamond[] diamondsByCoins = new Diamond[]
        {
            new Diamond("", 8f, 3, 0f, 0m),
            new Diamond("coins_diamond_10", 8f, 10, 0f, 10 * (int)Common.CoinsForOneDia),
            new Diamond("coins_diamond_30", 8f, 30, 0f, 30 * (int)Common.CoinsForOneDia),
            new Diamond("coins_diamond_50", 8f, 50, 0f, 50 * (int)Common.CoinsForOneDia),
            new Diamond("coins_diamond_100", 0f, 100, 0f, 100 * (int)Common.CoinsForOneDia),
            new Diamond("coins_diamond_200", 0f, 200, 0f, 200 * (int)Common.CoinsForOneDia),
        };

        /// <summary>
        /// The pack with this id in the list, or null.
        /// </summary>
        public static Diamond find(Diamond[] list, string id)
        {
            foreach (Diamond d in list)
            {
                if (d.id == id)
                {
                    return d;
                }
            }
            return null;
        }
    }
}
