/*
 * A popup at /Game/ResourceConfirm that shows an icon for the given resource type with a
 * description text and closes on a tap on its inside object or on the Android back key, playing a
 * completion sound when it opens.
 */
using UnityEngine;

namespace view
{
	public class ResourceConfirmPopup : PopupDialog
	{
		public
		ResourceConfirmPopup( ViewParent viewParent,
							  logic.Platform platform )
		: base( viewParent,
				platform,
				"/Game/ResourceConfirm",
				logic.Platform.PopupIncident.RESOURCE_CONFIRM )
		{
		}


		protected override bool
		setup( int type )
		{
			misc.ViewHelper.setupButton(_inside,
										closeAndResetAndroidBack);
			_platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);

			UnityEngine.UI.Image uiResourceImage = GameObject.Find(_inside + "/Image").GetComponent<UnityEngine.UI.Image>();
			string imgName = "book_coins";

			// The int type is cast to ResourceType; coin and any unlisted value keep the
			// book_coins image.
			switch ((ResourceType)type)
			{
				case ResourceType.shield:
					imgName = "shield_icon";
					break;
				case ResourceType.diamond:
					imgName = "book_diamonds_s";
					break;
				case ResourceType.doublecoins:
					imgName = "doubleCoinBoost";
					break;
			}
			uiResourceImage.sprite = SpritesPool.loadSprite("interfacedata/" + imgName);
			uiResourceImage.SetNativeSize();

			SoundManager.Instance().play(SoundManager.Instance().soundUICompleteStar);

			return true;
		}


		protected override void
		setText( string str )
		{
			UnityEngine.UI.Text desc = GameObject.Find(_inside + "/Desc").GetComponent<UnityEngine.UI.Text>();
			desc.text = str;
		}


		/// <summary>
		/// Pops the back handler pushed by setup, so each open pushes one handler and each close
		/// pops one.
		/// </summary>
		private void
		closeAndResetAndroidBack()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);

			closeWS();
			_platform.InputManager.popAndroidBackFunc();
		}


		public enum ResourceType
		{
			coin = 0,
			diamond = 1,
			shield = 2,
			doublecoins = 3,
		}
	}
}
