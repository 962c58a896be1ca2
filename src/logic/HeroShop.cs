/*
 * Keeps a catalog of purchasable heroes keyed by short code and runs their purchase in two steps.
 * The tryTo methods only check the entry and the balance, then raise a BUYHERO_CONFIRM popup whose
 * option string is the key plus ",byCoins", ",byDias" or ",free". buy, buyFree and selectStartHero
 * do the actual grant: they deduct currency where needed, mark the hero owned in both PlayerData
 * and the cached datum, then fire the success callback. Call initialize before anything else,
 * because _heroData stays null until then. Set the callback after initialize, because initialize
 * clears it.
 */
using System;
using System.Collections.Generic;
namespace logic
{
public class HeroShop : Platform
{
	/// <summary>
	/// Receives the hero key and a flag that is true only when the call comes from selectStartHero.
	/// </summary>
	private Action<string, bool>										_funcSucceedToBuy = null;
	private Dictionary<string, HeroDatum>								_heroData = null;

	/// <summary>
	/// True when PlayerData had no hero selected at initialize; setupHeroData then offers every
	/// hero for free.
	/// </summary>
	private bool														_initialSelectMode	= false;
	#region STATIC
	#endregion

	#region CONSTANTS
	#endregion

	#region INNER CLASS DEFINITIONS
	/// <summary>
	/// One catalog entry; owned is read from PlayerData at setup and updated together with it on
	/// every grant.
	/// </summary>
	public class HeroDatum
	{
		public string name;
		public int priceCoins;
		public int priceDias;
		public bool hasVoice;
		public string desc;
		public bool owned;
		public bool newHero;
		public string youtube;
	}
	/// <summary>
	/// State ids passed to initializeMinimal, with COUNT as the number of states.
	/// </summary>
	public class State { public static readonly int
		ANY									= 0
	,	ENTRY								= 1						// entry point.
	, 	GOTOSELECTSTAGE						= 2						// goto select stage.
	, 	GOTOSELECTSTAGE_CHECKTUTORIAL		= 3						// goto select stage, check tutorial.

	,	COUNT								= 4;					};

	public class Incident { public static readonly int
		COUNT								= 0;					};
	#endregion

	#region METHODS
	public HeroShop()
	{
	}

	public void initialize()
	{
		// Must be set before setupHeroData, which reads it to decide between free start selection
		// and normal pricing.
		_initialSelectMode = (PlayerData.getHero() == (int)BaseHero.HeroType.NONE) ? true : false;
		setupHeroData();
		initializeMinimal( new System.Random(), typeof(State), State.COUNT, typeof(Incident), Incident.COUNT );

		// Runs after setup, so a callback registered before initialize is dropped.
		_funcSucceedToBuy = null;
	}

	public Dictionary<string, HeroDatum>								getHeroData()			{ return _heroData; }

	public void setSucceedToBuyFunc( Action<string, bool> funcSucceedToBuy )
	{
		_funcSucceedToBuy = funcSucceedToBuy;
	}
	/// <summary>
	/// Returns true only when the confirm popup was raised; no currency is deducted here. Unknown
	/// or already owned heroes return false without any popup.
	/// </summary>
	public bool tryToBuy( string name, bool byCoins, VoidFunc actAfterRefill )
	{
		HeroDatum datum;
		if( _heroData.TryGetValue( name, out datum ) == false )	return false;
		if( datum.owned )	return false;

		string opt = name;
		if( byCoins )
		{
			opt += ",byCoins";
			int coins = getVillageCoins();
			if( coins < datum.priceCoins )
			{
				int buyCoins = datum.priceCoins - coins;
				// On a coin shortfall, the popup is given the missing amount: a price of 20000
				// with 15000 coins gives 5000. Its continuation reopens the confirm popup with the
				// same option string.
				PopupController.callIncidentFuncs( PopupIncident.BUYCOINS, buyCoins,
					new VoidFunc(()=>{ PopupController.callIncidentFuncs( PopupIncident.BUYHERO_CONFIRM, 0, null, opt ); }),
					null );
				return false;
			}
		}
		else
		{
			opt += ",byDias";
			int diamonds = getDiamonds();
			if( diamonds < datum.priceDias )
			{
				int needDiamonds = datum.priceDias - diamonds;
				// A diamond shortfall only reports the missing amount; no continuation is given,
				// so the purchase flow ends here.
				PopupController.callIncidentFuncs( PopupIncident.LACKOFDIAMONDS_CONFIRM, needDiamonds, null, null );

				return false;
			}
		}

		PopupController.callIncidentFuncs( PopupIncident.BUYHERO_CONFIRM, 0, null, opt );

		return true;
	}
	/// <summary>
	/// Repeats the balance checks from tryToBuy, because the balance may change between the confirm
	/// popup and this call.
	/// </summary>
	public bool buy( string name, bool byCoins, VoidFunc actAfterRefill )
	{
		HeroDatum datum;
		if( _heroData.TryGetValue( name, out datum ) == false )	return false;
		if( datum.owned )	return false;

		if( byCoins )
		{
			int coins = getVillageCoins();
			if( coins < datum.priceCoins )
			{
				int buyCoins = datum.priceCoins - coins;
				// Unlike tryToBuy, this passes the caller's actAfterRefill as the continuation
				// after buying coins.
				PopupController.callIncidentFuncs( PopupIncident.BUYCOINS, buyCoins, actAfterRefill, null );
				return false;
			}
			// If the deduction fails, the method returns before any analytics or ownership change.
			if( !subVillageCoins( datum.priceCoins ) )	return false;
			AnalyticsData.consumeCoins( datum.priceCoins, 0, 0 );
			AnalyticsManager.newResourceEventBuyHeroByCoins( name, datum.priceCoins );
		}
		else
		{
			int diamonds = getDiamonds();
			if( diamonds < datum.priceDias )
			{
				int needDiamonds = datum.priceDias - diamonds;
				PopupController.callIncidentFuncs( PopupIncident.LACKOFDIAMONDS_CONFIRM, needDiamonds, null, null );

				return false;
			}
			// The hero key is passed with the deduction so that the diamond channel records what
			// was bought.
			if( !subDiamonds( datum.priceDias, SubDiamondsChannel.TOBUYHERO, 0, name ) )	return false;
		}

		AnalyticsManager.newDesignBuyHero( name, byCoins );

		// Ownership is persisted first and then mirrored into the cached datum, so both agree
		// before the callback runs.
		PlayerData.setOwnedHero( name, true );
		datum.owned = true;

		if( _funcSucceedToBuy != null )		_funcSucceedToBuy( name, false );

		return true;
	}
	/// <summary>
	/// Grants the hero without any balance check or deduction, under its own analytics event.
	/// </summary>
	public bool buyFree( string name )
	{
		HeroDatum datum;
		if( _heroData.TryGetValue( name, out datum ) == false )	return false;
		if( datum.owned )	return false;

		AnalyticsManager.newDesignBuyHeroFree( name );

		PlayerData.setOwnedHero( name, true );
		datum.owned = true;

		if( _funcSucceedToBuy != null )		_funcSucceedToBuy( name, false );

		return true;
	}

	/// <summary>
	/// Used in initial select mode; the ",free" suffix marks the confirm popup as a start-hero
	/// choice.
	/// </summary>
	public bool tryToSelectStartHero( string name )
	{
		HeroDatum datum;
		if( _heroData.TryGetValue( name, out datum ) == false )	return false;
		if( datum.owned )	return false;

		string opt = name + ",free";
		PopupController.callIncidentFuncs( PopupIncident.BUYHERO_CONFIRM, 0, null, opt );
		return true;
	}
	/// <summary>
	/// Grants without analytics and calls back with true, so listeners can tell a start selection
	/// from a purchase.
	/// </summary>
	public bool selectStartHero( string name )
	{
		HeroDatum datum;
		if( _heroData.TryGetValue( name, out datum ) == false )	return false;
		if( datum.owned )	return false;

		PlayerData.setOwnedHero( name, true );
		datum.owned = true;

		if( _funcSucceedToBuy != null )		_funcSucceedToBuy( name, true );

		return true;
	}

	/// <summary>
	/// Sets the player's current hero; a key that maps to HeroType.NONE is rejected with false.
	/// </summary>
	public bool decideToUse( string name )
	{
		BaseHero.HeroType heroType = misc.Helper.GetHeroType( name );
		if( heroType == BaseHero.HeroType.NONE )	return false;
		PlayerData.setHero( (int)heroType );
		return true;
	}

	private void setupHeroData()
	{
		// Hero names come from Text.heroNames indices 1 to 13, and every entry costs 20000 coins
		// or 180 diamonds.
		_heroData = new Dictionary<string, HeroDatum>()
		{
			{ "DT"	, new HeroDatum() { name = Text.heroNames[1]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["DT"]	, owned = PlayerData.getOwnedHero( "DT" )	, newHero = false	, youtube = "https://www.youtube.com/user/hero01" }}
		,	{ "SG"	, new HeroDatum() { name = Text.heroNames[2]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["SG"]	, owned = PlayerData.getOwnedHero( "SG" )	, newHero = false	, youtube = "https://www.youtube.com/user/hero02" }}
		,	{ "TK"	, new HeroDatum() { name = Text.heroNames[3]	, priceCoins = 20000, priceDias = 180, hasVoice = false	, desc = Text.heroDesc["TK"]	, owned = PlayerData.getOwnedHero( "TK" )	, newHero = false	, youtube = "https://www.youtube.com/user/hero03" }}
		,	{ "PH"	, new HeroDatum() { name = Text.heroNames[4]	, priceCoins = 20000, priceDias = 180, hasVoice = false	, desc = Text.heroDesc["PH"]	, owned = PlayerData.getOwnedHero( "PH" )	, newHero = false	, youtube = "https://www.youtube.com/user/hero04" }}
		,	{ "BC"	, new HeroDatum() { name = Text.heroNames[5]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["BC"]	, owned = PlayerData.getOwnedHero( "BC" )	, newHero = false	, youtube = "https://www.youtube.com/user/hero05" }}
		,	{ "BM"	, new HeroDatum() { name = Text.heroNames[6]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["BM"]	, owned = PlayerData.getOwnedHero( "BM" )	, newHero = false	, youtube = "https://www.youtube.com/user/hero06" }}
		,	{ "CN"	, new HeroDatum() { name = Text.heroNames[7]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["CN"]	, owned = PlayerData.getOwnedHero( "CN" )	, newHero = false	, youtube = "https://www.youtube.com/user/hero07" }}
		,	{ "MR"	, new HeroDatum() { name = Text.heroNames[8]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["MR"]	, owned = PlayerData.getOwnedHero( "MR" )	, newHero = false	, youtube = "https://www.youtube.com/channel/hero08" }}
		,	{ "TD"	, new HeroDatum() { name = Text.heroNames[9]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["TD"]	, owned = PlayerData.getOwnedHero( "TD" )	, newHero = false	, youtube = "https://www.youtube.com/channel/hero09" }}
		,	{ "KB"	, new HeroDatum() { name = Text.heroNames[10]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["KB"]	, owned = PlayerData.getOwnedHero( "KB" )	, newHero = false	, youtube = "https://www.youtube.com/user/hero10" }}
		,	{ "QT"	, new HeroDatum() { name = Text.heroNames[11]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["QT"]	, owned = PlayerData.getOwnedHero( "QT" )	, newHero = true	, youtube = "https://www.youtube.com/channel/hero11" }}
		,	{ "RR"	, new HeroDatum() { name = Text.heroNames[12]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["RR"]	, owned = PlayerData.getOwnedHero( "RR" )	, newHero = true	, youtube = "https://www.youtube.com/user/hero12" }}
		,	{ "KJ"	, new HeroDatum() { name = Text.heroNames[13]	, priceCoins = 20000, priceDias = 180, hasVoice = true	, desc = Text.heroDesc["KJ"]	, owned = PlayerData.getOwnedHero( "KJ" )	, newHero = true	, youtube = "https://www.youtube.com/channel/hero13" }}
		};

		// In initial select mode all prices become 0 and ownership is cleared, overriding what
		// PlayerData reported.
		if( _initialSelectMode ) {
			foreach( var pair in _heroData ) {
				HeroDatum datum = pair.Value;
				datum.priceCoins = 0;
				datum.priceDias = 0;
				datum.owned = false;
			}
		}
		else {
			// Otherwise the currently selected hero is always recorded as owned in PlayerData.
			BaseHero.HeroType curHero = (BaseHero.HeroType)PlayerData.getHero();
			string name = misc.Helper.GetHeroName( curHero );
			PlayerData.setOwnedHero( name, true );
		}
	}

	private void eraseAllOwnedHero()
	{
	}
	#endregion

	#region PROPERTIES
	/// <summary>
	/// Read-only view of the mode chosen at initialize.
	/// </summary>
	public bool initialSelectMode 			{ get { return _initialSelectMode; } }
	#endregion
}
}
