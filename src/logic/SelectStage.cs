/*
 * Prepares the stage selection scene. initialize registers the states, creates a PortalToGame and
 * a Notice bound to this instance, and sends pending focus time to analytics. It then connects
 * Tapjoy if not yet connected and requests the offer wall reward and the daily contest. Two test
 * hooks can then start an event stage at once: a server event stage is loaded as an asset bundle
 * and started by testStartEventStage, otherwise a local test stage name goes straight to the
 * portal.
 */
using System;
using System.Collections;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;
using Random = System.Random;

namespace logic {
public class SelectStage : Platform
{
	private PortalToGame												_portalToGame = null;
	private Notice														_notice = null;
	#region STATIC
	#endregion

	#region CONSTANTS
	public class State { public static readonly int
		ANY									= 0

	,	ENTRY								= 1						// entry point.
	, 	STARTGAME							= 2						// start the game.
	, 	RELOAD								= 3						// reload the game.
	, 	END									= 4						// end the game.
	, 	GOTOHEROSHOP						= 5						// got to hero shop page.
		
	,	COUNT								= 6;					};

	public class Incident { public static readonly int
		COUNT								= 0;					};
	#endregion

	#region METHODS
	public SelectStage()
	{
	}

	public void initialize()
	{
		initializeMinimal( new System.Random(), typeof(State), State.COUNT, typeof(Incident), Incident.COUNT );

		_portalToGame = new PortalToGame( this );
		_notice = new Notice( this );

		AnalyticsData.sendFocusTimeRemained();

		// Connects only when the SDK is not already connected, so re-entering the scene does not
		// reconnect.
		if( !TapjoyUnity.Tapjoy.IsConnected )	TapjoyUnity.Tapjoy.Connect( "YOUR_TAPJOY_SDK_KEY" );

		Shop.getOfferWallReward( false, true );
		DailyContestCache.Instance().requestDailyContest( onGetDC );

		// 이벤트 스테이지 테스트
		if( !string.IsNullOrEmpty( SettingsForNetwork.testServerEventStage ) ) {
			// A server test stage takes precedence over a local one; only one of the two hooks
			// runs.
			Networks.Instance().loadAssetBundle( SettingsForNetwork.testServerEventStage, SettingsForNetwork.testServerEventVersion, testStartEventStage );
		}
		else if( !string.IsNullOrEmpty( SettingsForNetwork.testEventStage ) ) {
			_portalToGame.goToEventStage( SettingsForNetwork.testEventStage, null );
		}
	}

	public PortalToGame PortalToGame		{ get { return _portalToGame; } }
	public Notice Notice					{ get { return _notice; } }

	private void onGetDC()
	{
	}

	//-------------------------------------------------------------------------
	private void testStartEventStage( string fileName, AssetBundle bundle )
	{
		// A null bundle is ignored. If the scene has changed during the load, the bundle is
		// unloaded with false, which keeps its loaded assets, and nothing starts.
		if( bundle == null )	return;
		if( ManagerScript.This.CurrentScene != ManagerScript.Scene.SELECTSTAGE ) {
			bundle.Unload(false);
			return;
		}
		// The bundle must contain the stage json under this path. It stays loaded only when
		// goToEventStage succeeds and is unloaded in every other case.
		TextAsset jsonText = bundle.LoadAsset<TextAsset>( "Assets/Resources/"+fileName+"/stage.json" );
		if( jsonText!=null ) {
			if( !PortalToGame.goToEventStage( fileName, bundle ) ) {
				bundle.Unload(false);
			}
		}
		else {
			bundle.Unload(false);
			UnityEngine.Debug.Log("Error : no stage");
		}
	}
	#endregion

	#region PROPERTIES
	#endregion
}
}
