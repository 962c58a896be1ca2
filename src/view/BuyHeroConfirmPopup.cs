/*
 * Shows a confirmation popup for one hero. setText receives a "name,mode" string, looks the hero
 * up in the HeroShop data, and sets up either a start-hero OK button, when the coin price is not
 * positive, or a coin or diamond buy button. After setText, viewUpdate waits until its second call
 * and then plays the hero's buy animation. Closing clears the hero name, which stops that update
 * work.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using logic;
using misc;
using view;
using Text = UnityEngine.UI.Text;

namespace view
{
	public class BuyHeroConfirmPopup : PopupDialog
	{
		private HeroShop _heroShop;
		private string _heroName;
		private bool _byCoins;
		private int _skippedFrame;
		
		public BuyHeroConfirmPopup(ViewParent viewParent, Platform platform)
			: base(viewParent, platform, "/Game/BuyHeroConfirm", Platform.PopupIncident.BUYHERO_CONFIRM)
		{
			// The cast yields null when the platform is not a HeroShop, and setText, buy and
			// selectStartHero all use this field.
			_heroShop = platform as HeroShop;
			_heroName = null;
		}

		protected override bool setup(int type)
		{
			ViewHelper.setupButton(_inside + "/Close", closeAndResetAndroidBack);
			
			_platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);
			
			return true;
		}
		
		public override void viewUpdate(float dt)
		{
			// The name is null until setText parses one and again after closing, so no animation
			// work runs then.
			if (_heroName == null)
			{
				return;
			}
			
			_skippedFrame ++;
			
			// setText resets the counter, so the controller swap and "buy" animation happen once
			// on the second update; later frames count past 2 and do nothing.
			if (_skippedFrame == 2)
			{
				Animator heroAnim = GameObject.Find(_inside + "/RectMask/Hero").GetComponent<Animator>();
				heroAnim.runtimeAnimatorController =  AnimatorsHolder.GetRuntimeAnimatorControllers()["HeroShop" + _heroName];
				heroAnim.Play("buy");
			}
		}

		protected override void setText(string str)
		{
			// For example, "Name,byCoins" selects coins; any other second field selects diamonds,
			// and input with fewer than two fields is ignored.
			string[] words = str.Split(',');
			if (words.Length < 2)
			{
				return;
			}
			
			_heroName = words[0];
			_byCoins = (words[1] == "byCoins");
			
			BaseHero.HeroType heroType = Helper.GetHeroType(_heroName);
			
			HeroShop.HeroDatum item = null;
			// An unknown name returns after _heroName and _byCoins are already set, before the
			// buttons or the frame counter are touched.
			if (!_heroShop.getHeroData().TryGetValue(_heroName, out item))
			{
				return;
			}
			
			Text desc = GameObject.Find(_inside + "/Desc").GetComponent<Text>();
			GameObject okBtn = GameObject.Find(_inside + "/Buy/Ok").gameObject;
			GameObject buyCoinBtn = GameObject.Find(_inside + "/Buy/BuyByCoins").gameObject;
			GameObject buyDiaBtn = GameObject.Find(_inside + "/Buy/BuyByDias").gameObject;
			
			// A coin price of zero or less is treated as a start hero, and priceDias is not
			// consulted.
			if (item.priceCoins <= 0)
			{
				desc.text = string.Format(logic.Text.selectStartHeroConfirmDesc, logic.Text.heroNames[(int)heroType], logic.Text.heroNamesAnd[(int)heroType]);
				okBtn.SetActive(true);
				buyCoinBtn.SetActive(false);
				buyDiaBtn.SetActive(false);

				ViewHelper.setupButton(okBtn, selectStartHero);
			}
			else
			{
				desc.text = string.Format(logic.Text.buyHeroConfirmDesc, logic.Text.heroNames[(int)heroType], logic.Text.heroNamesAnd[(int)heroType]);
				okBtn.SetActive(false);
				buyCoinBtn.SetActive(_byCoins);
				buyDiaBtn.SetActive(!_byCoins);
				
				if (_byCoins)
				{
					Text coinsPrice = GameObject.Find(_inside + "/Buy/BuyByCoins/Price/Count").GetComponent<Text>();
					coinsPrice.text = item.priceCoins.ToString("N0");

					ViewHelper.setupButton(buyCoinBtn, buy);
				}
				else
				{
					Text diasPrice = GameObject.Find(_inside + "/Buy/BuyByDias/Price/Count").GetComponent<Text>();
					diasPrice.text = item.priceDias.ToString("N0");

					ViewHelper.setupButton(buyDiaBtn, buy);
				}
			}
			_skippedFrame = 0;
		}

		private void closeAndResetAndroidBack()
		{
			_heroName = null;

			closeWS();

			_platform.InputManager.popAndroidBackFunc();
		}

		private void buy()
		{
			if (_byCoins)
			{
				SoundManager.Instance().play(SoundManager.Instance().soundBuyCoins);
			}
			else
			{
				SoundManager.Instance().play(SoundManager.Instance().soundBuyDiamond);
			}
			_heroShop.buy(_heroName, _byCoins, null);
			// Purchase closes the popup, while selectStartHero leaves it open.
			closeAndResetAndroidBack();
		}

		private void selectStartHero()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClickFreeDiamond);
			
			_heroShop.selectStartHero(_heroName);
		}

	}
	
}
