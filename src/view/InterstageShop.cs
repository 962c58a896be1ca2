/*
 * Shows the between-stage boost shop when the stage enters MIDSHOP and returns the stage to
 * running when the player leaves or buys. showInterstageShop fills three item buttons from the
 * logic's selected boosts; tapping one opens a buy dialog, and a successful buy sets a short timer
 * that viewUpdate turns into goToRun. _isActiveNow pairs each UIController use with one release,
 * and _alreadyBought limits each visit to one purchase. A coin top-up success retries the purchase
 * of the item whose dialog is open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace view
{
	public class InterstageShop
	{
		private logic.Stage _stage;
		private Animator _animator;
		private Animator _buyAnimator;
		/// <summary>
		/// 0 counts idle time after opening and becomes 2 after 3 seconds; 10 is set by a purchase
		/// and becomes 11 when viewUpdate calls goToRun.
		/// </summary>
		private int _state;
		private int _stateCount;
		private float _stateSec;
		private bool _isActiveNow;
		private bool _alreadyBought;
		/// <summary>
		/// Item number 1 to 3 whose buy dialog is open, or 0 when none is open.
		/// </summary>
		private int _currentShowingItem;

		public InterstageShop(logic.Stage stage)
		{
			_stage = stage;
			_animator = GameObject.Find("/Game/InterstageShop").GetComponent<Animator>();
			_buyAnimator = GameObject.Find("/Game/ShopBuy").GetComponent<Animator>();
			// Hooks the shop opening to the MIDSHOP transition and the retry to a successful coin
			// purchase.
			_stage.StateController.pushFuncTransit(typeof(logic.Stage.State), logic.Stage.State.MIDSHOP, showInterstageShop);
			_stage.PopupController.pushFuncIncident(typeof(logic.Platform.PopupIncident), logic.Platform.PopupIncident.BUYCOINS_SUCCESS, callbackBuyCoinsSuccess);
		}
		
		public void releaseGameObjects()
		{
			if (_isActiveNow) {
				UIController.Instance().release();
			}
			_isActiveNow = false;
			_animator.SetBool("show", false);
			_animator.SetTrigger("forceFinish");
			_buyAnimator.SetBool("show", false);
			_buyAnimator.SetTrigger("forceFinish");
		}

		public void viewUpdate(float dt)
		{
			if (_animator == null) {
				return;
			}
			if (_stage.StateController.CurrentState != logic.Stage.State.MIDSHOP) {
				return;
			}
			// Timers advance only while the shop animator sits in its Idle state during MIDSHOP.
			if (_animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
				if (_state == 0) {
					_stateSec += dt;
					if (_stateSec > 3) {
						_state = 2;
						_stateSec = 0;
					}
					return;
				}
				if (_state == 10) {
					_stateSec += dt;
					// After a purchase the shop closes on the first idle frame past 0.01 seconds.
					if (_stateSec > 0.01f) {
						_state = 11;
						_stateSec = 0;
						goToRun();
					}
					return;
				}
			}
		}

		private void go()
		{
			if (_stage.StateController.CurrentState != logic.Stage.State.MIDSHOP) {
				return;
			}
			goToRun();
		}

		private void goToRun()
		{
			// Releases the UI only if it was taken, then resumes recording, switches the stage to
			// RUN and restarts the hero and the recorded other heroes.
			if(_isActiveNow){
				UIController.Instance().release();
			}
			_isActiveNow = false;
			_animator.SetBool("show", false);
			_buyAnimator.SetBool("show", false);
			_stage.Hero.resumeRecordBeforeRun();
			_stage.StateController.transit(logic.Stage.State.RUN);
			_stage.Hero.run();
			_stage.OtherHeroManager.resumeRecordedPlay();
		}

		private void showInterstageShop()
		{
			// With fewer than boostCount selected items the shop is skipped and play resumes at
			// once.
			if (!setup()) {
				goToRun();
				return;
			}
			_state = 0;
			_stateSec = 0;
			_animator.ResetTrigger("forceFinish");
			_animator.SetBool("show", true);
			if(!_isActiveNow){
				UIController.Instance().use();
			}
			_isActiveNow = true;
		}

		private void showBuy(int i)
		{
			if (_alreadyBought) {
				return;
			}
			_currentShowingItem = i;
			Button closeBtn = GameObject.Find("/Game/ShopBuy/ShopBuy/Close").GetComponent<Button>();
			// Listeners are cleared before adding, so reopening the dialog does not stack
			// handlers.
			closeBtn.onClick.RemoveAllListeners();
			closeBtn.onClick.AddListener(closeBuy);
			Button cancelBtn = GameObject.Find("/Game/ShopBuy/ShopBuy/Cancel").GetComponent<Button>();
			cancelBtn.onClick.RemoveAllListeners();
			cancelBtn.onClick.AddListener(closeBuy);
			Button buyBtn = GameObject.Find("/Game/ShopBuy/ShopBuy/Buy").GetComponent<Button>();
			buyBtn.onClick.RemoveAllListeners();
			buyBtn.onClick.AddListener(delegate(){
				buy(i);
			});

			var items = _stage.Game.interstageShop.getSelected();
			// Items are numbered from 1 in the buttons and from 0 in the list.
			var item = items[i - 1];
			Text title = GameObject.Find("/Game/ShopBuy/ShopBuy/Title").GetComponent<Text>();
			Text desc = GameObject.Find("/Game/ShopBuy/ShopBuy/Desc").GetComponent<Text>();
			Image image = GameObject.Find("/Game/ShopBuy/ShopBuy/IconImage").GetComponent<Image>();
			Text price = GameObject.Find("/Game/ShopBuy/ShopBuy/Buy/Coins/Cnt").GetComponent<Text>();
			title.text = item.nameEng;
			desc.text = item.desc;
			image.sprite = SpritesPool.loadSprite("interfacedata/" + item.icon);
			price.text = item.price.ToString("N0");
			_buyAnimator.ResetTrigger("forceFinish");
			_buyAnimator.SetBool("show", true);
			SoundManager.Instance().play(SoundManager.Instance().soundClickBoost);
		}

		private void buy(int i)
		{
			if (_alreadyBought) {
				return;
			}
			// A failed logic buy leaves the dialog open and the flag unset, so the player can
			// retry.
			if (!_stage.Game.interstageShop.buy(i - 1)) {
				return;
			}
			_alreadyBought = true;
			SoundManager.Instance().play(SoundManager.Instance().soundBuyBoost);
			_state = 10;
			_stateSec = 0;
		}

		private void closeBuy()
		{
			if (_alreadyBought) {
				return;
			}
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			_currentShowingItem = 0;
			_buyAnimator.SetBool("show", false);
		}

		void callbackBuyCoinsSuccess(int coins, logic.VoidFunc f, string addstr)
		{
			if (_currentShowingItem == 0) {
				return;
			}
			// Retries the open item's purchase after coins were bought; with no dialog open the
			// event is ignored.
			buy(_currentShowingItem);
		}

		private bool setup()
		{
			var items = _stage.Game.interstageShop.getSelected();
			if (items.Count < logic.InterstageShop.boostCount) {
				return false;
			}
			_alreadyBought = false;
			_currentShowingItem = 0;
			Button goBtn = GameObject.Find("/Game/InterstageShop/InterstageShop/Go").GetComponent<Button>();
			goBtn.onClick.RemoveAllListeners();
			goBtn.onClick.AddListener(go);
			setupItemBtn(1);
			setupItemBtn(2);
			setupItemBtn(3);
			// The panel's own button is left with no listeners.
			Button interstageBtn = GameObject.Find ("/Game/InterstageShop/InterstageShop").GetComponent<Button>();
			interstageBtn.onClick.RemoveAllListeners();
			return true;
		}

		private void setupItemBtn(int i)//1-3
		{
			string path = "/Game/InterstageShop/InterstageShop/Item" + i.ToString();
			Button btn = GameObject.Find(path).GetComponent<Button>();
			Text name = GameObject.Find(path + "/Name").GetComponent<Text>();
			Text coin = GameObject.Find(path + "/Coin").GetComponent<Text>();

			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(delegate(){
				showBuy(i);
			});
			btn.interactable = true;

			var items = _stage.Game.interstageShop.getSelected();
			var item = items[i - 1];
			btn.image.sprite = SpritesPool.loadSprite("interfacedata/" + item.image);
			name.text = item.name;
			coin.text = item.price.ToString("N0");
		}
	}
}
