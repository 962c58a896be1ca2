/*
 * Runs a six-page intro: a tap anywhere on the popup turns the page, and Skip, the back handler,
 * or a tap on the last page ends it by popping the handler and moving the intro state to GOTONEXT.
 */
using UnityEngine;

namespace view
{
	public class IntroPopup : PopupDialog
	{
		private Animator _animator;
		private int _page = 1;

		public IntroPopup(ViewParent viewParent, logic.Platform platform) :
			base(viewParent, platform, "/Game/Intro", logic.Platform.PopupIncident.INTRO)
		{
		}

		protected override bool setup(int type)
		{
			misc.ViewHelper.setupButton(_inside, nextPage);
			misc.ViewHelper.setupButton(_inside + "/Skip", closeAndResetAndroidBack);
			_platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);
			_animator = GameObject.Find(_inside).GetComponent<Animator>();
			_page = 1;
			updatePage();

			return true;
		}

		private void nextPage()
		{
			// A tap on page 6 closes instead of advancing.
			if (_page >= 6) {
				closeAndResetAndroidBack();
				return;
			}
			_page++;
			updatePage();
		}

		private void updatePage()
		{
			if (_animator == null) {
				return;
			}
			SoundManager.Instance().play(SoundManager.Instance().soundUITurnPage);
			_animator.Play("p" + _page.ToString());
			// Skip is hidden on the last page, where any tap already closes.
			if (_page < 6) {
				GameObject.Find(_inside + "/Skip").SetActive(true);
			} else {
				GameObject.Find(_inside + "/Skip").SetActive(false);
			}
		}

		private void closeAndResetAndroidBack()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			SoundManager.Instance().play(SoundManager.Instance().soundUISkipPage);
			_platform.InputManager.popAndroidBackFunc();
			_platform.StateController.transit(logic.Intro.State.GOTONEXT);
		}
	}
}
