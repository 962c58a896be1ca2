/*
 * Wraps one GameObject for a group view; reset stores it, and the other virtual hooks do nothing
 * here.
 */
using UnityEngine;

namespace view {
	public class GroupItemView {
		public virtual void reset(GameObject obj)
        {
		    _obj = obj;
		}

		public virtual void viewUpdate(float dt)
		{
		}

        public virtual void release()
        {
        }
        
        public GameObject obj
        {
            get { return _obj; }
        }

        protected GameObject _obj;
    }
}
