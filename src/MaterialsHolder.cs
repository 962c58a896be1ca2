/*
 * Indexes inspector-assigned materials by name in Start and exposes the table statically; callers
 * get null until Start has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class MaterialsHolder : MonoBehaviour {

	public List<Material> Materials = new List<Material>();

	private Dictionary<string, Material> _materials = new Dictionary<string, Material>();

	private static MaterialsHolder instance = null;

	// Use this for initialization
	void Start () {
		foreach (Material material in Materials) {
			// If two materials share a name, Add throws and Start stops, so instance is not set
			// here.
			_materials.Add(material.name, material);
		}

		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public static Dictionary<string, Material> GetMaterials() {
		if (instance == null) {
			return null;
		}

		return instance._materials;
	}

}
