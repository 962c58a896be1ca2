/*
 * Confirm popup whose message is picked by a Type index. setup resets the callback, points both
 * the Close and Ok buttons at one close handler, and plays an error or success sound for most
 * types. It also registers that handler for the Android back key. Closing closes the dialog,
 * removes the back handler and then invokes any callback stored through setCallback.
 */
using logic;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace view
{
    public class ConfirmPopup : PopupDialog
    {
        /// <summary>
        /// Values index logic.Text.confirmPopup; COUNT marks the end of the range setup accepts.
        /// </summary>
        public enum Type
        {
            NONE = 0,
            NONEED = 1,
            NONEEDTOBUYHEART = 2,
            NONEEDTOBUYBOOST = 3,
            FAILTOSHOWREWARDEDAD = 4,
            DIAMONDSSHOPINAVAILABLE = 5,
            CHAPTERUNLOCKED = 6,
            DIAMONDREWARDED = 7,
            CHAPTERUNLOCKED_N_DIAMONDREWARDED = 8,
            SHORTOFCOINS = 9,
            SUCCESSTOBUYDIAMONDS = 10,
            ENDOFCHAPTER = 11,
            GOOD = 12,
            BAD = 13,
            COUNT = 14,
        }

        /// <summary>
        /// Callback run after the popup closes; setup clears it so a callback from an earlier
        /// showing is not reused.
        /// </summary>
        private VoidFunc _func = null;

        // constructor
        public ConfirmPopup(ViewParent viewParent, Platform platform)
            : base(viewParent, platform, "/Game/Confirm", Platform.PopupIncident.CONFIRM)
        {
        }

        // setup
        protected override bool setup(int type)
        {
            _func = null;

            Button btn = GameObject.Find(_inside + "/Close").GetComponent<Button>();
            // Listeners are cleared first so repeated showings do not stack handlers on the same
            // buttons.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(closeAndResetAndroidBack);

            btn = GameObject.Find(_inside + "/Ok").GetComponent<Button>();
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(closeAndResetAndroidBack);

            // Types at or past COUNT fall back to NONE's text; for example, type 20 shows text 0.
            if (type >= (int)Type.COUNT) type = (int)Type.NONE;

            Text desc = GameObject.Find(_inside + "/Desc").GetComponent<Text>();
            desc.text = logic.Text.confirmPopup[type];

            // NONE and SUCCESSTOBUYDIAMONDS match neither list and open without a sound.
            if (type == (int)Type.NONEED || type == (int)Type.NONEEDTOBUYHEART ||
                    type == (int)Type.NONEEDTOBUYBOOST || type == (int)Type.FAILTOSHOWREWARDEDAD ||
                    type == (int)Type.SHORTOFCOINS || type == (int)Type.DIAMONDSSHOPINAVAILABLE || 
                    type == (int)Type.BAD)
            {
                SoundManager.Instance().play(SoundManager.Instance().soundError);
            }
            else if (type == (int)Type.CHAPTERUNLOCKED || type == (int)Type.DIAMONDREWARDED ||
                    type == (int)Type.CHAPTERUNLOCKED_N_DIAMONDREWARDED || type == (int)Type.ENDOFCHAPTER ||
                    type == (int)Type.GOOD)
            {
                SoundManager.Instance().play(SoundManager.Instance().soundUICompleteStar);
            }

            _platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);

            return true;
        }

        protected override bool setCallback(VoidFunc func)
        {
            // A null callback leaves the one cleared by setup in place, so closing then runs
            // nothing extra.
            if (func == null) return true;

            _func = func;
            return true;
        }

        protected override void setText(string str)
        {
            // An empty string keeps the text chosen by type in setup.
            if (string.IsNullOrEmpty(str)) return;

            Text desc = GameObject.Find(_inside + "/Desc").GetComponent<Text>();
            desc.text = str;
        }

        /// <summary>
        /// The back handler is popped before the callback runs, so a callback that opens another
        /// popup can push its own handler on top.
        /// </summary>
        private void closeAndResetAndroidBack()
        {
            closeWS();
            _platform.InputManager.popAndroidBackFunc();
            if (_func != null) _func();
        }
    }
}
