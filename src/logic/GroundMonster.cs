/*
 * Moves ground monsters at a fixed horizontal speed set per name, with optional falling, a
 * one-time start action and hero contact checks. reset sets z-order, _prevPos and the per-name
 * values. Each update plays the start sound or effect once, applies falling when enabled, moves,
 * tests contact, and stores the position for the next tick's swept test.
 */
using UnityEngine;
using phys;


namespace logic
{
public class GroundMonster : FallingDownMonster
{
	
	Vector3		_prevPos;				// 전칸의 위치. Capsule Cast를 하기 위해서 필요하다
	bool		_needTangentCheck;		// 영역에 들지 않더라도 통과할 때 판단을 해야 하는지 여부

	bool _needFallingDown	= true;
	float _additionalHitCheckRadius;
	bool _firstUpdatePassed;


	
	
	public override void reset( Platform platform, BodyId id, Floor floor, string name, UnitPos pos, string itemsHit, string itemsDead )
	{
		base.reset( platform, id, floor, name, pos, itemsHit, itemsDead );
		switch ( Name ){
		case "Skull":
		case "Punch":
		case "RollingStone":
			setPosZ( ZOrder.front_monster );
			break;
		}


		_prevPos		= Transform.position;
		setup();

		resetDropItems( itemsHit, itemsDead );
	}

	public override void update( uint seq )
	{
		if ( !updateCommon( seq ) ) {
			return;
		}

		if ( !_firstUpdatePassed ) {
			// 최초에 수행할 동작을 넣는다.
			_firstUpdatePassed = true;
			switch ( Name ) {
			case "Skull":
				SoundManager.Instance().play( SoundManager.Instance().soundSkull );
				break;
			case "Punch":
				SoundManager.Instance().play( SoundManager.Instance().soundSkull );
				break;
			case "RollingStone":
				proceedStoneBounceEffect();
				break;
			}



		}


		// Without falling, lane tracking is skipped and _velocityAdd is zeroed on every tick.
		if ( _needFallingDown ) {
			checkLane();
		}
		else {
			_velocityAdd	= Vector3.zero;
		}




		{
			float y = Transform.position.y;
			if ( _needFallingDown && _fallingDownMove.update( seq, ref y ) ) {
				setPosY( y );
			}
		}


		applyVelocityForMonster();


		// 끝나면 히트 체크를 해본다.
		if ( _canHitHero ) {
			var	hero	= _platform.Hero;
			if ( Vector2.Distance( Transform.position, hero.Transform.position ) < Common.heroTouchRadius + _additionalHitCheckRadius ) {
				hitHero();
			}
			else if ( _needTangentCheck ) {
				// 범위에 들지 않았지만 경로를 따라서 tangent가 있는지 체크해본다.

				Vector2	p	= Transform.position;
				Vector2	q	= _prevPos;
				Vector2	d	= p - q;
				Vector2	m	= hero.Transform.position;

				// A zero-length step would divide by zero, so no swept test is done when the
				// monster did not move.
				if ( d.sqrMagnitude != 0.0f ) {
					// Projects the hero onto the segment from last position q to current p as t =
					// d·(m−q)/|d|², kept to 0..1. With q=(0,0), p=(−2,0) and the hero at (−1,0.1),
					// t is 0.5, the closest point is (−1,0) and the distance is 0.1, so a fast
					// monster that jumped past the hero between ticks still hits.
					var	t	= Vector2.Dot( d, m - q ) / d.sqrMagnitude;
					if ( ( t >= 0 )&&( t <= 1 ) ) {
						if ( Vector2.Distance( m, q + t * d ) < Common.heroTouchRadius ) {
							hitHero();
						}
					}
				}
			}
		}


		// Skipped when updateCommon fails, so the next swept segment then starts from the last
		// updated position.
		_prevPos	= Transform.position;
		
	}



	/// <summary>
	/// Also used as the bounce callback for RollingStone; the camera shakes only if the hero is
	/// running.
	/// </summary>
	public void proceedStoneBounceEffect() {
		var hero = _platform.Hero;
		if ( hero.isRunningState() ) {
			_platform.Camera.shake( 0.2f, 0.4f );
		}
		
		_platform.EffectManager.addEffect( "StoneCollideEffect", Transform.position );
		
		SoundManager.Instance().play(SoundManager.Instance().soundStoneImpact);
	}



	void hitHero()
	{
		var hero = _platform.Hero;
		if ( hero.isVulnerable() )
		{
            if ( hero.CurrentLane != CurrentLane ) {
                return;
            }
			hero.hitByMonster( Name );
			// One hit per monster: contact checks stop after the first successful hit.
			_canHitHero	= false;
		}
	}

	void setup()
	{
		_firstUpdatePassed	= false;
		Shadow	= true;
		_needFallingDown	= true;
		_needTangentCheck	= false;
		_additionalHitCheckRadius	= 0;
		
		switch ( Name )
		{
		case "Skull":
			Shadow								= false;
			_needFallingDown					= false;
			_needTangentCheck	= true;
			_canHitHero			= true;
			_isInvincible		= true;
			_velocity			= new Vector3( -Common.heroRunningSpeed * 3, 0, 0 );
			// Raised 0.4 after reset has already stored _prevPos, so the first swept segment
			// includes this lift.
			setPosY( Transform.position.y + 0.4f );
			break;
		case "Punch":
			Shadow								= false;
			_needFallingDown					= false;
			_needTangentCheck	= true;
			_canHitHero			= true;
			_isInvincible		= true;
			_velocity			= new Vector3( -Common.heroRunningSpeed * 3, 0, 0 );
			setPosY( Transform.position.y + 0.4f );
			break;
		case "creeper":
			_velocity	= new Vector3( -Common.heroRunningSpeed * 0.2f, 0, 0 );
			break;
		case "slime":
		case "SlimeOLV":
			_velocity	= new Vector3( -Common.heroRunningSpeed * 0.1f, 0, 0 );
			break;
		case "ghast":
			_velocity	= new Vector3( -Common.heroRunningSpeed * 0.32f, 0, 0 );
			break;
		case "RollingStone":
			Shadow								= false;
			_isInvincible		= true;
			_canHitHero			= true;
			_additionalHitCheckRadius			= 0.5f;
			_velocity			= new Vector3( -Common.heroRunningSpeed * 0.8f, 0, 0 );
			_fallingDownMove.setBounce( true, proceedStoneBounceEffect );
			break;
		default:
			Shadow	= true;
			_velocity	= new Vector3( -Common.heroRunningSpeed, 0, 0 );
			break;
		}
	}
}

}	// namespace logic
