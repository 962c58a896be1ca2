/*
 * Tells the player diamonds are short and offers the diamond shop; the gap given to setup is kept
 * and passed to the BUYDIAMONDS popup when Shop is pressed.
 */
using UnityEngine;

namespace view
{
	public class LackOfDiamondsConfirmPopup : PopupDialog
	{
		private int _gap;

		public LackOfDiamondsConfirmPopup(ViewParent viewParent, logic.Platform platform) :
		base(viewParent, platform, "/Game/LackOfDiamondsConfirm", logic.Platform.PopupIncident.LACKOFDIAMONDS_CONFIRM)
		{
		}

		protected override bool setup(int gap)
		{
			_gap = gap;
			misc.ViewHelper.setupButton(_inside + "/Close", closeAndResetAndroidBack);
			misc.ViewHelper.setupButton(_inside + "/Shop", goShop);
			_platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);
			SoundManager.Instance().play(SoundManager.Instance().soundUICompleteStar);
			return true;
		}

		private void closeAndResetAndroidBack()
		{
			closeWS();
			_platform.InputManager.popAndroidBackFunc();
		}

		private void goShop()
		{
			// Closes this popup and pops its back handler before the shop opens, keeping the
			// handler stack balanced.
			closeAndResetAndroidBack();
			SoundManager.Instance().play(SoundManager.Instance().soundVillageChestClick);
			_platform.PopupController.callIncidentFuncs(logic.Platform.PopupIncident.BUYDIAMONDS, _gap, null, null);
		}
	}
}
