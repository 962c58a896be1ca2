using UnityEngine;

namespace logic.move
{
    /// <summary>
    /// A thrown flight under a given gravity to the centre of a lane cell, standing on the lane
    /// (lane top + radius), that takes timeSec.
    /// </summary>
    public class JumpingMove
    {
        bool _isActive;
        uint _startSeq;
        Vector3 _start;
        Vector3 _target;
        Vector3 _gravity;
        float _timeSec;

        public void reset()
        {
            _isActive = false;
        }

        /// <summary>
        /// A floor outside the lanes lands on the nearest lane. n, the count of hops, is 1 from
        /// both callers (Item.jumpTo, Bomb.jumpTo): the flight is one hop.
        /// </summary>
        public void act(Platform platform, uint seq, Vector3 start, Vector3 gravity, float radius, float timeSec, Floor floor, UnitPos pos, int n)
        {
            floor = (Floor)Mathf.Clamp((int)floor, (int)Floor.ONE, platform.LanesCount);
            float laneY = platform.getLane(floor).Transform.position.y + radius;
            var discreteLaneY = (long)(laneY * Common.discreteRatio);

            _isActive = true;
            _startSeq = seq;
            _start = start;
            _target = new Vector3((uint)pos * Common.worldUnitWidth + Common.worldUnitWidth * 0.5f, discreteLaneY / Common.discreteRatio, start.z);
            _gravity = gravity;
            _timeSec = timeSec;
        }

        /// <summary>
        /// True while in flight (including the landing tick); pos is then set.
        /// </summary>
        public bool update(uint seq, ref Vector3 pos)
        {
            if (!_isActive) {
                return false;
            }
            float t = (seq - _startSeq) * Common.fixedDeltaTime;
            if (t >= _timeSec) {
                _isActive = false;
                pos = _target;
                return true;
            }
            Vector3 v = (_target - _start - 0.5f * _timeSec * _timeSec * _gravity) / _timeSec;
            pos = _start + v * t + 0.5f * t * t * _gravity;
            pos.z = _start.z;
            return true;
        }
    }
}
