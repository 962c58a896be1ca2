using logic;
using misc;
using UnityEngine;

namespace view
{
    /// <summary>
    /// The title screen "/Game/Opening": a tap anywhere on it moves on (Opening.State.GOTONEXT)
    /// unless a popup holds the platform. It also shows the version-up popup.
    /// </summary>
    public class OpeningViewParent : ViewParent
    {
        private Opening _opening;
        private GameObject _root;

        public void initialize(Opening opening)
        {
            _opening = opening;

            _root = GameObject.Find("/Game/Opening");
            _root.SetActive(true);

            playBGM("AnotherTerrestrial");
            addUpDownBtns(opening);
            addPopup(new VersionUpConfirmPopup(this, opening));

            // The touch area covers the whole screen.
            RectTransform touchArea = GameObject.Find("/Game/Opening/TouchArea").GetComponent<RectTransform>();
            touchArea.sizeDelta = new Vector2(UI.ScreenWidth, UI.ScreenHeight);
            touchArea.position = new Vector3(UI.ScreenWidth / 2f, UI.ScreenHeight / 2f, touchArea.position.z);
            RectList rects = new RectList();
            rects.Add(touchArea);
            _opening.InputManager.addOtherInput(rects, touchBegin);
        }

        public override void releaseGameObjects()
        {
            base.releaseGameObjects();
            _root.SetActive(false);
        }

        private void touchBegin()
        {
            // A tap on an open popup is not a tap on the title.
            if (_opening.IsPaused)
            {
                return;
            }
            _opening.StateController.transit(Opening.State.GOTONEXT);
        }
    }
}
