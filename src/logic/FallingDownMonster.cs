/*
 * Gives ground-bound monsters a shared falling motion: reset binds the platform and this monster
 * to _fallingDownMove, pushUp passes a power to it, and IsFallingDown reads its state.
 */
using UnityEngine;
using phys;


namespace logic
{
public abstract class FallingDownMonster : Monster
{
	protected logic.move.FallingDownMove _fallingDownMove = new logic.move.FallingDownMove();


	public override void reset( Platform platform, BodyId id, Floor floor, string name, UnitPos pos, string itemsHit, string itemsDead )
	{
		base.reset( platform, id, floor, name, pos, itemsHit, itemsDead );
		_fallingDownMove.reset( platform, this );
	}


	/// <summary>
	/// 몬스터를 위로 띄운다.
	/// </summary>
	public void pushUp( int power )
	{
		_fallingDownMove.pushUp( power );
	}

	public bool IsFallingDown
	{
		get {
			return _fallingDownMove.IsFallingDown;
		}
	}


}

}	// namespace logic
