/*
 * Shows the version-up notice. Setup wires the Ok button and the Android back key to the same
 * close routine. It picks the forced or the optional wording from the check result.
 */
using logic;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace view
{
    /// <summary>
    /// Tells that a newer version is out; arg is the Version.CheckResult (NEED_UPDATE or
    /// FORCE_UPDATE). Ok closes it.
    /// </summary>
    public class VersionUpConfirmPopup : PopupDialog
    {
        public VersionUpConfirmPopup(ViewParent viewParent, Platform platform)
            : base(viewParent, platform, "/Game/VersionUpConfirm", Platform.PopupIncident.VERSIONUP_CONFIRM)
        {
        }

        protected override bool setup(int result)
        {
            misc.ViewHelper.setupButton(_inside + "/Ok", closeAndResetAndroidBack);

            Text desc = GameObject.Find(_inside + "/Desc").GetComponent<Text>();
            // Any result other than FORCE_UPDATE, NEED_UPDATE included, gets the optional wording.
            desc.text = (result == (int)logic.Version.CheckResult.FORCE_UPDATE)
                ? logic.Text.versionUpForced : logic.Text.versionUpJustNeeded;

            _platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);
            return true;
        }

        /// <summary>
        /// Pops the back handler that setup pushed, so the input manager's back-key stack stays
        /// balanced.
        /// </summary>
        private void closeAndResetAndroidBack()
        {
            closeWS();
            _platform.InputManager.popAndroidBackFunc();
        }
    }
}
