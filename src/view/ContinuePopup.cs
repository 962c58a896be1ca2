/*
 * Runs the continue-or-give-up popup shown during a stage. setup asks the game whether a continue
 * is possible; if not, it respawns the hero and declines to open. Otherwise it fills the title,
 * the cost and the diamond or free badge, starts a five-step countdown and moves the stage into
 * the CONTINUE state. viewUpdate then ticks the countdown once per second and starts a delayed
 * hero animation. Continuing, paid with diamonds unless the cost is zero, returns the stage to
 * RUN, adds a life and respawns; countdown expiry or giving up respawns without continuing, and
 * both paths close the popup and pop the back handler that setup pushed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace view
{
    public class ContinuePopup : PopupDialog
    {
        /// <summary>
        /// These UI references are static, so they are looked up on the first setup and then reused
        /// by every later instance.
        /// </summary>
        static Text Count       = null;
        static Text Cost        = null;
        static Text Title       = null;
        static GameObject Diamond  = null;
        static GameObject Free     = null;

        const int ContinueCount = 5;

        private Animator _animator;
        private int _count;
        private float _refreshSec;

        /// <summary>
        /// Steps 0 to 3: setup sets 1, the next frame moves it to 2, and the frame after that plays
        /// the cry animation and parks it at 3.
        /// </summary>
        private int _refreshCounterForResult;
        private bool _stopCounting;

        private logic.Stage _stage;
        private int _diaCost;

        public ContinuePopup(ViewParent viewParent, logic.Platform platform)
            : base(viewParent, platform, "/Game/Continue", logic.Platform.PopupIncident.CONTINUE)
        {
            _needViewPause = true;
            _animator = null;
            _refreshCounterForResult = 0;
            _stopCounting = false;
            _stage = platform as logic.Stage;
            _diaCost = 0;
        }

        public override void viewUpdate(float dt)
        {
            if (!_isActiveNow)
                return;

            if (_animator == null)
                return;

            refresh(dt);
            refreshHero(dt);
        }

        void refresh(float dt)
        {
            if (_stopCounting)
                return;

            // A tick fires once a full second has accumulated; because setup primes this to 1, the
            // first tick fires on the first update.
            this._refreshSec += dt;
            if (this._refreshSec < 1)
                return;

            this._refreshSec = 0;
            // With a count of 5 the ticks show 5, 4, 3, 2, 1, and the sixth tick finds 0 and ends
            // the game.
            if (_count == 0)
            {
                gameOver();
                return;
            }

            // The first tick shows 5 without the count sound.
            if(_count != ContinueCount)
                SoundManager.Instance().play(SoundManager.Instance().soundUIContinueCount);

            _animator.SetTrigger("show");
            Count.text = _count.ToString();
            _count--;
        }

        void refreshHero(float dt)
        {
            if (_refreshCounterForResult == 1)
                _refreshCounterForResult++;
            else if(_refreshCounterForResult == 2)
            {
                setupHeroAnimation("Continue", "cry");
                _refreshCounterForResult++;
            }
        }

        void setupHeroAnimation(string btnName, string act)
        {
            Animator ani = GameObject.Find(_inside + "/" + btnName + "/Hero").GetComponent<Animator>();

            logic.BaseHero.HeroType hero = (logic.BaseHero.HeroType)logic.PlayerData.getHero();
            string heroName = misc.Helper.GetHeroName(hero);
            ani.runtimeAnimatorController = AnimatorsHolder.GetRuntimeAnimatorControllers()["ContestResult" + heroName];
            ani.SetTrigger(act);
        }

        protected override bool setup(int arg)
        {
            // An argument of 0 while the popup is already active declines to open it again.
            if(arg == 0 && _isActiveNow)
                return false;

            _diaCost = 0;
            int level = 0;
            int respawnSec = 0;
            // This also fills _diaCost, and a cost of 0 means the continue is free.
            if (!_stage.Game.isPossibleToContinue(out respawnSec, out level, out _diaCost))
            {
                _stage.Hero.actRespawn();
                return false;
            }

            // The back button runs fast, and closeAndResetAndroidBack pops this handler again.
            _platform.InputManager.pushAndroidBackFunc(fast);

            _animator = GameObject.Find(_inside).GetComponent<Animator>();

            misc.ViewHelper.setupButton(_inside + "/Continue", continueGame);
            misc.ViewHelper.setupButton(_inside + "/BackBtn", giveUp);
            misc.ViewHelper.setupButton(_inside + "/Back", fast);
            if (Diamond == null)
                Diamond = GameObject.Find(_inside + "/Continue/Diamond");
            if (Free == null)
                Free = GameObject.Find(_inside + "/Continue/Free");
            if (Count == null)
                Count = GameObject.Find(_inside + "/Count").GetComponent<Text>();
            if (Cost == null)
                Cost = GameObject.Find(_inside + "/Continue/Diamond/Cnt").GetComponent<Text>();
            if (Title == null)
                Title = GameObject.Find(_inside + "/Continue/Title").GetComponent<Text>();

            Cost.text = _diaCost.ToString();
            Title.text = string.Format(logic.Text.continueTitle, level + 1, respawnSec);
            Diamond.SetActive(_diaCost > 0);
            Free.SetActive(_diaCost == 0);

            _count = ContinueCount;
            _refreshSec = 1;
            _refreshCounterForResult = 1;
            _stopCounting = false;

            if (_stage != null)
                _stage.StateController.transit(logic.Stage.State.CONTINUE);

            return true;
        }

        void closeAndResetAndroidBack()
        {
            close();
            _platform.InputManager.popAndroidBackFunc();
        }

        void continueGame()
        {
            if (!isIdle())
                return;

            playClickSound();

            if (_stage == null)
                return;

            // Counting stops before the purchase, and stays stopped if buyContinue returns false,
            // until fast restarts it.
            _stopCounting = true;
            if (_diaCost == 0 || _stage.Shop.buyContinue(_diaCost))
            {
                SoundManager.Instance ().play (SoundManager.Instance ().soundUIReady);
                _stage.StateController.transit(logic.Stage.State.RUN);
                _stage.Game.continueGame();
                _stage.Game.addLife(1);
                _stage.Hero.actRespawn();

                closeAndResetAndroidBack();
            }
        }

        void gameOver()
        {
            if (_stage == null)
                return;

            _stage.Hero.actRespawn();
            SoundManager.Instance().play(SoundManager.Instance().soundUIContinueOver);

            closeAndResetAndroidBack();
        }

        void giveUp()
        {
            playClickSound();
            gameOver();
        }

        /// <summary>
        /// Restarts the countdown and forces an immediate tick, so each press of back skips the
        /// rest of the current second.
        /// </summary>
        void fast()
        {
            _stopCounting = false;
            _refreshSec = 1;
        }

        void playClickSound()
        {
            SoundManager.Instance().play(SoundManager.Instance().soundClick);
        }
    }
}
