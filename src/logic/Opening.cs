/*
 * Runs at startup. initialize registers the states, fires a version check, a settings read and an
 * attend request, and clears the selected hero when Settings.changeHero is set. checkVersion reads
 * the first line of the server's version text and raises VERSIONUP_CONFIRM only when an update is
 * needed or forced. readSettings parses the settings JSON and copies each optional section into ad
 * portions, PlayerData settings, the diamond product list and free-hero timers. A section missing
 * any of its required keys is skipped as a whole.
 */
using System;
using LitJson;

namespace logic {
public class Opening : Platform
{
	#region STATIC
	#endregion

	#region CONSTANTS
	public class State { public static readonly int
		ANY									= 0
	,	ENTRY								= 1						// entry point.
	, 	GOTONEXT							= 2						// goto next.

	,	COUNT								= 3;					};

	public class Incident { public static readonly int
		COUNT								= 0;					};
	#endregion

	#region METHODS
	public Opening()
	{
	}

	public void initialize()
	{
		initializeMinimal( new System.Random(), typeof(State), State.COUNT, typeof(Incident), Incident.COUNT );

		Networks.Instance().checkVersion( checkVersion );
		Networks.Instance().readSettings( readSettings );
		Networks.Instance().attend( null );

		// hero 초기화.
		if( Settings.changeHero ) {
			PlayerData.setHero( (int)BaseHero.HeroType.NONE );
		}
	}

	//-------------------------------------------------------------------------
	private void checkVersion( string version )
	{
		// Only the first line is compared: "1.2.3" followed by a newline and notes yields "1.2.3".
		int lineEnd = version.IndexOf(Environment.NewLine);
		string firstLine = lineEnd < 0 ? version : version.Substring( 0, lineEnd );

		Version.CheckResult result = Common.version.check( firstLine );
		if( result == Version.CheckResult.NO_UPDATE || result == Version.CheckResult.JUST_NOTIFY ){
			return;
		}

		if( result == Version.CheckResult.NEED_UPDATE || result == Version.CheckResult.FORCE_UPDATE ){
			var pc = Platform.CurrentPopupController;
			// With no active popup controller, the update prompt is silently dropped.
			if( pc == null )	return;
			pc.callIncidentFuncs( Platform.PopupIncident.VERSIONUP_CONFIRM, (int)result, null, null );
		}
	}
	//-------------------------------------------------------------------------
	private void readSettings( string json )
	{
		// Malformed JSON makes root null, so none of the settings are applied.
		JsonData root;
		try
		{
			JsonReader reader = new JsonReader( json );
			root = JsonMapper.ToObject( reader );
		}
		catch{ root = null; }

		if( root == null )		return;

		// ads
		if( root.Keys.Contains( "ads" ) ) {
			JsonData ads = root["ads"];
			// Both portions are required; one alone is ignored.
			if( ads.Keys.Contains("ua") && ads.Keys.Contains("vg") ) {
				AdNetworks.Instance().setPortions( (int)ads["ua"], (int)ads["vg"] ); 
			}
		}

		// hard stage
		if( root.Keys.Contains( "hard" ) ) {
			JsonData hard = root["hard"];
			// The hard stage section is stored as raw JSON text, not parsed here.
			PlayerData.setHardStages( hard.ToJson() );
		}

		// coins
		if( root.Keys.Contains( "adDoubleCoins" ) ) {
			JsonData adDoubleCoins = root["adDoubleCoins"];
			if( adDoubleCoins.Keys.Contains("minCoins") && adDoubleCoins.Keys.Contains("waitingSec") ) {
				PlayerData.setSettings( "ADCminCoins", (int)adDoubleCoins["minCoins"] );
				PlayerData.setSettings( "ADCwaitingSec", (int)adDoubleCoins["waitingSec"] );
			}
		}

		// adFreeDiamonds
		if( root.Keys.Contains( "adFreeDiamonds" ) ) {
			JsonData adFreeDiamonds = root["adFreeDiamonds"];
			// All four keys are required; the diamonds value updates the first entry of
			// ProductsList.diamonds.
			if( adFreeDiamonds.Keys.Contains("inCoolTime") &&
				adFreeDiamonds.Keys.Contains("outCoolTime") &&
				adFreeDiamonds.Keys.Contains("inCTLimit") &&
				adFreeDiamonds.Keys.Contains("diamonds") )
			{
				PlayerData.setSettings( "AFDinCoolTime", (int)adFreeDiamonds["inCoolTime"] );
				PlayerData.setSettings( "AFDoutCoolTime", (int)adFreeDiamonds["outCoolTime"] );
				PlayerData.setSettings( "AFDinCTLimit", (int)adFreeDiamonds["inCTLimit"] );
				ProductsList.diamonds[0].setDiamonds( (int)adFreeDiamonds["diamonds"] );
			}
		}

		// dailyStageRank
		if( root.Keys.Contains( "stopDailyStageRank" ) ) {
			bool stop = (bool)root["stopDailyStageRank"];
			// Stored as 1 or 0, because settings hold integers.
			PlayerData.setSettings( "stopDSR", stop?1:0 );
		}

		//-------------------------------------------------
		// freeHeroes
		//
		if( root.Keys.Contains( "freeHeroes" ) ) {
			JsonData freeHeroes = root["freeHeroes"];
			// Each entry needs name, over and str; an entry whose date fails to parse is skipped
			// and the loop continues.
			for( int i=0; i<freeHeroes.Count; ++i ) {
				JsonData hero = freeHeroes[i];
				if( hero.Keys.Contains("name") && hero.Keys.Contains("over") && hero.Keys.Contains("str") ) {
					string name = (string)hero["name"];
					string over = (string)hero["over"];
					string str = (string)hero["str"];

					DateTime date;
					if( DateTime.TryParse( over, out date ) == false )	continue;
					// Ticks are 100 ns units, so dividing by 10000000 gives whole seconds.
					// Subtracting 3600*9, which is 32400, then yields the stored time kept under
					// "Free" plus the name.
					long ticks = (date.Ticks / 10000000) - (3600 * 9);		// UTC -> JST 가 9시간 차이난다.
					PlayerData.setTime( "Free"+name, ticks );
					PlayerData.setString( "FreeText"+name, str );
				}
			}
		}


	}
	#endregion

	#region PROPERTIES
	#endregion
}
}
