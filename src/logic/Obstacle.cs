using System;
using UnityEngine;
using phys;
using logic.move;

namespace logic
{
    /// <summary>
    /// A pooled thing on a lane that acts on the hero when he touches it (same lane, centres
    /// closer than Common.heroTouchRadius). Its kind is chosen by name: "Trap..." and
    /// "CircularSaw" are Trap, "Bomb..." Bomb, "BananaPeel..." BananaPeel, "Poop" Poop. A plain
    /// Obstacle burns the hero ("Fire"; with a shield on it is a hit instead) or throws him up
    /// ("Jumper" one lane, "Jumper2" high, monsters on it too); "SpeedTile" and "SlowTile" only
    /// mark the lane tiles.
    /// </summary>
    public class Obstacle : Entity
    {
        static KindPools<Obstacle> _pools = new KindPools<Obstacle>()
            .add<Trap>(name => name.StartsWith("Trap") || name == "CircularSaw")
            .add<Bomb>(name => name.StartsWith("Bomb"))
            .add<BananaPeel>(name => name.StartsWith("BananaPeel"))
            .add<Poop>(name => name == "Poop")
            .add<Obstacle>(name => true);

        string _name;
        bool _isTouchingHero;

        public string Name { get { return _name; } }
        public bool Shadow { get; protected set; }

        public static void Reserve()
        {
            _pools.reserve(Common.reserveCountEachObstacle);
        }

        public static Obstacle Create(Platform platform, BodyId id, Floor floor, string name, UnitPos pos)
        {
            Obstacle obstacle = _pools.getObject(name);
            obstacle.reset(platform, id, floor, name, pos);
            return obstacle;
        }

        /// <summary>
        /// Stands it at the centre of the unit on the lane. Flat tiles cast no shadow.
        /// </summary>
        public virtual void reset(Platform platform, BodyId id, Floor floor, string name, UnitPos pos)
        {
            reset(platform, id, Common.basicObstacleRadius);
            _name = name;
            moveToLane(floor);
            setPosX((uint)pos * Common.worldUnitWidth + Common.worldUnitWidth * 0.5f);
            setPosZ(ZOrder.item);
            _isTouchingHero = false;

            switch (name) {
            case "Jumper":
            case "Jumper2":
            case "SpeedTile":
            case "SlowTile":
                Shadow = false;
                break;
            default:
                Shadow = true;
                break;
            }
        }

        public override void release()
        {
            _pools.releaseObject(this);
        }

        public override void update(uint seq)
        {
            if (eraseWhenOutOfCamera()) {
                return;
            }
            if (!act(seq)) {
                return;
            }

            Hero hero = _platform.Hero;
            bool touching = hero.CurrentLane == CurrentLane &&
                Vector2.Distance(Transform.position, hero.Transform.position) < Common.heroTouchRadius;
            if (touching) {
                touchHero(hero, !_isTouchingHero);
            }
            _isTouchingHero = touching;
        }

        /// <summary>
        /// The kind's own behaviour each tick; false skips the touch test.
        /// </summary>
        protected virtual bool act(uint seq)
        {
            switch (_name) {
            case "Jumper":
                pushUpMonsters(1);
                break;
            case "Jumper2":
                pushUpMonsters(2);
                break;
            }
            return true;
        }

        /// <summary>
        /// Called each tick the hero touches it; justTouched on the first tick of a touch.
        /// Jumpers push on every tick (the hero ignores it while in the air), the rest act once a
        /// touch.
        /// </summary>
        protected virtual void touchHero(Hero hero, bool justTouched)
        {
            switch (_name) {
            case "Jumper":
                hero.pushUp(1);
                break;
            case "Jumper2":
                hero.pushUp(2);
                break;
            case "Fire":
                if (!justTouched) {
                    break;
                }
                Stage stage = _platform as Stage;
                if (stage != null && stage.Game.boosts.isOn(Boosts.Type.SHIELD)) {
                    hero.hitByObstacle(_name);
                } else {
                    hero.burn();
                }
                break;
            }
        }

        void pushUpMonsters(int power)
        {
            UnitPos unitPos = CurrentUnitPos;
            foreach (phys.Body body in _platform.getGroup(GID.entity).Bodies.Values) {
                FallingDownMonster monster = body as FallingDownMonster;
                if (monster != null && monster.CurrentLane == CurrentLane && monster.CurrentUnitPos == unitPos) {
                    monster.pushUp(power);
                }
            }
        }
    }

    /// <summary>
    /// An obstacle that acts once (and tells its view through the function set for it).
    /// </summary>
    public abstract class OnceObstacle : Obstacle
    {
        protected bool _acted;
        protected Action _funcAct;

        public override void reset(Platform platform, BodyId id, Floor floor, string name, UnitPos pos)
        {
            base.reset(platform, id, floor, name, pos);
            _acted = false;
            _funcAct = null;
        }

        protected void actOnce()
        {
            _acted = true;
            if (_funcAct != null) {
                _funcAct();
            }
        }
    }

    /// <summary>
    /// Spikes or a saw: it protrudes once when the hero comes within protrudeDistanceUnitLength
    /// units, and hits him on touch.
    /// </summary>
    public class Trap : OnceObstacle
    {
        static readonly int protrudeDistanceUnitLength = 2;

        public void setFuncActProtrude(Action func)
        {
            _funcAct = func;
        }

        protected override bool act(uint seq)
        {
            if (!_acted && (int)_platform.Hero.CurrentUnitPos + protrudeDistanceUnitLength >= (int)CurrentUnitPos) {
                actOnce();
            }
            return true;
        }

        protected override void touchHero(Hero hero, bool justTouched)
        {
            if (justTouched) {
                hero.hitByObstacle(Name);
            }
        }
    }

    /// <summary>
    /// A bomb, usually thrown out of a box (jumpTo). Once it has landed, a touch makes it
    /// explode (state exploded) and blow the hero away from it; it is erased explodedSec later.
    /// </summary>
    public class Bomb : Obstacle
    {
        public enum State
        {
            idle,
            exploded,
        }

        static readonly float explodedSec = 1.0f;

        JumpingMove _jumpingMove = new JumpingMove();
        State _state;
        uint _removeSeq;
        Action<int> _funcChangeState;

        public override void reset(Platform platform, BodyId id, Floor floor, string name, UnitPos pos)
        {
            base.reset(platform, id, floor, name, pos);
            _jumpingMove.reset();
            _state = State.idle;
            _removeSeq = uint.MaxValue;
            _funcChangeState = null;
        }

        /// <summary>
        /// Flies to the cell (floor, pos) in sec, as a dropped item does; the bomb then lies on
        /// that lane.
        /// </summary>
        public void jumpTo(Floor floor, UnitPos pos, float sec)
        {
            _floor = (Floor)Mathf.Clamp((int)floor, (int)Floor.ONE, _platform.LanesCount);
            _jumpingMove.act(_platform, _platform.CurrentState.Sequence, Transform.position, Common.gravity * 1.2f, Radius, sec, floor, pos, 1);
        }

        /// <summary>
        /// func gets the State as an int.
        /// </summary>
        public void setFuncChangeState(Action<int> func)
        {
            _funcChangeState = func;
        }

        protected override bool act(uint seq)
        {
            if (seq > _removeSeq) {
                _platform.eraseBody(GID.entity, _id);
                return false;
            }
            Vector3 pos = Transform.position;
            if (_jumpingMove.update(seq, ref pos)) {
                setPos(pos);
                return false;
            }
            return _state != State.exploded;
        }

        /// <summary>
        /// The hero is passed the bomb's x minus his: a bomb ahead of him throws him back.
        /// </summary>
        protected override void touchHero(Hero hero, bool justTouched)
        {
            _state = State.exploded;
            _removeSeq = _platform.CurrentState.Sequence + (uint)(explodedSec / Common.fixedDeltaTime);
            if (_funcChangeState != null) {
                _funcChangeState((int)_state);
            }
            hero.hitByObstacle(Name, Transform.position.x - hero.Transform.position.x);
        }
    }

    /// <summary>
    /// A banana peel: the first touch slips the hero (BaseHero.pushedByObstacle) and the peel is
    /// spent. The coefficients are read by BaseHero: PeelCoef times the jump speed upward,
    /// SpeedRate times the running speed forward.
    /// </summary>
    public class BananaPeel : OnceObstacle
    {
        public static float basicBananaPeelCoef = 0.5f;
        public static float basicBananaSpeedRate = 1.5f;
        public static float blueBananaPeelCoef = 0.7f;
        public static float blueBananaSpeedRate = 2.0f;
        public static float redBananaPeelCoef = 0.9f;
        public static float redBananaSpeedRate = 2.5f;

        public void setFuncActPeel(Action func)
        {
            _funcAct = func;
        }

        protected override void touchHero(Hero hero, bool justTouched)
        {
            if (_acted || !justTouched) {
                return;
            }
            if (hero.pushedByObstacle(Name)) {
                actOnce();
            }
        }
    }

    /// <summary>
    /// Poop: the first touch surprises the hero, who hops up in place without losing a life; it
    /// acts only once, or the hero would land on it again and again.
    /// </summary>
    public class Poop : OnceObstacle
    {
        public void setFuncSurprise(Action func)
        {
            _funcAct = func;
        }

        protected override void touchHero(Hero hero, bool justTouched)
        {
            if (_acted || !hero.isVulnerable()) {
                return;
            }
            actOnce();
            hero.hitByObstacle(Name);
        }
    }
}
