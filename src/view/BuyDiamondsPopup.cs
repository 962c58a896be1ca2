/*
 * Runs the diamond shop popup, which has a free-diamond item with a countdown, rows of diamond
 * packs, an offer-wall button and a coupon field. setup caches the free and offer widgets in
 * static fields, then wires every row and sizes the scroll content. Each frame, viewUpdate drives
 * three timers: a one-second countdown for the free item, a 0.2-second offer-wall readiness poll,
 * and a two-second offer-wall reward check. Closing runs the reward check once more and pops the
 * Android back handler that setup pushed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using logic;
using view;
using misc;
using TapjoyUnity;
using Text = UnityEngine.UI.Text;

namespace view
{
	public class BuyDiamondsPopup : PopupDialog
	{
		private enum Category
		{
			ByCash,
			ByCoins,
		}

		/// <summary>
		/// Chooses whether rows read ProductsList.diamonds or diamondsByCoins and which buy button
		/// they show; setup sets it to ByCash.
		/// </summary>
		private Category _category;

		/// <summary>
		/// Scroll content width with the coupon row shown; the smaller value is used when setup
		/// hides the coupon, 280 units narrower.
		/// </summary>
		private const float contentWidth = 2260f;
		private const float contentWidthWithoutCoupon = 1980f;

		/// <summary>
		/// These widget references are static, so they are looked up only in the first setup and
		/// then shared by every later instance.
		/// </summary>
		private static Text ItemFreeDiaCount;
		private static Text ItemFreeTimerText = null;
		private static Button ItemFreeBtn;
		private static Transform ItemFree;

		private static Button ItemOfferBtn;
		private static Text ItemOfferText;
		private static Transform ItemOffer;

		/// <summary>
		/// Created at most once by makeOfferWallReady and shared across instances, so reopening the
		/// popup reuses the same placement.
		/// </summary>
		public static TJPlacement OfferWallPlacement;

		/// <summary>
		/// Mirrors the free button's current state so refreshTime calls setInteractable only when
		/// the state has to change.
		/// </summary>
		private bool _isInteractableFreeItem = false;

		private float _refreshTimeSec = 0f;

		private float _refreshOfferWallRewardCheckSec = 0f;
		private float _refreshOfferWallBtnCheckSec = 0f;
		/// <summary>
		/// Step counter from 0 to 18 that sets how many dots follow the offer-wall waiting text.
		/// </summary>
		private float _refreshOfferWallBtnCheckCount = 0f;

		public BuyDiamondsPopup(ViewParent viewParent, Platform platform)
			: base(viewParent, platform, "/Game/BuyDiamonds", Platform.PopupIncident.BUYDIAMONDS)
		{
		}


		protected override bool setup(int arg)
		{
			AdNetworks.Instance().resetAdShowing();

			_category = Category.ByCash;

			makeOfferWallReady();

			Button backBtn = GameObject.Find(_inside + "/Close").GetComponent<Button>();
			backBtn.onClick.RemoveAllListeners();
			backBtn.onClick.AddListener(closeAndResetAndroidBack);

			setupDesc();

			RectTransform content = GameObject.Find(_inside + "/Scroll/Viewport/Content").GetComponent<RectTransform>();

			// The lookups must finish before setInteractable below, which writes
			// ItemFreeTimerText, ItemFreeDiaCount and ItemFreeBtn.
			if (ItemFree == null)
			{
				ItemFree = content.Find("ItemFree");
			}
			if (ItemFreeTimerText == null)
			{
				ItemFreeTimerText = ItemFree.Find("Timer/Time/Text").GetComponent<Text>();
			}
			if (ItemFreeDiaCount == null)
			{
				ItemFreeDiaCount = ItemFree.Find("Back/Diamonds/Cnt").GetComponent<Text>();
			}
			if (ItemFreeBtn == null)
			{
				ItemFreeBtn = ItemFree.Find("GetFree").GetComponent<Button>();
			}

			int leftsec = _platform.Shop.getWaitingSecForFreeDiamonds();
			// A wait of exactly zero enables the free button; any other value disables it.
			setInteractable(leftsec == 0 ? true : false);

			if (ItemOffer == null)
			{
				ItemOffer = content.Find("ItemOffer");
			}
			if (ItemOfferText == null)
			{
				ItemOfferText = ItemOffer.Find("OfferWall/Text").GetComponent<Text>();
			}
			if (ItemOfferBtn == null)
			{
				ItemOfferBtn = ItemOffer.Find("OfferWall").GetComponent<Button>();
			}

			setupItem(content, "ItemFree", 0);
			setupOfferItem(content, "ItemOffer");
			// Index 0 is the free item, so pack rows are Item1 to ItemN-1; for example, a 7-entry
			// list wires Item1 through Item6.
			for (int i = 1; i <= ProductsList.diamonds.Length - 1; i++)
			{
				setupItem(content, "Item" + i.ToString(), i);
			}
			// A positive arg hides the coupon row, and the width below shrinks to match.
			setupCouponItem(content, "ItemCoupon", arg > 0);

			float width = contentWidth;

			if (arg > 0)
			{
				width = contentWidthWithoutCoupon;
			}
			content.sizeDelta = new Vector2(width, content.sizeDelta.y);

			_platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);


			return true;
		}

		public override void viewUpdate(float dt)
		{
			if (!_isActiveNow)
			{
				return;
			}

			// Each timer keeps its own accumulator, so the three run independently at their own
			// rates.
			refreshTime(dt);

			refreshOfferWallBtn(dt);
			refreshOfferWallRewardCheck(dt);
		}


		private void refreshTime(float dt)
		{
			_refreshTimeSec += dt;
			if (_refreshTimeSec < 1f)
			{
				return;
			}
			// Subtracting 1 keeps the leftover time, so 1.3 s of accumulated dt leaves 0.3 s
			// toward the next tick.
			_refreshTimeSec -= 1f;

			int sec = _platform.Shop.getWaitingSecForFreeDiamonds();

			// A negative wait is clamped to zero and treated as ready.
			if (sec < 0)
			{
				sec = 0;
			}

			if (sec == 0)
			{
				if (!_isInteractableFreeItem)
				{
					setInteractable(true);
				}
				ItemFreeTimerText.text = logic.Text.showFreeDiaTimeNoWait;
			}
			else
			{
				if (_isInteractableFreeItem)
				{
					setInteractable(false);
				}
				ItemFreeTimerText.text = Helper.secToText(sec);
			}
		}

		private void refreshOfferWallBtn(float dt)
		{
			_refreshOfferWallBtnCheckSec += dt;
			if (_refreshOfferWallBtnCheckSec < 0.2f)
			{
				return;
			}
			// Resetting to zero drops any time beyond 0.2 s, so the poll drifts slightly slower
			// than five per second.
			_refreshOfferWallBtnCheckSec = 0.0f;

			_refreshOfferWallBtnCheckCount += 1f;
			// With the wrap at 19, count/5 gives 0 dots for steps 0–4, 1 for 5–9, 2 for 10–14 and
			// 3 for 15–18, a cycle of about 3.8 s.
			if (_refreshOfferWallBtnCheckCount == 19)
			{
				_refreshOfferWallBtnCheckCount = 0;
			}
			int count = (int)(_refreshOfferWallBtnCheckCount / 5f);

			string offerStr = logic.Text.offerWallWaiting;
			for (int i = 0; i < count; i++)
			{
				offerStr += ".";
			}

			bool isButtonReady = false;
			// Retried on every poll, so the placement gets created once the connection comes up
			// while the popup is open.
			makeOfferWallReady();
			if (OfferWallPlacement != null && OfferWallPlacement.IsContentReady())
			{
				isButtonReady = true;
			}

			ItemOfferBtn.interactable = isButtonReady;
			ItemOfferText.text = isButtonReady ? logic.Text.offerWallReady : offerStr;
			ItemOfferText.color = isButtonReady ? Color.white : new Color(0.75f, 0.75f, 0.75f, 1.0f);
		}

		private void refreshOfferWallRewardCheck(float dt)
		{
			_refreshOfferWallRewardCheckSec += dt;
			if (_refreshOfferWallRewardCheckSec < 2f)
			{
				return;
			}
			_refreshOfferWallRewardCheckSec = 0f;

			_platform.Shop.getOfferWallReward(false, false);
		}

		private void closeAndResetAndroidBack()
		{
			// Rechecks the offer-wall reward before closing, then removes the back handler that
			// setup pushed.
			_platform.Shop.getOfferWallReward(false, false);

			closeWS();

			_platform.InputManager.popAndroidBackFunc();
		}

		private void setupDesc()
		{
			Text desc = GameObject.Find(_inside + "/Desc").GetComponent<Text>();
			desc.text = logic.Text.buyDiamondsDesc;
		}

		private void setupItem(Transform content, string objName, int index)
		{
			Transform itemTransform = content.Find(objName);

			ProductsList.Diamond pdata = null;
			if (_category == Category.ByCash)
			{
				pdata = ProductsList.diamonds[index];
			}
			else
			{
				pdata = ProductsList.diamondsByCoins[index];
			}

			Transform diaCount = itemTransform.Find("Back/Diamonds");
			diaCount.transform.localPosition = new Vector2(pdata.posx, diaCount.transform.localPosition.y);

			Text diaCountText = itemTransform.Find("Back/Diamonds/Cnt").GetComponent<Text>();
			diaCountText.text = pdata.totalDiamonds.ToString("N0");

			// A row with an empty id shows only its diamond count; bonus badges and buy buttons
			// are left untouched.
			if (pdata.id == string.Empty)
			{
				return;
			}

			// Only bonus values equal to these exact float literals show a badge; any other bonus
			// shows none.
			itemTransform.Find("Bonus/5").gameObject.SetActive(pdata.bonus == 0.05f);
			itemTransform.Find("Bonus/10").gameObject.SetActive(pdata.bonus == 0.1f);
			itemTransform.Find("Bonus/15").gameObject.SetActive(pdata.bonus == 0.15f);

			Transform button = itemTransform.Find("BuyByCash");
			Transform button2 = itemTransform.Find("BuyByCoins");

			Transform activeBtn = null;
			if (_category == Category.ByCash)
			{
				button2.gameObject.SetActive(false);
				button.gameObject.SetActive(true);

				activeBtn = button;
			}
			else
			{
				button.gameObject.SetActive(false);
				button2.gameObject.SetActive(true);

				activeBtn = button2;
			}

			Text diaBtnText = activeBtn.Find("Cnt").GetComponent<Text>();
			Button diaBtn = activeBtn.GetComponent<Button>();

			// The price is truncated before the test, so any price below 1, such as 0.5, shows
			// "FREE!!".
			if ((int)pdata.price == 0)
			{
				diaBtnText.text = "FREE!!";
			}
			else
			{
				diaBtnText.text = pdata.price.ToString("N0");
			}

			// Clearing first keeps repeated setups from stacking purchase handlers; the lambda
			// captures this row's pdata.
			diaBtn.onClick.RemoveAllListeners();
			diaBtn.onClick.AddListener(() => { buyRequest(pdata.id); });
		}

		private void setupOfferItem(Transform content, string objName)
		{
			Transform itemTransform = content.Find(objName);

			GameObject button = itemTransform.Find("OfferWall").gameObject;

			misc.ViewHelper.setupButton
				( button
				, showOfferWall
				);
		}

		private void setupCouponItem(Transform content, string objName, bool disable)
		{
			Transform itemTransform = content.Find(objName);

			Button useBtn = itemTransform.Find("Use").GetComponent<Button>();
			Text useBtnText = itemTransform.Find("Use/Text").GetComponent<Text>();

			InputField inputField = itemTransform.Find("Back/InputField").GetComponent<InputField>();

			inputField.onEndEdit.RemoveAllListeners();
			// The handler ignores the text argument; refreshCouponItem reads the field itself.
			inputField.onEndEdit.AddListener((string text) => { refreshCouponItem(useBtn, useBtnText, inputField, text); });

			// Starts the Use button disabled, since the field's text is read as it stands at
			// setup.
			refreshCouponItem(useBtn, useBtnText, inputField, string.Empty);
			
			itemTransform.gameObject.SetActive(!disable);
		}

		private void refreshCouponItem(Button useBtn, Text useBtnText, InputField inputField, string text)
		{
			// The parameter is overwritten with the field's current text, so callers' values have
			// no effect.
			text = inputField.text;
			Debug.Log("refresh : '" + text + "'");
			if (string.IsNullOrEmpty(text))
			{
				useBtn.onClick.RemoveAllListeners();
				useBtn.interactable = false;
				// An empty field leaves Use with no listener and non-interactable, and dims its
				// label to half alpha.
				useBtnText.color = new Color(useBtnText.color.r, useBtnText.color.g, useBtnText.color.b, 0.5f );
			}
			else
			{
				useBtn.onClick.RemoveAllListeners();
				// The lambda captures the text read here, but onClickCouponItem rereads the field
				// anyway.
				useBtn.onClick.AddListener(() => { onClickCouponItem(useBtn, useBtnText, inputField, text); });
				useBtn.interactable = true;
				useBtnText.color = new Color(useBtnText.color.r, useBtnText.color.g, useBtnText.color.b, 1.0f);
			}
		}

		private void onClickCouponItem(Button useBtn, Text useBtnText, InputField inputField, string text)
		{
			Debug.Log("click");
			text = inputField.text;
			if (!string.IsNullOrEmpty(text))
			{
				_platform.Shop.askRedeemCoupon(text);
			}
			// Clearing the field and refreshing returns the Use button to its disabled state after
			// every click.
			inputField.text = string.Empty;

			refreshCouponItem(useBtn, useBtnText, inputField, string.Empty);
		}

		private void buyFree()
		{
			// Disables the button before the purchase call so a second tap cannot repeat the
			// request.
			setInteractable(false);
			_platform.Shop.buyFreeDiamonds();
			SoundManager.Instance().play(SoundManager.Instance().soundClickFreeDiamond);
		}

		private void makeOfferWallReady()
		{
			if (OfferWallPlacement != null)
			{
				return;
			}

			// Without a connection nothing is created and OfferWallPlacement stays null, so the
			// next poll tries again.
			if (!Tapjoy.IsConnected)
			{
				return;
			}

			OfferWallPlacement = TJPlacement.CreatePlacement("DiamondOfferWall");
			if (!OfferWallPlacement.IsContentReady())
			{
				OfferWallPlacement.RequestContent();
			}
		}

		private void showOfferWall()
		{
			if (!Tapjoy.IsConnected)
			{
				return;
			}
			if (OfferWallPlacement == null)
			{
				return;
			}
			if (!OfferWallPlacement.IsContentReady())
			{
				return;
			}
			OfferWallPlacement.ShowContent();

			// Passes true here, where the timed checks pass false, then requests new content if
			// showing has used up the loaded content.
			_platform.Shop.getOfferWallReward(true, false);

			if (!OfferWallPlacement.IsContentReady())
			{
				OfferWallPlacement.RequestContent();
			}
		}

		private void setInteractable(bool interactable)
		{
			// Returns before setup has cached ItemFree; this guards only that field.
			if (ItemFree == null)
			{
				return;
			}

			_isInteractableFreeItem = interactable;

			Transform timer = ItemFree.Find("Timer");

			Animator minAnim = timer.Find("Clock/Min").GetComponent<Animator>();
			Animator secAnim = timer.Find("Clock/Sec").GetComponent<Animator>();

			Image secImage = timer.Find("Clock/Sec").GetComponent<Image>();

			// The clock animations run only while waiting, and the second hand is greyed once the
			// reward is available.
			minAnim.enabled = !interactable;
			secAnim.enabled = !interactable;
			secImage.color = (interactable ? Color.gray : Color.white);

			// A dt of 1 forces an immediate timer update. It calls back here when the state
			// disagrees with the wait; the flag is set again after it to match the button below.
			refreshTime(1f);
			_isInteractableFreeItem = interactable;

			ItemFreeDiaCount.text = ProductsList.diamonds[0].totalDiamonds.ToString("N0");

			ItemFreeBtn.onClick.RemoveAllListeners();
			// The handler is re-added on every state change; clearing first keeps exactly one.
			ItemFreeBtn.onClick.AddListener(() => { buyFree(); });
			ItemFreeBtn.interactable = interactable;

			Transform diaMark = ItemFreeBtn.gameObject.transform.Find("Currency");
			Image diaImage = diaMark.GetComponent<Image>();
			diaImage.color = (interactable ? Color.white : Color.gray);

			Animator diaAnim = diaMark.GetComponent<Animator>();
			diaAnim.enabled = interactable;

			Text diaText = ItemFreeBtn.gameObject.transform.Find("Cnt").GetComponent<Text>();
			diaText.color = new Color(diaText.color.r, diaText.color.g, diaText.color.b, (interactable ? 1.0f : 0.5f));
		}

		private void buyRequest(string id)
		{
			if (_category == Category.ByCash)
			{
				SoundManager.Instance().play(SoundManager.Instance().soundClickDiamond);

				_platform.Shop.buyDiamonds(id);
			}
			else if (_category == Category.ByCoins)
			{
				// Coin purchases play a sound only on success; cash purchases play it before the
				// request.
				if (_platform.Shop.buyDiamondsByCoins(id))
				{
					SoundManager.Instance().play(SoundManager.Instance().soundBuyCoins);
				}
			}
		}
	}
}
