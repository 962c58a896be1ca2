using System;
using System.Collections.Generic;
using UnityEngine;
using misc;

namespace logic
{
    /// <summary>
    /// Reads the engine's touches and the back key once per frame and hands them on: the up and
    /// down buttons jump the hero of a running stage (up is Dir.A, down Dir.B; press START,
    /// release END), other areas call their touch-begin function, and the back key (Escape)
    /// calls the top of the back-function stack. A touch hits a rect when it lies in
    /// (p.x - s.x/2, p.y - s.y/2, s.x, s.y), p being the RectTransform's position and s its
    /// sizeDelta, in screen pixels from the bottom-left.
    /// </summary>
    public class InputManager
    {
        private enum Button {UP, DOWN, LEFTSPECIAL, RIGHTSPECIAL}

        private class OtherInput
        {
            public RectList rects;
            public Action onTouchBegin;
        }

        private Platform _platform;
        private bool _needToCheckInput;
        private RectList _upRects;
        private RectList _downRects;
        private RectList _leftSpecialRects;
        private RectList _rightSpecialRects;
        private List<OtherInput> _otherInputs = new List<OtherInput>();
        private Stack<VoidFunc> _androidBackFuncs = new Stack<VoidFunc>();
        /// <summary>
        /// The button each held touch (by finger id) pressed.
        /// </summary>
        private Dictionary<int, Button> _pressedButtons = new Dictionary<int, Button>();
        /// <summary>
        /// Touches held when input was cancelled; ignored until they are released.
        /// </summary>
        private HashSet<int> _cancelledTouches = new HashSet<int>();

        public InputManager(Platform platform)
        {
            _platform = platform;
            _needToCheckInput = true;
        }

        public bool UpPressed { get { return _pressedButtons.ContainsValue(Button.UP); } }
        public bool DownPressed { get { return _pressedButtons.ContainsValue(Button.DOWN); } }
        public bool LeftSpecialPressed { get { return _pressedButtons.ContainsValue(Button.LEFTSPECIAL); } }
        public bool RightSpecialPressed { get { return _pressedButtons.ContainsValue(Button.RIGHTSPECIAL); } }

        /// <summary>
        /// Called on every fixed tick and once per frame; only the first call after
        /// setNeedToCheckInput reads the engine, so a frame's touches are handled once.
        /// </summary>
        public void update(uint seq)
        {
            if (!_needToCheckInput)
            {
                return;
            }
            _needToCheckInput = false;

            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began)
                {
                    touchBegan(touch.fingerId, touch.position);
                }
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    touchEnded(touch.fingerId);
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape) && _androidBackFuncs.Count > 0)
            {
                _androidBackFuncs.Peek()();
            }
        }

        /// <summary>
        /// Arms the read of the next frame's touches.
        /// </summary>
        public void setNeedToCheckInput()
        {
            _needToCheckInput = true;
        }

        /// <summary>
        /// Any list may be null: that button takes no touch.
        /// </summary>
        public void setup(RectList up, RectList down, RectList leftSpecial, RectList rightSpecial)
        {
            _upRects = up;
            _downRects = down;
            _leftSpecialRects = leftSpecial;
            _rightSpecialRects = rightSpecial;
        }

        /// <summary>
        /// onTouchBegin is called once for each touch that begins inside one of the rects.
        /// </summary>
        public void addOtherInput(RectList rects, Action onTouchBegin)
        {
            OtherInput other = new OtherInput();
            other.rects = rects;
            other.onTouchBegin = onTouchBegin;
            _otherInputs.Add(other);
        }

        public void pushAndroidBackFunc(VoidFunc f)
        {
            _androidBackFuncs.Push(f);
        }

        public void popAndroidBackFunc()
        {
            if (_androidBackFuncs.Count > 0)
            {
                _androidBackFuncs.Pop();
            }
        }

        /// <summary>
        /// Lets go of every button and ignores the touches held now until they are released; the
        /// hero drops a jump that was held.
        /// </summary>
        public void cancelAllInputUntilReset()
        {
            bool heroInput = UpPressed || DownPressed;
            _pressedButtons.Clear();
            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
                {
                    _cancelledTouches.Add(touch.fingerId);
                }
            }
            if (heroInput && _platform.Hero != null)
            {
                _platform.Hero.cancelAllInput(true);
            }
        }

        private void touchBegan(int fingerId, Vector2 position)
        {
            _cancelledTouches.Remove(fingerId);
            touchEnded(fingerId);

            foreach (OtherInput other in _otherInputs.ToArray())
            {
                if (contains(other.rects, position))
                {
                    other.onTouchBegin();
                }
            }

            if (contains(_upRects, position))
            {
                pressHeroButton(fingerId, Button.UP);
            }
            else if (contains(_downRects, position))
            {
                pressHeroButton(fingerId, Button.DOWN);
            }
            else if (contains(_leftSpecialRects, position))
            {
                _pressedButtons[fingerId] = Button.LEFTSPECIAL;
            }
            else if (contains(_rightSpecialRects, position))
            {
                _pressedButtons[fingerId] = Button.RIGHTSPECIAL;
            }
        }

        private void touchEnded(int fingerId)
        {
            if (_cancelledTouches.Remove(fingerId))
            {
                return;
            }
            Button button;
            if (!_pressedButtons.TryGetValue(fingerId, out button))
            {
                return;
            }
            _pressedButtons.Remove(fingerId);
            if (button == Button.UP)
            {
                _platform.Hero.jump(TwoWaysControllerAct.State.END, TwoWaysControllerAct.Dir.A);
            }
            else if (button == Button.DOWN)
            {
                _platform.Hero.jump(TwoWaysControllerAct.State.END, TwoWaysControllerAct.Dir.B);
            }
        }

        /// <summary>
        /// The jump buttons work only while the stage runs and is not paused (not at the Ready
        /// screen, a shop or a popup).
        /// </summary>
        private void pressHeroButton(int fingerId, Button button)
        {
            Stage stage = _platform as Stage;
            if (stage == null || stage.IsPaused || stage.StateController.CurrentState != Stage.State.RUN)
            {
                return;
            }
            _pressedButtons[fingerId] = button;
            stage.Hero.jump(TwoWaysControllerAct.State.START, button == Button.UP ? TwoWaysControllerAct.Dir.A : TwoWaysControllerAct.Dir.B);
        }

        private static bool contains(RectList rects, Vector2 position)
        {
            if (rects == null)
            {
                return false;
            }
            foreach (RectTransform rect in rects)
            {
                Vector3 p = rect.position;
                Vector2 s = rect.sizeDelta;
                if (position.x >= p.x - s.x / 2f && position.x <= p.x + s.x / 2f &&
                    position.y >= p.y - s.y / 2f && position.y <= p.y + s.y / 2f)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
