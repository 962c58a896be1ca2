/*
 * Drives the slide-out notice drawer on the stage-select screen. The constructor caches scene
 * objects in static fields. Once the elapsed time reaches one second, update calls setup on each
 * call while no notice detail is loaded. setup pulls the current detail from the selectStage's
 * Notice, picks the confirm button for the notice type, sizes the panel by text line count, sets
 * the icon, and opens the drawer the first time a notice is shown. Opening and closing go through
 * an Animator's "on" bool and "act" trigger, and closeAndReset reloads the detail and refreshes
 * the badge and buttons.
 */
using UnityEngine;

namespace view
{
	public class NoticeUI
	{
		/// <summary>
		/// These are static, so every NoticeUI instance shares them; each is looked up only while
		/// still null, so a later instance reuses the first lookup even when given a different
		/// inside path.
		/// </summary>
		private static GameObject Notice = null;
		private static GameObject NoticeBtn = null;
		private static GameObject IconFrameBtn = null;
		private static GameObject Info = null;
		private static GameObject Confirm = null;
		private static GameObject ConfirmDia = null;
		private static GameObject ConfirmCoin = null;
		private static GameObject ConfirmBoost_SH = null;
		private static GameObject ConfirmBoost_DC = null;
		private static GameObject ConfirmEventStage = null;
		/// <summary>
		/// Set by setupByType for the current notice type and stays null until a detail has been
		/// set up, which setupBtn checks before touching it.
		/// </summary>
		private GameObject _confirmBtn;
		private logic.SelectStage _selectStage;

		private Animator _animator;

		private logic.Notice.Detail _detail;
		/// <summary>
		/// Starts at 1 so the very first update already passes the one-second gate and tries setup
		/// at once.
		/// </summary>
		private float _elapsedSecForNotice = 1f;

		public
		NoticeUI( logic.SelectStage selectStage, string inside )
		{
			if (Notice == null)
			{
				Notice = GameObject.Find(inside + "/ChapterInfo/Notice");
			}
			if (NoticeBtn == null)
			{
				NoticeBtn = GameObject.Find(inside + "/ChapterInfo/NoticeBtn");
			}
			if (IconFrameBtn == null)
			{
				IconFrameBtn = GameObject.Find(inside + "/ChapterInfo/Notice/IconFrameBtn");
			}
			if (Info == null)
			{
				Info = GameObject.Find(inside + "/ChapterInfo/Notice/Info");
			}
			if (Confirm == null)
			{
				Confirm = GameObject.Find(inside + "/ChapterInfo/Notice/Confirms/Confirm");
			}
			if (ConfirmDia == null)
			{
				ConfirmDia = GameObject.Find(inside + "/ChapterInfo/Notice/Confirms/ConfirmDia");
			}
			if (ConfirmCoin == null)
			{
				ConfirmCoin = GameObject.Find(inside + "/ChapterInfo/Notice/Confirms/ConfirmCoin");
			}
			if (ConfirmBoost_DC == null)
			{
				ConfirmBoost_DC = GameObject.Find(inside + "/ChapterInfo/Notice/Confirms/ConfirmBoost_DC");
			}
			if (ConfirmBoost_SH == null)
			{
				ConfirmBoost_SH = GameObject.Find(inside + "/ChapterInfo/Notice/Confirms/ConfirmBoost_SH");
			}
			if (ConfirmEventStage == null)
			{
				ConfirmEventStage = GameObject.Find(inside + "/ChapterInfo/Notice/Confirms/ConfirmEventStage");
			}

			misc.ViewHelper.setupButton(NoticeBtn, toggleDrawer);
			misc.ViewHelper.setupButton(IconFrameBtn, closeDrawer);
			// The toggle starts disabled; setupBtn below runs with _detail still null, which also
			// hides the Noti badge, and only a loaded detail enables the toggle.
			NoticeBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;

			_detail = null;
			_selectStage = selectStage;
			_animator = Notice.GetComponent<UnityEngine.Animator>();
			setupBtn();
		}


		public void
		setup()
		{
			_detail = _selectStage.Notice.getDetail();
			// A null detail leaves _detail null, so update keeps calling setup on later calls
			// until a notice appears.
			if (_detail == null)
			{
				return;
			}
			
			// An expired notice is not drawn; closeAndReset fetches the detail again and closes
			// the drawer if it was open.
			if (_selectStage.Notice.checkExpired())
			{
				closeAndReset();
				return;
			}

			// Order matters: setupByType chooses _confirmBtn, which setupBtn then enables or
			// fades.
			setupByType();
			setupByText();
			setupBtn();

			Notice.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = _detail.text;

			UnityEngine.UI.Image buttonIcon = Notice.transform.Find("IconFrameBtn/Image").GetComponent<UnityEngine.UI.Image>();
			Sprite iconSprite = SpritesPool.loadSprite(_detail.icon);
			Debug.Log(_detail.icon);

			// Falls back to the letter sprite when the notice's icon name doesn't load.
			if (iconSprite == null)
			{
				iconSprite = SpritesPool.loadSprite("interfacedata/notice_letter");
			}

			buttonIcon.sprite = iconSprite;
			buttonIcon.SetNativeSize();
			
			// Event-stage notices are marked isShown only once confCount has reached limit, so one
			// still under its limit stays unmarked and opens the drawer again on a later setup;
			// other types play the alert sound and are marked at once.
			if (!_detail.isShown)
			{
				openDrawer();

				if (_detail.type == (int)logic.Notice.NoticeType.EVENT_STAGE)
				{
					if (_detail.confCount >= _detail.limit)
					{
						logic.PlayerData.setNoticeValue(_detail.timestamp, "isShown", 1);
					}
				}
				else
				{
					SoundManager.Instance().play(SoundManager.Instance().soundNoticeAlert);
					logic.PlayerData.setNoticeValue(_detail.timestamp, "isShown", 1);
				}
			}
		}


		public void
		update( float dt )
		{
			_elapsedSecForNotice += dt;

			if (_elapsedSecForNotice < 1.0f)
			{
				return;
			}

			if (_detail == null)
			{
				setup();
			}
		}


		/// <summary>
		/// Activates exactly one confirm object chosen from the notice type and, for boosts, the
		/// rewardItem string, then sets all seven panels active or inactive in one pass so panels
		/// left from an earlier notice are hidden.
		/// </summary>
		private void
		setupByType()
		{
			if (_detail == null)
			{
				return;
			}

			bool isShownInfo = false;
			bool isShownConfirm = false;
			bool isShownConfirmWithDia = false;
			bool isShownConfirmWithCoin = false;
			bool isShownConfirmBoost_DC = false;
			bool isShownConfirmBoost_SH = false;
			bool isShownConfirmEventStage = false;
			// The Line divider goes to y=116 for reward notices and y=164 for event stages,
			// leaving room for the Info block; other types leave it where it was.
			UnityEngine.RectTransform line = Notice.transform.Find("Line").GetComponent<UnityEngine.RectTransform>();

			string confirmStr = string.Empty;

			switch( (logic.Notice.NoticeType)_detail.type )
			{
				case logic.Notice.NoticeType.REWARD_DIA:
				{
					line.anchoredPosition = new Vector2(line.anchoredPosition.x, 116);
					isShownConfirmWithDia = true;
					_confirmBtn = ConfirmDia;
					confirmStr = logic.Text.noticeReward_Dia;
				}
				break;

				case logic.Notice.NoticeType.REWARD_COIN:
				{
					line.anchoredPosition = new Vector2(line.anchoredPosition.x, 116);
					isShownConfirmWithCoin = true;
					_confirmBtn = ConfirmCoin;
					confirmStr = logic.Text.noticeReward_Coin;
				}
				break;

				case logic.Notice.NoticeType.REWARD_BOOST:
				{
					line.anchoredPosition = new Vector2(line.anchoredPosition.x, 116);
					// A reward item other than the two boost names falls back to the plain Confirm
					// button and text.
					switch((string)_detail.rewardItem)
					{
						case "boostDoubleCoins":
						{
							isShownConfirmBoost_DC = true;
							_confirmBtn = ConfirmBoost_DC;
							confirmStr = logic.Text.noticeReward_Boost_DC;
						}
						break;

						case "boostShield":
						{
							isShownConfirmBoost_SH = true;
							_confirmBtn = ConfirmBoost_SH;
							confirmStr = logic.Text.noticeReward_Boost_SH;
						}
						break;

						default:
						{
							isShownConfirm = true;
							_confirmBtn = Confirm;
							confirmStr = logic.Text.noticeReward_Confirm;
						}
						break;
					}
				}
				break;

				case logic.Notice.NoticeType.EVENT_STAGE:
				{
					line.anchoredPosition = new Vector2(line.anchoredPosition.x, 164);
					isShownInfo = true;
					isShownConfirmEventStage = true;
					_confirmBtn = ConfirmEventStage;
					confirmStr = logic.Text.noticeReward_EventStage;
					// setupEventStageInfo also activates Info and ConfirmEventStage; the flags set
					// above keep them active in the SetActive pass below.
					setupEventStageInfo();
				}
				break;

				case logic.Notice.NoticeType.NOREWARD:
				// Unknown type values fall through to the plain Confirm button as well.
				default:
				{
					isShownConfirm = true;
					_confirmBtn = Confirm;
					confirmStr = logic.Text.noticeReward_Confirm;
				}
				break;
			}

			Info.SetActive(isShownInfo);
			Confirm.SetActive(isShownConfirm);
			ConfirmCoin.SetActive(isShownConfirmWithCoin);
			ConfirmDia.SetActive(isShownConfirmWithDia);
			ConfirmBoost_DC.SetActive(isShownConfirmBoost_DC);
			ConfirmBoost_SH.SetActive(isShownConfirmBoost_SH);
			ConfirmEventStage.SetActive(isShownConfirmEventStage);

			// The label is the type's format string filled with rewardCount in N0 format, e.g.
			// 1500 becomes "1,500" under a culture that groups with commas.
			misc.ViewHelper.setupButton(_confirmBtn, confirm);
			_confirmBtn.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text =
				string.Format(confirmStr, _detail.rewardCount.ToString("N0"));
		}


		/// <summary>
		/// Height is a base of 182, or 370 for event stages, plus 42 per extra text line, with
		/// lines clamped to 1..12. Example: a three-line event text gives 370 + 42 * 2 = 454;
		/// twenty lines count as 12, giving 182 + 42 * 11 = 644 for other types.
		/// </summary>
		private void
		setupByText()
		{
			if (_detail == null)
			{
				return;
			}

			int lineCount = Mathf.Clamp(_detail.text.Split('\n').Length, 1, 12);
			int basic = 182;
			if (_detail.type == (int)logic.Notice.NoticeType.EVENT_STAGE)
			{
				basic = 370;
			}

			float newHeight = basic + (42 * (lineCount - 1));
			RectTransform rectTransform = Notice.GetComponent<RectTransform>();
			rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, newHeight);
		}


		/// <summary>
		/// The badge and confirm button are live while the notice is unconfirmed, except an event
		/// stage whose confCount has reached limit; otherwise the confirm button is disabled and
		/// faded to 0.25 alpha through its CanvasGroup.
		/// </summary>
		private void
		setupBtn()
		{
			UnityEngine.UI.Button btn = NoticeBtn.GetComponent<UnityEngine.UI.Button>();
			GameObject notice = NoticeBtn.transform.Find("Noti").gameObject;
			if (_detail == null)
			{
				notice.SetActive(false);
				btn.interactable = false;
				return;
			}

			bool needToAlert = !_detail.isConfirmed;
			if (_detail.type == (int)logic.Notice.NoticeType.EVENT_STAGE)
			{
				if (_detail.confCount >= _detail.limit)
				{
					needToAlert = false;
				}
			}

			btn.interactable = true;
			notice.SetActive(needToAlert);
			if (_confirmBtn != null)
			{
				_confirmBtn.GetComponent<UnityEngine.UI.Button>().interactable = needToAlert;
				_confirmBtn.GetComponent<UnityEngine.CanvasGroup>().alpha = needToAlert ? 1.0f : 0.25f;
			}
		}


		/// <summary>
		/// Fills the event-stage block: target entity icon, star sprite from the player's best
		/// grade on the event stage, period text, reward unit icon and the count against the limit.
		/// </summary>
		private void
		setupEventStageInfo()
		{
			Info.SetActive(true);
			ConfirmEventStage.SetActive(true);

			UnityEngine.UI.Image targetIcon = ConfirmEventStage.transform.Find("Image").GetComponent<UnityEngine.UI.Image>();
			UnityEngine.UI.Image progressImg = ConfirmEventStage.transform.Find("Stars").GetComponent<UnityEngine.UI.Image>();
			UnityEngine.UI.Text timeText = Info.transform.Find("EventStage/Time/Text").GetComponent<UnityEngine.UI.Text>();
			UnityEngine.UI.Image rewardIcon = Info.transform.Find("EventStage/Reward/Unit").GetComponent<UnityEngine.UI.Image>();
			UnityEngine.UI.Text rewardCount = Info.transform.Find("EventStage/Reward/Count").GetComponent<UnityEngine.UI.Text>();
			UnityEngine.UI.Text limitText = Info.transform.Find("EventStage/Limit/Text").GetComponent<UnityEngine.UI.Text>();

			if ((targetIcon.sprite = misc.ViewHelper.getEntityIcon(_detail.eventStageTargetType, _detail.eventStageTargetName, true)) != null)
			{
				targetIcon.SetNativeSize();
			}

			int star = logic.PlayerData.getStageValue(logic.PortalToGame.EventChapterID, _detail.eventStageID, "BestGrade");
			Sprite starSprite;
			// Grades 1 to 3 map to their star sprites; any other value shows star0.
			switch (star)
			{
				case 1: starSprite = SpritesPool.loadSprite("interfacedata/star1"); break;
				case 2: starSprite = SpritesPool.loadSprite("interfacedata/star2"); break;
				case 3: starSprite = SpritesPool.loadSprite("interfacedata/star3"); break;
				default: starSprite = SpritesPool.loadSprite("interfacedata/star0"); break;
			}

			progressImg.sprite = starSprite;
			timeText.text = _detail.periodText;

			Sprite unitSprite = null;
			// Only diamond and coin rewards get a unit icon; other items leave the sprite null and
			// skip SetNativeSize.
			switch((string)_detail.rewardItem)
			{
				case "diamond":
					unitSprite = SpritesPool.loadSprite("interfacedata/diamondunit");
					break;

				case "coin":
					unitSprite = SpritesPool.loadSprite("interfacedata/coinunit");
					break;
			}
			rewardIcon.sprite = unitSprite;
			if (rewardIcon.sprite != null)
			{
				rewardIcon.SetNativeSize();
			}

			rewardCount.text = string.Format(logic.Text.count, _detail.rewardCount.ToString("N0"));
			// Both numbers use N0, e.g. confCount 1200 and limit 5000 fill the limit text with
			// "1,200" and "5,000" under comma grouping.
			limitText.text = string.Format(logic.Text.eventStageLimit, _detail.confCount.ToString("N0"), _detail.limit.ToString("N0"));
		}


		/// <summary>
		/// Unlike closeDrawer it doesn't check the current state, fires "reset" instead of "act"
		/// and plays no sound.
		/// </summary>
		public void
		resetDrawer()
		{
			_animator.SetBool("on", false);
			_animator.SetTrigger("reset");
		}


		private void
		confirm()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			// The logic layer records the confirmation first; closeAndReset then reloads the
			// detail, refreshes the badge and buttons from it and closes the drawer.
			_selectStage.Notice.confirm();
			closeAndReset();
		}


		private void
		toggleDrawer()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);

			// The Animator's "on" bool is the only record of whether the drawer is open;
			// openDrawer and closeDrawer both check it so repeated calls don't retrigger the
			// animation or its sound.
			bool on = _animator.GetBool("on");
			if (on)
			{
				closeDrawer();
			}
			else
			{
				openDrawer();
			}
		}


		private void
		closeDrawer()
		{
			bool on = _animator.GetBool("on");
			if (!on)
			{
				return;
			}

			_animator.SetBool("on", false);
			_animator.SetTrigger("act");

			SoundManager.Instance().play(SoundManager.Instance().soundNoticeSlideOut);
		}


		private void
		openDrawer()
		{
			bool on = _animator.GetBool("on");
			if (on)
			{
				return;
			}

			_animator.SetBool("on", true);
			_animator.SetTrigger("act");

			SoundManager.Instance().play(SoundManager.Instance().soundNoticeSlideIn);
		}


		private void
		checkExpired()
		{
			if (_detail == null)
			{
				return;
			}

			if (_selectStage.Notice.checkExpired())
			{
				closeAndReset();
			}
		}


		/// <summary>
		/// Reached after confirming and on expiry; the drawer only closes if "on" was set.
		/// </summary>
		private void
		closeAndReset()
		{
			_detail = _selectStage.Notice.getDetail();
			setupBtn();
			closeDrawer();
		}
	}
}
