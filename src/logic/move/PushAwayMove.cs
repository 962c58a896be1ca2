namespace logic.move
{
    /// <summary>
    /// A knockback along x: over timeSec the body slides unitLength lane units forward (away from
    /// the hero's sword), fast at first and slowing to a stop, while its own velocityX still
    /// carries it.
    /// </summary>
    public class PushAwayMove
    {
        bool _isActive;
        uint _startSeq;
        float _startX;
        float _timeSec;
        float _distance;
        float _velocityX;

        public void reset()
        {
            _isActive = false;
        }

        public void act(uint seq, float startX, float timeSec, int unitLength, float velocityX)
        {
            _isActive = true;
            _startSeq = seq;
            _startX = startX;
            _timeSec = timeSec;
            _distance = unitLength * Common.worldUnitWidth;
            _velocityX = velocityX;
        }

        /// <summary>
        /// True while the knockback runs (including its last tick); x is then set.
        /// </summary>
        public bool update(uint seq, ref float x)
        {
            if (!_isActive) {
                return false;
            }
            float t = (seq - _startSeq) * Common.fixedDeltaTime;
            if (t >= _timeSec) {
                t = _timeSec;
                _isActive = false;
            }
            float rate = t / _timeSec;
            x = _startX + _distance * (1f - (1f - rate) * (1f - rate)) + _velocityX * t;
            return true;
        }
    }
}
