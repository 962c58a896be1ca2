using UnityEngine;

namespace logic.move
{
    /// <summary>
    /// A thrown flight under a given gravity to the centre of a lane cell, standing on the lane
    /// (lane top + radius), in n equal hops that together take timeSec.
    /// </summary>
    public class JumpingMove
    {
        bool _isActive;
        uint _startSeq;
        Vector3 _start;
        Vector3 _target;
        Vector3 _gravity;
        float _timeSec;
        int _hops;

        public void reset()
        {
            _isActive = false;
        }

        /// <summary>
        /// A floor outside the lanes lands on the nearest lane.
        /// </summary>
        public void act(Platform platform, uint seq, Vector3 start, Vector3 gravity, float radius, float timeSec, Floor floor, UnitPos pos, int n)
        {
            floor = (Floor)Mathf.Clamp((int)floor, (int)Floor.ONE, platform.LanesCount);
            float laneY = platform.getLane(floor).Transform.position.y + radius;
            var iTemp = (long)(laneY * Common.discreteRatio);

            _isActive = true;
            _startSeq = seq;
            _start = start;
            _target = new Vector3((uint)pos * Common.worldUnitWidth + Common.worldUnitWidth * 0.5f, iTemp / Common.discreteRatio, start.z);
            _gravity = gravity;
            _timeSec = timeSec;
            _hops = n < 1 ? 1 : n;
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
            float hopSec = _timeSec / _hops;
            int hop = Mathf.Min((int)(t / hopSec), _hops - 1);
            Vector3 a = _start + (_target - _start) * ((float)hop / _hops);
            Vector3 b = _start + (_target - _start) * ((float)(hop + 1) / _hops);
            float th = t - hop * hopSec;
            Vector3 v = (b - a - 0.5f * hopSec * hopSec * _gravity) / hopSec;
            pos = a + v * th + 0.5f * th * th * _gravity;
            pos.z = _start.z;
            return true;
        }
    }
}
