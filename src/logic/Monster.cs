using UnityEngine;
using phys;

namespace logic
{
    /// <summary>
    /// A pooled monster. Its kind (class) is chosen by name: names ending in "Box" are
    /// BoxMonster, "SktSword" is FourStatesMonster, "Bee", "FireFly" and "Bat" are FlyingMonster,
    /// every other name is GroundMonster. The pet's sword hits it through gotHit; a hit that
    /// leaves hp drops the hit items, the last one kills it. A dead monster is erased at its next
    /// update.
    /// </summary>
    public abstract class Monster : Entity
    {
        static KindPools<Monster> _pools = new KindPools<Monster>()
            .add<BoxMonster>(name => name.EndsWith("Box"))
            .add<FourStatesMonster>(name => name == "SktSword")
            .add<FlyingMonster>(name => name == "Bee" || name == "FireFly" || name == "Bat")
            .add<GroundMonster>(name => true);

        protected int _hp;
        protected bool _canHitHero;
        protected bool _isInvincible;
        protected bool _isDead;
        protected Vector3 _velocityAdd;

        string _name;
        int _lastAttackId;
        ItemDropper _hitItemDropper = new ItemDropper();
        ItemDropper _deadItemDropper = new ItemDropper();

        public string Name { get { return _name; } }
        public bool Shadow { get; protected set; }

        /// <summary>
        /// Hit points left, read by EntityManager to count the expected drops.
        /// </summary>
        public int HP { get { return _hp; } }

        public static void Reserve()
        {
            _pools.reserve(Common.reserveCountEachMonster);
        }

        public static Monster Create(Platform platform, BodyId id, Floor floor, string name, UnitPos pos, string itemsHit, string itemsDead)
        {
            Monster monster = _pools.getObject(name);
            monster.reset(platform, id, floor, name, pos, itemsHit, itemsDead);
            return monster;
        }

        /// <summary>
        /// Stands the monster at the centre of the unit on the lane, with Common.basicMonsterHP,
        /// able to hurt the hero. The kinds then set their own values and call resetDropItems.
        /// </summary>
        public virtual void reset(Platform platform, BodyId id, Floor floor, string name, UnitPos pos, string itemsHit, string itemsDead)
        {
            reset(platform, id, Common.basicMonsterRadius);
            _name = name;
            moveToLane(floor);
            setPosX((uint)pos * Common.worldUnitWidth + Common.worldUnitWidth * 0.5f);
            setPosZ(ZOrder.monster);

            _hp = Common.basicMonsterHP;
            _canHitHero = true;
            _isInvincible = false;
            _isDead = false;
            _velocityAdd = Vector3.zero;
            _lastAttackId = int.MinValue;
            _hitItemDropper.reset(platform);
            _deadItemDropper.reset(platform);
        }

        public override void release()
        {
            _pools.releaseObject(this);
        }

        /// <summary>
        /// False when the behaviour is to be skipped this tick: the monster is dead, or has gone
        /// out of the camera; both erase it.
        /// </summary>
        protected bool updateCommon(uint seq)
        {
            if (_isDead) {
                _platform.eraseBody(GID.entity, _id);
                return false;
            }
            if (eraseWhenOutOfCamera()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Speed and slow tiles under the monster push it by Common.speedTileSpeedForMonster or
        /// Common.slowTileSpeedForMonster through _velocityAdd.
        /// </summary>
        protected void checkLane()
        {
            _velocityAdd = Vector3.zero;
            uint datum = (uint)getCurrentLaneDatum(_floor);
            if (datum == (uint)LaneType.speed || datum == (uint)LaneType.speed_end) {
                _velocityAdd.x = Common.speedTileSpeedForMonster;
            } else if (datum == (uint)LaneType.slow || datum == (uint)LaneType.slow_end) {
                _velocityAdd.x = Common.slowTileSpeedForMonster;
            }
        }

        protected void applyVelocityForMonster()
        {
            Vector3 velocity = _velocity;
            _velocity += _velocityAdd;
            applyVelocity();
            _velocity = velocity;
        }

        protected void setupHP(int hp)
        {
            _hp = hp;
        }

        /// <summary>
        /// Drop specs in ItemDropper's format; empty drops nothing.
        /// </summary>
        protected void resetDropItems(string itemsHit, string itemsDead)
        {
            _hitItemDropper.parseDropItems(itemsHit ?? string.Empty);
            _deadItemDropper.parseDropItems(itemsDead ?? string.Empty);
        }

        protected void dropDeadItems()
        {
            _deadItemDropper.dropItemsFrom(CurrentLane, CurrentUnitPos, Transform.position);
        }

        /// <summary>
        /// Called right after _isDead is set: the monster no longer hurts the hero, and
        /// MONSTERDEAD is raised.
        /// </summary>
        protected void gotHitCommon()
        {
            _canHitHero = false;
            _platform.IncidentController.callIncidentFuncs(Stage.Incident.MONSTERDEAD, 0);
        }

        protected void showDeadEffect()
        {
            Effect effect = _platform.EffectManager.addEffect("MonsterDeadFollowEffect", Transform.position);
            effect.setFollowTarget(this);
        }

        protected virtual bool checkGotHit()
        {
            return true;
        }

        /// <summary>
        /// A hit that leaves hp: the hit effect and the hit items.
        /// </summary>
        protected virtual void justGotHit()
        {
            _platform.EffectManager.addEffect("MonsterHitEffect", Transform.position);
            _hitItemDropper.dropItemsFrom(CurrentLane, CurrentUnitPos, Transform.position);
        }

        /// <summary>
        /// The whole death, for kinds that do not override it: it counts as a kill on a stage,
        /// drops the dead items and shows the dead effect; the monster is erased at its next
        /// update.
        /// </summary>
        protected virtual void deadAfterGotHit()
        {
            _isDead = true;
            gotHitCommon();

            Stage stage = _platform as Stage;
            if (stage != null) {
                stage.Game.killMonster(Name);
            }
            dropDeadItems();
            showDeadEffect();
        }

        public bool isVulnerable()
        {
            return !_isDead && !_isInvincible;
        }

        /// <summary>
        /// Refused (false) when the monster is not vulnerable, was already hit by this attack, or
        /// its kind refuses now. Otherwise takes power off hp and raises HITMONSTER.
        /// </summary>
        public bool gotHit(int power, int attackId)
        {
            if (!isVulnerable() || attackId == _lastAttackId || !checkGotHit()) {
                return false;
            }
            _lastAttackId = attackId;
            _hp -= power;
            _platform.IncidentController.callIncidentFuncs(Stage.Incident.HITMONSTER, 0);
            if (_hp > 0) {
                justGotHit();
            } else {
                deadAfterGotHit();
            }
            return true;
        }
    }
}
