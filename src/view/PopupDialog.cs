/*
 * Base class for modal popups driven by an Animator with a boolean "show" parameter and a
 * "forceFinish" trigger. The constructor resets the popup to hidden and registers show with the
 * platform's popup controller under the given incident id. Subclasses override setup, setCallback,
 * setText and release. show() closes instead of opening if setup or setCallback fails; otherwise
 * it sets the text, raises show and pauses. _isActiveNow lets pause and resume each act once per
 * open and close, keeping the UIController use/release calls and the platform and view pauses
 * balanced.
 */
using UnityEngine;
using logic;

namespace view
{
    public class PopupDialog
    {
        protected bool _isActiveNow;
        protected bool _needViewPause;
        protected bool _needPlatformPause = true;

        protected Platform _platform;
        protected string _inside;
        private Animator _animator;
        private ViewParent _viewParent;
        
        public PopupDialog(ViewParent viewParent, Platform platform, string objectName, int popupIncident)
        {
            _viewParent = viewParent;
            _platform = platform;
            _animator = GameObject.Find(objectName).GetComponent<Animator>();
            _inside = objectName + "/Inside";
            
            // Runs before the subclass constructor body, so a subclass that sets _needViewPause
            // afterwards keeps its value.
            releaseGameObjects();
            _platform.PopupController.pushFuncIncident(typeof(Platform.PopupIncident), popupIncident, show);
        }

        public void releaseGameObjects()
        {
            resume();
            _needViewPause = false;
            release();
            // Unlike close(), this also fires forceFinish besides lowering show.
            _animator.SetBool("show", false);
            _animator.SetTrigger("forceFinish");
        }
        
        public virtual void viewUpdate(float dt)
        {
        }

        protected void close()
        {
            resume();
            _animator.SetBool("show", false);
        }

        protected void closeWS()
        {
            SoundManager.Instance().play(SoundManager.Instance().soundClick);
            close();
        }
        
        protected void show(int arg, VoidFunc f, string addstr)
        {
            if (!setup(arg) || !setCallback(f))
            {
                close();
                return;
            }
            
            setText(addstr);
            // Clears any forceFinish still pending from releaseGameObjects before raising show.
            _animator.ResetTrigger("forceFinish");
            _animator.SetBool("show", true);
            pause();
        }

        protected virtual void release() {}
        protected virtual bool setup(int arg) { return true; }
        protected virtual bool setCallback(VoidFunc f) { return true; }
        protected virtual void setText(string str) {}
        protected bool isIdle() { return _animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"); }
        
        private void resume()
        {
            // Guarded by _isActiveNow, so a second close releases the UI controller and resumes
            // the platform and view only once.
            if (_isActiveNow)
            {
                UIController.Instance().release();
                if (_needPlatformPause) _platform.resume();
                if (_needViewPause) _viewParent.resume();
            }
            _isActiveNow = false;
        }
        
        private void pause()
        {
            // Calling show again while already active skips this block, so use() and pause() are
            // not stacked.
            if (!_isActiveNow)
            {
                UIController.Instance().use();
                if (_needPlatformPause) _platform.pause();
                if (_needViewPause) _viewParent.pause();
            }
            _isActiveNow = true;
        }
    }
}
