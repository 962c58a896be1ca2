using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static lookup of animator controllers by name; GetRuntimeAnimatorControllers returns null until
/// Start has run on an instance.
/// </summary>
public class AnimatorsHolder : MonoBehaviour {

	public List<RuntimeAnimatorController> Controllers = new List<RuntimeAnimatorController>();

	private Dictionary<string, RuntimeAnimatorController> _controllers = new Dictionary<string, RuntimeAnimatorController>();

	private static AnimatorsHolder instance = null;

	void Start () {
		foreach (RuntimeAnimatorController controller in Controllers) {
			_controllers.Add(controller.name, controller);
		}

		instance = this;
	}

	public static Dictionary<string, RuntimeAnimatorController> GetRuntimeAnimatorControllers() {
		if (instance == null) {
			return null;
		}

		return instance._controllers;
	}

}
