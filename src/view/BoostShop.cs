/*
 * Runs the in-game boost shop panel for a Stage. It shows the panel while the stage is in MIDSHOP
 * or MIDREADY and hides it during RUN. It builds the DOUBLECOINS and SHIELD buttons, each showing
 * either the owned count or the coin price. Tapping a button reserves or cancels that boost
 * through the game's boost shop and moves the check mark to match. The constructor finds the scene
 * objects first and runs setup only when the platform is a Stage. _isOn mirrors the animator's
 * "on" bool, so SetBool is called only when visibility actually changes.
 */
using System;
using logic;
using misc;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using Common = logic.Common;

namespace view
{
    public class BoostShop
    {
        private Transform _transform;
        private Animator _animator;
        /// <summary>
        /// Cached copy of the animator's "on" bool, read back in resetObjects so the two start out
        /// in agreement.
        /// </summary>
        private bool _isOn;
        private Stage _stage;

        public BoostShop(Platform platform)
        {
            // The `as` cast gives null for a platform that is not a Stage, and the shop then stays
            // hidden and never builds its buttons.
            _stage = platform as Stage;

            // Must run before turnOff, which writes to _animator.
            resetObjects();

            if(_stage == null)
            {
                turnOff();
                return;
            }

            setup();
        }

        /// <summary>
        /// Looks up the scene objects again and reads the animator state; when there is no stage it
        /// also fires "forceOff" so the panel is hidden at once.
        /// </summary>
        public void releaseGameObjects()
        {
            resetObjects();

            if(_stage == null)
            {
                turnOff();
                _animator.SetTrigger("forceOff");
            }
        }

        /// <summary>
        /// Any state other than RUN, MIDSHOP or MIDREADY leaves the current visibility as it is.
        /// </summary>
        public void viewUpdate(float dt)
        {
            if(_stage != null)
            {
                if(_stage.StateController.CurrentState == Stage.State.RUN)
                {
                    turnOff();
                }
                else if(_stage.StateController.CurrentState == Stage.State.MIDSHOP ||
                        _stage.StateController.CurrentState == Stage.State.MIDREADY)
                {
                    turnOn();
                }
            }
        }

        private void resetObjects()
        {
            _transform = GameObject.Find("/Game/BoostShop").transform;
            _animator = _transform.GetComponent<Animator>();
            _isOn = _animator.GetBool("on");
        }

        /// <summary>
        /// A tap on the boost that is already reserved cancels it and clears every check mark; a
        /// tap on any other boost tries to reserve it.
        /// </summary>
        private void tryBuy(Boosts.Type type)
        {
            if(_stage.Game.boostShop.getReserved() == type)
            {
                _stage.Game.boostShop.cancel();
                resetAll();
                SoundManager.Instance().play(SoundManager.Instance().soundDeselectBoost);
                return;
            }

            // When reserve returns false the view is left unchanged; the lambda passed along can
            // run this same tap again later for the same type.
            if(!_stage.Game.boostShop.reserve(type, () => { tryBuy(type); }))
            {
                return;
            }

            // Clearing both checks before setting one keeps at most one check mark visible.
            resetAll();
            reserve(type);
            SoundManager.Instance().play(SoundManager.Instance().soundSelectBoost);
        }

        private void turnOff()
        {
            if(_isOn)
            {
                _isOn = false;
                _animator.SetBool("on", _isOn);
            }
        }

        private void turnOn()
        {
            if(!_isOn)
            {
                _isOn = true;
                _animator.SetBool("on", _isOn);
            }
        }

        private void build(Boosts.Type type)
        {
            string typeName = Boosts.Names[(int) type];
            Transform boost = _transform.Find("Inside/" + typeName);

            GameObject countBack = boost.Find("CountBack").gameObject;
            GameObject coins = boost.Find("Coins").gameObject;

            int amount = _stage.getBoostAmount(typeName);

            if(amount > 0)
            {
                countBack.SetActive(true);
                coins.SetActive(false);

                GameObject smallObj = countBack.transform.Find("CountSmall").gameObject;
                GameObject bigObj = countBack.transform.Find("CountBig").gameObject;

                // Clamping limits the counter to two digits, so an amount of 150 shows as 99.
                amount = Mathf.Clamp(amount, 1, 99);

                // An amount of 7 goes to CountBig, while 12 goes to the smaller CountSmall text so
                // that both digits fit.
                bool isTwoDigit = amount > 9;
                GameObject showObj = isTwoDigit ? smallObj : bigObj;

                smallObj.SetActive(isTwoDigit);
                bigObj.SetActive(!isTwoDigit);

                showObj.GetComponent<Text>().text = amount.ToString();
            }
            else
            {
                countBack.SetActive(false);
                coins.SetActive(true);
                // "N0" formats the price with no decimals and with the current culture's group
                // separator, for example 1500 as "1,500".
                coins.transform.Find("Count").GetComponent<Text>().text = Common.boostPrices[(int) type].ToString("N0");
            }

            ViewHelper.setupButton(boost.gameObject, () => { tryBuy(type); });
        }


        /// <summary>
        /// The boost's "Check" child is shown or hidden depending on `on`.
        /// </summary>
        private void reserve(Boosts.Type type, bool on = true)
        {
            Transform boost = _transform.Find("Inside/" + Boosts.Names[(int) type]);
            GameObject check = boost.Find("Check").gameObject;
            check.SetActive(on);
        }

        private void resetAll()
        {
            reserve(Boosts.Type.DOUBLECOINS, false);
            reserve(Boosts.Type.SHIELD, false);
        }

        /// <summary>
        /// Check marks are cleared first, then each button's label and tap handler are built.
        /// </summary>
        private void setup()
        {
            resetAll();
            build(Boosts.Type.DOUBLECOINS);
            build(Boosts.Type.SHIELD);
        }
    }
}
