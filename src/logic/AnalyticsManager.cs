/*
 * Reports gameplay and economy figures to two analytics backends. Unity Analytics receives custom
 * events for stage and focus summaries, plus purchase transactions. GameAnalytics receives
 * resource, progression and design events. Each resource method maps one game action to one or two
 * flow records: Source means the amount entered the player's holdings and Sink means it left, and
 * an exchange records both sides under one item id. Event ids are built by plain string
 * concatenation, so chapter and stage ids are joined with no separator. init and setHeroType set
 * player-level values on GameAnalytics instead of sending an event.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;

using misc;
using logic;

namespace logic {

public static class AnalyticsManager {
    private static Action _reloadData;
	
    /// <summary>
    /// Reads the current stage log once and sends it two ways: first as six GameAnalytics design
    /// events, then as one Unity custom event named stageData. Returns true only when Unity reports
    /// Ok. Any other result is logged and returns false, but the design events have already gone
    /// out by then.
    /// </summary>
    public static bool SendStageData () {
		var logData = AnalyticsData.getStageLogData();

        newDesignEventAttendSummary(logData);
        
		
        // Only the Unity payload carries earned coins, distances and scores, and only the design
        // summary carries consumeDias.
        IDictionary<string, object> eventData = new Dictionary<string, object>
		{
			{ "fullIndex", logData.fullIndex },
			{ "usedHeartCount", logData.usedHeartCount },
			{ "consumeCoins", logData.consumeCoins },
			{ "earnCoins", logData.earnCoins},
			{ "dieCount", logData.dieCount },
			{ "successCount", logData.successCount },
			{ "failCount", logData.failCount },
			{ "sumDist", logData.sumDist },
			{ "sumSuccessScore", logData.sumSuccessScore },
			{ "sumFailScore", logData.sumFailScore }
		};

        AnalyticsResult result = Analytics.CustomEvent("stageData", eventData);
        if (result == AnalyticsResult.Ok) {
            return true;
        } else {
            Debug.Log(string.Format("*** Stage Error *** {0}", result.ToString()));
            return false;
        }
    }

    /// <summary>
    /// Sends the focus log as a Unity custom event named focusData, with the same result handling
    /// as SendStageData (Ok gives true, anything else is logged and gives false). Nothing goes to
    /// GameAnalytics here.
    /// </summary>
    public static bool SendFocusData () {
		var logData = AnalyticsData.getFocusLogData();
		
        IDictionary<string, object> eventData = new Dictionary<string, object>
		{
			{ "time", logData.time },
			{ "totalStageStartCount", logData.totalStageStartCount },
			{ "watchAdsCount", logData.watchAdsCount },
			{ "heartsBoughtByDias", logData.heartsBoughtByDias },
			{ "coinsBoughtByDias", logData.coinsBoughtByDias },
			{ "diasBoughtByCoins", logData.diasBoughtByCoins },
			{ "itemsBoughtByCoins", logData.itemsBoughtByCoins },
			{ "heartsBoughtByAd", logData.heartsBoughtByAd },
			{ "diasBoughtByAd", logData.diasBoughtByAd },
			{ "diasBoughtByCash", logData.diasBoughtByCash }
		};

        AnalyticsResult result = Analytics.CustomEvent("focusData", eventData);
        if (result == AnalyticsResult.Ok) {
            return true;
        } else {
            Debug.Log(string.Format("*** Focus Error *** {0}", result.ToString()));
            return false;
        }
    }

    /// <summary>
    /// A remainder of zero is dropped. Any other value, negative included, goes to Networks with
    /// AnalyticsData.refreshFocusTime passed along as the callback.
    /// </summary>
    public static void SendFocusDataRemained (int remainedFocusTime) {
		if (remainedFocusTime == 0) {
			return;
		}
        Networks.Instance().addFocusTime(remainedFocusTime, AnalyticsData.refreshFocusTime);
	}

    /// <summary>
    /// Uses the player's id from PlayerData as the GameAnalytics custom id.
    /// </summary>
    public static void init() {
        GameAnalytics.SetCustomId(PlayerData.getSRID());
    }
    
    /// <summary>
    /// Stores the hero's display name in custom dimension 01; no event is sent.
    /// </summary>
    public static void setHeroType(BaseHero.HeroType heroType) {
        string name = misc.Helper.GetHeroName(heroType);
        GameAnalytics.SetCustomDimension01(name);
    }

    /// <summary>
    /// Records one cash purchase in both backends. Unity gets the amount as given with no
    /// signature, and GameAnalytics gets a Google Play business event under the fixed type
    /// diamondbycash.
    /// </summary>
    public static void newBusinessEventBuyDiamonds(string currency, decimal amount, string itemId, string cartType, string receipt) {
        Debug.Log("Purchased : " + itemId);
        Analytics.Transaction(itemId, amount, currency, receipt, null);

        string name = "diamondbycash";
        // The decimal price is scaled to hundredths and cast to int, which truncates: 4.99 becomes
        // 499 and 1.999 becomes 199.
        GameAnalytics.NewBusinessEventGooglePlay(currency, (int)(amount * 100), name, itemId, cartType, receipt, null);
    }
    
    /// <summary>
    /// Two Source records for the starting grant, both under item type onetime with distinct item
    /// ids.
    /// </summary>
    public static void newResourceEventNewUser(int hearts, int diamonds) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "heart", hearts, "onetime", "heartsForNewUser");
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "onetime", "diamondsForNewUser");
    }

    public static void newResourceEventBuyHeroByCoins(string heroName, int coins) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "coin", coins, "heroshop", heroName);
    }

    public static void newResourceEventBuyHeroByDiamonds(string heroName, int diamonds) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "diamond", diamonds, "heroshop", heroName);
    }

    public static void newResourceEventBuyBoost(string boostName, int coins) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "coin", coins, "boost", boostName);
    }
    
    /// <summary>
    /// The item id puts grade before the stage name, so grade "A" and stage "s1" give "BH.A.s1".
    /// The diamond refill method builds the same id, so both currencies land under one contest id.
    /// </summary>
    public static void newResourceEventRefillBlueHeartsByCoin(string contestStageName, string grade, int coins) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "coin", coins, "contest", "BH."+grade+"."+contestStageName);
    }

    public static void newResourceEventPayToEnterGr01(int coins) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "coin", coins, "contest", "enterGr01");
    }
    
    public static void newResourceEventDiamondByCash(string id, int diamonds) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "diamondbycash", id);
    }
    
    /// <summary>
    /// An exchange is logged as a pair: the diamonds gained as a Source and the coins spent as a
    /// Sink, both with the caller's id so the two sides can be matched.
    /// </summary>
    public static void newResourceEventDiamondByCoin(string id, int coins, int diamonds) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "diamondbycoin", id);
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "coin", coins, "diamondbycoin", id);
    }
    
    public static void newResourceEventCoinByDiamond(int diamonds, int coins) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "coin", coins, "coinbydiamond", "coinsByDiamonds");
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "diamond", diamonds, "coinbydiamond", "coinsByDiamonds");
    }
    
    public static void newResourceEventDiamondByAd(int diamonds) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "diamondbyad", "watchAd");
    }
    
    /// <summary>
    /// Always sinks exactly one heart; chapter "3" and stage "12" give the item id "stage.312".
    /// </summary>
    public static void newResourceEventUseHeart(string chapterID, string stageID) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "heart", 1, "useheart", "stage."+chapterID+stageID);
    }
    
	/// <summary>
	/// Zero earnings are skipped, as in every other method with this guard, so a run that earned
	/// nothing sends no record.
	/// </summary>
	public static void newResourceEventEarnCoinsByPlay(string chapterID, string stageID, int coins) {
		if (coins == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "coin", coins, "earncoin", "stage."+chapterID+stageID);
	}
	
	public static void newResourceEventEarnCoinsByNotice(int coins) {
		if (coins == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "coin", coins, "reward", "coinsByNotice");
	}
	
	public static void newResourceEventEarnCoinsByPrivate(int coins) {
		if (coins == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "coin", coins, "reward", "coinsByPrivate");
	}
	
	public static void newResourceEventEarnCoinsByRedeemCoupon(int coins) {
		if (coins == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "coin", coins, "reward", "coinsByRedeemCoupon");
	}
	
	public static void newResourceEventEarnCoinsByAttendanceBook(int coins) {
		if (coins == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "coin", coins, "reward", "coinsByAttendance");
	}

	/// <summary>
	/// Uses the same item id as coins earned by play but the item type coinbyad, which keeps the ad
	/// bonus apart from the base earnings.
	/// </summary>
	public static void newResourceEventEarnCoinsByDoubleCoinsAd (string chapterID, string stageID, int coins) {
		if (coins == 0) {
			return;
		}
		GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "coin", coins, "coinbyad", "stage."+chapterID+stageID);
	}

	public static void newResourceEventEarnCoinsByContest(int coins) {
		if (coins == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "coin", coins, "contest", "coinsByContest");
	}

	/// <summary>
	/// The boost name becomes the prefix of the item id, so boostShield gives
	/// "boostShieldByNotice"; every boost shares the resource currency boost.
	/// </summary>
	public static void newResourceEventEarnBoostsByNotice(string name, int count) {
		if (count == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "boost", count, "reward", name+"ByNotice");
	}
	
	public static void newResourceEventEarnBoostsByAttendanceBook(string name, int count) {
		if (count == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "boost", count, "reward", name+"ByAttendance");
	}
	
	public static void newResourceEventEarnBoostsByPrivate(string name, int count) {
		if (count == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "boost", count, "reward", name+"ByPrivate");
	}
	
	/// <summary>
	/// There is no zero guard here, so a count of 0 is still sent.
	/// </summary>
	public static void newResourceEventUseEarnedBoost(string name, int count) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "boost", count, "boost", name);
	}
    
    public static void newResourceEventHeartByWaiting(string chapterID, string stageID, int hearts) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "heart", hearts, "heartbywaiting", "stage."+chapterID+stageID);
    }
    
    public static void newResourceEventHeartByDiamond(string chapterID, string stageID, int diamonds, int hearts) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "heart", hearts, "heartbydiamond", "stage."+chapterID+stageID);
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "diamond", diamonds, "heartbydiamond", "stage."+chapterID+stageID);
    }
    
    public static void newResourceEventHeartByAd(string chapterID, string stageID, int hearts) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "heart", hearts, "heartbyad", "stage."+chapterID+stageID);
    }
    
    public static void newResourceEventUnlockChapter(string chapterID, int diamonds) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "diamond", diamonds, "unlockchapter", "chapter."+chapterID);
    }
    
    /// <summary>
    /// Diamonds spent to continue are filed under item type boost, with "continue." before the
    /// stage id.
    /// </summary>
    public static void newResourceEventContinue(string chapterID, string stageID, int diamonds) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "diamond", diamonds, "boost", "continue."+chapterID+stageID);
    }
    
    public static void newResourceEventRefillBlueHeartsByDiamond(string contestStageName, string grade, int diamonds) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Sink, "diamond", diamonds, "contest", "BH."+grade+"."+contestStageName);
    }

	public static void newResourceEventDiamondByStarReward(string chapterID, int diamonds) {
		if (diamonds == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "starreward", "diamonds.chapter."+chapterID);
	}
	
	public static void newResourceEventDiamondByNotice(int diamonds) {
		if (diamonds == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "reward", "diasByNotice");
	}
	
	public static void newResourceEventDiamondByPrivate(int diamonds) {
		if (diamonds == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "reward", "diasByPrivate");
	}
	
	public static void newResourceEventDiamondByRedeemCoupon(int diamonds) {
		if (diamonds == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "reward", "diasByRedeemCoupon");
	}
	
	public static void newResourceEventDiamondByAttendanceBook(int diamonds) {
		if (diamonds == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "reward", "diasByAttendance");
	}
	
	public static void newResourceEventDiamondByOfferWall(int diamonds) {
		if (diamonds == 0) {
			return;
		}
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "diamond", diamonds, "reward", "diasByOfferWall");
	}
	
    /// <summary>
    /// Unlike the diamond star reward, this method has no zero guard, so a coin amount of 0 is
    /// still recorded; earned stars below behave the same way.
    /// </summary>
    public static void newResourceEventCoinByStarReward(string chapterID, int coins) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "coin", coins, "starreward", "coins.chapter."+chapterID);
    }
    
    public static void newResourceEventEarnStars(string chapterID, int stars) {
        GameAnalytics.NewResourceEvent (GAResourceFlowType.Source, "star", stars, "earnstar", "chapter."+chapterID);
    }
    
    /// <summary>
    /// Start is sent without a score. Fail and complete pass null for the third progression level
    /// and include the score.
    /// </summary>
    public static void newProgressionEventStageStart(string chapterID, string stageID) {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, chapterID, stageID);
    }
    
    public static void newProgressionEventStageFail(string chapterID, string stageID, int score) {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, chapterID, stageID, null, score);
    }
    
    public static void newProgressionEventStageComplete(string chapterID, string stageID, int score) {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, chapterID, stageID, null, score);
    }
    
    
    /// <summary>
    /// Builds ids such as "option:music:on"; the four option methods differ only in the middle
    /// segment.
    /// </summary>
    public static void newDesignEventOptionRecord(bool isOn) {
        string name = "option:record:" + (isOn ? "on" : "off");
        GameAnalytics.NewDesignEvent(name);
    }
    
    public static void newDesignEventOptionMusic(bool isOn) {
        string name = "option:music:" + (isOn ? "on" : "off");
        GameAnalytics.NewDesignEvent(name);
    }
    
    public static void newDesignEventOptionSound(bool isOn) {
        string name = "option:sound:" + (isOn ? "on" : "off");
        GameAnalytics.NewDesignEvent(name);
    }
    
    public static void newDesignEventOptionIsLeft(bool isOn) {
        string name = "option:isleft:" + (isOn ? "on" : "off");
        GameAnalytics.NewDesignEvent(name);
    }
    
    /// <summary>
    /// The header joins chapter and stage and ends with a colon, as in "AttSum:312:". Each of the
    /// six design events carries its count as the numeric value, so one call produces six events.
    /// </summary>
    public static void newDesignEventAttendSummary(AnalyticsData.StageLogData sld) {
        string header = "AttSum:" + sld.chapterID + sld.stageID +":";

        GameAnalytics.NewDesignEvent(header + "usedHeart", sld.usedHeartCount);
        GameAnalytics.NewDesignEvent(header + "consumeCoins", sld.consumeCoins);
        GameAnalytics.NewDesignEvent(header + "consumeDias", sld.consumeDias);
        GameAnalytics.NewDesignEvent(header + "dieCount", sld.dieCount);
        GameAnalytics.NewDesignEvent(header + "failCount", sld.failCount);
        GameAnalytics.NewDesignEvent(header + "succCount", sld.successCount);
    }
    
    /// <summary>
    /// The die position is sent as the event value, not in the id, so every death on one stage
    /// shares one event id.
    /// </summary>
    public static void newDesignEventStageDieDist(string chapterID, string stageID, int unitPos) {
        string name = "DieDist:" + chapterID + stageID;
        GameAnalytics.NewDesignEvent(name, unitPos);
    }

    /// <summary>
    /// Here the grade goes into the id, as in "FirstGrade:312:2", and no value is attached.
    /// </summary>
    public static void newDesignEventStageFirstGrade(string chapterID, string stageID, int grade) {
        string name = "FirstGrade:" + chapterID + stageID + ":" + grade.ToString();
        GameAnalytics.NewDesignEvent(name);
    }
    
    public static void newDesignEventUseBoost(string chapterID, string stageID, string name) {
        string eventId = "UseBoost:" + name + ":" + chapterID + stageID;
        GameAnalytics.NewDesignEvent(eventId);
    }

    public static void newDesignEarnByNotice(string name, int count) {
        string eventId = "EarnByNotice:" + name;
        GameAnalytics.NewDesignEvent(eventId, count);
    }
    
    /// <summary>
    /// byCoins picks the middle segment, giving "BuyHero:ByCoins:name" or "BuyHero:ByDias:name";
    /// free heroes use ByFree in the next method.
    /// </summary>
    public static void newDesignBuyHero(string name, bool byCoins) {
        string eventId = "BuyHero:" + (byCoins ? "ByCoins:" : "ByDias:") + name;
        GameAnalytics.NewDesignEvent(eventId);
    }
    
    public static void newDesignBuyHeroFree(string name) {
        string eventId = "BuyHero:ByFree:" + name;
        GameAnalytics.NewDesignEvent(eventId);
    }
}

}
