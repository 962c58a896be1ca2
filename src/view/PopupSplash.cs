/*
 * A lighter form of PopupDialog. It uses the same Animator show/forceFinish handling and registers
 * show with the popup controller in the same way, but it never pauses the platform or the view and
 * never calls the UI controller. show() runs setup and setCallback and closes if either returns
 * false. Otherwise it sets the text and raises the show flag; close() only lowers that flag.
 */
using UnityEngine;

namespace view
{
    public class PopupSplash
    {
        protected logic.Platform _platform;
        protected ViewParent _viewParent;
        protected string _inside;
        private Animator _animator;
        
        public PopupSplash(ViewParent viewParent, logic.Platform platform, string objectName, int popupIncident)
        {
            _viewParent = viewParent;
            _platform = platform;
            _animator = GameObject.Find(objectName).GetComponent<Animator>();
            _inside = objectName + "/Inside";
            
            // Starts hidden: release() runs, then show is lowered and forceFinish fired.
            releaseGameObjects();
            _platform.PopupController.pushFuncIncident(typeof(logic.Platform.PopupIncident), popupIncident, show);
        }

        public void releaseGameObjects()
        {
            release();
            _animator.SetBool("show", false);
            _animator.SetTrigger("forceFinish");
        }
        
        public virtual void viewUpdate(float dt)
        {
        }
        
        protected void close()
        {
            _animator.SetBool("show", false);
        }

        protected void show(int arg, logic.VoidFunc f, string addstr)
        {
            if (!setup(arg) || !setCallback(f))
            {
                close();
                return;
            }
            
            setText(addstr);
            // Clears a pending forceFinish from releaseGameObjects before raising show.
            _animator.ResetTrigger("forceFinish");
            _animator.SetBool("show", true);
        }

        protected virtual void release() {}
        protected virtual bool setup(int arg) { return true; }
        protected virtual bool setCallback(logic.VoidFunc f) { return true; }
        protected virtual void setText(string str) {}
        /// <summary>
        /// True only while animator layer 0 is in the state named Idle.
        /// </summary>
        protected bool isIdle() { return _animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"); }
    }
}
