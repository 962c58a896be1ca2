/*
 * Shows a notice with two buttons. Close dismisses it, and Go dismisses it and then moves the game
 * to the hero shop, opened at slot page 1. Both paths go through closeAndResetAndroidBack, so the
 * back-key entry pushed in setup is popped once.
 */
using UnityEngine;
using logic;

namespace view
{
    public class NewFeatureNoticePopup : PopupDialog
    {
        public NewFeatureNoticePopup(ViewParent viewParent, Platform platform)
            : base(viewParent, platform, "/Game/NewFeatureNotice", Platform.PopupIncident.NEWFEATURENOTICE)
        {}
        
        protected override bool setup(int type)
        {
            misc.ViewHelper.setupButton(_inside + "/Close", closeAndResetAndroidBack);
            misc.ViewHelper.setupButton(_inside + "/Go", go);
            // The Android back key is bound to the same close routine as the Close button while
            // the notice is open.
            _platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);
            return true;
        }

        private void closeAndResetAndroidBack()
        {
            closeWS();
            _platform.InputManager.popAndroidBackFunc();
        }
        
        private void goCafe()
        {
            SoundManager.Instance().play(SoundManager.Instance().soundClick);
            PlatformManager.showCafe();
        }
        private void go()
        {
            // Closing first pops the back-key entry before the state transition.
            closeAndResetAndroidBack();
            HeroShopPopup.InitialSlotPage = 1;
            _platform.StateController.transit(SelectStage.State.GOTOHEROSHOP);
        }
    }
}
