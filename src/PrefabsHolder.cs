/*
 * Builds a name-to-prefab table from the inspector list in Start and hands it out statically,
 * returning null until an instance's Start finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabsHolder : MonoBehaviour {

	public List<GameObject> Prefabs = new List<GameObject>();

	private Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

	private static PrefabsHolder instance = null;

	// Use this for initialization
	void Start () {
		foreach (GameObject prefab in Prefabs) {
			_prefabs.Add(prefab.name, prefab);
		}

		// Assigned last, so a later holder's Start replaces the shared table.
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public static Dictionary<string, GameObject> GetPrefabs() {
		if (instance == null) {
			return null;
		}

		return instance._prefabs;
	}

}
