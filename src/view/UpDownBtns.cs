/*
 * Binds the on-screen up, down and left/right special buttons to InputManager and keeps their
 * sprites in step with its pressed flags. The constructor finds the objects under /Interface and
 * loads the normal and pressed sprites. It keeps up and down only when the platform is a
 * logic.Stage, hides the special buttons in both cases, and passes the remaining rect lists to
 * InputManager.setup. viewUpdate polls the four pressed flags each frame and swaps a sprite only
 * when its flag changes, skipping any button whose renderer was dropped.
 */
using UnityEngine;
using UnityEngine.UI;

namespace view
{
	public class UpDownBtns
	{
		logic.Platform _platform;

		// rndr
		SpriteRenderer _upRndr;
		SpriteRenderer _downRndr;
		SpriteRenderer _leftSpecialRndr;
		SpriteRenderer _rightSpecialRndr;

		// spr
		Sprite _upSprNormal, _upSprPressed;
		Sprite _downSprNormal, _downSprPressed;
		Sprite _leftSprNormal, _leftSprPressed;
		Sprite _rightSprNormal, _rightSprPressed;
		
		/// <summary>
		/// These are the last states seen. They start false, which matches the normal sprites
		/// assigned in the constructor.
		/// </summary>
		bool _downPressed = false;
		bool _upPressed = false;
		bool _leftSpecialPressed = false;
		bool _rightSpecialPressed = false;
		
		public UpDownBtns(logic.Platform platform)
		{
            _platform = platform; 

			GameObject upBtn = GameObject.Find("/Interface/UpBtn");
			GameObject upBtnSub = GameObject.Find("/Interface/UpBtnSub");
			GameObject upBtnSpr = GameObject.Find("/Interface/UpBtnSpr");
			GameObject downBtn = GameObject.Find("/Interface/DownBtn");
			GameObject downBtnSub = GameObject.Find("/Interface/DownBtnSub");
			GameObject downBtnSpr = GameObject.Find("/Interface/DownBtnSpr");
			GameObject leftSpecialBtn = GameObject.Find("/Interface/LeftSpecialBtn");
			GameObject rightSpecialBtn = GameObject.Find("/Interface/RightSpecialBtn");

			_upRndr = upBtnSpr.GetComponent<SpriteRenderer>();
			_downRndr = downBtnSpr.GetComponent<SpriteRenderer>();
			// Only the special buttons are null-checked here; the up and down sprite objects must
			// exist or GetComponent is called on null.
			_leftSpecialRndr = leftSpecialBtn == null ? null : leftSpecialBtn.GetComponent<SpriteRenderer>();
			_rightSpecialRndr = rightSpecialBtn == null ? null : rightSpecialBtn.GetComponent<SpriteRenderer>();

			_upSprNormal = SpritesPool.loadSprite("interfacedata/upbt_up");
			_upSprPressed = SpritesPool.loadSprite("interfacedata/upbt_down");
			_downSprNormal = SpritesPool.loadSprite("interfacedata/downbt_up");
			_downSprPressed = SpritesPool.loadSprite("interfacedata/downbt_down");
			_leftSprNormal = SpritesPool.loadSprite("interfacedata/leftbt_up");
			_leftSprPressed = SpritesPool.loadSprite("interfacedata/leftbt_down");
			_rightSprNormal = SpritesPool.loadSprite("interfacedata/rightbt_up");
			_rightSprPressed = SpritesPool.loadSprite("interfacedata/rightbt_down");
			
			// This test is true for logic.Stage and for any subclass of it.
			if (typeof(logic.Stage).IsAssignableFrom(platform.GetType()))
			{
				// Both branches hide and drop the special buttons, so leftSpecialBtnRects and
				// rightSpecialBtnRects stay null below.
				if (_rightSpecialRndr != null) _rightSpecialRndr.enabled = false;		_rightSpecialRndr = null;	rightSpecialBtn = null;
				if (_leftSpecialRndr != null) _leftSpecialRndr.enabled = false;		_leftSpecialRndr = null;	leftSpecialBtn = null;

				_upRndr.enabled = true;
				_downRndr.enabled = true;
			}
			else
			{
				if (_rightSpecialRndr != null) _rightSpecialRndr.enabled = false;		_rightSpecialRndr = null;	rightSpecialBtn = null;
				if (_leftSpecialRndr != null) _leftSpecialRndr.enabled = false;		_leftSpecialRndr = null;	leftSpecialBtn = null;

				_upRndr.enabled = false;
				_downRndr.enabled = false;		
				// Nulling the renderers and objects makes the rect-building blocks below skip up
				// and down, so InputManager receives null lists for them.
				_upRndr = null;					_downRndr = null;
				upBtn = null;					upBtnSub = null;
				downBtn = null;					downBtnSub = null;
			}
			
			if (_leftSpecialRndr != null)
			{
				_leftSpecialRndr.sprite = _leftSprNormal;
			}
			
			if (_rightSpecialRndr != null)
			{
				_rightSpecialRndr.sprite = _rightSprNormal;
			}

			misc.RectList upBtnRects = null;
			misc.RectList downBtnRects = null;

			if (_upRndr != null)
			{
				_upRndr.sprite = _upSprNormal;
				upBtnRects = new misc.RectList();

				// This block is reached only in the Stage case, so the up list gets three rects:
				// button, sub and sprite.
				if (typeof(logic.Stage).IsAssignableFrom(platform.GetType()))
				{
					upBtnRects.Add(upBtn.GetComponent<RectTransform>());
					upBtnRects.Add(upBtnSub.GetComponent<RectTransform>());
				}
				upBtnRects.Add(upBtnSpr.GetComponent<RectTransform>());
			}

			if (_downRndr != null)
			{
				_downRndr.sprite = _downSprNormal;
				downBtnRects = new misc.RectList();
				downBtnRects.Add(downBtn.GetComponent<RectTransform>());
				downBtnRects.Add(downBtnSub.GetComponent<RectTransform>());
				downBtnRects.Add(downBtnSpr.GetComponent<RectTransform>());
			}
			
			misc.RectList leftSpecialBtnRects = null;

			if (leftSpecialBtn != null)
			{
				leftSpecialBtnRects = new misc.RectList();
				leftSpecialBtnRects.Add(leftSpecialBtn.GetComponent<RectTransform>());
			}
			
			misc.RectList rightSpecialBtnRects = null;

			if (rightSpecialBtn != null)
			{
				rightSpecialBtnRects = new misc.RectList();
				rightSpecialBtnRects.Add(rightSpecialBtn.GetComponent<RectTransform>());
			}

            // Null lists go to InputManager for each button that was removed.
            _platform.InputManager.setup(upBtnRects, downBtnRects, leftSpecialBtnRects, rightSpecialBtnRects);
		}
		
		public void releaseGameObjects()
		{

		}
		
		public void viewUpdate(float dt)
		{
			// Comparing with the cached state means a sprite is reassigned only on a press or
			// release, not every frame.
			if (_platform.InputManager.UpPressed != _upPressed)
			{
				_upPressed = _platform.InputManager.UpPressed;
				if (_upRndr != null)
				{
					_upRndr.sprite = (_upPressed ? _upSprPressed : _upSprNormal);
				}
			}

			if (_platform.InputManager.DownPressed != _downPressed)
			{
				_downPressed = _platform.InputManager.DownPressed;
				if (_downRndr != null)
				{
					_downRndr.sprite = (_downPressed ? _downSprPressed : _downSprNormal);
				}
			}

			if (_platform.InputManager.LeftSpecialPressed != _leftSpecialPressed)
			{
				_leftSpecialPressed = _platform.InputManager.LeftSpecialPressed;

				if (_leftSpecialRndr != null)
				{
					_leftSpecialRndr.sprite = (_leftSpecialPressed ? _leftSprPressed : _leftSprNormal);
				}
			}

			if (_platform.InputManager.RightSpecialPressed != _rightSpecialPressed)
			{
				_rightSpecialPressed = _platform.InputManager.RightSpecialPressed;

				if (_rightSpecialRndr != null)
				{
					_rightSpecialRndr.sprite = (_rightSpecialPressed ? _rightSprPressed : _rightSprNormal);
				}
			}
		}
	}
}
