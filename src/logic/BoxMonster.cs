/*
 * Drives a box-shaped monster that waits, runs ahead of the hero, flees when the hero closes in,
 * and is knocked back or opened when hit. reset loads per-name tuning in setup and sets the state
 * to not_defined. Each update applies falling, then any active push-away move, and only when that
 * move is idle does it reach run(), which picks a state, sets _velocity through setupSpeed and
 * moves the box. Hits arrive through justGotHit and deadAfterGotHit, which start a push-away move
 * and switch state, and changeState reports each real change to the optional _funcState callback.
 */
using UnityEngine;
using phys;


namespace logic
{
public class BoxMonster : FallingDownMonster
{
	/// <summary>
	/// Callback type that receives a State value cast to int whenever changeState moves to a
	/// different state.
	/// </summary>
	public delegate void FuncState( int state );

	public enum State
	{
		run,
		pushaway,
		pushdie,
		die,
		runaway,
		wait,
		waiting_pushaway,
		not_defined,
	}


	Vector3 _runVelocity;
	Vector3 _runAwayVelocity;

	int _wakeUpDistanceUnitLength;
	int _runAwayInvokeDistanceUnitLength;
	int _runAwayTargetDistanceUnitLength;
	int _pushDieUnitLength;
	float _pushDieTimeSec;
	int _pushAwayUnitLength;
	float _pushAwayTimeSec;
	protected logic.move.PushAwayMove _pushAwayMove = new logic.move.PushAwayMove();

	FuncState _funcState;
	State _state;
	bool _isNeededToRunAway;			// 도망가는 속도와 기다리는 설정이 있는 타입은 이 변수는 무조건 true이다.
	bool _isNeededToWaitAfterRunAway;	// 이것이 true이면 _isNeededToRunAway도 true임을 보장한다. (즉 기다리는 옵션이 존재하면 달리는 옵션이 true이다.)
	float _openBoxEffectPosY;



	public override void reset( Platform platform, BodyId id, Floor floor, string name, UnitPos pos, string itemsHit, string itemsDead )
	{
		base.reset( platform, id, floor, name, pos, itemsHit, itemsDead );
		// Starting from not_defined means the first run() call switches to wait, so a callback set
		// after reset still receives that first state.
		setup();
		_pushAwayMove.reset();
		_funcState = null;
		_state = State.not_defined;
		resetDropItems( itemsHit, itemsDead );
	}

	public override void update( uint seq )
	{
		// When updateCommon fails, falling is still applied below, but all behaviour and hero
		// contact are skipped.
		var	skipBehaviour	= false;

		if ( !updateCommon( seq ) ) {
			skipBehaviour = true;
		}

		checkLane();

		{
			var y = Transform.position.y;
			if ( _fallingDownMove.update( seq, ref y ) ) {
				setPosY( y );
			}
		}

		if ( skipBehaviour ) {
			return;
		}

		{
			float x = Transform.position.x;
			if ( _pushAwayMove.update( seq, ref x ) ) {
				setPosX( x );
				return;				// pushaway가 걸려있으면 아예 하위 행동을 수행하지 않는다.
			}
		}

		// Death is handled only while the falling move does not report IsLeftOut; otherwise run()
		// keeps being called even at zero hp.
		if ( ( _hp <= 0 ) && ( !_fallingDownMove.IsLeftOut ) ) {
			changeState( State.die );
			dieAndDropItems();
		}
		else {
			run();
		}

		// Contact needs the centres within heroTouchRadius, a vulnerable hero and the same lane; a
		// lane mismatch ends the update.
		if ( _canHitHero ) {
			var hero = _platform.Hero;
			if ( Vector2.Distance( Transform.position, hero.Transform.position ) < Common.heroTouchRadius ) {
				if ( hero.isVulnerable() ) {
                    if ( hero.CurrentLane != CurrentLane ) {
                        return;
                    }
					hero.hitByMonster( Name );
				}
			}
		}


	}



	protected override bool checkGotHit()
	{
		// Returns false while a knock-back is in progress (pushaway or waiting_pushaway) and true
		// in every other state.
		if ( ( _state == State.pushaway ) || ( _state == State.waiting_pushaway ) )
		{
			return	false;
		}
		else
		{
			return true;
		}
			
	}

	protected override void justGotHit()
	{
		base.justGotHit();

		// Knock-back starts from the current x and carries the current horizontal velocity. A box
		// hit while waiting goes to waiting_pushaway, so once the move ends run() puts it back
		// into wait instead of run.
		_pushAwayMove.act( _platform.CurrentState.Sequence, Transform.position.x, _pushAwayTimeSec, _pushAwayUnitLength, _velocity.x );
		if ( _state == State.wait ) {
			changeState( State.waiting_pushaway );
		}
		else {
			changeState( State.pushaway );
		}
	}

	protected override void deadAfterGotHit()
	{
		// The death push uses the per-name die distance and time with zero starting velocity;
		// run() has no branch for pushdie, so it never moves the box out of that state.
		_pushAwayMove.act( _platform.CurrentState.Sequence, Transform.position.x, _pushDieTimeSec, _pushDieUnitLength, 0 );
		showDeadEffect();
		if ( _state == State.wait ) {
			changeState( State.waiting_pushaway );
		}
		else {
			changeState( State.pushdie );
		}
		_isInvincible = true;
	}



	/// <summary>
	/// Must be called after reset, since reset clears the callback.
	/// </summary>
	public void setFuncState( FuncState func )
	{
		_funcState = func;
	}



	/// <summary>
	/// Loads per-name tuning. Speeds are fractions or multiples of Common.heroRunningSpeed along
	/// +x, and distances are whole units compared against the hero's unit position in run(). For
	/// example, a YellowBox runs at 0.45 and flees at 1.2 times hero speed, starts fleeing when
	/// exactly 2 units ahead of the hero, and stops once it is 4 or more units ahead.
	/// </summary>
	void setup()
	{
		Shadow	= true;
		
		// Vertical offset above the box at which dieAndDropItems places OpenBoxEffect.
		_openBoxEffectPosY	= 0.34f;

		switch ( Name )
		{
		case "CoinBox":
			setupHP( 2 );
			_isNeededToRunAway			= false;
			_isNeededToWaitAfterRunAway	= false;
			_wakeUpDistanceUnitLength	= 10;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.2f, 0, 0 );
			_runAwayVelocity			= Vector3.zero;
			_runAwayInvokeDistanceUnitLength	= 2;
			_runAwayTargetDistanceUnitLength	= 10;
			_pushAwayUnitLength			= 8;
			_pushAwayTimeSec			= 0.5f;
			_pushDieUnitLength			= 14;
			_pushDieTimeSec				= 0.75f;

											
			break;

		case "SilverBox":
			setupHP( 1 );
			_isNeededToRunAway			= true;
			_isNeededToWaitAfterRunAway	= true;
			_wakeUpDistanceUnitLength	= 6;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.3f, 0, 0 );
			_runAwayVelocity			= new Vector3( Common.heroRunningSpeed * 0.9f, 0, 0 );
			_runAwayInvokeDistanceUnitLength	= 2;
			_runAwayTargetDistanceUnitLength	= 4;
			_pushAwayUnitLength			= 5;
			_pushAwayTimeSec			= 0.3f;
			_pushDieUnitLength			= 3;
			_pushDieTimeSec				= 0.17f;

			break;
			
		case "YellowBox":
			setupHP( 2 );
			_isNeededToRunAway			= true;
			_isNeededToWaitAfterRunAway	= false;
			_wakeUpDistanceUnitLength	= 4;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.45f, 0, 0 );
			_runAwayVelocity			= new Vector3( Common.heroRunningSpeed * 1.2f, 0, 0 );
			_runAwayInvokeDistanceUnitLength	= 2;
			_runAwayTargetDistanceUnitLength	= 4;
			_pushAwayUnitLength			= 7;
			_pushAwayTimeSec			= 0.32f;
			_pushDieUnitLength			= 2;
			_pushDieTimeSec				= 0.15f;

			break;

		case "RedBox":
			setupHP( 6 );
			_isNeededToRunAway			= true;
			_isNeededToWaitAfterRunAway	= true;
			_wakeUpDistanceUnitLength	= 5;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.45f, 0, 0 );
			_runAwayVelocity			= new Vector3( Common.heroRunningSpeed * 1.8f, 0, 0 );
			_runAwayInvokeDistanceUnitLength	= 2;
			_runAwayTargetDistanceUnitLength	= 12;
			_pushAwayUnitLength			= 8;
			_pushAwayTimeSec			= 0.5f;
			_pushDieUnitLength			= 5;
			_pushDieTimeSec				= 0.25f;

			break;

		case "WoodBox":
			setupHP( 6 );
			_isNeededToRunAway			= true;
			_isNeededToWaitAfterRunAway	= false;
			_wakeUpDistanceUnitLength	= 10;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.5f, 0, 0 );
			_runAwayVelocity			= new Vector3( Common.heroRunningSpeed * 2.5f, 0, 0 );
			_runAwayInvokeDistanceUnitLength	= 4;
			_runAwayTargetDistanceUnitLength	= 10;
			_pushAwayUnitLength			= 5;
			_pushAwayTimeSec			= 0.5f;
			_pushDieUnitLength			= 14;
			_pushDieTimeSec				= 0.75f;

			break;

		case "TreasureBox":
			setupHP( 3 );
			_isNeededToRunAway			= true;
			_isNeededToWaitAfterRunAway	= true;
			_wakeUpDistanceUnitLength	= 6;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.65f, 0, 0 );
			_runAwayVelocity			= new Vector3( Common.heroRunningSpeed * 0.8f, 0, 0 );
			_runAwayInvokeDistanceUnitLength	= 3;
			_runAwayTargetDistanceUnitLength	= 7;
			_pushAwayUnitLength			= 6;
			_pushAwayTimeSec			= 0.3f;
			_pushDieUnitLength			= 3;
			_pushDieTimeSec				= 0.17f;

			break;
			
		case "BrownTrsBox":
			setupHP( 1 );
			_isNeededToRunAway			= true;
			_isNeededToWaitAfterRunAway	= true;
			_wakeUpDistanceUnitLength	= 6;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.65f, 0, 0 );
			_runAwayVelocity			= new Vector3( Common.heroRunningSpeed * 0.95f, 0, 0 );
			_runAwayInvokeDistanceUnitLength	= 3;
			_runAwayTargetDistanceUnitLength	= 7;
			_pushAwayUnitLength			= 6;
			_pushAwayTimeSec			= 0.3f;
			_pushDieUnitLength			= 3;
			_pushDieTimeSec				= 0.17f;

			break;

		case "YellowTrsBox":
			setupHP( 2 );
			_isNeededToRunAway			= true;
			_isNeededToWaitAfterRunAway	= true;
			_wakeUpDistanceUnitLength	= 6;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.42f, 0, 0 );
			_runAwayVelocity			= new Vector3( Common.heroRunningSpeed * 0.9f, 0, 0 );
			_runAwayInvokeDistanceUnitLength	= 3;
			_runAwayTargetDistanceUnitLength	= 7;
			_pushAwayUnitLength			= 6;
			_pushAwayTimeSec			= 0.3f;
			_pushDieUnitLength			= 3;
			_pushDieTimeSec				= 0.17f;

			break;
			
		case "RedTrsBox":
			setupHP( 2 );
			_isNeededToRunAway			= true;
			_isNeededToWaitAfterRunAway	= false;
			_wakeUpDistanceUnitLength	= 4;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.75f, 0, 0 );
			_runAwayVelocity			= new Vector3( Common.heroRunningSpeed * 1.55f, 0, 0 );
			_runAwayInvokeDistanceUnitLength	= 2;
			_runAwayTargetDistanceUnitLength	= 4;
			_pushAwayUnitLength			= 7;
			_pushAwayTimeSec			= 0.32f;
			_pushDieUnitLength			= 2;
			_pushDieTimeSec				= 0.15f;

			break;

		case "PurpleTrsBox":
			setupHP( 3 );
			_isNeededToRunAway			= true;
			_isNeededToWaitAfterRunAway	= false;
			_wakeUpDistanceUnitLength	= 4;

			_runVelocity				= new Vector3( Common.heroRunningSpeed * 0.6f, 0, 0 );
			_runAwayVelocity			= new Vector3( Common.heroRunningSpeed * 1.3f, 0, 0 );
			_runAwayInvokeDistanceUnitLength	= 2;
			_runAwayTargetDistanceUnitLength	= 4;
			_pushAwayUnitLength			= 7;
			_pushAwayTimeSec			= 0.32f;
			_pushDieUnitLength			= 2;
			_pushDieTimeSec				= 0.15f;

			break;

		case "StdTreasureBox":
			setupHP( 1 );
			// A wake distance of -20 means wait lasts until the hero is at least 20 units past the
			// box; a box at 30 wakes once the hero reaches unit 50. These cases set no run or
			// run-away values here.
			_wakeUpDistanceUnitLength	= -20;

			_pushAwayUnitLength			= 6;
			_pushAwayTimeSec			= 0.3f;
			_pushDieUnitLength			= 5;
			_pushDieTimeSec				= 0.22f;
			break;

		case "StdBrownTrsBox":
			setupHP( 1 );
			_wakeUpDistanceUnitLength	= -20;

			_pushAwayUnitLength			= 6;
			_pushAwayTimeSec			= 0.3f;
			_pushDieUnitLength			= 5;
			_pushDieTimeSec				= 0.22f;
			break;

		case "StdYellowTrsBox":
			setupHP( 1 );
			_wakeUpDistanceUnitLength	= -20;

			_pushAwayUnitLength			= 6;
			_pushAwayTimeSec			= 0.3f;
			_pushDieUnitLength			= 5;
			_pushDieTimeSec				= 0.22f;
			break;

		case "StdRedTrsBox":
			setupHP( 1 );
			_wakeUpDistanceUnitLength	= -20;

			_pushAwayUnitLength			= 6;
			_pushAwayTimeSec			= 0.3f;
			_pushDieUnitLength			= 5;
			_pushDieTimeSec				= 0.22f;
			break;

		case "StdPurpleTrsBox":
			setupHP( 5 );
			_wakeUpDistanceUnitLength	= -20;

			_pushAwayUnitLength			= 6;
			_pushAwayTimeSec			= 0.3f;
			_pushDieUnitLength			= 6;
			_pushDieTimeSec				= 0.3f;
			break;

		// Unknown names get one hit point and no running away, with no wake distance or run
		// velocity set here.
		default:
			setupHP( 1 );
			_isNeededToRunAway			= false;
			_isNeededToWaitAfterRunAway	= false;
			_pushAwayUnitLength			= 8;
			_pushAwayTimeSec			= 0.5f;
			_runAwayInvokeDistanceUnitLength	= 2;
			_runAwayTargetDistanceUnitLength	= 10;
			break;
		}
	}

	/// <summary>
	/// Only wait, runaway and run assign a velocity; in pushaway, pushdie, die and the remaining
	/// states, _velocity keeps its last value.
	/// </summary>
	void setupSpeed()
	{
		switch ( _state )
		{
		case State.wait:
			_velocity	= Vector3.zero;
			break;
		case State.runaway:
			_velocity	= _runAwayVelocity;
			break;
		case State.run:
			_velocity	= _runVelocity;
			break;
		}
	}

	void dieAndDropItems()
	{
		_isDead	= true;
		gotHitCommon();
		
		// The effect sits 0.01 left of the box and _openBoxEffectPosY above it.
		Vector3	pos		= Transform.position + new Vector3( -0.01f, _openBoxEffectPosY, 0 );
		_platform.EffectManager.addEffect( "OpenBoxEffect", pos );

		// Box 몬스터가 죽으면 incident를 체크하도록 한다.
		_platform.IncidentController.callIncidentFuncs( Stage.Incident.OPENBOXMONSTER, 0 );

		dropDeadItems();						// 몬스터가 죽으면서 발생하는 아이템의 드랍
	}

	/// <summary>
	/// Repeating the current state is ignored, so the callback fires only on real changes.
	/// waiting_pushaway is stored internally but reported to the callback as wait.
	/// </summary>
	void changeState( State state )
	{
		if ( _state == state ) {
			return;
		}

		_state = state;

		if ( _funcState != null ) {
			if ( state == State.waiting_pushaway ) {
				state = State.wait;
			}
			_funcState( (int)state );
		}
	}

	/// <summary>
	/// One step of the behaviour state machine, called from update only when no push-away move is
	/// active and the death branch is not taken. It compares whole-unit positions with the hero,
	/// may change state, and then always sets velocity and moves the box.
	/// </summary>
	void run()
	{
		var hero = _platform.Hero;

		if ( _state == State.runaway ) {
			// Running away ends once the box is at least _runAwayTargetDistanceUnitLength units
			// ahead of the hero; for a RedBox with the hero at 10, fleeing stops at unit 22 and
			// the box waits.
			if ( (int)CurrentUnitPos >= (int)hero.CurrentUnitPos + _runAwayTargetDistanceUnitLength ) {
				if ( _isNeededToWaitAfterRunAway ) {
					changeState( State.wait );
				}
				else {
					changeState( State.run );
				}
			}
		}
		else if ( _state == State.run )  {
			if ( ( _isNeededToRunAway ) && ( !IsFallingDown ) ) {
				// Fleeing starts only when the box is exactly _runAwayInvokeDistanceUnitLength
				// units ahead, on the hero's lane, with the hero alive and the box not falling;
				// with 2 and the hero at 10, a box at 12 triggers it but a box at 13 does not.
				if ( ( CurrentLane == hero.CurrentLane ) && ( !hero.isDead() ) && ( (int)CurrentUnitPos == (int)hero.CurrentUnitPos + _runAwayInvokeDistanceUnitLength ) ) {
					// box에게 달려오고 있는 경우. 같은 층인 경우에만 발동한다.
					if ( Transform.position.x > hero.Transform.position.x ) {
						// box의 오른쪽에 Hero가 위치해있는 경우 도망간다.
						changeState( State.runaway );
					}
				}
			}
		}
		else if ( _state == State.pushaway ) {
			// update returns early while the push-away move is active, so reaching here means the
			// knock-back is over and the box resumes running.
			changeState( State.run );
		}
		else if ( _state == State.waiting_pushaway ) {
			changeState( State.wait );
		}
		else if ( _state == State.not_defined ) {
			changeState( State.wait );
		}
		else if ( _state == State.wait ) {
			// Wakes once the box is no more than _wakeUpDistanceUnitLength units ahead of the
			// hero; with 6 and the hero at 10, a box at 16 or less starts running.
			if ( (int)CurrentUnitPos <= (int)hero.CurrentUnitPos + _wakeUpDistanceUnitLength ) {
				changeState( State.run );
			}
		}

		setupSpeed();
		applyVelocityForMonster();

	}



}

}	// namespace logic
