/*
 * Builds the options popup: a close button, a Google sign-in toggle and the left-hand, sound and
 * music toggles. Each toggle is a pair of On/Off buttons, and only the one matching the stored
 * PlayerData value is active. Every toggle handler stores the new value, applies it to the running
 * game, reports an analytics event, plays a click and reruns its setup method so the visible
 * button flips. While open, the popup pauses both the platform and the view and binds the Android
 * back key to its close routine.
 */
using UnityEngine;
using UnityEngine.UI;
using logic;

namespace view
{
    public class OptionPopup : PopupDialog
    {
        public OptionPopup(ViewParent viewParent, Platform platform)
            : base(viewParent, platform, "/Game/Option", Platform.PopupIncident.OPTION)
        {
            // Makes the base class pause and resume the view parent as well as the platform.
            _needViewPause = true;
        }

        protected override bool setup(int arg)
        {
            // A request with argument 0 while the popup is already open returns false, and the
            // base show() then closes it, so a repeat request hides the popup.
            if (arg == 0 && _isActiveNow)
                return false;
            
            misc.ViewHelper.setupButton(_inside + "/Close", closeAndResetAndroidBack);
            misc.ViewHelper.setupButton(_inside + "/Secret", secret);
            setupGoogle();
            setupLeftHand();
            setupSound();
            setupMusic();
            // Pushed on each successful setup; closeAndResetAndroidBack pops one entry, keeping
            // the back-key stack matched to this popup.
            _platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);
            return true;
        }

        private void closeAndResetAndroidBack()
        {
            closeWS();
            _platform.InputManager.popAndroidBackFunc();
        }
        
        private void secret()
        {
            Settings.unlockAll = true;
            Settings.changeHero = true;
            Settings.infiniteRefillHearts = true;
            Image img = GameObject.Find(_inside + "/Secret").GetComponent<Image>();
            img.color = Color.red;
        }
        
        private void setupGoogle()
        {
            GameObject obj;
            // The signed-in state picks which of the two buttons is visible; the On button logs
            // out.
            bool on = PlatformManager.isAuthenticated();
            obj = misc.ViewHelper.setupButton(_inside + "/Google/On", logout);
            obj.SetActive(on);
            obj = misc.ViewHelper.setupButton(_inside + "/Google/Off", null);
            obj.SetActive(!on);
        }
        
        private void setupLeftHand()
        {
            GameObject obj;
            // Any nonzero stored value counts as left-handed, whereas sound and music count as on
            // only when the value is exactly 1.
            bool on = (PlayerData.getOptionLeftHand() != 0);
            // The handlers are crossed: the visible On button switches to right-hand and the Off
            // button switches to left-hand, so pressing the shown button moves to the other state.
            obj = misc.ViewHelper.setupButton(_inside + "/Left/On", leftOff);
            obj.SetActive(on);
            obj = misc.ViewHelper.setupButton(_inside + "/Left/Off", leftOn);
            obj.SetActive(!on);
            UnityEngine.UI.Text text = GameObject.Find(_inside + "/Left/Text").GetComponent<UnityEngine.UI.Text>();
            text.text = on ? logic.Text.leftHandMode : logic.Text.rightHandMode;
            // The inner panel width follows the mode, 320 in left-hand mode and 348 otherwise, and
            // its height is kept.
            RectTransform rt = GameObject.Find(_inside).GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(on ? 320 : 348, rt.sizeDelta.y);
        }
        
        private void setupSound()
        {
            GameObject obj;
            bool on = (PlayerData.getOptionSound() == 1);
            obj = misc.ViewHelper.setupButton(_inside + "/Sound/On", soundOff);
            obj.SetActive(on);
            obj = misc.ViewHelper.setupButton(_inside + "/Sound/Off", soundOn);
            obj.SetActive(!on);
        }
        
        private void setupMusic()
        {
            GameObject obj;
            bool on = (PlayerData.getOptionMusic() == 1);
            obj = misc.ViewHelper.setupButton(_inside + "/Music/On", musicOff);
            obj.SetActive(on);
            obj = misc.ViewHelper.setupButton(_inside + "/Music/Off", musicOn);
            obj.SetActive(!on);
        }
        
        private void playClickSound()
        {
            SoundManager.Instance().play(SoundManager.Instance().soundClick);
        }
        
        private void logout()
        {
            playClickSound();
            PlatformManager.logout();
            // Redraws the sign-in buttons from the authentication state after logout.
            setupGoogle();
            SelectStagePopup.NeedGPGLoginCheck = true;
        }
        
        private void leftOnOff(bool isLeftHand)
        {
            // Moves the up/down buttons first, then stores 1 or 0 so setupLeftHand reads the new
            // value and resizes the panel.
            UI.setUpDownBtnPosition(isLeftHand);
            PlayerData.setOptionLeftHand(isLeftHand ? 1 : 0);
            AnalyticsManager.newDesignEventOptionIsLeft(isLeftHand);
            playClickSound();
            setupLeftHand();
        }
        
        private void leftOn()
        {
            leftOnOff(true);
        }
        
        private void leftOff()
        {
            leftOnOff(false);
        }
        
        private void soundOnOff(bool sound)
        {
            PlayerData.setOptionSound(sound ? 1 : 0);
            // The sound manager is muted exactly when the stored flag is 0.
            SoundManager.Instance().setMute(!sound);
            AnalyticsManager.newDesignEventOptionSound(sound);
            playClickSound();
            setupSound();
            
        }
        
        private void soundOn()
        {
            soundOnOff(true);
        }
        
        private void soundOff()
        {
            soundOnOff(false);
        }
        
        private void musicOnOff(bool music)
        {
            PlayerData.setOptionMusic(music ? 1 : 0);
            // Looks up the scene object named BGM on every toggle; it must exist with a BGMScript
            // component.
            BGMScript bgm = GameObject.Find("BGM").GetComponent<BGMScript>();
            bgm.setMute(!music);
            AnalyticsManager.newDesignEventOptionMusic(music);
            playClickSound();
            setupMusic();
        }
        
        private void musicOn()
        {
            musicOnOff(true);
        }
        
        private void musicOff()
        {
            musicOnOff(false);
        }
    }
}
