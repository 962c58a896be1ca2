/*
 * Holds the pet's weapons and runs the sword's automatic targeting and hit checks. WeaponHolder
 * keeps a current index and a ready flag: attacks and the prepared state need ready, reach does
 * not, and only the current weapon is updated each step. Sword.update either checks hits during an
 * attack window or scans for a monster in reach. A monster in reach makes it call Pet.attack,
 * which comes back through WeaponHolder.attack to Sword.attack and opens a new window. Each step
 * that lands a hit costs one durability.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using phys;
using misc;

namespace logic
{
    class WeaponHolder
    {
        /// <summary>
        /// Index into _weapons. It can point past the end while the list is empty, and the getters
        /// treat that as having no weapon.
        /// </summary>
        int _currentIdx = 0;
        List<Weapon> _weapons = new List<Weapon>();
        /// <summary>
        /// Set by setReady and setHold. It gates attack and isPrepared, but not reach or updates.
        /// </summary>
        bool _isReady = false;

        public WeaponHolder(Platform platform)
        {
        }

        public void addWeapon(Weapon weapon)
        {
            _weapons.Add(weapon);
        }

        /// <summary>
        /// Moves to the next usable weapon after the current one, wrapping around. If none is
        /// found, the loop stops back at the current index. With three weapons, current 0 and
        /// weapon 1 unusable, it lands on 2; with one weapon or none it stays at 0.
        /// </summary>
        public void change()
        {
            int nextIdx = _currentIdx + 1;
            if (nextIdx >= _weapons.Count)
            {
                nextIdx = 0;
            }
            for (; nextIdx != _currentIdx; nextIdx = (nextIdx + 1) % _weapons.Count)
            {
                Weapon weapon = _weapons[nextIdx];
                if (weapon.IsUsable)
                {
                    break;
                }
            }
            _currentIdx = nextIdx;
        }

        /// <summary>
        /// Only the current weapon is updated, even on hold. A sword's own scan keeps running then,
        /// but its attacks fail in attack because the holder is not ready.
        /// </summary>
        public void update(uint seq)
        {
            if (_weapons.Count <= _currentIdx)
            {
                return;
            }
            Weapon weapon = _weapons[_currentIdx];
            weapon.update(seq);
        }

        public void setReady()
        {
            _isReady = true;
        }

        public void setHold()
        {
            _isReady = false;
        }

        public bool attack()
        {
            Weapon weapon = getCurrentReadyWeapon();
            if (weapon == null)
            {
                return false;
            }
            return weapon.attack();
        }

        /// <summary>
        /// Uses the usable check without the ready flag, so reach is reported even on hold.
        /// </summary>
        public float getCurrentReach()
        {
            Weapon weapon = getCurrentUsableWeapon();
            if (weapon == null)
            {
                return 0f;
            }
            return weapon.Reach;
        }

        public bool isPrepared()
        {
            Weapon currentWeapon = getCurrentReadyWeapon();
            if (currentWeapon == null)
            {
                return false;
            }
            return currentWeapon.IsPrepared;
        }

        Weapon getCurrentReadyWeapon()
        {
            if (!_isReady)
            {
                return null;
            }
            return getCurrentUsableWeapon();
        }

        /// <summary>
        /// Returns null when the index is out of range or the current weapon is no longer usable.
        /// The index is not moved here; only change moves it.
        /// </summary>
        Weapon getCurrentUsableWeapon()
        {
            if (_weapons.Count <= _currentIdx)
            {
                return null;
            }
            Weapon weapon = _weapons[_currentIdx];
            if (!weapon.IsUsable)
            {
                return null;
            }
            return weapon;
        }
    }

    public abstract class Weapon
    {
        protected Stage _stage;
        public bool IsUsable { get; protected set; }
        public float Reach { get; protected set; }
        /// <summary>
        /// True while a monster is in or near reach. The holder's isPrepared reads it, and through
        /// that it steers the pet's offset choice.
        /// </summary>
        public bool IsPrepared { get; protected set; }

        public abstract void update(uint seq);
        public abstract bool attack();

        public Weapon(Stage stage)
        {
            _stage = stage;
        }
    }

    public class Arrow : Weapon
    {
        public Arrow(Stage stage) : base(stage)
        {
        }

        public override void update(uint seq)
        {
        }

        public override bool attack()
        {
            return false;
        }
    }

    public class Sword : Weapon
    {
        int _durability;
        int _power;
        /// <summary>
        /// Seconds of cooldown after an attack, converted to sequences in attack and cleared early
        /// when the attack hits.
        /// </summary>
        float _failCoolTime;

        /// <summary>
        /// End of the current attack window, exclusive. While seq is below it, update checks hits
        /// instead of scanning.
        /// </summary>
        uint _seqAttackEnd = 0;
        uint _seqCoolingTimeEnd = 0;
        /// <summary>
        /// Incremented once per attack and passed to Monster.gotHit with every hit test in that
        /// attack.
        /// </summary>
        int _currentAttackID = 0;

        public Sword(Stage stage) : base(stage)
        {
        }

        /// <summary>
        /// Also resets the timing and the attack counter, and sets IsUsable to true even if
        /// durability had run out.
        /// </summary>
        public void setup(int durability, float reach, int power, float failCoolTime)
        {
            _durability = durability;

            // 마족폼 검
            if (Settings.infinitePower)
            {
                _power = int.MaxValue;
            }
            else
            {
                _power = power;
            }

            _failCoolTime = failCoolTime;
            IsUsable = true;

            Reach = reach;

            _seqAttackEnd = 0;
            _seqCoolingTimeEnd = 0;
            _currentAttackID = 0;
        }

        /// <summary>
        /// During an attack window, hits are re-checked every step; outside it, the automatic scan
        /// may start a new attack.
        /// </summary>
        public override void update(uint seq)
        {
            if (seq < _seqAttackEnd)
            {
                checkHitMonsters();
            }
            else
            {
                attackAutoCheck();
            }

            // 쿨타임 해제
            if (_seqCoolingTimeEnd > 0 && seq > _seqCoolingTimeEnd)
            {
                _seqCoolingTimeEnd = 0;
            }
        }

        public override bool attack()
        {
            if (!IsUsable)
            {
                return false;
            }

            // Nothing starts while cooling down. With a failCoolTime of 0.5 and a fixedDeltaTime
            // of 0.02, the wait would be 25 steps, cut short as soon as any hit lands.
            if (_seqCoolingTimeEnd > _stage.CurrentState.Sequence)
            {
                return false;
            }

            // The window and the cooldown count from the stage's sequence, and hits are checked at
            // once, so an attack can land on the step it starts.
            _seqAttackEnd = _stage.CurrentState.Sequence + Common.attackLogicFrameCount;
            _seqCoolingTimeEnd = _stage.CurrentState.Sequence + (uint)(_failCoolTime / Common.fixedDeltaTime);
            _currentAttackID++;

            checkHitMonsters();
            return true;
        }

        /// <summary>
        /// Looks for a vulnerable monster in the unit window, within 0.5 vertically of the sword
        /// point and closer than 1.1 times Reach. Such a monster makes the sword prepared, and one
        /// inside Reach itself triggers an attack and ends the scan.
        /// </summary>
        private void attackAutoCheck()
        {
            Hero hero = _stage.Hero;
            Pet pet = _stage.Pet;

            uint heroUp = (uint)hero.CurrentUnitPos;
            var bodies = _stage.getGroup(GID.entity).Bodies;
            Dictionary<uint, phys.Body>.Enumerator enumerator = bodies.GetEnumerator();
            bool hitMonster = false;
            bool hasTargetMonster = false;

            while (enumerator.MoveNext())
            {
                phys.Body body = enumerator.Current.Value;
                if (!typeof(Monster).IsAssignableFrom(body.GetType()))
                {
                    continue;
                }
                Monster monster = (Monster)body;
                if (!monster.isVulnerable())
                {
                    continue;
                }

                uint monsUp = (uint)monster.CurrentUnitPos;
                // 날아다니는 몬스터의 경우 몬스터 자체가 찢어지는 경우 no hit 처리 방지.
                if (!typeof(FlyingMonster).IsAssignableFrom(body.GetType()))
                {
                    // Non-flying monsters must sit from the hero's unit position up to 3 units
                    // ahead.
                    if (heroUp > monsUp || heroUp + 3 < monsUp)
                    {
                        continue;
                    }
                }

                Vector3 swordPos = hero.Transform.position + Common.swordLocalPos;
                if ((monster.Transform.position.y > (swordPos.y + 0.5f)) ||
                    (monster.Transform.position.y < (swordPos.y - 0.5f))
                    )
                {
                    continue;
                }

                float rX = Vector2.Distance((Vector2)(monster.Transform.position), (Vector2)swordPos);

                // With a Reach of 2, a monster 2.1 away only prepares the sword, while one 1.9
                // away also starts an attack.
                if (rX < Reach * 1.1f)
                {
                    hasTargetMonster = true;
                }
                if (rX < Reach)
                {
                    hasTargetMonster = true;
                    hitMonster = true;
                    break;
                }
            }

            // Recomputed on every scan, so it falls back to false once no monster is near. It is
            // not changed during an attack window.
            IsPrepared = hasTargetMonster;

            if (hitMonster)
            {
                // The attack goes through Pet and WeaponHolder, so it only starts if the holder is
                // ready. On hold, the sword stays prepared without striking.
                pet.attack();
            }
        }

        /// <summary>
        /// Unlike the scan, this applies the unit window to flying monsters too and uses a wider
        /// vertical band of 0.6. It keeps going after a hit, so every monster in reach is struck.
        /// </summary>
        private void checkHitMonsters()
        {
            Hero hero = _stage.Hero;
            uint heroUp = (uint)hero.CurrentUnitPos;
            var bodies = _stage.getGroup(GID.entity).Bodies;
            Dictionary<uint, phys.Body>.Enumerator enumerator = bodies.GetEnumerator();
            bool hit = false;
            Vector3 monsterPos = Vector3.zero;

            while (enumerator.MoveNext())
            {
                phys.Body body = enumerator.Current.Value;
                if (!typeof(Monster).IsAssignableFrom(body.GetType()))
                {
                    continue;
                }
                Monster monster = (Monster)body;
                if (!monster.isVulnerable())
                {
                    continue;
                }

                uint monsUp = (uint)monster.CurrentUnitPos;
                if (heroUp > monsUp || heroUp + 3 < monsUp)
                {
                    continue;
                }

                Vector3 swordPos = hero.Transform.position + Common.swordLocalPos;
                if ((monster.Transform.position.y > (swordPos.y + 0.6f)) ||
                    (monster.Transform.position.y < (swordPos.y - 0.6f))
                    )
                {
                    continue;
                }

                float rX = Vector2.Distance((Vector2)(monster.Transform.position), (Vector2)swordPos);

                // A counted hit sets the cooldown end to 0, so only attacks that hit nothing wait
                // out failCoolTime.
                if (rX < Reach && monster.gotHit(_power, _currentAttackID))
                {
                    hit = true;
                    monsterPos = monster.Transform.position;
                    // 한 명이라도 제대로 때렸을 때 이펙트
                    _seqCoolingTimeEnd = 0;
                }
            }

            if (hit)
            {
                // The effect is placed at the last hit monster's x, clamped between the sword
                // point and Reach beyond it; its y comes from the sword point.
                Vector3 effectPos = _stage.Hero.Transform.position + Common.swordLocalPos + new Vector3(Reach, 0, 0);
                effectPos.x = Mathf.Clamp(monsterPos.x, effectPos.x - Reach, effectPos.x); // 3D, .x 확실하게 벗어나지 않기 위함
                _stage.EffectManager.addEffect("SwordHitEffect", effectPos);

                // Durability drops by one per call that lands any hit, however many monsters were
                // struck. At 0 the sword becomes unusable unless Settings.infiniteDurability is
                // on.
                _durability--;
                if (_durability <= 0 && !Settings.infiniteDurability)
                {
                    IsUsable = false;
                }
            }
        }
    }
}
