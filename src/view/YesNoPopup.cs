/*
 * Asks a yes/no question. Setup shows the text that its argument indexes, and routes No and the
 * Android back key to one close routine. Yes closes first and then runs the callback stored by
 * setCallback.
 */
using logic;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace view
{
    /// <summary>
    /// Asks a question (arg indexes logic.Text.yesnoPopup); Yes closes and runs the callback, No
    /// only closes.
    /// </summary>
    public class YesNoPopup : PopupDialog
    {
        private VoidFunc _func = null;

        public YesNoPopup(ViewParent viewParent, Platform platform)
            : base(viewParent, platform, "/Game/YesNo", Platform.PopupIncident.YESNO)
        {
        }

        protected override bool setup(int type)
        {
            misc.ViewHelper.setupButton(_inside + "/Yes", yes);
            misc.ViewHelper.setupButton(_inside + "/No", closeAndResetAndroidBack);

            Text desc = GameObject.Find(_inside + "/Desc").GetComponent<Text>();
            desc.text = logic.Text.yesnoPopup[type];

            _platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);
            return true;
        }

        /// <summary>
        /// Keeps the callback for Yes; if it is never set it stays null, and Yes then only closes.
        /// </summary>
        protected override bool setCallback(VoidFunc func)
        {
            _func = func;
            return true;
        }

        private void yes()
        {
            // The popup is closed and its back handler popped before the callback runs.
            closeAndResetAndroidBack();
            if (_func != null) _func();
        }

        private void closeAndResetAndroidBack()
        {
            closeWS();
            _platform.InputManager.popAndroidBackFunc();
        }
    }
}
