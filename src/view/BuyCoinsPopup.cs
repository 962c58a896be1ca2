/*
 * Offers to buy the coins the player is short of with diamonds. setup receives the coin deficit,
 * rounds it up to whole diamonds and shows both amounts, then plays the error sound, wires the
 * Close, Cancel and Buy buttons and pushes an Android back handler. The function given to
 * setCallback runs only after a successful purchase, once the popup has closed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace view
{
	public class BuyCoinsPopup : PopupDialog
	{
		private int _diamondsNeed;
		private bool _alreadyBought;
		private logic.VoidFunc _funcAfterBuy;

        public BuyCoinsPopup(ViewParent viewParent, logic.Platform platform) : base(viewParent, platform, @"/Game/BuyCoins", logic.Platform.PopupIncident.BUYCOINS) {}

        protected override bool setup(int deficit)
		{
			_alreadyBought = false;
			_funcAfterBuy = null;
			
			// 닫기(취소)버튼 처리
			Button btn = GameObject.Find(_inside + "/Close").GetComponent<Button>();
			// Removing the old listeners keeps handlers from piling up when the popup is reused.
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(closeAndResetAndroidBack);
			btn = GameObject.Find(_inside + "/Cancel").GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(closeAndResetAndroidBack);

			// 구매 버튼 처리
			btn = GameObject.Find(_inside + "/Buy").GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(buy);
			
			// 비용 산출
			_diamondsNeed = (int)System.Math.Ceiling((float)deficit / (int)logic.Common.CoinsFromOneDia);
			// Because of the rounding, the coins shown are at least the deficit, here 300.
			int coinsNeed = _diamondsNeed * (int)logic.Common.CoinsFromOneDia;

			// 텍스트 반영
			Text descText = GameObject.Find(_inside + "/Desc").GetComponent<Text>();
			Text coinsCnt = GameObject.Find(_inside + "/Coins/Cnt").GetComponent<Text>();
			Text diaCnt = GameObject.Find(_inside + "/Diamonds/Cnt").GetComponent<Text>();
			Text btnDiaCnt = GameObject.Find(_inside + "/Buy/Diamonds/Cnt").GetComponent<Text>();
			descText.text = string.Format(logic.Text.buyCoinsDesc, deficit.ToString("N0"));
			coinsCnt.text = coinsNeed.ToString("N0");
			diaCnt.text = btnDiaCnt.text = _diamondsNeed.ToString("N0");
			
            SoundManager.Instance().play(SoundManager.Instance().soundError);            
			_platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);
            return true;
        }
		
        protected override bool setCallback(logic.VoidFunc func)
        {
			_funcAfterBuy = func;			
            return true;
        }
		
		private void closeAndResetAndroidBack()
		{
            closeWS();
            _platform.InputManager.popAndroidBackFunc();
		}
		
		private void buy()
		{
			// This stops a second purchase from repeated clicks on Buy.
			if (_alreadyBought)
			{
				return;
			}
				
			// A failed purchase leaves the popup open and the callback unrun.
			if (!_platform.Shop.buyCoins(_diamondsNeed))
			{
				return;
			}
			
            SoundManager.Instance().play(SoundManager.Instance().soundBuyDiamond);
			_alreadyBought = true;
			// The popup is closed before the callback runs.
			closeAndResetAndroidBack();
				
			if (_funcAfterBuy != null)
			{
				_funcAfterBuy();
			}
		}
	}
}
