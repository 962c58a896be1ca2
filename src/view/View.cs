using System;
using System.Collections.Generic;
using UnityEngine;

namespace view
{
    /// <summary>
    /// A child of a scene's ViewParent that draws part of the logic. The constructor registers the
    /// view with its parent, which then updates, pauses and releases it.
    /// </summary>
    public abstract class View
    {
        protected ViewParent _parent;

        /// <summary>
        /// logic is what the view draws; each subclass keeps it in the type it needs.
        /// </summary>
        public View(ViewParent parent, object logic)
        {
            _parent = parent;
            _parent.addView(this);
        }

        public virtual void releaseGameObjects()
        {
        }

        /// <summary>
        /// Called every frame, after the logic.
        /// </summary>
        public virtual void viewUpdate(float dt)
        {
        }

        public virtual void pause()
        {
        }

        public virtual void resume()
        {
        }
    }

    /// <summary>
    /// Owns the views, popups and other screen parts of one scene. ManagerScript calls
    /// initialize after the platform's, updateChildren every frame, and releaseGameObjects at the
    /// scene's end.
    /// </summary>
    public abstract class ViewParent
    {
        private List<View> _views = new List<View>();
        private List<PopupDialog> _popups = new List<PopupDialog>();
        private List<Action<float>> _helperUpdates = new List<Action<float>>();
        private List<Action> _helperReleases = new List<Action>();
        private int _pauseCount;

        public void addView(View view)
        {
            _views.Add(view);
        }

        /// <summary>
        /// The first view of type T, or null when there is none.
        /// </summary>
        public T GetView<T>() where T : View
        {
            foreach (View view in _views)
            {
                T found = view as T;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        protected void addPopup(PopupDialog popup)
        {
            _popups.Add(popup);
        }

        /// <summary>
        /// For the screen parts that are not views (buttons, ready and complete screens, shops).
        /// </summary>
        protected void addHelper(Action<float> viewUpdate, Action releaseGameObjects)
        {
            _helperUpdates.Add(viewUpdate);
            _helperReleases.Add(releaseGameObjects);
        }

        public void updateChildren(float dt)
        {
            foreach (View view in _views)
            {
                view.viewUpdate(dt);
            }
            foreach (Action<float> update in _helperUpdates)
            {
                update(dt);
            }
            foreach (PopupDialog popup in _popups)
            {
                popup.viewUpdate(dt);
            }
        }

        /// <summary>
        /// Popups go first, since closing one may resume this parent and so its views.
        /// </summary>
        public virtual void releaseGameObjects()
        {
            foreach (PopupDialog popup in _popups)
            {
                popup.releaseGameObjects();
            }
            foreach (Action release in _helperReleases)
            {
                release();
            }
            foreach (View view in _views)
            {
                view.releaseGameObjects();
            }
        }

        /// <summary>
        /// Pause calls nest like the platform's; the views are paused on the first call and
        /// resumed on the matching last resume.
        /// </summary>
        public void pause()
        {
            _pauseCount++;
            if (_pauseCount > 1)
            {
                return;
            }
            foreach (View view in _views)
            {
                view.pause();
            }
        }

        public void resume()
        {
            if (_pauseCount == 0)
            {
                return;
            }
            _pauseCount--;
            if (_pauseCount > 0)
            {
                return;
            }
            foreach (View view in _views)
            {
                view.resume();
            }
        }

        public bool IsPaused
        {
            get { return _pauseCount > 0; }
        }

        /// <summary>
        /// The menu scenes keep a popup open that pauses their platform, so their music is set on
        /// the "BGM" object here instead of through a BGM view, which is silent while paused. A
        /// track that is already set carries on.
        /// </summary>
        protected void playBGM(string name)
        {
            GameObject obj = GameObject.Find("BGM");
            BGMScript bgm = obj.GetComponent<BGMScript>();
            if (bgm.getName() != name || obj.GetComponent<AudioSource>().clip == null)
            {
                bgm.initialize(null, name, true);
            }
            bgm.on();
        }

        /// <summary>
        /// The up and down buttons hide themselves outside a stage, so every scene builds them.
        /// </summary>
        protected void addUpDownBtns(logic.Platform platform)
        {
            UpDownBtns upDownBtns = new UpDownBtns(platform);
            addHelper(upDownBtns.viewUpdate, upDownBtns.releaseGameObjects);
        }
    }
}
