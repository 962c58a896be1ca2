using System.Collections.Generic;

namespace phys {
    /// <summary>
    /// The bodies of one group, by id, updated in the order they were added. While any group
    /// updates, adds and erases are kept and take effect when that update ends, so a body may
    /// erase itself, or add others to a group that is being walked, without upsetting the walk.
    /// </summary>
    public class Group {
        readonly Dictionary<uint, Body> _bodies = new Dictionary<uint, Body>();
        readonly List<Body> _order = new List<Body>();
        readonly List<KeyValuePair<uint, Body>> _pending = new List<KeyValuePair<uint, Body>>();

        static int _updating = 0;
        static readonly List<Group> _groupsWithPending = new List<Group>();

        public Dictionary<uint, Body> Bodies { get { return _bodies; } }

        public void update(uint seq)
        {
            _updating++;
            foreach (Body body in _order) {
                body.update(seq);
            }
            _updating--;
            if (_updating == 0) {
                applyPending();
            }
        }

        /// <summary>
        /// False when a body with that id is there already (or is being added).
        /// </summary>
        public bool addBody(Body body)
        {
            uint id = (uint)body.BodyId;
            if (willHave(id)) {
                return false;
            }
            if (_updating > 0) {
                defer(id, body);
                return true;
            }
            _bodies.Add(id, body);
            _order.Add(body);
            return true;
        }

        public Body getBody(BodyId id)
        {
            Body body;
            return _bodies.TryGetValue((uint)id, out body) ? body : null;
        }

        /// <summary>
        /// Takes the body out and releases it.
        /// </summary>
        public void eraseBody(BodyId id)
        {
            uint key = (uint)id;
            if (_updating > 0) {
                if (willHave(key)) {
                    defer(key, null);
                }
                return;
            }
            Body body;
            if (!_bodies.TryGetValue(key, out body)) {
                return;
            }
            _bodies.Remove(key);
            _order.Remove(body);
            body.release();
        }

        public void eraseAll()
        {
            foreach (uint id in new List<uint>(_bodies.Keys)) {
                eraseBody((BodyId)id);
            }
        }

        public void release()
        {
            eraseAll();
        }

        /// <summary>
        /// Whether the id is there once the kept adds and erases are applied.
        /// </summary>
        bool willHave(uint id)
        {
            bool has = _bodies.ContainsKey(id);
            foreach (KeyValuePair<uint, Body> op in _pending) {
                if (op.Key == id) {
                    has = op.Value != null;
                }
            }
            return has;
        }

        void defer(uint id, Body bodyToAdd)
        {
            _pending.Add(new KeyValuePair<uint, Body>(id, bodyToAdd));
            if (!_groupsWithPending.Contains(this)) {
                _groupsWithPending.Add(this);
            }
        }

        static void applyPending()
        {
            while (_groupsWithPending.Count > 0) {
                Group group = _groupsWithPending[0];
                _groupsWithPending.RemoveAt(0);
                List<KeyValuePair<uint, Body>> ops = new List<KeyValuePair<uint, Body>>(group._pending);
                group._pending.Clear();
                foreach (KeyValuePair<uint, Body> op in ops) {
                    if (op.Value != null) {
                        group.addBody(op.Value);
                    }
                    else {
                        group.eraseBody((BodyId)op.Key);
                    }
                }
            }
        }
    }
}
