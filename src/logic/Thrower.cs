/*
 * Animates a knocked-away body frame by frame. The body flies off with a randomized velocity, may
 * hit a solid wall segment at a fixed step after launch, pauses for one step, then bounces back
 * while growing. Call reset with the platform, then start to launch, then updateTransform every
 * step. The z component of the velocity changes the body's scale rather than its position.
 */
using System;
using UnityEngine;
using phys;

namespace logic
{
    public class Thrower
    {
        /// <summary>
        /// Upper clamp for the scale in applyVelocity; the lower clamp is 0.
        /// </summary>
        static readonly float maxScale = 10f;
        enum Phase
        {
            not_yet, throwing, reflecting
        }
        /// <summary>
        /// The x and y rates are multiples of Common.heroRunningSpeed; the z rate is the change in
        /// scale per second.
        /// </summary>
        static readonly Vector3 throwVelocityRate = new Vector3(2.5f, 2f, -2f);
        static readonly float reflectScalingSpeed = 5f;
        /// <summary>
        /// The wall test runs this many steps after start. If a wall was hit, the bounce starts one
        /// step later, at reflectSeq.
        /// </summary>
        static readonly uint collideSeq = 8;
        static readonly uint reflectSeq = 9;

        Platform _platform;
        Phase _phase;

        uint _startedSeq;
        Vector3 _currentPos;
        float _currentScale;
        Vector3 _velocity;
        Vector3 _lastVelocity;

        public Thrower()
        {
        }

        public void reset(Platform platform)
        {
            _platform = platform;
            _phase = Phase.not_yet;
        }

        public void start(uint seq, Vector3 pos)
        {
            _phase = Phase.throwing;
            _startedSeq = seq;
            _currentPos = pos;
            _currentScale = 1f;
            _currentPos.z = ZOrder.monster;

            // One random offset is added to all three rates, so the throw speed and the shrink
            // rate vary together.
            float rand = 0.1f * _platform.random.Next(-4, 2);
            float vRateX = throwVelocityRate.x + rand;
            float vRateY = throwVelocityRate.y + rand;
            _velocity = new Vector3(Common.heroRunningSpeed * vRateX, Common.heroRunningSpeed * vRateY, throwVelocityRate.z + rand);
        }

        /// <summary>
        /// Nothing happens before start. The phase step runs before gravity is added, so on the
        /// collision step the zeroed velocity picks up only one step of gravity.
        /// </summary>
        public void updateTransform(uint seq, phys.Body body)
        {
            if (_phase == Phase.not_yet)
            {
                return;
            }

            float fixedDelta = Common.fixedDeltaTime;
            Vector3 dGravity = Common.gravity * 1f * fixedDelta;

            switch (_phase)
            {
                case Phase.throwing:
                    updateThrowing(seq);
                    break;
                case Phase.reflecting:
                    updateReflecting(seq);
                    // While the body bounces back, the x part of gravity is replaced by a fixed
                    // pull of 10 per second toward negative x.
                    dGravity.x = fixedDelta * -10f;
                    break;
                default:
                    break;
            }

            _velocity += dGravity;
            applyVelocity();

            body.setPos(_currentPos);
            body.setScale(_currentScale);
        }

        private void updateThrowing(uint seq)
        {
            // 충돌 준비
            if (seq == _startedSeq + collideSeq)
            {
                // Unit position derived from x. Each wall datum covers two units, so the index is
                // halved below.
                UnitPos up = (UnitPos)(uint)Math.Floor(_currentPos.x / Common.worldUnitWidth);
                for (Floor f = Floor.First; (int)f < Common.lanesCount + 2; f++)
                {
                    Wall wall = _platform.getWall(f);
                    float wallYMax = wall.Transform.position.y;
                    // A floor matches when y lies within one lane height below the wall's top, the
                    // top itself excluded.
                    if (this._currentPos.y < wallYMax && this._currentPos.y >= wallYMax - Common.lanesYDistance)
                    {
                        int nth = ((int)(uint)up) / 2;
                        if (nth < wall.getLength() && wall.getDatum(nth) == Wall.TYPE_11111)
                        {
                            collide();
                            return;
                        }
                    }
                }
                // No solid segment was found, so the body keeps flying in the throwing phase and
                // its z moves just past the wall layer.
                _currentPos.z = ZOrder.wall + 0.1f;
            }
        }

        private void updateReflecting(uint seq)
        {
            if (seq == _startedSeq + reflectSeq)
            {
                reflect();
            }
        }

        /// <summary>
        /// Saves the incoming velocity for reflect and holds the body still apart from gravity
        /// until the bounce step.
        /// </summary>
        private void collide()
        {
            // collide
            _lastVelocity = _velocity;
            _velocity = Vector3.zero;
            _phase = Phase.reflecting;

            // 충돌 이펙트
            _platform.EffectManager.addEffect("MonsterCollideWallEffect", this._currentPos);
        }

        private void reflect()
        {
            // 몬스터 벽 충돌 발동
            _platform.IncidentController.callIncidentFuncs(Stage.Incident.MONSTERCOLLIDEWALL, 0);

            float rand = 0.1f * _platform.random.Next(-5, 6);
            // A new random offset in steps of 0.1 is added to the saved x and y and to a scale
            // rate of about +5 per second, so the body grows until it reaches maxScale.
            _velocity = new Vector3(_lastVelocity.x + rand * Common.heroRunningSpeed, _lastVelocity.y + rand * Common.heroRunningSpeed, reflectScalingSpeed + rand);
            _currentPos.z = ZOrder.monster;
        }

        private void applyVelocity()
        {
            float dTime = Common.fixedDeltaTime;
            // Only x and y move the position. Its z stays at whatever start or the phases set.
            this._currentPos += new Vector3(_velocity.x * dTime, _velocity.y * dTime, 0f);
            _currentScale += _velocity.z * Common.fixedDeltaTime;
            if (_currentScale < 0f)
            {
                _currentScale = 0f;
            }
            if (_currentScale > maxScale)
            {
                _currentScale = maxScale;
            }
        }
    }
}
