/*
 * Drives a game-over step through the stage's state controller and an Animator found at
 * /Game/GameOver. The constructor registers showGameOver for the GAMEOVER state, and that method
 * transits straight to RESTART. viewUpdate runs only while the state is GAMEOVER. Once the
 * animator sits in Idle with _state at 0, it counts two seconds and then calls exit, which moves
 * the stage to END. releaseGameObjects resets the animator's show flag and fires its forceFinish
 * and exit triggers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using logic;

namespace view
{
    public class GameOver_Depricated
    {
        private Stage _stage;
        private Animator _animator;


        /// <summary>
        /// Set to 2 once exit has been triggered, so the Idle timer in viewUpdate runs only once.
        /// </summary>
        private int _state = 0;
        private int _stateCount = 0;
        private float _stateSec = 0;

        private bool _isActiveNow = false;

        public GameOver_Depricated(Stage stage)
        {
            _stage = stage;
            _animator = GameObject.Find("/Game/GameOver").GetComponent<Animator>();
           // This registers showGameOver with the state controller for Stage.State.GAMEOVER.
           _stage.StateController.pushFuncTransit(typeof(Stage.State), Stage.State.GAMEOVER, showGameOver);
        }

        public void releaseGameObjects()
        {
            // The UIController is released only when this object marked itself active.
            if (this._isActiveNow == true)
            {
                UIController.Instance().release();
            }

            this._isActiveNow = false;

            _animator.SetBool("show", false);
            _animator.SetTrigger("forceFinish");
            _animator.SetTrigger("exit");
        }

        private void showGameOver()
        {
            _stage.StateController.transit(Stage.State.RESTART);
        }

        public void viewUpdate(float dt)
        {
            if (_animator == null)
            {
                return;
            }

            // Nothing advances unless the stage is still in GAMEOVER.
            if (_stage.StateController.CurrentState != Stage.State.GAMEOVER)
            {
                return;
            }

            // The two-second wait counts only while the Idle animation plays and _state is 0. At
            // 60 fps it takes about 121 frames.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") && _state == 0)
            {
                _stateSec += dt;
                if (_stateSec > 2)
                {
                    _state = 2;
                    _stateSec = 0;
                    exit();
                }

                return;
            }


        }

        private void restart()
        {
            if (_stage.StateController.CurrentState != Stage.State.GAMEOVER)
            {
                return;
            }

            if (_isActiveNow == true)
            {
                UIController.Instance().release();
            }

            _isActiveNow = false;
            _animator.SetTrigger("exit");
            SoundManager.Instance().play(SoundManager.Instance().soundClick);
            _stage.StateController.transit(Stage.State.RESTART);
        }

        private void exit()
        {
            // This guard makes exit do nothing once the stage has left GAMEOVER.
            if (_stage.StateController.CurrentState != Stage.State.GAMEOVER)
            {
                return;
            }

            if (_isActiveNow == true)
            {
                UIController.Instance().release();
            }

            _isActiveNow = false;
            _animator.SetTrigger("exit");

            // Leaving through exit moves the stage to END, whereas restart moves it to RESTART.
            _stage.StateController.transit(Stage.State.END);
        }
    }
}
