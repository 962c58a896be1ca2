/*
 * Moves a flying monster along +x while it oscillates around that path, with a push-away
 * knock-back when hit. reset sets front z-order, per-name values and the phase counters. Each
 * update runs fly() unless the knock-back move is active, then checks contact with the hero.
 */
using UnityEngine;
using phys;


namespace logic {
public class FlyingMonster : Monster
{
	Vector3	_translationalVelocity	= Vector3.zero;
	int _rotationalSpeed;
	float _rotationalRadiusX;
	float _rotationalRadiusY;
	float _time;
	uint _ownSeq;
	logic.move.PushAwayMove _pushAwayMove = new logic.move.PushAwayMove();
	float _pushAwayTimeSec;
	int _pushAwayUnitLength;


	
	public override void reset( Platform platform, BodyId id, Floor floor, string name, UnitPos pos, string itemsHit, string itemsDead )
	{
		base.reset( platform, id, floor, name, pos, itemsHit, itemsDead );

		setPosZ( ZOrder.front_monster );
		setup();

		// Starting _time at pi/2 and _ownSeq at the matching tick count offsets the phase; with a
		// fixedDeltaTime of 0.02, _ownSeq would start at 78.
		_time   = Mathf.PI/2;
		_ownSeq = (uint)(_time / Common.fixedDeltaTime);

		_pushAwayMove.reset();

		resetDropItems( itemsHit, itemsDead );
	}

	public override void update( uint seq )
	{
		if ( !updateCommon( seq ) ) {
			return;
		}

		{
			float x = Transform.position.x;
			if ( _pushAwayMove.update( seq, ref x ) ) {
				setPosX( x );
				return;				// pushaway가 걸려있으면 아예 하위 행동을 수행하지 않는다.
			}
		}

		fly( seq );


		if ( _canHitHero ) {
			var	hero	= _platform.Hero;
			// The contact radius is 1.6 times heroTouchRadius, and unlike the falling types no
			// lane check is made.
			if ( Vector2.Distance( Transform.position, hero.Transform.position ) < Common.heroTouchRadius * 1.6f ) {
				if ( hero.isVulnerable() ) {
					hero.hitByMonster( Name );
				}
			}
		}

	}

	protected override void justGotHit()
	{
		base.justGotHit();

		_pushAwayMove.act( _platform.CurrentState.Sequence, Transform.position.x, _pushAwayTimeSec, _pushAwayUnitLength, _velocity.x );
	}


	void setup()
	{
		Shadow	= true;
			
		switch ( Name )
		{
		case "Bee":
			Shadow	= false;
			_rotationalSpeed	= 3;
			// With radius X at 0, the cosine term adds nothing, so the motion is vertical bobbing
			// only.
			_rotationalRadiusX	= 0;
			_rotationalRadiusY	= 2.5f;
			_translationalVelocity	= new Vector3( Common.heroRunningSpeed * 0.27f, 0, 0 );
			_pushAwayUnitLength		= 6;
			_pushAwayTimeSec		= 0.3f;
			break;
		case "FireFly":
			setupHP( 2 );
			_canHitHero				= true;
			Shadow	= false;
			_rotationalSpeed	= 3;
			_rotationalRadiusX	= 0;
			_rotationalRadiusY	= 2.5f;
			_translationalVelocity	= new Vector3( Common.heroRunningSpeed * 0.27f, 0, 0 );
			_pushAwayUnitLength		= 9;
			_pushAwayTimeSec		= 0.3f;
			break;
		}
	}

	void fly( uint seq )
	{
		_time += Common.fixedDeltaTime;
		_ownSeq++;

		_velocity	= _translationalVelocity;

		// The angle grows by _rotationalSpeed each tick and is truncated to int before the lookup.
		// The sine term, scaled by speed and radius Y, is added to the vertical velocity on top of
		// the constant translation.
		var angle	= _ownSeq * _rotationalSpeed;
		_velocity.x	+= misc.Math.Cos( (int)angle ) * _rotationalSpeed * _rotationalRadiusX;
		_velocity.y += misc.Math.Sin( (int)angle ) * _rotationalSpeed * _rotationalRadiusY;

		applyVelocity();
	}
}

}	// namespace logic
