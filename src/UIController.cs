/*
 * Counts open interactive UI in one lazily created shared instance and keeps the root-level
 * EventSystem object active only while that count is above zero; each use or release rechecks it.
 */
using UnityEngine;

class UIController {
	private static UIController instance = null;

	private int _countInteractiveUI;

	private GameObject _eventSystem;

	private UIController() {
		_eventSystem = GameObject.Find ("/EventSystem"); 
	}

	public static UIController Instance() {
		if (instance == null) {
			instance = new UIController();
		}
		return instance;
	}

	public void use () {
		_countInteractiveUI++;
		checkEventSystem ();
	}

	public void release () {
		_countInteractiveUI--;
		// Clamping stops an unmatched release from needing two uses to turn input back on.
		if (_countInteractiveUI < 0) {
			_countInteractiveUI = 0;
		}
		checkEventSystem ();
	}

	public void checkEventSystem () {
		// Looked up again once a scene load has destroyed the one found before.
		if (_eventSystem == null) {
			_eventSystem = GameObject.Find ("/EventSystem");
		}
		if (_eventSystem == null) {
			return;
		}
		
		if (_countInteractiveUI == 0) {
			_eventSystem.SetActive (false);
		} else {
			_eventSystem.SetActive (true);
		}
	}
}
