/*
 * Merges several inspector sprite lists into one lookup, keying each sprite by a folder-like
 * prefix for its list plus its name, and exposes it statically. GetSprites returns null until
 * Start completes, and the static reference follows whichever holder started last.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpritesHolder : MonoBehaviour {

	[Header("interfacedata")]
	public List<Sprite> interfacedataRoot = new List<Sprite>();

	[Header("stagedata")]
	public List<Sprite> stagedataRoot = new List<Sprite>();
	public List<Sprite> stagedataLanes = new List<Sprite>();
	public List<Sprite> stagedataWalls = new List<Sprite>();
	public List<Sprite> stagedataEntities = new List<Sprite>();
	public List<Sprite> stagedataItems = new List<Sprite>();
	public List<Sprite> stagedataEquipments = new List<Sprite>();

	[Header("backgrounddata")]
	public List<Sprite> backgrounddataRoot = new List<Sprite>();
	
	/// <summary>
	/// A sprite named X in stagedataLanes is stored under stagedata/lanes/X.
	/// </summary>
	private Dictionary<string, Sprite> Sprites = new Dictionary<string, Sprite>();

	private static SpritesHolder instance = null;

	// Use this for initialization
	void Start () {
		foreach (Sprite sprite in interfacedataRoot) {
			// Prefixes let the same name appear in different lists, but a repeated name within one
			// list makes Add throw and halts Start.
			Sprites.Add ("interfacedata/" + sprite.name, sprite);
		}

		foreach (Sprite sprite in stagedataRoot) {
			Sprites.Add ("stagedata/" + sprite.name, sprite);
		}

		foreach (Sprite sprite in stagedataLanes) {
			Sprites.Add ("stagedata/lanes/" + sprite.name, sprite);
		}

		foreach (Sprite sprite in stagedataWalls) {
			Sprites.Add ("stagedata/walls/" + sprite.name, sprite);
		}

		foreach (Sprite sprite in stagedataEntities) {
			Sprites.Add ("stagedata/entities/" + sprite.name, sprite);
		}

		foreach (Sprite sprite in stagedataItems) {
			Sprites.Add ("stagedata/items/" + sprite.name, sprite);
		}

		foreach (Sprite sprite in stagedataEquipments) {
			Sprites.Add ("stagedata/equipments/" + sprite.name, sprite);
		}

		foreach (Sprite sprite in backgrounddataRoot) {
			Sprites.Add ("backgrounddata/" + sprite.name, sprite);
		}

		// Set only after every list is loaded, so GetSprites never exposes a partly filled table.
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public static Dictionary<string, Sprite> GetSprites() {
		if (instance == null) {
			return null;
		}

		return instance.Sprites;
	}

}
