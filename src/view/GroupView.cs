/*
 * Keeps one item view per body of a single physics group in step with the camera's render state.
 * Each frame it shows the bodies listed for the group in that state, creating views for newly seen
 * bodies and releasing views whose bodies have gone. Subclasses decide how an item is built and
 * torn down through makeObject and removeObject. _aliveGameObjects holds the current views.
 * _removeTargets is a scratch set that is rebuilt on every update.
 */
using System.Collections.Generic;
using UnityEngine;
using phys;

namespace view
{
	public abstract class GroupView : View
    {
		protected logic.Platform _platform;
        protected GroupId _gid;
        /// <summary>
        /// Keyed by the body id as uint. An entry exists only for a body whose item and GameObject
        /// were both created.
        /// </summary>
        protected Dictionary<uint, GroupItemView> _aliveGameObjects = new Dictionary<uint, GroupItemView>();
        /// <summary>
        /// Reused across updates. After the matching pass it holds the views whose bodies were
        /// absent from this frame's state.
        /// </summary>
        private Dictionary<uint, GroupItemView> _removeTargets = new Dictionary<uint, GroupItemView>();
		public GroupView(ViewParent parent, object logic, GroupId gid)
            : base(parent, logic)
        {
			_platform = (logic.Platform)logic;
            _gid = gid;
		}
        /// <summary>
        /// removeObject always runs before release, which is the same order the pruning loop in
        /// viewUpdate uses.
        /// </summary>
        public override void releaseGameObjects()
        {
            foreach (KeyValuePair<uint, GroupItemView> e in _aliveGameObjects)
            {
                removeObject((BodyId)e.Key, e.Value.obj);
                e.Value.release();
            }
        }
        public override void viewUpdate(float dt)
        {
            logic.Camera cam = _platform.Camera;
	        State stateForRender = cam.StateForRender;
	        // A sequence of 0 means no render state is ready yet. Returning early leaves every
	        // existing view untouched.
	        if (stateForRender.Sequence == 0)
            {
		        return;
	        }
	        // Every live body starts out marked for removal. Each body found in the state is
	        // struck off, so whatever remains afterwards has left the group.
	        _removeTargets.Clear();
            foreach (KeyValuePair<uint, GroupItemView> e in _aliveGameObjects)
            {
                _removeTargets.Add(e.Key, e.Value);
            }
            State.BodyStates states = stateForRender.getBodyStates(_gid);
	        if (states != null)
            {
                foreach (KeyValuePair<uint, BodyState> e in states)
                {
                    BodyId id = (BodyId)e.Key;
                    BodyState state = e.Value;
                    phys.Transform trans = state.transform;
                    Body body = state.owner;
                    if (body == null) { continue; }
				    GroupItemView obj;
                    // A body seen for the first time is built with forPreload false. If makeObject
                    // returns null or an item without a GameObject, nothing is stored, so creation
                    // is simply tried again next frame.
                    if (!_aliveGameObjects.TryGetValue((uint)id, out obj))
                    {
                        obj = makeObject(body, false);
                        if (obj == null) { continue; }
                        if (obj.obj == null) { continue; }
                        _aliveGameObjects.Add((uint)id, obj);
                    }
                    else
					{
						_removeTargets.Remove((uint)id);
					}
                    obj.obj.transform.position = trans.position;
                    obj.obj.transform.rotation = trans.rotation;
                    obj.obj.transform.localScale = trans.scale;
                    obj.viewUpdate(dt);
                }
            }
            // A view is dropped from the live set before it is handed to the subclass and
            // released.
            foreach (KeyValuePair<uint, GroupItemView> e in _removeTargets)
	        {
                _aliveGameObjects.Remove(e.Key);
		        removeObject((BodyId)e.Key, e.Value.obj);
                e.Value.release();
	        }
        }
		protected abstract GroupItemView makeObject(Body body, bool forPreload); // return null ok
        protected abstract void removeObject(BodyId id, GameObject obj);
	}
}
