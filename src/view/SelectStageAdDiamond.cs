/*
 * Fires the parent's "show" animation trigger to reveal the free-diamond ad button when the shop
 * reports no wait left, and opens the diamond shop on tap.
 */
using UnityEngine;

namespace view
{
	public class SelectStageAdDiamond
	{
		private static GameObject AdDiamond = null;

		private logic.SelectStage _selectStage;
		private float _refreshTimeSec;
		/// <summary>
		/// Keeps the trigger to one per free period: show clears it, and update sets it again
		/// whenever a wait is running.
		/// </summary>
		private bool _needToShowAdDiamond = true;

		public
		SelectStageAdDiamond( logic.SelectStage selectStage, string inside )
		{
			_selectStage = selectStage;

			if (AdDiamond == null)
			{
				AdDiamond = GameObject.Find(inside + "/Bottom/AdDiamond");
			}

			misc.ViewHelper.setupButton(AdDiamond, showShop);
			_needToShowAdDiamond = true;
		}


		/// <summary>
		/// Polls the shop once per second rather than every frame, resetting the timer each time.
		/// </summary>
		public void
		update( float dt )
		{
			_refreshTimeSec += dt;
			if (_refreshTimeSec >= 1.0f)
			{
				_refreshTimeSec = 0f;

				if (_selectStage.Shop.getWaitingSecForFreeDiamonds() == 0)
				{
					show();
				}
				else
				{
					_needToShowAdDiamond = true;
				}
			}
		}


		private void
		show()
		{
			if (!_needToShowAdDiamond ||
				_selectStage.Shop.getWaitingSecForFreeDiamonds() > 0)
			{
				return;
			}

			Transform stageContentTrans = AdDiamond.transform.parent;
			Animator animator = stageContentTrans.GetComponent<Animator>();
			animator.SetTrigger("show");

			_needToShowAdDiamond = false;
		}


		private void
		showShop()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundVillageChestClick);
			_selectStage.PopupController.callIncidentFuncs(
				logic.Platform.PopupIncident.BUYDIAMONDS);
		}
	}
}
