/*
 * Owns a fixed set of MaxGID groups and three State snapshots that rotate on each step: current,
 * previous, and an older one whose object is recycled. Callers read CurrentState and
 * PreviousState.
 */
namespace phys {
	// phys世界
	public class World {
		public static int MaxGID = 5;

		public World()
		{
			for (int i = 0; i < _groups.Length; ++i) {
					_groups[i] = new Group();
			}
		}

        public void update(uint seq, bool isPaused)
        {
            // Sequence 0 only rewrites the current snapshot, without advancing groups or rotating.
            if (seq == 0) {
                _currentState.update(seq, _groups);
                return;
            }

            // With current A, previous B and old C, the step ends with C refilled as current, A as
            // previous and B as old, so no State is allocated. Groups advance only when not
            // paused, but the snapshot is refreshed either way.
            State oldOldState = _oldState;
            _oldState = _previousState;
            _previousState = _currentState;

            // ポーズ中でなければグループを更新する
            if (!isPaused) {
                for (int i = 0; i < _groups.Length; ++i) {
                    var g = _groups[i];
                    if (g == null) {
                        continue;
                    }
                    
                    g.update(seq);
                }
            }

            // 一番古いステートを再利用して現在の状態を記録する
            _currentState = oldOldState;
            _currentState.update(seq, _groups);
        }

        public void release()
        {
            for (int i = 0; i < _groups.Length; ++i) {
                _groups[i].release();
            }
        }

        public Group getGroup(GroupId gid)
        {
            return _groups[(int)gid];
        }

        public State CurrentState
        {
            get { return _currentState; }
        }
        public State PreviousState
        {
            get { return _previousState; }
        }

        State _currentState = new State();
        State _previousState = new State();
        State _oldState = new State();
        Group[] _groups = new Group[MaxGID];
    }
}
