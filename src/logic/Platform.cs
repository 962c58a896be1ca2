/*
 * Holds one scene's shared game systems and the player's currencies. initializeMinimal builds the
 * state, incident and popup controllers, the shop and the input manager. initialize builds those
 * plus the physics world, lanes, walls, hero, pet, camera and the entity, effect and other-hero
 * managers, adding lanes, walls, hero, pet and camera as bodies. basicFixedUpdate then advances
 * input, entities and the world once per fixed step, while pause and resume keep a counter that
 * freezes the step sequence. Coin, diamond and boost balances are read and written through
 * PlayerData; each coin or diamond change notifies listeners with the new total, and changes are
 * logged to analytics by channel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace logic
{

//wraps scene independent system
public class Platform
{
    /// <summary>
    /// Static handle to the popup controller of the most recently initialized Platform; release
    /// sets it back to null.
    /// </summary>
    static public IncidentControllerPopup CurrentPopupController = null;

    /// <summary>
    /// The channel picks the analytics events in logAddDiamonds and whether
    /// showAddDiamondConfirmPopup shows anything. UNDEFINED is 0 and matches no case in either.
    /// </summary>
    public enum AddDiamondsChannel
    {
        UNDEFINED = 0,

        BYCASH,
        BYCOINS,
        BYAD,
        BYCHAPTERREWARD,
        BYNOTICEREWARD,
        BYPRIVATEREWARD,
        BYREDEEMCOUPON,
        BYATTENDANCEBOOK,
        BYOFFERWALL

    };

    /// <summary>
    /// Selects only the analytics call in logConsumeDiamonds; the spend itself is the same for
    /// every channel.
    /// </summary>
    public enum SubDiamondsChannel
    {
        UNDEFINED = 0,

        TOBUYCOINS,
        TOUNLOCKCHAPTER,
        TOREFILLPLAYHEARTS,
        TOBUYINFINITEPLAYHEARTS,
        TOBUYHERO,
        TOREFILLBLUEHEARTS,
        TOCONTINUE
    };

    /// <summary>
    /// Every value except UNDEFINED and BYDIAMONDS has analytics logging in addVillageCoins.
    /// </summary>
    public enum AddCoinsChannel
    {
        UNDEFINED = 0,

        BYPLAY,
        BYDIAMONDS,
        BYNOTICEREWARD,
        BYPRIVATEREWARD,
        BYREDEEMCOUPON,
        BYDOUBLECOINSAD,
        BYATTENDANCEBOOK,
        BYCONTEST
    };

    /// <summary>
    /// Only BYNOTICEREWARD, BYATTENDANCEBOOK and BYPRIVATEREWARD log in addBoosts; the popup is
    /// shown for any channel.
    /// </summary>
    public enum AddBoostChannel
    {
        UNDEFINED = 0,

        BYNOTICEREWARD,
        BYPRIVATEREWARD,
        BYATTENDANCEBOOK
    };
    
    /// <summary>
    /// Popup incident ids as int constants. They run from BUYCOINS at 0 up to 21, and COUNT (22) is
    /// passed to reset as the number of incidents.
    /// </summary>
    public class PopupIncident
    {
		static public readonly int BUYDIAMONDS = 1; 
		static public readonly int BUYCOINS = 0;
        static public readonly int CONFIRM = 2;
        static public readonly int YESNO = 3;
        static public readonly int BUYCOINS_SUCCESS = 4;
        static public readonly int SELECT_STAGE = 5;
        static public readonly int SELECT_HERO_DEPRICATED = 6;
        static public readonly int PAUSE = 7;
        static public readonly int OPTION = 8;
        static public readonly int START_STAGE = 9;
        static public readonly int VERSIONUP_CONFIRM = 10;
        static public readonly int LACKOFDIAMONDS_CONFIRM = 11;
        static public readonly int HERO_SHOP = 12;
        static public readonly int BUYHERO_CONFIRM = 13;
        static public readonly int NEWFEATURENOTICE = 14;
        static public readonly int DAILYSTAGERANK = 15;
        static public readonly int ATTENDANCEBOOK = 16;
        static public readonly int RESOURCE_CONFIRM = 17;
        static public readonly int DAILYCONTEST = 18;
        static public readonly int DAILYCONTESTRANK = 19;
        static public readonly int INTRO = 20;
        static public readonly int CONTINUE = 21;
        static public readonly int COUNT = 22;
    };
    
    public Platform()
    {
    }
    
    /// <summary>
    /// Builds only the controllers, shop and input manager. The world, lanes, walls, hero, pet,
    /// camera and the other managers stay null, so basicFixedUpdate, updateCameraState and the body
    /// and lane accessors need initialize instead.
    /// </summary>
    public void initializeMinimal(System.Random random,
                                  System.Type stateType,
                                  int statesCount,
                                  System.Type incidentType,
                                  int incidentsCount)
    {
        // Both initializers restart the step sequence and the pause counter, so a reused Platform
        // starts unpaused at step 0.
        _sequence = 0;
        _pauseCount = 0;
        _random = random;
        
        _stateController = new StateController();
        _stateController.reset(stateType, statesCount);
        
        _incidentController = new IncidentControllerBasic();
        _incidentController.reset(incidentType, incidentsCount);
        
        _popupController = new IncidentControllerPopup();
        _popupController.reset(typeof(PopupIncident), PopupIncident.COUNT);
        // Overwrites the static handle, so the latest initializer wins.
        CurrentPopupController = _popupController;

        VillageCoinsChange.clear();
		DiamondsChange.clear();

        _shop = new Shop(this);
        _inputManager = new InputManager(this);
    }
    
    public void initialize(System.Random random,
                           System.Type stateType,
                           int statesCount,
                           System.Type incidentType,
                           int incidentsCount,
                           int lanesCount,
                           float lanesInterval,
                           int wallsCount)
    {
        _sequence = 0;
        _pauseCount = 0;
        _random = random;
        
        _stateController = new StateController();
        _stateController.reset(stateType, statesCount);
        
        _incidentController = new IncidentControllerBasic();
        _incidentController.reset(incidentType, incidentsCount);
        
        _popupController = new IncidentControllerPopup();
        _popupController.reset(typeof(PopupIncident), PopupIncident.COUNT);
        CurrentPopupController = _popupController;
        
        VillageCoinsChange.clear();
        DiamondsChange.clear();
        
        _world = new phys.World();
        
        _lanesCount = lanesCount;
        // Slot 0 holds null so that a lane's Floor value is its list index. The loop runs while
        // (int)i < lanesCount + 1, so the highest index is lanesCount, and getLane reads
        // _lanes[(int)floor] directly.
        _lanes = new List<Lane>(lanesCount + 1);
        _lanes.Insert(0, null);
        for(Floor i = Floor.BASIC;
            (int)i < lanesCount + 1; i++) {
            _lanes.Insert((int)i, new Lane(Common.lanesInitialHeight, lanesInterval, i));
            addBody(phys.GroupId.basic, _lanes[(int)i]);
        }

        _wallsCount = wallsCount;
        // Walls use the same layout, each built with the shared Random. getWall returns null for a
        // floor past the end of the list.
        _walls = new List<Wall>(wallsCount + 1);
        _walls.Insert(0, null);
        for (Floor i = Floor.BASIC;
            (int)i < wallsCount + 1; i++) {
            _walls.Insert((int)i, new Wall(_random, Common.wallsInitialHeight, lanesInterval, i));
            addBody(phys.GroupId.basic, _walls[(int)i]);
        }


        // Hero, pet and camera join the same basic physics group as the lanes and walls.
        _hero = new Hero(this);
        addBody(phys.GroupId.basic, _hero);
        
        _pet = new Pet(this);
        addBody(phys.GroupId.basic, _pet);
        
        _camera = new Camera(this);
        _camera.Rect = new Rect(0, 0, Common.cameraWidth, Common.cameraHeight);
        addBody(phys.GroupId.basic, _camera);
        
        _otherHeroManager = new OtherHeroManager(this);
        _entityManager = new EntityManager(this);
        _effectManager = new EffectManager(this);
        _inputManager = new InputManager(this);

        _shop = new Shop(this);
    }
    
    /// <summary>
    /// Input, entities and world are updated in that order with the same sequence value. The world
    /// is updated even while paused and is told IsPaused; only the sequence stops, so three paused
    /// steps leave it unchanged.
    /// </summary>
    public void basicFixedUpdate()
    {
        _inputManager.update(_sequence);
        
        _entityManager.update(_sequence);
        _world.update(_sequence, IsPaused);
        if(!IsPaused)
            _sequence++;
    }
    
    /// <summary>
    /// Pauses nest: two pause calls need two resume calls before IsPaused turns false.
    /// </summary>
    public void pause()
    {
        _pauseCount++;
    }
    
    public void resume()
    {
        // The clamp keeps an unmatched resume from driving the count negative, which would
        // otherwise take an extra pause before pausing took effect.
        _pauseCount--;
        if(_pauseCount < 0)
            _pauseCount = 0;
    }
    
    public bool IsPaused
    {
        get
        {
            return _pauseCount > 0;
        }
    }
    
    /// <summary>
    /// Only the shop, world and entity manager are released. The null checks let release follow
    /// initializeMinimal, where the world and entity manager are never built.
    /// </summary>
    public void release()
    {
        CurrentPopupController = null;

        if(_shop != null) {
            _shop.release();
        }
        if (_world != null) {
            _world.release();
        }
        if(_entityManager != null) {
            _entityManager.release();
        }
    }
    
    /// <summary>
    /// Passes the remainder to the camera together with both the current and the previous world
    /// state.
    /// </summary>
    public void updateCameraState(float remainder)
    {
        _camera.updateState(remainder, _world.CurrentState, _world.PreviousState);
    }
    
    public phys.Group getGroup(phys.GroupId gid)
    {
        return _world.getGroup(gid);
    }
    
    /// <summary>
    /// Returns the result of the group's addBody; the initializers ignore it.
    /// </summary>
    public bool addBody(phys.GroupId gid, phys.Body body)
    {
        return _world.getGroup(gid).addBody(body);
    }

    public phys.Body getBody(phys.GroupId gid, phys.BodyId id)
    {
        return _world.getGroup(gid).getBody(id);
    }

    public void eraseBody(phys.GroupId gid, phys.BodyId id)
    {
        _world.getGroup(gid).eraseBody(id);
    }

    public void eraseAllBodies(phys.GroupId gid)
    {
        _world.getGroup(gid).eraseAll();
    }
    
    /// <summary>
    /// Indexes directly with the Floor value; slot 0 holds null.
    /// </summary>
    public Lane getLane(Floor floor)
    {
        return _lanes[(int)floor];
    }
    
    public Wall getWall(Floor floor)
    {
        if ((int)floor >= _walls.Count) {
            return null;
        }
        return _walls[(int)floor];
    }

    ///
    /// properties
    ///
    public StateController StateController
    {
        get 
        {
            return _stateController;
        }
    }
    
    public IncidentControllerBasic IncidentController
    {
        get 
        {
            return _incidentController;
        }
    }

    public IncidentControllerPopup PopupController
    {
        get 
        {
            return _popupController;
        }
    }

    public Hero Hero
    {
        get 
        {
            return _hero;
        }
    }

    public Pet Pet
    {
        get 
        {
            return _pet;
        }
    }
    
    public Camera Camera
    {
        get 
        {
            return _camera;
        }
    }
    
    public InputManager InputManager
    {
        get 
        {
            return _inputManager;
        }
    }
    
    public OtherHeroManager OtherHeroManager
    {
        get 
        {
            return _otherHeroManager;
        }
    }
    
    public EntityManager EntityManager
    {
        get 
        {
            return _entityManager;
        }
    }

    public EffectManager EffectManager
    {
        get 
        {
            return _effectManager;
        }
    }

    public Shop Shop
    {
        get 
        {
            return _shop;
        }
    }
    
    public phys.State CurrentState
    {
        get 
        {
            return _world.CurrentState;
        }
    }
    
    public System.Random random
    {
        get 
        {
            return _random;
        }
    }

    public int LanesCount
    {
        get 
        {
            return _lanesCount;
        }
    }

    public int WallsCount
    {
        get 
        {
            return _wallsCount;
        }
    }

	///
	/// coins managements
	///
	public int getVillageCoins () {
		int result = PlayerData.getVillageCoins();
		return result;
	}

    /// <summary>
    /// Negative amounts are ignored. The balance is read, added to and written back, e.g. 120
    /// stored plus 30 earned stores 150, and that total is also what VillageCoinsChange listeners
    /// receive.
    /// </summary>
    public void addVillageCoins(int i, AddCoinsChannel acc)
    {
        if(i < 0)
            return;
        
        int stock = i + PlayerData.getVillageCoins();
        PlayerData.setVillageCoins(stock);
        // The new running total is passed to updateMaxCoins, not the amount earned.
        PlayerData.updateMaxCoins (stock);

        VillageCoinsChange.call(stock);

        // Stage-based events need the current stage's chapter and stage ids. With no current stage
        // those events are skipped, but AnalyticsData.earnCoins still counts the coins.
        PortalToGame.Stage stage = PortalToGame.CurrentStage;
        switch (acc) {
        case AddCoinsChannel.BYPLAY:
            AnalyticsData.earnCoins(i);
            if (stage != null) {
                AnalyticsManager.newResourceEventEarnCoinsByPlay(stage.chapter.id, stage.id, i);
            }
            break;
        case AddCoinsChannel.BYDIAMONDS:
            break;
        case AddCoinsChannel.BYNOTICEREWARD:
            AnalyticsData.earnCoins(i);
            AnalyticsManager.newResourceEventEarnCoinsByNotice(i);
            AnalyticsManager.newDesignEarnByNotice("coin", i);
            break;
        case AddCoinsChannel.BYPRIVATEREWARD:
            AnalyticsData.earnCoins(i);
            AnalyticsManager.newResourceEventEarnCoinsByPrivate(i);
            break;
        case AddCoinsChannel.BYREDEEMCOUPON:
            AnalyticsData.earnCoins(i);
            AnalyticsManager.newResourceEventEarnCoinsByRedeemCoupon(i);
            break;
        case AddCoinsChannel.BYATTENDANCEBOOK:
            AnalyticsData.earnCoins(i);
            AnalyticsManager.newResourceEventEarnCoinsByAttendanceBook(i);
            break;
        case AddCoinsChannel.BYDOUBLECOINSAD:
            AnalyticsData.earnCoins(i);
            if (stage != null) {
                AnalyticsManager.newResourceEventEarnCoinsByDoubleCoinsAd(stage.chapter.id, stage.id, i);
            }
            break;
        case AddCoinsChannel.BYCONTEST:
            AnalyticsData.earnCoins(i);
            AnalyticsManager.newResourceEventEarnCoinsByContest(i);
            break;
        }
    }
    
    /// <summary>
    /// Returns false without touching the balance for a negative amount or one above the stock;
    /// spending exactly the stock leaves 0. Nothing is logged here.
    /// </summary>
    public bool subVillageCoins(int i)
    {
        if(i < 0)
            return false;
        
        int stock = PlayerData.getVillageCoins();
        
        if(i > stock)
            return false;
        
        stock = stock - i;
        PlayerData.setVillageCoins(stock);
        VillageCoinsChange.call(stock);
        
        return true;
    }

	///
	/// diamonds managements
	///
	public int getDiamonds () {
		int result = PlayerData.getDiamonds();
		return result;
	}

    /// <summary>
    /// addInfo and addInfoString carry channel-specific data: for BYCOINS the coins spent and a
    /// product id, for BYCASH a product id, for BYAD text placed in the popup message, for
    /// BYCHAPTERREWARD a chapter id. A negative amount returns before the save, sound, popup and
    /// log.
    /// </summary>
    public void addDiamonds(int i, AddDiamondsChannel adc, int addInfo = 0, string addInfoString = "")
    {
        if(i < 0)
            return;
        
        int stock = i + PlayerData.getDiamonds();
        PlayerData.setDiamonds(stock);

		DiamondsChange.call(stock);

        // The sound plays for every channel, including rewards that get no popup here.
        SoundManager.Instance().play(SoundManager.Instance().soundBuyDiamond);
        
        showAddDiamondConfirmPopup (i, adc, addInfo, addInfoString);

        logAddDiamonds(i, adc, addInfo, addInfoString);
    }

    /// <summary>
    /// Same checks as subVillageCoins. addInfo is the coin count for TOBUYCOINS and the heart count
    /// for TOREFILLPLAYHEARTS; addInfoString is a chapter id, hero name or note, depending on the
    /// channel.
    /// </summary>
    public bool subDiamonds(int i, SubDiamondsChannel sdc, int addInfo = 0, string addInfoString = "")
    {
        if(i < 0)
            return false;
        
        int stock = PlayerData.getDiamonds();
        if(i > stock)
            return false;
        
        stock = stock - i;
        PlayerData.setDiamonds(stock);

		DiamondsChange.call(stock);
        
        logConsumeDiamonds(i, sdc, addInfo, addInfoString);

        return true;
    }

    /// <summary>
    /// Boosts are counted per name in PlayerData. Negative counts are ignored, but a count of zero
    /// still shows the popup.
    /// </summary>
    public void addBoosts(string name, int count, AddBoostChannel abc)
    {
        if(count < 0) {
            return;
        }
        
        int stock = count + PlayerData.getBoostAmount(name);
        PlayerData.setBoostAmount(name, stock);
        
        string boostName = Text.boostNames[name];
        // Example: earning 3 on top of a stock of 2 stores 5, and the message gets the boost's
        // display name, "3" and "5", with "N0" group separators for the current culture.
        string text = string.Format(Text.earnResourceBoost, boostName, count.ToString("N0"), stock.ToString("N0"));
        // Second argument for RESOURCE_CONFIRM: 2 for boosts in general, 3 only for
        // "boostDoubleCoins".
        int type = 2;
        if (name == "boostDoubleCoins") {
            type = 3;
        }
        _popupController.callIncidentFuncs(PopupIncident.RESOURCE_CONFIRM, type, null, text);

        switch (abc) {
        case AddBoostChannel.BYNOTICEREWARD:
            AnalyticsManager.newResourceEventEarnBoostsByNotice(name, count);
            AnalyticsManager.newDesignEarnByNotice(name, count);
            break;
        case AddBoostChannel.BYATTENDANCEBOOK:
            AnalyticsManager.newResourceEventEarnBoostsByAttendanceBook(name, count);
            break;
        case AddBoostChannel.BYPRIVATEREWARD:
            AnalyticsManager.newResourceEventEarnBoostsByPrivate(name, count);
            break;
        default:
            break;
        }
    }

    public int getBoostAmount(string name)
    {
        return PlayerData.getBoostAmount(name);
    }

    /// <summary>
    /// Returns false with no change for a negative count or a shortfall; only a successful use is
    /// logged.
    /// </summary>
    public bool subBoosts(string name, int count)
    {
        if (count < 0) {
            return false;
        }
        
        int stock = PlayerData.getBoostAmount(name);
        
        if (count > stock) {
            return false;
        }
        
        stock = stock - count;
        PlayerData.setBoostAmount(name, stock);

        AnalyticsManager.newResourceEventUseEarnedBoost(name, count);
        
        return true;
    }

    
    /// <summary>
    /// Only ad, cash and coin purchases get a confirmation popup; every other channel returns
    /// before the popup controller is called.
    /// </summary>
    void showAddDiamondConfirmPopup (int diamonds, AddDiamondsChannel adc, int addInfo, string addInfoString) {
        string message;
        switch (adc) {
        case AddDiamondsChannel.BYAD:
            message = string.Format(Text.successToBuyDiamondsByAd, diamonds.ToString("N0"), addInfoString);
            break;
        case AddDiamondsChannel.BYCASH:
            message = string.Format(Text.successToBuyDiamondsByCash, diamonds.ToString("N0"));
            break;
        case AddDiamondsChannel.BYCOINS:
            message = string.Format(Text.successToBuyDiamondsByCoins, addInfo.ToString("N0"), diamonds.ToString("N0"));
            break;
        default:
            return;
        }
        _popupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 10, null, message);
    }

    /// <summary>
    /// UNDEFINED matches no case and logs nothing. All reward channels count through
    /// AnalyticsData.earnDiasByReward and differ only in the AnalyticsManager event.
    /// </summary>
    void logAddDiamonds (int diamonds, AddDiamondsChannel adc, int addInfo, string addInfoString) {
        switch (adc) {
        case AddDiamondsChannel.BYAD:
            AnalyticsData.watchAd(0, diamonds);
            AnalyticsManager.newResourceEventDiamondByAd(diamonds);
            break;
        case AddDiamondsChannel.BYCASH:
            string productId = addInfoString;
            AnalyticsData.payCash(diamonds);
            AnalyticsManager.newResourceEventDiamondByCash(productId, diamonds);
            break;
        case AddDiamondsChannel.BYCOINS:
            productId = addInfoString;
            int coins = addInfo;
            AnalyticsData.consumeCoins(coins, diamonds, 0);
            AnalyticsManager.newResourceEventDiamondByCoin(productId, coins, diamonds);
            break;
        case AddDiamondsChannel.BYCHAPTERREWARD:
            string chapterId = addInfoString;
            AnalyticsData.earnDiasByReward(diamonds);
            AnalyticsManager.newResourceEventDiamondByStarReward(chapterId, diamonds);
            break;
        case AddDiamondsChannel.BYNOTICEREWARD:
            AnalyticsData.earnDiasByReward(diamonds);
            AnalyticsManager.newResourceEventDiamondByNotice(diamonds);
            AnalyticsManager.newDesignEarnByNotice("diamond", diamonds);
            break;
        case AddDiamondsChannel.BYPRIVATEREWARD:
            AnalyticsData.earnDiasByReward(diamonds);
            AnalyticsManager.newResourceEventDiamondByPrivate(diamonds);
            break;
        case AddDiamondsChannel.BYREDEEMCOUPON:
            AnalyticsData.earnDiasByReward(diamonds);
            AnalyticsManager.newResourceEventDiamondByRedeemCoupon(diamonds);
            break;
        case AddDiamondsChannel.BYATTENDANCEBOOK:
            AnalyticsData.earnDiasByReward(diamonds);
            AnalyticsManager.newResourceEventDiamondByAttendanceBook(diamonds);
            break;
        case AddDiamondsChannel.BYOFFERWALL:
            AnalyticsData.earnDiasByReward(diamonds);
            AnalyticsManager.newResourceEventDiamondByOfferWall(diamonds);
            break;
        }
    }

    void logConsumeDiamonds (int diamonds, SubDiamondsChannel sdc, int addInfo, string addInfoString) {
        PortalToGame.Stage stage = PortalToGame.CurrentStage;
        // Across these calls, consumeDias gets the heart count second and the coin count third;
        // channels with neither pass 0 for both.
        switch (sdc) {
        case SubDiamondsChannel.TOBUYCOINS:
            int coins = addInfo;
            AnalyticsData.consumeDias(diamonds, 0, coins);
            AnalyticsManager.newResourceEventCoinByDiamond(diamonds, coins);
            break;
        case SubDiamondsChannel.TOUNLOCKCHAPTER:
            string chapterId = addInfoString;
            AnalyticsData.consumeDias(diamonds, 0, 0);
            AnalyticsManager.newResourceEventUnlockChapter(chapterId, diamonds);
            break;
        case SubDiamondsChannel.TOREFILLPLAYHEARTS:
            int heartCount = addInfo;
            AnalyticsData.consumeDias(diamonds, heartCount, 0);
            // Heart refills and continues are sent to AnalyticsManager only when a stage is
            // current; the AnalyticsData count happens regardless.
            if (stage != null) {
                AnalyticsManager.newResourceEventHeartByDiamond(stage.chapter.id, stage.id, diamonds, heartCount);
            }
            break;
        case SubDiamondsChannel.TOBUYINFINITEPLAYHEARTS:
            AnalyticsData.consumeDias(diamonds, 0, 0);
            break;
        case SubDiamondsChannel.TOBUYHERO:
            string heroName = addInfoString;
            AnalyticsData.consumeDias(diamonds, 0, 0);
            AnalyticsManager.newResourceEventBuyHeroByDiamonds(heroName, diamonds);
            break;
        case SubDiamondsChannel.TOREFILLBLUEHEARTS:
            string note = addInfoString;
            AnalyticsData.consumeDias(diamonds, 0, 0);
            string sDate = PlayerData.getDailyContest("gradeTS");
            // Only the first four characters of the stored "gradeTS" value go into the event.
            AnalyticsManager.newResourceEventRefillBlueHeartsByDiamond(note, sDate.Substring(0, 4), diamonds);
            break;
        case SubDiamondsChannel.TOCONTINUE:
            AnalyticsData.consumeDias(diamonds, 0, 0);
            if (stage != null) {
                AnalyticsManager.newResourceEventContinue(stage.chapter.id, stage.id, diamonds);
            }
            break;
        }
    }
    
    
    /// <summary>
    /// Fixed-step counter, advanced only by basicFixedUpdate while unpaused.
    /// </summary>
    protected uint _sequence;
    /// <summary>
    /// Number of outstanding pause calls; resume keeps it at 0 or above.
    /// </summary>
    private int _pauseCount;
    
    private StateController _stateController;
    private IncidentControllerBasic _incidentController;
    private IncidentControllerPopup _popupController;
    
    /// <summary>
    /// Public notifiers that receive the new total on every coin or diamond change made through
    /// this class; both initializers clear them.
    /// </summary>
    public misc.ChangeNotifier VillageCoinsChange = new misc.ChangeNotifier();
	public misc.ChangeNotifier DiamondsChange = new misc.ChangeNotifier();

    private phys.World _world;
    private Hero _hero;
    private Pet _pet;
    private Camera _camera;
    private OtherHeroManager _otherHeroManager;
    private EntityManager _entityManager;
    private EffectManager _effectManager;
    private InputManager _inputManager;
    private Shop _shop;
    
    private System.Random _random;
    
    private int _lanesCount;
    private int _wallsCount;
    /// <summary>
    /// Indexed by Floor, with slot 0 set to null; filled in initialize.
    /// </summary>
    protected List<Lane> _lanes;
    protected List<Wall> _walls;
}

}
