using System.Collections.Generic;
using LitJson;
using misc;
using CodeStage.AntiCheat.ObscuredTypes;

namespace logic
{
/// <summary>
/// What a scene sells: coins and play hearts for diamonds, diamonds for cash (StoreManager), by
/// coins, by a rewarded ad (AdNetworks) with a cool-down, from the offer wall and from coupons
/// (Networks), continues, chapter unlocks, the Gr01 contest fee and blue hearts. Currency moves
/// through the Platform's add/sub methods with the channel of the purchase. A shortfall of coins
/// raises BUYCOINS with the missing coins, a shortfall of diamonds LACKOFDIAMONDS_CONFIRM with the
/// missing diamonds, and the purchase returns false.
///
/// Free diamonds cool-down (settings AFDinCoolTime, AFDoutCoolTime, AFDinCTLimit; 0 = the Common
/// default): each watched ad adds inCoolTime to a cool time that runs out in real time; another
/// ad may be watched once outCoolTime has passed since the last one and the cool time left plus
/// inCoolTime stays within inCTLimit. With the defaults (3600, 600, 10800) that is three ads ten
/// minutes apart, then one an hour.
///
/// The server's replies parsed here:
///  POST /askredeem {srid, code}:
///   {"result": "ok", "item": "diamond" | "coin", "count": 50}, or
///   {"result": "no"}       no such coupon, or it has expired
///   {"result": "limit"}    the coupon is used up
///   {"result": "already"}  this player has used it
///  POST /getuserreward {srid}: {"diamonds": 0}   the offer-wall diamonds earned since the last
///   ask; the server counts them as given once it replies.
/// </summary>
public class Shop
{
    Platform _platform;
    bool _waitingForOfferWallReward = false;

    public Shop(Platform platform)
    {
        _platform = platform;
    }

    public void release()
    {
    }

    /// <summary>
    /// Coins for diamonds, Common.CoinsFromOneDia coins each. Raises BUYCOINS_SUCCESS with the
    /// coins bought, so that a purchase waiting for them can go on.
    /// </summary>
    public bool buyCoins(int diamonds)
    {
        if (!haveDiamonds(diamonds))
        {
            return false;
        }
        int coins = diamonds * (int)Common.CoinsFromOneDia;
        if (!_platform.subDiamonds(diamonds, Platform.SubDiamondsChannel.TOBUYCOINS, coins))
        {
            return false;
        }
        _platform.addVillageCoins(coins, Platform.AddCoinsChannel.BYDIAMONDS);
        _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.BUYCOINS_SUCCESS, coins);
        return true;
    }

    public bool buyContinue(int diamonds)
    {
        if (!haveDiamonds(diamonds))
        {
            return false;
        }
        return _platform.subDiamonds(diamonds, Platform.SubDiamondsChannel.TOCONTINUE);
    }

    /// <summary>
    /// A paid pack of ProductsList.diamonds through the store. When the store does not take the
    /// payment, the player is told that the diamond store cannot sell now.
    /// </summary>
    public void buyDiamonds(string id)
    {
        ProductsList.Diamond product = ProductsList.find(ProductsList.diamonds, id);
        if (product == null)
        {
            return;
        }
        StoreManager.Instance().buy(product,
            (string receipt) =>
            {
                _platform.addDiamonds(product.totalDiamonds, Platform.AddDiamondsChannel.BYCASH, 0, id);
            },
            (string error) =>
            {
                _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 5);
            });
    }

    /// <summary>
    /// A pack of ProductsList.diamondsByCoins, its price in coins.
    /// </summary>
    public bool buyDiamondsByCoins(string id)
    {
        ProductsList.Diamond product = ProductsList.find(ProductsList.diamondsByCoins, id);
        if (product == null)
        {
            return false;
        }
        int coins = (int)product.price;
        if (!haveCoins(coins))
        {
            return false;
        }
        if (!_platform.subVillageCoins(coins))
        {
            return false;
        }
        _platform.addDiamonds(product.totalDiamonds, Platform.AddDiamondsChannel.BYCOINS, coins, id);
        return true;
    }

    /// <summary>
    /// The free pack (ProductsList.diamonds[0]) for a rewarded ad, when the cool-down allows.
    /// </summary>
    public void buyFreeDiamonds()
    {
        if (getWaitingSecForFreeDiamonds() > 0)
        {
            return;
        }
        AdNetworks.Instance().showIncentivized(
            () =>
            {
                long now = Helper.GetUtcSec();
                long coolEnd = System.Math.Max(PlayerData.getTime("AFDcoolEnd"), now) + getSetting("AFDinCoolTime", Common.defaultAdFreeDiamondsInCoolTime);
                PlayerData.setTime("AFDcoolEnd", coolEnd);
                PlayerData.setTime("AFDlastWatched", now);

                string wait = Helper.secToText(getWaitingSecForFreeDiamonds());
                _platform.addDiamonds(ProductsList.diamonds[0].totalDiamonds, Platform.AddDiamondsChannel.BYAD, 0, wait);
            },
            showFailToShowRewardedAd,
            Text.vungle_alertText_FreeDiamonds);
    }

    /// <summary>
    /// Seconds until the free pack can be had; 0 now.
    /// </summary>
    public int getWaitingSecForFreeDiamonds()
    {
        long now = Helper.GetUtcSec();
        int inCoolTime = getSetting("AFDinCoolTime", Common.defaultAdFreeDiamondsInCoolTime);
        int outCoolTime = getSetting("AFDoutCoolTime", Common.defaultAdFreeDiamondsOutCoolTime);
        int limit = getSetting("AFDinCTLimit", Common.defaultAdFreeDiamondsInCoolTimeLimit);

        long byLast = PlayerData.getTime("AFDlastWatched") + outCoolTime - now;
        long byLimit = PlayerData.getTime("AFDcoolEnd") - now + inCoolTime - limit;
        long wait = System.Math.Max(0, System.Math.Max(byLast, byLimit));
        return (int)wait;
    }

    public void askRedeemCoupon(string code)
    {
        Networks.Instance().askRedeemCoupon(code, onRedeemCoupon);
    }

    void onRedeemCoupon(string text)
    {
        JsonData root = Helper.parseJsonObject(text);
        if (root == null)
        {
            return;
        }
        string result = (string)root["result"];
        if (result != "ok")
        {
            string message = Text.failToGetRedeem_no;
            if (result == "limit")
            {
                message = Text.failToGetRedeem_limit;
            }
            else if (result == "already")
            {
                message = Text.failToGetRedeem_already;
            }
            _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 13, null, message);
            return;
        }

        string item = (string)root["item"];
        int count = (int)root["count"];
        if (item == "diamond")
        {
            _platform.addDiamonds(count, Platform.AddDiamondsChannel.BYREDEEMCOUPON);
            string message = string.Format(Text.successToGetRedeem, string.Format(Text.diamond, count.ToString("N0")));
            _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.RESOURCE_CONFIRM, 1, null, message);
        }
        else if (item == "coin")
        {
            SoundManager.Instance().play(SoundManager.Instance().soundBuyCoins);
            _platform.addVillageCoins(count, Platform.AddCoinsChannel.BYREDEEMCOUPON);
            string message = string.Format(Text.successToGetRedeem, string.Format(Text.coin, count.ToString("N0")));
            _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.RESOURCE_CONFIRM, 0, null, message);
        }
    }

    /// <summary>
    /// Asks the server for the diamonds the offer wall earned. justShown: the wall was just shown,
    /// so its rewards may come in while the store polls (every call then asks, until one brings
    /// diamonds); onEntry: a scene opened, so rewards earned meanwhile are asked for once. A poll
    /// with neither asks only while such rewards are awaited.
    /// </summary>
    public void getOfferWallReward(bool justShown, bool onEntry)
    {
        if (justShown)
        {
            _waitingForOfferWallReward = true;
        }
        if (!justShown && !onEntry && !_waitingForOfferWallReward)
        {
            return;
        }
        Networks.Instance().getOfferWallReward(onOfferWallReward);
    }

    void onOfferWallReward(string text)
    {
        JsonData root = Helper.parseJsonObject(text);
        if (root == null)
        {
            return;
        }
        int diamonds = (int)root["diamonds"];
        if (diamonds <= 0)
        {
            return;
        }
        _waitingForOfferWallReward = false;
        _platform.addDiamonds(diamonds, Platform.AddDiamondsChannel.BYOFFERWALL);
        string message = string.Format(Text.earnResourceDiamondByOfferWall, diamonds.ToString("N0"));
        _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.RESOURCE_CONFIRM, 1, null, message);
    }

    public bool payToEnterGr01()
    {
        int coins = (int)Common.CoinsForGr01;
        if (!haveCoins(coins))
        {
            return false;
        }
        if (!_platform.subVillageCoins(coins))
        {
            return false;
        }
        AnalyticsData.consumeCoins(coins, 0, 0);
        AnalyticsManager.newResourceEventPayToEnterGr01(coins);
        return true;
    }

    /// <summary>
    /// Opens the chapter nextChapterId for diamonds.
    /// </summary>
    public bool buyUnlockChapter(int cost, string nextChapterId)
    {
        if (!haveDiamonds(cost))
        {
            return false;
        }
        if (!_platform.subDiamonds(cost, Platform.SubDiamondsChannel.TOUNLOCKCHAPTER, 0, nextChapterId))
        {
            return false;
        }
        PlayerData.setChapterValue(nextChapterId, "unlocked", 1);
        return true;
    }

    /// <summary>
    /// Common.RefillPlayHeartsByDias play hearts for Common.DiaCostForRefillPlayHearts diamonds;
    /// the refill by waiting starts again when the hearts next run out.
    /// </summary>
    public bool buyRefillPlayHearts()
    {
        int diamonds = (int)Common.DiaCostForRefillPlayHearts;
        int hearts = (int)Common.RefillPlayHeartsByDias;
        if (!haveDiamonds(diamonds))
        {
            return false;
        }
        if (!_platform.subDiamonds(diamonds, Platform.SubDiamondsChannel.TOREFILLPLAYHEARTS, hearts))
        {
            return false;
        }
        addPlayHearts(hearts);
        return true;
    }

    /// <summary>
    /// Common.RefillPlayHeartsByAd play hearts for a rewarded ad.
    /// </summary>
    public void buyFreePlayHearts()
    {
        AdNetworks.Instance().showIncentivized(
            () =>
            {
                int hearts = (int)Common.RefillPlayHeartsByAd;
                addPlayHearts(hearts);
                AnalyticsData.watchAd(hearts, 0);
                PortalToGame.Stage stage = PortalToGame.CurrentStage;
                if (stage != null)
                {
                    AnalyticsManager.newResourceEventHeartByAd(stage.chapter.id, stage.id, hearts);
                }
            },
            showFailToShowRewardedAd,
            Text.vungle_alertText_PlayHearts);
    }

    /// <summary>
    /// The Common.RefillPlayHeartsByWaiting play hearts of a finished refill timer (the caller
    /// clears the timer).
    /// </summary>
    public void refillPlayHeartsByWaiting()
    {
        int hearts = (int)Common.RefillPlayHeartsByWaiting;
        PlayerData.setPlayHeartsCount(PlayerData.getPlayHeartsCount() + hearts);
        PortalToGame.Stage stage = PortalToGame.CurrentStage;
        if (stage != null)
        {
            AnalyticsManager.newResourceEventHeartByWaiting(stage.chapter.id, stage.id, hearts);
        }
    }

    /// <summary>
    /// One blue heart of the joined contest for its diamond cost; each heart bought raises both
    /// prices to the next step of the league's ladders.
    /// </summary>
    public bool buyRefillBlueHearts()
    {
        int diamonds = PlayerData.getBlueHeart("DiaCost");
        if (!haveDiamonds(diamonds))
        {
            return false;
        }
        if (!_platform.subDiamonds(diamonds, Platform.SubDiamondsChannel.TOREFILLBLUEHEARTS, 0, contestStageName()))
        {
            return false;
        }
        addBlueHeart();
        return true;
    }

    /// <summary>
    /// One blue heart of the joined contest for its coin cost.
    /// </summary>
    public bool buyRefillBlueHeartsByCoins()
    {
        int coins = PlayerData.getBlueHeart("CoinCost");
        if (!haveCoins(coins))
        {
            return false;
        }
        if (!_platform.subVillageCoins(coins))
        {
            return false;
        }
        AnalyticsData.consumeCoins(coins, 0, 0);
        AnalyticsManager.newResourceEventRefillBlueHeartsByCoin(contestStageName(), league(), coins);
        addBlueHeart();
        return true;
    }

    bool haveDiamonds(int diamonds)
    {
        int stock = _platform.getDiamonds();
        if (stock >= diamonds)
        {
            return true;
        }
        _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.LACKOFDIAMONDS_CONFIRM, diamonds - stock);
        return false;
    }

    bool haveCoins(int coins)
    {
        int stock = _platform.getVillageCoins();
        if (stock >= coins)
        {
            return true;
        }
        _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.BUYCOINS, coins - stock);
        return false;
    }

    void addPlayHearts(int hearts)
    {
        PlayerData.setPlayHeartsCount(PlayerData.getPlayHeartsCount() + hearts);
        PlayerData.setPlayHeartsRefillingNow(0);
    }

    void addBlueHeart()
    {
        PlayerData.setBlueHeart("Count", PlayerData.getBlueHeart("Count") + 1);

        string grade = league();
        Dictionary<ObscuredInt, ObscuredInt> nextDia = Common.NextDiaCostForOneBlueHeart[grade];
        Dictionary<ObscuredInt, ObscuredInt> nextCoin = Common.NextCoinCostForOneBlueHeart[grade];
        ObscuredInt next;
        if (nextDia.TryGetValue(PlayerData.getBlueHeart("DiaCost"), out next))
        {
            PlayerData.setBlueHeart("DiaCost", (int)next);
        }
        if (nextCoin.TryGetValue(PlayerData.getBlueHeart("CoinCost"), out next))
        {
            PlayerData.setBlueHeart("CoinCost", (int)next);
        }
    }

    /// <summary>
    /// The league of the joined contest entry ("Gr01" for none).
    /// </summary>
    string league()
    {
        string gradeTS = PlayerData.getDailyContest("gradeTS");
        if (gradeTS.Length < 4 || !Common.NextDiaCostForOneBlueHeart.ContainsKey(gradeTS.Substring(0, 4)))
        {
            return "Gr01";
        }
        return gradeTS.Substring(0, 4);
    }

    string contestStageName()
    {
        PortalToGame.Stage stage = PortalToGame.CurrentStage;
        return (stage == null) ? string.Empty : stage.chapter.id + stage.id;
    }

    void showFailToShowRewardedAd()
    {
        _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 4);
    }

    static int getSetting(string key, int defaultValue)
    {
        int value = PlayerData.getSettings(key);
        return (value == 0) ? defaultValue : value;
    }
}
}
