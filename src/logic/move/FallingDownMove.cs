using UnityEngine;

namespace logic.move
{
    /// <summary>
    /// The vertical move of a monster that can drop between lanes: it falls under Common.gravity
    /// when the ground under it is gone, lands on the first lane top it crosses on the way down
    /// (one with ground there), and can be pushed up. Below the lowest lane it is left out and
    /// keeps falling. With bounce on, every landing springs it up again.
    /// </summary>
    public class FallingDownMove
    {
        /// <summary>
        /// Take-off speed of a bounce, as a part of the one-lane jump speed.
        /// </summary>
        static readonly float bounceVelocityRate = 0.5f;

        Platform _platform;
        FallingDownMonster _owner;
        bool _isFallingDown;
        bool _isLeftOut;
        float _velocityY;
        bool _bounce;
        VoidFunc _onBounce;

        public void reset(Platform platform, FallingDownMonster owner)
        {
            _platform = platform;
            _owner = owner;
            _isFallingDown = false;
            _isLeftOut = false;
            _velocityY = 0f;
            _bounce = false;
            _onBounce = null;
        }

        public bool IsFallingDown { get { return _isFallingDown; } }
        public bool IsLeftOut { get { return _isLeftOut; } }

        /// <summary>
        /// onBounce is called at each landing while bounce is on.
        /// </summary>
        public void setBounce(bool bounce, VoidFunc onBounce)
        {
            _bounce = bounce;
            _onBounce = onBounce;
        }

        /// <summary>
        /// Power 1 lifts the monster by about one lane, 2 by Common.monsterHighJumperCoef times
        /// that speed. Ignored while it is in the air.
        /// </summary>
        public void pushUp(int power)
        {
            if (_isFallingDown) {
                return;
            }
            float coef = (power == 2) ? Common.monsterHighJumperCoef : 1f;
            _velocityY = Common.initialVelForOneLaneJump.y * coef;
            _isFallingDown = true;
        }

        /// <summary>
        /// True when it moved y this tick.
        /// </summary>
        public bool update(uint seq, ref float y)
        {
            if (!_isFallingDown) {
                if (_bounce) {
                    _velocityY = Common.initialVelForOneLaneJump.y * bounceVelocityRate;
                } else if (_owner.checkFallDown(_owner.CurrentLane)) {
                    _velocityY = 0f;
                } else {
                    return false;
                }
                _isFallingDown = true;
            }

            float dt = Common.fixedDeltaTime;
            _velocityY += Common.gravity.y * dt;
            float prevY = y;
            y += _velocityY * dt;

            if (_velocityY > 0f || _isLeftOut) {
                return true;
            }

            float extraSpace = 1.1f / Common.discreteRatio;
            for (Floor f = Floor.ONE; (int)f <= _platform.LanesCount; f++) {
                float laneY = _platform.getLane(f).Transform.position.y + _owner.Radius;
                if (prevY + extraSpace > laneY && laneY > y - extraSpace) {
                    if (_owner.checkFallDown(f)) {
                        continue;
                    }
                    _owner.moveToLane(f);
                    y = _owner.Transform.position.y;
                    _isFallingDown = false;
                    _velocityY = 0f;
                    if (_bounce) {
                        if (_onBounce != null) {
                            _onBounce();
                        }
                    }
                    return true;
                }
                if (f == Floor.ONE && laneY > prevY) {
                    _isLeftOut = true;
                }
            }
            return true;
        }
    }
}
