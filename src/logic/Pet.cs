/*
 * Moves a companion entity so that it trails the hero by an offset. The offset depends on whether
 * the platform is a village, on the hero's state and on whether the pet's weapon is lined up on a
 * monster. The pet also forwards weapon calls to a WeaponHolder. Each update picks the offset in
 * setupDisplacement, eases the pet's x and y toward the hero's position plus that offset with
 * SmoothDamp, adds a small bob while idle, sets facing in the village and then updates the weapon.
 * The constructor fixes the prepared and running offsets per hero type. AttackTrigger is raised by
 * a successful attack and cleared by the first read.
 */
using System;
using UnityEngine;
using phys;
using misc;

namespace logic
{
    public class Pet : Entity
    {
        /// <summary>
        /// Damp time for SmoothDamp in seconds. The prepared value is five times shorter, so the
        /// pet closes in on its attack position much faster.
        /// </summary>
        static readonly float normalDampTime = 0.2f;
        static readonly float preparedDampTime = 0.04f;
        /// <summary>
        /// In the village the pet sits 0.9 above the hero and 0.4 behind its walking direction.
        /// "Right" is used while the hero walks right, and it puts the pet on the hero's left.
        /// </summary>
        static readonly Vector2 villageDisplacementRight = new Vector2(-0.4f, 0.9f);
        static readonly Vector2 villageDisplacementLeft = new Vector2(0.4f, 0.9f);
        // 스테이지 대기
        static readonly Vector2 stageDisplacementWaiting = new Vector2(-0.6f, 0.9f);
        // 스테이지 달리기
        static readonly Vector2 stageDisplacementRunning = new Vector2(0f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForDiaSword = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForGrayCat = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForFatChicken = new Vector2(0.3f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForFlowerPot = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForCoke = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForCuteCat = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForSoccerBall = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForKkiya = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForAlyac = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForGalchi = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForQueentori = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForLamb = new Vector2(0.2f, 0.9f);
        static readonly Vector2 stageDisplacementRunning_ForKJPet = new Vector2(0.2f, 0.9f);
        // 스테이지 준비
        static readonly Vector2 stageDisplacementPrepared = new Vector2(1.3f, 0f);
        /// <summary>
        /// For the hero types listed in the constructor, these per-type prepared offsets and the
        /// running ones above replace the general values. Other hero types keep the general ones.
        /// </summary>
        static readonly Vector2 stageDisplacementPrepared_ForDiaSword = new Vector2(1.4f, 0.2f);
        static readonly Vector2 stageDisplacementPrepared_ForGrayCat = new Vector2(0.6f, 0.3f);
        static readonly Vector2 stageDisplacementPrepared_ForFatChicken = new Vector2(0.8f, 0.3f);
        static readonly Vector2 stageDisplacementPrepared_ForFlowerPot = new Vector2(0.6f, 0.2f);
        static readonly Vector2 stageDisplacementPrepared_ForCoke = new Vector2(0.8f, 0.2f);
        static readonly Vector2 stageDisplacementPrepared_ForCuteCat = new Vector2(0.7f, 0.2f);
        static readonly Vector2 stageDisplacementPrepared_ForSoccerBall = new Vector2(0.7f, 0.1f);
        static readonly Vector2 stageDisplacementPrepared_ForKkiya = new Vector2(1.0f, 0.2f);
        static readonly Vector2 stageDisplacementPrepared_ForAlyac = new Vector2(1.1f, 0.2f);
        static readonly Vector2 stageDisplacementPrepared_ForGalchi = new Vector2(0.7f, 0.2f);
        static readonly Vector2 stageDisplacementPrepared_ForQueentori = new Vector2(1.0f, 0.2f);
        static readonly Vector2 stageDisplacementPrepared_ForLamb = new Vector2(1.0f, 0.2f);
        static readonly Vector2 stageDisplacementPrepared_ForKJPet = new Vector2(1.0f, 0.2f);

        /// <summary>
        /// The offset the pet is currently following. setupDisplacement rewrites it on every update
        /// except the first.
        /// </summary>
        Vector2 _displacementFromHero;
        Vector2 _preparedDisplacementFromHero;
        Vector2 _runningDisplacementFromHero;
        /// <summary>
        /// SmoothDamp velocity state carried across steps, one component per axis.
        /// </summary>
        Vector2 _vel;
        bool _isVillage = false;

        bool _attackTrigger = false;
        /// <summary>
        /// Two reads in the same step return true and then false, so code that checks this must
        /// read it exactly once per event.
        /// </summary>
        public bool AttackTrigger
        {
            get
            {
                if (_attackTrigger)
                {
                    _attackTrigger = false; // 트리거는 한번만 발동. 이벤트 처리용.
                    return true;
                }
                return false;
            }
            set { _attackTrigger = value; }
        }
        /// <summary>
        /// Only changed in the village; on stages it stays false.
        /// </summary>
        public bool IsLeft { get; private set; }

        WeaponHolder _weaponHolder;

        /// <summary>
        /// The pet starts at the right-walking offset in the village and at the waiting offset on
        /// stages. Its prepared and running offsets are picked by hero type below.
        /// </summary>
        public Pet(Platform platform)
        {
            this.reset(platform, ID.pet, Common.heroRadius);
            setPosZ(ZOrder.pet);
            _weaponHolder = new WeaponHolder(platform);
            _attackTrigger = false;
            IsLeft = false;

            // True only when the platform is a Village; every other platform is treated as a
            // stage.
            _isVillage = !(_platform as Village == null);
            if (_isVillage)
            {
                _displacementFromHero = villageDisplacementRight;
            }
            else
            {
                _displacementFromHero = stageDisplacementWaiting;
            }
            _preparedDisplacementFromHero = stageDisplacementPrepared;
            _runningDisplacementFromHero = stageDisplacementRunning;

            // Hero types without a case keep the general prepared and running offsets.
            switch (_platform.Hero.heroType)
            {
                case BaseHero.HeroType.SG:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForGrayCat;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForGrayCat;
                    break;
                case BaseHero.HeroType.DT:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForDiaSword;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForDiaSword;
                    break;
                case BaseHero.HeroType.TK:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForFatChicken;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForFatChicken;
                    break;
                case BaseHero.HeroType.PH:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForFlowerPot;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForFlowerPot;
                    break;
                case BaseHero.HeroType.BC:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForCoke;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForCoke;
                    break;
                case BaseHero.HeroType.BM:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForCuteCat;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForCuteCat;
                    break;
                case BaseHero.HeroType.CN:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForSoccerBall;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForSoccerBall;
                    break;
                case BaseHero.HeroType.MR:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForKkiya;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForKkiya;
                    break;
                case BaseHero.HeroType.TD:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForAlyac;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForAlyac;
                    break;
                case BaseHero.HeroType.KB:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForGalchi;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForGalchi;
                    break;
                case BaseHero.HeroType.QT:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForQueentori;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForQueentori;
                    break;
                case BaseHero.HeroType.RR:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForLamb;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForLamb;
                    break;
                case BaseHero.HeroType.KJ:
                    _preparedDisplacementFromHero = stageDisplacementPrepared_ForKJPet;
                    _runningDisplacementFromHero = stageDisplacementRunning_ForKJPet;
                    break;
            }
        }

        public void setAttackReady()
        {
            _weaponHolder.setReady();
        }

        public void setAttackHold()
        {
            _weaponHolder.setHold();
        }

        public void addWeapon(Weapon weapon)
        {
            _weaponHolder.addWeapon(weapon);
        }

        public void changeWeapon()
        {
            _weaponHolder.change();
        }

        /// <summary>
        /// An attack only succeeds when the holder is ready and its current weapon is usable. Sword
        /// also calls this itself when a monster comes into reach.
        /// </summary>
        public bool attack()
        {
            bool isSucceed = _weaponHolder.attack();
            if (isSucceed)
            {
                AttackTrigger = true;
            }
            return isSucceed;
        }

        /// <summary>
        /// Reach of the current usable weapon whether or not the holder is ready, or 0 when there
        /// is no such weapon.
        /// </summary>
        public float getAttackReach()
        {
            return _weaponHolder.getCurrentReach();
        }

        public override void release()
        {
        }

        /// <summary>
        /// posSelf is the position before this step's move, and the village facing test compares
        /// against it.
        /// </summary>
        public override void update(uint seq)
        {
            Vector2 posSelf = (Vector2)Transform.position;
            Hero hero = _platform.Hero;
            Vector2 posHero = (Vector2)hero.Transform.position;

            // On the first sequence the pet is placed straight at the offset with no smoothing.
            // Nothing else runs that step, not even the weapon update.
            if (seq == 1)
            {
                resetPos();
                return;
            }

            // The prepared state used here comes from the weapon update of the previous step,
            // because _weaponHolder.update runs at the end of this method.
            setupDisplacement();

            // x, y를 SmoothDamp로 추적
            float xdampTime = normalDampTime;
            // The y axis uses this damp time too, so both axes tighten together when the weapon is
            // prepared.
            if (_weaponHolder.isPrepared())
            {
                xdampTime = preparedDampTime;
            }

            // 기본 이동
            float newX = Mathf.SmoothDamp(posSelf.x, posHero.x + _displacementFromHero.x, ref _vel.x, xdampTime, Mathf.Infinity, Common.fixedDeltaTime);
            float newY = Mathf.SmoothDamp(posSelf.y, posHero.y + _displacementFromHero.y, ref _vel.y, xdampTime, Mathf.Infinity, Common.fixedDeltaTime);
            // 마을이나, 준비되지 않았을 때 째깍거림
            if (_isVillage || !_weaponHolder.isPrepared())
            {
                // The bob is added after smoothing and written into the position, so the next
                // step's SmoothDamp starts from the bobbed value. Its amplitude is 0.015 times the
                // output of misc.Math.Sin.
                newY += misc.Math.Sin((int)seq * 4) * 0.015f;
            }

            setPosX(newX);
            setPosY(newY);

            // 마을에서만 히어로 방향에 따라 forward 설정
            // 히어로가 pet을 지나치기 전에, 0.3 유닛보다 것에 휙 지나갈 경우를 대비해 threshold 적용
            if (_isVillage)
            {
                float thresholdOfDistance = 1 / Common.discreteRatio + 0.1f / Common.discreteRatio; // (펫 너비 / 2) + 여유 == (1/1024 유닛) + (0.1 픽셀)

                // Facing changes only when this step's move exceeds the threshold. Smaller moves
                // keep the previous IsLeft.
                if (newX > posSelf.x + thresholdOfDistance)
                {
                    IsLeft = false;
                }
                else if (posSelf.x > newX + thresholdOfDistance)
                {
                    IsLeft = true;
                }
            }

            // Runs every step, ready or not. Sword's automatic target scan inside it may call back
            // into attack.
            _weaponHolder.update(seq);
        }

        /// <summary>
        /// Uses whatever offset is current. On the first update that is still the constructor's
        /// value, because setupDisplacement has not run yet.
        /// </summary>
        public void resetPos()
        {
            Hero hero = _platform.Hero;
            Vector2 posHero = (Vector2)hero.Transform.position;
            setPosX(posHero.x + _displacementFromHero.x);
            setPosY(posHero.y + _displacementFromHero.y);
        }

        /// <summary>
        /// On stages the priority is prepared weapon first, then running hero, then waiting. In the
        /// village the offset changes only while the hero walks left or right, so a standing hero
        /// keeps the pet on its last side.
        /// </summary>
        private void setupDisplacement()
        {
            if (_isVillage)
            {
                if (_platform.Hero.CurrentActState == BaseHero.ActState.WALK_LEFT)
                {
                    _displacementFromHero = villageDisplacementLeft;
                }
                else if (_platform.Hero.CurrentActState == BaseHero.ActState.WALK_RIGHT)
                {
                    _displacementFromHero = villageDisplacementRight;
                }
            }
            else
            {
                // 무기가 준비되었을 때
                if (_weaponHolder.isPrepared())
                {
                    _displacementFromHero = _preparedDisplacementFromHero;
                }
                // 달리는 상태에 있을 때
                else if (_platform.Hero.isRunningState())
                {
                    _displacementFromHero = _runningDisplacementFromHero;
                }
                // 대기 상태에 있을 때
                else
                {
                    _displacementFromHero = stageDisplacementWaiting;
                }
            }
        }
    }
}
