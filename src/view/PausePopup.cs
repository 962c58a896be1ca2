/*
 * Pause menu for play, with Resume, Restart and Exit buttons plus the same left-hand, sound and
 * music toggles as the options popup. Each toggle is an On/Off button pair, and only the one
 * matching the stored PlayerData value is active. Toggle handlers save the value, apply it, log an
 * analytics event, play a click and redraw their pair. Opening pauses both the platform and the
 * view. Unlike the options popup, it binds no Android back handler and does not resize its panel.
 */
using UnityEngine;
using UnityEngine.UI;
using logic;

namespace view
{
    public class PausePopup : PopupDialog
    {
        public PausePopup(ViewParent viewParent, Platform platform)
            : base(viewParent, platform, "/Game/Pause", Platform.PopupIncident.PAUSE)
        {
            // Makes the base class pause the view parent as well as the platform while this popup
            // is open.
            _needViewPause = true;
        }

        protected override bool setup(int arg)
        {
            // A repeat request with argument 0 while already showing returns false, which makes
            // the base show() close the popup.
            if (arg == 0 && _isActiveNow)
                return false;
            
            misc.ViewHelper.setupButton(_inside + "/Resume", resume);
            misc.ViewHelper.setupButton(_inside + "/Restart", restart);
            misc.ViewHelper.setupButton(_inside + "/Exit", exit);
            setupLeftHand();
            setupSound();
            setupMusic();
            return true;
        }

        private void setupLeftHand()
        {
            GameObject obj;
            bool on = (PlayerData.getOptionLeftHand() != 0);
            // The handlers are crossed: the visible On button switches to right-hand and the Off
            // button switches to left-hand.
            obj = misc.ViewHelper.setupButton(_inside + "/Left/On", leftOff);
            obj.SetActive(on);
            obj = misc.ViewHelper.setupButton(_inside + "/Left/Off", leftOn);
            obj.SetActive(!on);
            UnityEngine.UI.Text text = GameObject.Find(_inside + "/Left/Text").GetComponent<UnityEngine.UI.Text>();
            text.text = on ? logic.Text.leftHandMode : logic.Text.rightHandMode;
        }
        
        private void setupSound()
        {
            GameObject obj;
            // Sound counts as on only for a stored value of exactly 1.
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

        private void resume()
        {
            // Resume closes only once the animator sits in its Idle state, so presses during the
            // opening animation do nothing.
            if (isIdle())
                close();
        }
        
        private void restart()
        {
            playClickSound();
            // Restart and exit are handed to ManagerScript; this popup does not close itself here.
            ManagerScript.This.restartGame();
        }
        
        private void exit()
        {
            playClickSound();
            ManagerScript.This.exitGame();
        }
        
        private void leftOnOff(bool isLeftHand)
        {
            // Repositions the up/down controls first, then stores 1 or 0 so the following
            // setupLeftHand reads the new value.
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
            // Looks up the BGM scene object on every toggle; it must exist with a BGMScript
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
