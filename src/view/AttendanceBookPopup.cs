/*
 * Shows a seven-day attendance popup and grants today's reward after a short delay. setup reads
 * the cached attendance info, copies it into fields and clears its reward flag in both the cache
 * and PlayerData. It then binds the UI objects into static fields, fills in each day's reward icon
 * and count, and routes the Confirm button and Android back to one close handler. On its first two
 * active updates, viewUpdate plays the day and hero animations. If a reward is pending, it grants
 * it once 1.5 seconds of dt have built up. Closing is refused until that reward has run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace view
{
	public class AttendanceBookPopup : PopupDialog
	{
		private const int DaysCount = 7;
		/// <summary>
		/// These static arrays and text fields are shared by every instance. They are bound on the
		/// first setup that finds them null and then reused.
		/// </summary>
		private static GameObject[] Days = new GameObject[DaysCount];
		/// <summary>
		/// Unlike the other static bindings, this one is fetched again from the popup root in every
		/// setup.
		/// </summary>
		private static Animator Animator = new Animator();
		private static Animator[] DayAnimators = new Animator[DaysCount];
		private static GameObject Confirm = null;
		private static Text Expiration = null;
		private static Text Cycle = null;
		
		/// <summary>
		/// Counts setupAction calls and stops at 2, so the animations are started on exactly two
		/// frames.
		/// </summary>
		private int _needToSetupAction;
		private const float secForReward = 1.5f;
		/// <summary>
		/// Seconds of dt added up since setup while a reward is pending; refresh compares it with
		/// secForReward.
		/// </summary>
		private float _rewardSec;
		private int _cycle;
		private int _today;
		private bool _needReward;
		private int _leftDays;

		public AttendanceBookPopup(ViewParent viewParent, logic.Platform platform) : base(viewParent, platform, @"/Game/AttendanceBook", logic.Platform.PopupIncident.ATTENDANCEBOOK) {}

        protected override bool setup(int arg)
		{
			logic.AttendanceBookCache.Info attendInfo = logic.AttendanceBookCache.Instance().getInfo();
			if (attendInfo == null)
			{
				return false;
			}
			
			_cycle = attendInfo.cycle;
			// The day is clamped to 1..7, so a day of 9 becomes 7 and 0 becomes 1. This keeps both
			// the animation choice and the reward lookup within the seven days.
			_today = Mathf.Clamp(attendInfo.day, 1, DaysCount);
			// This local copy is the only record of the pending reward once the cache flag is
			// cleared below.
			_needReward = attendInfo.reward;
			// The clamp to 0..6 matters because 0 selects its own expiration text instead of the
			// formatted count.
			_leftDays = Mathf.Clamp(attendInfo.leftDays, 0, DaysCount - 1);
			
			// cache에 업데이트한 정보를 유지시키지 않기 위해 reward 설정을 false로 함.
			// cache는 기존의 정보를 계속 유지하고 있어야 다음번에 팝업을 출력할 때 정확한 출석부 값이 나옴.
			attendInfo.processed = true;
			attendInfo.reward = false;
			// PlayerData에도 반영되어 있었으니 false로 돌려줌.
			logic.PlayerData.setAttendNeedReward(attendInfo.cycle, attendInfo.day, false);
			
            // bind
			if (Expiration == null)
			{
				Expiration = GameObject.Find(_inside + "/Expiration").GetComponent<Text>();
			}
			if (Cycle == null)
			{
				Cycle = GameObject.Find(_inside + "/Cycle").GetComponent<Text>();
			}
			if (Confirm == null)
			{
				Confirm = GameObject.Find(_inside + "/Confirm");
			}
			// Only Days[0] is tested, because the loop binds all seven Day1..Day7 children and
			// their animators together.
			if (Days[0] == null)
			{
				Transform daysTransform = GameObject.Find(_inside + "/Days").transform;
				for (int i = 0; i < Days.Length; i++)
				{
					Days[i] = daysTransform.Find("Day" + (i + 1).ToString()).gameObject;
					DayAnimators[i] = Days[i].GetComponent<Animator>();
				}
			}
			Animator = GameObject.Find(_inside).GetComponent<Animator>();
			
			// setup
            _platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);
			// The Confirm button and Android back share one handler, which does nothing while a
			// reward is still pending.
			misc.ViewHelper.setupButton(Confirm, closeAndResetAndroidBack);
			
			setupDayRewards();
			
			// These are reset on every setup, so a reused popup replays its animations and waits
			// the full delay again.
			_rewardSec = 0f;			
			_needToSetupAction = 0;
			
            return true;
        }

		public override void viewUpdate(float dt)
		{
			// While the popup is inactive, it neither animates nor advances the reward timer.
			if (!_isActiveNow)
			{
				return;
			}
			
			// 결과값에 따라 버튼 액션
			// WS설정 2프레임째는 처리되지 않으므로 3프레임 이후에 버튼 액션을 수행
			if (_needToSetupAction < 2)
			{
				setupAction();
				++_needToSetupAction;
			}

			refresh(dt);
		}
		
		private void refresh(float dt)
		{
			if (!_needReward)
			{
				return;
			}
			
			// At 60 fps, dt is about 0.0167, so the reward fires roughly 90 frames after setup.
			_rewardSec += dt;
			
			if (_rewardSec < secForReward)
			{
				return;
			}
			
			reward();
			// Clearing the flag makes the reward run once and allows closing from then on.
			_needReward = false;
		}
		
		private void setupDayRewards()
		{
			Cycle.text = string.Format(logic.Text.attendanceBookCycleDesc, _cycle);
			
			if (_leftDays == 0)
			{
				Expiration.text = logic.Text.attendanceBookExpirationDescFor0;
			}
			else
			{
				Expiration.text = string.Format(logic.Text.attendanceBookExpirationDesc, _leftDays);
			}

			for (int i = 0; i < Days.Length; i++)
			{
				Transform dayTransform = Days[i].transform;
				Image itemImg = dayTransform.Find("Item").GetComponent<Image>();
				Transform countTransform = dayTransform.Find("Count");
				Text countText = countTransform.GetComponent<Text>();
				RectTransform countRect = countTransform.GetComponent<RectTransform>();

				int day = i + 1;
				logic.AttendanceBookCache.RewardInfo rewardInfo = logic.AttendanceBookCache.Instance().getRewardInfo(_cycle, day);
				
				// The count is cast to int and printed with group separators, for example 1500 as
				// "1,500" depending on culture.
				countText.text = ((int)rewardInfo.count).ToString("N0");
				// Only days 1 to 6 get a position nudge and an icon swap; day 7 keeps its own
				// image and count position.
				if (day < DaysCount)
				{
					// Single-digit counts sit at x = 1 and larger ones at x = 0, so a count of 5
					// shifts one unit right of a count of 25.
					if ((int)rewardInfo.count < 10)
					{
						countRect.anchoredPosition = new Vector2(+1, countRect.anchoredPosition.y);
					}
					else
					{
						countRect.anchoredPosition = new Vector2(+0, countRect.anchoredPosition.y);
					}

					// The coin icon is the default for any item that is neither boostShield nor
					// diamond.
					string imgName = "book_coins";
					if (rewardInfo.item == "boostShield")
					{
						imgName = "shield_icon";
					}
					else if (rewardInfo.item == "diamond")
					{
						imgName = "book_diamonds_s";
					}
					itemImg.sprite = SpritesPool.loadSprite("interfacedata/" + imgName);
					itemImg.SetNativeSize();
				}
			}
		}
		
		private void reward()
		{
			if (!_needReward)
			{
				return;
			}

			logic.AttendanceBookCache.RewardInfo rewardInfo = logic.AttendanceBookCache.Instance().getRewardInfo(_cycle, _today);
			string item = rewardInfo.item;
			int count = (int)rewardInfo.count;

			// This sound plays for every item. Coins add a second sound, and an item named
			// anything else than the three below is not granted.
			SoundManager.Instance().play(SoundManager.Instance().soundChosen["DT"]);
			if (item == "boostShield")
			{
				_platform.addBoosts(item, count, logic.Platform.AddBoostChannel.BYATTENDANCEBOOK);
			}
			else if (item == "diamond")
			{
		    	_platform.addDiamonds(count, logic.Platform.AddDiamondsChannel.BYATTENDANCEBOOK, 0, string.Empty);
				string detailStr = string.Format(logic.Text.earnResourceDiamond, count.ToString("N0"));
				// Diamonds and coins open the resource confirm popup with the formatted amount,
				// but shields do not.
				_platform.PopupController.callIncidentFuncs(logic.Platform.PopupIncident.RESOURCE_CONFIRM, (int)ResourceConfirmPopup.ResourceType.diamond, null, detailStr);
			}
			else if (item == "coin")
			{
				SoundManager.Instance().play(SoundManager.Instance().soundBuyCoins);
				_platform.addVillageCoins(count, logic.Platform.AddCoinsChannel.BYATTENDANCEBOOK);
				string detailStr = string.Format(logic.Text.earnResourceCoin, count.ToString("N0"));
				_platform.PopupController.callIncidentFuncs(logic.Platform.PopupIncident.RESOURCE_CONFIRM, (int)ResourceConfirmPopup.ResourceType.coin, null, detailStr);
			}
		}
		
		private void setupAction()
		{
			for (int i = 0; i < DayAnimators.Length; i++)
			{
				Animator dayAnim = DayAnimators[i];
				int day = i + 1;
				
				// For example, with _today = 3 and a reward pending, days 1 and 2 play "checked",
				// day 3 plays "checking" and days 4 to 7 play "unchecked". The hero then plays
				// "hero2to3"; on day 1 this would be "hero0to1".
				if (_today > day)
				{
					dayAnim.Play("checked");
				}
				else if (_today == day)
				{
					if (_needReward)
					{
						dayAnim.Play("checking");
					}
					else
					{
						dayAnim.Play("checked");
					}
				}
				else
				{
					dayAnim.Play("unchecked");
				}
			}
			
			string heroAnimName;
			if (_needReward)
			{
				int previous = _today - 1;
				heroAnimName = "hero" + previous.ToString() + "to" + _today.ToString();
			}
			else
			{
				heroAnimName = "hero" + _today.ToString();
			}
			Animator.Play(heroAnimName);
		}
		
		private void closeAndResetAndroidBack()
		{
			// This blocks closing during the reward delay.
			if (_needReward)
			{
				return;
			}
			
            closeWS();
            // Pops the back handler that setup pushed.
            _platform.InputManager.popAndroidBackFunc();
		}
	}
}
