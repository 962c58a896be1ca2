/*
 * Turns press and release events for two opposite directions into calls of the two callbacks given
 * to initialize. Pressing a direction while the other is up fires it at once; pressing it while
 * the other is held waits until the held one is released, and then the still-held one fires. Each
 * press is also kept as a reservation, which actFromInput fires later if the current direction is
 * not held and the sequence is still before the reservation's expiry.
 */
using UnityEngine;

namespace logic
{
    public class TwoWaysControllerAct
    {
        public delegate void ActAFunc();
        public delegate void ActBFunc();

        public enum State
        {
            START,
            END,
        }
        public enum Dir
        {
            A,
            B,
            NULL,
        }

        private bool _isAOn;
        private bool _isBOn;

        private Dir _dir;
        private Dir _reservedDir = Dir.NULL;
        /// <summary>
        /// Compared with strict less-than in actFromInput.
        /// </summary>
        private uint _seqReservedActExpire;

        private ActAFunc _actAFunc;
        private ActBFunc _actBFunc;

        public TwoWaysControllerAct()
        {
        }
        public void initialize(ActAFunc actAFunc, ActBFunc actBFunc)
        {
            _isAOn = false;
            _isBOn = false;
            _dir = Dir.NULL;
            _reservedDir = Dir.NULL;
            _seqReservedActExpire = 0;

            _actAFunc = actAFunc;
            _actBFunc = actBFunc;
        }
        public void input(State state, Dir dir, uint lastSeq)
        {
            bool on = (state == State.START);
            if (on)
            {
                _reservedDir = dir;
                // Every START overwrites the reservation, with NULL when dir is NULL; the uint sum
                // wraps if lastSeq is near its maximum.
                _seqReservedActExpire = lastSeq + Common.seqUnitDelta - 1;
            }

            if (dir == Dir.A)
            {
                this._isAOn = on;
                // True when A is pressed with B up, or A is released while B is still held; in the
                // second case control passes to B.
                if(this._isBOn == !on)
                {
                    _dir = (on ? Dir.A : Dir.B);
                    this.actFromInput(lastSeq);
                }
            }
            else if (dir == Dir.B)
            {
                this._isBOn = on;
                if(this._isAOn == !on)
                {
                    _dir = (on ? Dir.B : Dir.A);
                    this.actFromInput(lastSeq);
                }
            }
        }
        public void endInput()
        {
            this._isAOn = false;
            this._isBOn = false;
        }
        public void resetReserved() { _reservedDir = Dir.NULL; }

        public void actFromInput(uint lastSeq)
        {
            if (_dir == Dir.A)
            {
                if (_isAOn)
                {
                    _actAFunc();
                    return;
                }
            }
            else if (_dir == Dir.B)
            {
                if (_isBOn)
                {
                    _actBFunc();
                    return;
                }
            }
            // A reservation fires at most once, since it is cleared here.
            if(lastSeq < _seqReservedActExpire)
            {
                if (_reservedDir == Dir.A)
                {
                    _actAFunc();
                }
                else if (_reservedDir == Dir.B)
                {
                    _actBFunc();
                }
                _reservedDir = Dir.NULL;
            }
        }
    }

}
