/*
 * Runs a simple walking monster with run, pushaway, pushdie and die states on top of the falling
 * motion. Each update applies falling, then any active push-away move, then either the death step
 * or run(), which sets the run velocity and moves. Hits start a knock-back, and changeState
 * reports state changes to the optional callback.
 */
using UnityEngine;
using phys;


namespace logic
{
public class FourStatesMonster : FallingDownMonster
{
	public delegate void FuncState( int state );

	public enum State
	{
		run,
		pushaway,
		pushdie,
		die,
		not_defined,
	}


	Vector3 _runVelocity;

	int _pushAwayUnitLength;
	float _pushAwayTimeSec;
	int _pushDieUnitLength;
	float _pushDieTimeSec;

	protected logic.move.PushAwayMove _pushAwayMove = new logic.move.PushAwayMove();

	FuncState _funcState;
	State _state;



	public override void reset( Platform platform, BodyId id, Floor floor, string name, UnitPos pos, string itemsHit, string itemsDead )
	{
		base.reset( platform, id, floor, name, pos, itemsHit, itemsDead );
		setup();
		_pushAwayMove.reset();
		_funcState = null;
		// Starting in run means no callback fires until the first real state change.
		_state = State.run;
		resetDropItems( itemsHit, itemsDead );
	}

	public override void update( uint seq )
	{
		var	skipBehaviour	= false;

		if ( !updateCommon( seq ) ) {
			skipBehaviour = true;
		}

		checkLane();

		{
			var y = Transform.position.y;
			if ( _fallingDownMove.update( seq, ref y ) ) {
				setPosY( y );
				if ( _state == State.run ) {
					// 이 이하에서는 state의 상태가 바뀌지 않은 상태에서 수행하도록 한다. 즉 run에서만 수행하도록 한다.
					// 그리고 다시 run상태가 되었을 때 또 실행되면 문제가 되므로 이렇게 return해준다.
					return;
				}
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

		if ( ( _hp <= 0 ) && ( !_fallingDownMove.IsLeftOut ) ) {
			changeState( State.die );
			die();
		}
		else {
			run();
		}

		if ( _canHitHero ) {
			var	hero	= _platform.Hero;
			if ( Vector2.Distance( Transform.position, hero.Transform.position ) < Common.heroTouchRadius ) {
				if ( hero.isVulnerable() ) {
					// 스테이지가 다르면 히트도 발생시키지 않는다.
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
		// Hits are refused only during pushaway; pushdie still returns true.
		if ( _state == State.pushaway )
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

		_pushAwayMove.act( _platform.CurrentState.Sequence, Transform.position.x, _pushAwayTimeSec, _pushAwayUnitLength, _velocity.x );

		changeState( State.pushaway );
	}

	protected override void deadAfterGotHit()
	{
		// Dead items drop at the moment of the fatal hit, before the death push begins.
		dropDeadItems();

		_pushAwayMove.act( _platform.CurrentState.Sequence, Transform.position.x, _pushDieTimeSec, _pushDieUnitLength, 0 );
		showDeadEffect();
		changeState( State.pushdie );
		_isInvincible = true;
	}



	public void setFuncState( FuncState func )
	{
		_funcState = func;
	}



	void setup()
	{
		Shadow	= true;
			
		switch ( Name )
		{
		case "SktSword":
			setupHP( 3 );
			// The negative x speed moves this monster toward -x, opposite to the box monsters.
			_runVelocity			= new Vector3( -Common.heroRunningSpeed * 0.2f, 0, 0 );
			_pushAwayUnitLength		= 4;
			_pushAwayTimeSec		= 0.2f;
			_pushDieUnitLength		= 6;
			_pushDieTimeSec			= 0.3f;
			break;

		}
	}

	void setupSpeed()
	{
		// Only run assigns a velocity; other states keep the last one, so a knocked-back monster
		// resumes run speed once run() switches it back.
		switch ( _state )
		{
		case	State.run:
			_velocity	= _runVelocity;
			break;
		}
	}

	void changeState( State state )
	{
		if ( _state == state ) {
			return;
		}

		_state = state;

		if ( _funcState != null ) {
			_funcState( (int)state );
		}
	}

	void die()
	{
		_isDead	= true;
		gotHitCommon();

		// killMonster is reported only when the platform is a Stage; on any other platform, death
		// just marks the monster.
		Stage	stage	= _platform as Stage;
		if ( stage != null ) {
			stage.Game.killMonster( Name );
		}
	}

	void run()
	{
		// update returns early while the push-away move runs, so this transition happens on the
		// first step after it ends.
		if ( _state == State.pushaway ) {
			changeState( State.run );
		}

		setupSpeed();
		applyVelocityForMonster();

	}


}

}	// namespace logic
