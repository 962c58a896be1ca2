/*
 * Loads stage data from JSON with LitJson, from Unity Resources or from an AssetBundle, and turns
 * it into a Level config and a list of Modules, which it then pushes into stage logic and stage
 * views. loadStage reads the stage file and fills a StageConfig through readLevelConfig.
 * loadModules then picks one module file per moduleOrder entry and reads that module's config,
 * snippets and placements. The apply methods lay the modules end to end, placing holes, entities,
 * lane types, walls, images, backgrounds and BGM. They read _level and _modules, so they need a
 * successful loadStage first. Image placements share the static posUnitsList, so resetLane, then
 * addLane, then applyLanes must run in that order for each image.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using logic;
using misc;
using logic.level;
using view;
using LitJson;

namespace logic.level
{
	public class LevelSerializer
	{
		/// <summary>
		/// Set in loadStage only after readLevelConfig succeeds; the apply methods and getRandom
		/// read it without a null check.
		/// </summary>
		private Level _level;
		/// <summary>
		/// Modules in moduleOrder order; each module starts where the previous one ends, at the sum
		/// of the earlier lengths.
		/// </summary>
		private List<Module> _modules;

		public LevelSerializer() {}

		/// <summary>
		/// Resources.Load gives null for a missing asset or one that is not a TextAsset, and the
		/// overload then returns null.
		/// </summary>
		public static JsonData loadJsonFile(string file)
		{
			TextAsset jsonText = Resources.Load(file) as TextAsset;

			return loadJsonFile(jsonText);
		}

		/// <summary>
		/// Parses the whole text into a JsonData tree. Null is returned only for a missing asset;
		/// parse errors from LitJson are not caught here.
		/// </summary>
		public static JsonData loadJsonFile(TextAsset jsonText)
		{
			if (jsonText == null) {
				return null;
			}

			JsonReader jsonReader = new JsonReader(jsonText.ToString());

			JsonData json = JsonMapper.ToObject(jsonReader);
			
			return json;
		}

		/// <summary>
		/// Appends every string in the root "stages" array to stagesList. The final check counts
		/// the whole list, so a list passed in non-empty returns true even when the file names no
		/// stages.
		/// </summary>
		public static bool loadGame(string gameFile, List<string> stagesList)
		{
			JsonData root = loadJsonFile(gameFile);
			if (root == null) {
				return false;
			}

			JsonData jstages = root["stages"];
			for (int i = 0; i < jstages.Count; ++i) {
				stagesList.Add((string)jstages[i]);
			}

			if (stagesList.Count < 1) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// With no bundle, stageFile is a Resources path to the stage JSON. With a bundle,
		/// stageFile names a folder, and the asset is that folder's stage.json under
		/// Assets/Resources.
		/// </summary>
		public bool loadStage(string stageFile, AssetBundle bundle)
		{
			TextAsset jsonText;
			if (bundle == null) {
				jsonText = Resources.Load(stageFile) as TextAsset;
			}
			else {
				jsonText = bundle.LoadAsset<TextAsset>("Assets/Resources/" + stageFile + "/stage.json");
			}

			if (jsonText == null) {
				return false;
			}
			// The hash of the TextAsset object, taken from its GetHashCode before parsing, is
			// stored in the level config.
			int hash = jsonText.GetHashCode();


			JsonData root = loadJsonFile(jsonText);
			if (root == null) {
				return false;
			}


			Level level = new Level();
			level.config.hash = hash;

			// When the version check fails, false is returned before _level or _modules change, so
			// data from an earlier load stays in place.
			if (!readLevelConfig(root, level.config)) {
				return false;
			}
			
			// _level is replaced before the modules load, so a later failure in loadModules leaves
			// a new level with a partly filled module list.
			_level = level;
			_modules = new List<Module>();

			string stageFolder;
			if (bundle == null) {
				// Keeps the path up to and including the last slash; "stages/s1/stage" gives
				// "stages/s1/". With no slash, LastIndexOf gives -1 and the folder is empty.
				stageFolder = stageFile.Substring(0, stageFile.LastIndexOf("/") + 1);
			} else {
				stageFolder = "Assets/Resources/" + stageFile + "/";
			}
			
			// load modules
			return loadModules(_level.config, stageFolder, bundle);
		}

		/// <summary>
		/// For each moduleOrder name, looks up that module set, picks a random file and removes it
		/// from the set. Repeated uses of the same set in one stage therefore draw different files
		/// until one is left. config.moduleSets is changed in place. The first module that fails to
		/// load stops the loop with false.
		/// </summary>
		bool loadModules(StageConfig config, string stageFolder, AssetBundle bundle)
		{
			// load module - random
			
			for (int i = 0; i < config.moduleOrder.Count; ++i) {
				string order = config.moduleOrder[i];
				List<string> modules;
				if (!config.moduleSets.TryGetValue(order, out modules)) {
					return false;
				}

				// Next() is never negative, so the modulo gives an index in range; for example, 17
				// with 3 modules gives index 2. An empty set divides by zero.
				int rand = G.random.Next() % modules.Count;
				string moduleName = modules[rand];
				// The last remaining file is kept, so later orders that name the same set still
				// find a module.
				if (modules.Count > 1) {
					modules.RemoveAt(rand);
				}

				JsonData root;

				AssetBundle localBundle = null;
				// Only names starting with "./" resolve against the stage folder and use the
				// bundle. "./m1" with folder "Assets/Resources/s1/" loads
				// "Assets/Resources/s1/m1.json" from the bundle. Other names load from Resources
				// even when a bundle is given.
				if (moduleName.StartsWith("./")) {
					moduleName = stageFolder + moduleName.Remove(0, 2);
					localBundle = bundle;
				}
				if (localBundle != null) {
					root = loadJsonFile(bundle.LoadAsset<TextAsset>(moduleName + ".json"));
				} else {
					root = loadJsonFile(moduleName);
				}
				if (root == null) {
					return false;
				}


				
				Module module = new Module();

				// moduleName is stored as config.moduleFile and is later the base for "&" image
				// paths in readImgPlacement.
				if (!readModuleConfig(root, config.laneUnits, config.laneTypes, config.wallUnits, module.config, moduleName, localBundle, false)) {
					return false;
				}
				// Copied from the level before readPlacements, because resetLane fills every lane
				// of an image placement with this base unit.
				module.config.laneUnitBase = config.laneUnitBase;
				
				// Included snippets go in first. readSnippets skips names already present, so on a
				// name clash an included snippet wins over one defined in the module.
				readAdditionalSnippets(root, module.snippets);
				readSnippets(root, module.snippets);
				
				readPlacements(root, config, module.config, module.placements);
				
				_modules.Add(module);
			}
			return true;
		}

		public bool save()
		{
			return false;
		}

		public System.Random getRandom()
		{
			return _level.config.random;
		}

		/// <summary>
		/// Resets BPM and hero physics, sums the module lengths into the stage length, and takes
		/// the spawn lane from the first module, which throws when _modules is empty. Placements
		/// are applied before resetStage receives the level config.
		/// </summary>
		public bool applyAllToStageLogic(Stage stage)
		{
			stage.Name = _level.config.name;

			Common.resetBPM(_level.config.bpm);
			stage.Hero.configurePhysics(Common.lanesYDistance);

			// Total floor length is the sum of module lengths; modules of 40 and 60 give 100.
			uint stageFloorLength = 0;
			for (int m = 0; m < _modules.Count; ++m) {
				stageFloorLength += _modules[m].config.length;
			}
			stage.Game.SpawnLane = (Floor)_modules[0].config.spawnLane;
			stage.Camera.setup(stageFloorLength, stage.Game.SpawnLane);
			
			stage.Game.StageLength = (int)stageFloorLength;
			stage.Game.IsTutorial = _level.config.isTutorial;

			applyPlacementsToStageLogic(stage);

			stage.Game.resetStage(_level.config);

			return true;
		}
		
		/// <summary>
		/// Clears holes over the whole length, sets lane types per module at its offset, then
		/// places holes and entities. After that it arranges lane data, builds walls from lanes,
		/// adds random wall holes, tops the highest wall and finally picks wall types from
		/// neighbours. Each wall step reads the results of the one before it.
		/// </summary>
		public bool applyPlacementsToStageLogic(Stage stage)
		{
			uint stageFloorLength = 0;
			for (int m = 0; m < _modules.Count; ++m) {
				stageFloorLength += _modules[m].config.length;
			}

			// lanes
			for (Floor floor = Floor.NO_1; floor <= (Floor)stage.LanesCount; floor = floor + 1) {
				Lane lane = stage.getLane(floor);
				
				lane.clearHoles(stageFloorLength);
			}

			// Offset of the current module; with lengths 40 and 60, modules start at 0 and 40.
			UnitPos modulePos = UnitPos.NO_0;
			for (int m = 0; m < _modules.Count; ++m) {

				for (Floor floor = Floor.NO_1; floor <= (Floor)stage.LanesCount; floor = floor + 1) {
					Lane lane = stage.getLane(floor);
					
					lane.setupLaneTypes(modulePos, _modules[m].config.length, _modules[m].config.lanePosTypes);
				}

				modulePos = modulePos + _modules[m].config.length;
			}

			// elements
			modulePos = UnitPos.NO_0;
			for (int m = 0; m < _modules.Count; ++m) {
				foreach (var _placement in _modules[m].placements) {
					BasicPlacement basicPlacement = null;
					SnippetPlacement snippetPlacement = null;
					// The check uses exact types, so subclasses of either placement type are
					// skipped by the continue below.
					if (_placement.GetType() == typeof(BasicPlacement)) {
						basicPlacement = (BasicPlacement)_placement;
					}
					else if (_placement.GetType() == typeof(SnippetPlacement)) {
						snippetPlacement = (SnippetPlacement)_placement;
					}
					else {
						continue;
					}

					Elements elements = null;
					HashSet<uint> poses = new HashSet<uint>();
					if (basicPlacement != null) {
						elements = basicPlacement.elements;
						poses = new HashSet<uint>();
						// A basic placement is used once, at offset 0, so its element positions
						// are relative to the module start.
						poses.Add(0);
					}
					else if (snippetPlacement != null) {
						Snippet snippet;
						// An unknown snippet name leaves elements null, and the check below skips
						// the placement.
						if (_modules[m].snippets.TryGetValue(snippetPlacement.name, out snippet)) {
							elements = snippet.elements;
						}
						poses = snippetPlacement.poses;
					}

					if (elements == null || poses == null) {
						continue;
					}
					
					// End of this module on the stage axis. It drops positions at or past the end
					// and is passed on as the limit when holes and entities are added.
					uint nextModulePos = (uint)modulePos + _modules[m].config.length;
					foreach (var _snippetPos in poses) {
						// A module at 40 with pose 5 gives 45; with length 60, the end is 100, so
						// pose 60 (100) is skipped.
						UnitPos snippetPos = _snippetPos + modulePos;

						if ((uint)snippetPos >= nextModulePos) {
							continue;
						}

						// hole
						foreach (Hole h in elements.holes) {
							// Elements whose lane is outside 1..LanesCount are skipped here and in
							// each loop below.
							if (h.lane < 1 || h.lane > stage.LanesCount) {
								continue;
							}
							stage.getLane((Floor)h.lane).addHoles(h, snippetPos, (UnitPos)nextModulePos);
						}

						// obstacle
						foreach (Obstacle o in elements.obstacles) {
							if (o.lane < 1 || o.lane > stage.LanesCount) {
								continue;
							}
							stage.EntityManager.add(o, snippetPos, nextModulePos);
						}

						// item
						foreach (Item i in elements.items) {
							if (i.lane < 1 || i.lane > stage.LanesCount) {
								continue;
							}
							stage.EntityManager.add(i, snippetPos, nextModulePos);
						}

						// monster
						foreach (Monster m2 in elements.monsters) {
							if (m2.lane < 1 || m2.lane > stage.LanesCount) {
								continue;
							}
							stage.EntityManager.add(m2, snippetPos, nextModulePos);
						}

						// equipment
						foreach (Equipment e in elements.equipments) {
							if (e.lane < 1 || e.lane > stage.LanesCount) {
								continue;
							}
							stage.EntityManager.add(e, snippetPos, nextModulePos);
						}
					}
				}
				modulePos = modulePos + _modules[m].config.length;
			}

			uint len = 1;
			for (Floor floor = Floor.NO_1; floor <= (Floor)stage.LanesCount; floor = floor + 1) {
				Lane lane = stage.getLane(floor);

				lane.arrangeData(len);
			}


			Wall thisWall, upperWall;
			// Walls are built from the top minus one down to floor 1, each from the lane of the
			// same number. Because the loop descends, the wall above is already built when
			// addGradual reads it; the highest wall in this range has no upper wall yet.
			for (Floor floor = (Floor)stage.WallsCount - 1; floor >= Floor.NO_1; --floor) {
				thisWall = stage.getWall(floor);
				thisWall.makeWallFromLane(stage.getLane(floor));
				if (floor < (Floor)stage.WallsCount - 1) {
					upperWall = stage.getWall(floor + 1);
					thisWall.addGradual(upperWall);
				}
			}

			// wall holes

			modulePos = UnitPos.NO_0;
			for (int m = 0; m < _modules.Count; ++m) {
				// Wall floor 1 gets no random holes. The others get holes over each module span,
				// using the level's wallSetting frequency and size range.
				for (Floor floor = (Floor)stage.WallsCount - 1; floor >= Floor.NO_1; --floor) {
					thisWall = stage.getWall(floor);
					if (floor == Floor.NO_1) {
						continue;
					}

					thisWall.addRandomHoles(modulePos, _modules[m].config.length,
					                        _level.config.wallSetting.holeFrequency,
					                        _level.config.wallSetting.holeSizeMin, _level.config.wallSetting.holeSizeMax);
				}

				modulePos = modulePos + _modules[m].config.length;
			}


			// The top wall, numbered WallsCount, is built from the wall below it after that wall
			// has its random holes.
			thisWall = stage.getWall((Floor)stage.WallsCount);
			thisWall.makeWallTopper(stage.getWall((Floor)stage.WallsCount - 1));


			// The top wall gets no upper neighbour and floor 1 gets no lower one.
			for (Floor floor = (Floor)stage.WallsCount; floor >= Floor.NO_1; --floor) {
				thisWall = stage.getWall(floor);
				Wall upWall = (floor == (Floor)stage.WallsCount) ? null : stage.getWall(floor + 1);
				Wall downWall = (floor == Floor.NO_1) ? null : stage.getWall(floor - 1);
				thisWall.decideTypes(upWall, downWall);
			}



			return true;
		}

		/// <summary>
		/// Returns false at the first missing view. Views handled before that point have already
		/// been updated.
		/// </summary>
		public bool applyAllToStageView(StageViewParent stageViewParent)
		{
			// lanes

			LanesView lanesView = stageViewParent.GetView<LanesView>();
			if (lanesView == null) {
				return false;
			}
			// The total tile entries over all modules size the lane image pool before images are
			// added per module at their offsets.
			int lanesCount = 0;
			for (int i = 0; i < _modules.Count; ++i) {
				lanesCount += _modules[i].config.lanes.Length;
			}
			lanesView.initImages(lanesCount);
			
			UnitPos pos = UnitPos.NO_0;
			for (int i = 0; i < _modules.Count; ++i) {
				lanesView.addImages(pos, _modules[i].config.length, _modules[i].config.lanes);
				pos = pos + _modules[i].config.length;
			}

			
			// walls
			
			WallsView wallsView = stageViewParent.GetView<WallsView>();
			if (wallsView == null) {
				return false;
			}
			// Walls are sized and placed the same way as lanes, from each module's wall tiles.
			int wallsCount = 0;
			for (int i = 0; i < _modules.Count; ++i) {
				wallsCount += _modules[i].config.walls.Length;
			}
			wallsView.initImages(wallsCount);
			
			pos = UnitPos.NO_0;
			for (int i = 0; i < _modules.Count; ++i) {
				wallsView.addImages(pos, _modules[i].config.length, _modules[i].config.walls);
				pos = pos + _modules[i].config.length;
			}


			// BG
			BackgroundView bgView = stageViewParent.GetView<BackgroundView>();
			if (bgView == null) {
				return false;
			}
			bgView.setPosBGs(_level.config.posBGs);

			BGM bgm = stageViewParent.GetView<BGM>();
			if (bgm == null) {
				return false;
			}
            //音楽呼び出し
			bgm.initialize(_level.config.BGM, true);
			
			return true;
		}


		/// <summary>
		/// Every value comes from the "config" object. Required keys are read without checks; mode,
		/// wallSetting, shopBoosts and elementColors are checked with Keys.Contains first. A
		/// version other than Common.levelVersion returns false before anything else is read.
		/// posBGs is cleared, but moduleSets, moduleOrder, shopBoosts and elementColors are only
		/// appended to.
		/// </summary>
		public static bool readLevelConfig(JsonData root, StageConfig config, bool forVillage = false)
		{
			config.version = (string)root["config"]["version"];
			if (config.version != Common.levelVersion) {
				return false;
			}
			string randomSeed = (string)root["config"]["randomSeed"];
			// The seed string becomes an int through its hash code. This Random later drives
			// random element choices in image placements and is returned by getRandom.
			config.random = new System.Random(randomSeed.GetHashCode());
			config.U = (float)(double)root["config"]["U"];
			config.bpm = (int)root["config"]["bpm"];
			config.name = (string)root["config"]["name"];
			config.title = (string)root["config"]["title"];
			config.description = (string)root["config"]["description"];

			config.isTutorial = false;
			// Only mode "tutorial" sets the flag; a missing key or any other value leaves it
			// false.
			if (root["config"].Keys.Contains("mode")) {
				string mode = (string)root["config"]["mode"];
				if (mode == "tutorial") {
					config.isTutorial = true;
				}
			}

			config.BGM = (string)root["config"]["BGM"];

			JsonData laneUnitsData = root["config"]["laneUnits"];
			// For village data, lane units are read in the binary-keyed tile form and laneTypes is
			// left unfilled.
			if (forVillage) {
				readTileUnits(laneUnitsData, config.laneUnits);
			} else {
				readLaneUnits(laneUnitsData, config.laneUnits, config.laneTypes);
			}

			JsonData wallUnitsData = root["config"]["wallUnits"];
			readTileUnits(wallUnitsData, config.wallUnits);

			JsonData goalData = root["config"]["goal"];
			readGoalConfig(goalData, config.goal);

			JsonData bgsData = root["config"]["BGs"];
			config.posBGs.Clear();
			for (int i = 0; i < bgsData.Count; ++i) {
				StageConfig.PosBG posBG = new StageConfig.PosBG();
				config.posBGs.Add(posBG);

				var bgData = bgsData[i];
				posBG.pos = (int)bgData["pos"];
				JsonData layersData = bgData["layers"];
				for (int j = 0; j < layersData.Count; ++j) {
					var layerData = layersData[j];
					float distance = (float)(double)layerData["distance"];
					// A layer with distance 0 or an empty sprite name is dropped, but its
					// background entry is still kept.
					if (distance == 0.0f) {
						continue;
					}
					string sprite = (string)layerData["sprite"];
					if (sprite == string.Empty) {
						continue;
					}
					StageConfig.BGLayer bgLayer = new StageConfig.BGLayer();
					bgLayer.distance = distance;
					bgLayer.spriteName = sprite;
					posBG.bgLayers.Add(bgLayer);
				}
			}

			// Each set maps a name to a list of module files. moduleOrder lists set names, which
			// loadModules looks up.
			JsonData moduleSetsData = root["config"]["moduleSets"];
			for (int i = 0; i < moduleSetsData.Count; ++i) {
				var moduleSetData = moduleSetsData[i];
				string name = (string)moduleSetData["name"];
				List<string> modules = new List<string>();
				config.moduleSets.Add(name, modules);
				JsonData moduleFilesData = moduleSetData["modules"];
				for (int k = 0; k < moduleFilesData.Count; ++k) {
					modules.Add((string)moduleFilesData[k]);
				}
			}
			JsonData modulesData = root["config"]["moduleOrder"];
			for (int i = 0; i < modulesData.Count; ++i) {
				string moduleName = (string)modulesData[i];
				config.moduleOrder.Add(moduleName);
			}

			if (root["config"].Keys.Contains("wallSetting")) {
				config.wallSetting.holeFrequency = (float)(double)root["config"]["wallSetting"]["holeFrequency"];
				config.wallSetting.holeSizeMin = (int)root["config"]["wallSetting"]["holeSizeMin"];
				config.wallSetting.holeSizeMax = (int)root["config"]["wallSetting"]["holeSizeMax"];
			}

			if (root["config"].Keys.Contains("shopBoosts")) {
				JsonData shopBoostsData = root["config"]["shopBoosts"];
				for (int i = 0; i < shopBoostsData.Count; ++i) {
					var shopBoostData = shopBoostsData[i];
					StageConfig.ShopBoost shopBoost = new StageConfig.ShopBoost();
					config.shopBoosts.Add(shopBoost);

					shopBoost.prob = (int)shopBoostData["prob"];
					shopBoost.name = (string)shopBoostData["name"];
					shopBoost.nameEng = (string)shopBoostData["nameEng"];
					shopBoost.desc = (string)shopBoostData["description"];
					shopBoost.price = (int)shopBoostData["price"];
					shopBoost.icon = (string)shopBoostData["icon"];
					shopBoost.image = (string)shopBoostData["image"];
				}
			}

			if (root["config"].Keys.Contains("elementColors")) {
				JsonData elementColors = root["config"]["elementColors"];
				for (int i = 0; i < elementColors.Count; ++i) {
					var elementColor = elementColors[i];
					string type = (string)elementColor["type"];
					// elementColors is keyed by the pixel color parsed from hex and packed into a
					// uint. readImgPlacement looks pixels up by that same value.
					uint color = Helper.Color32ToUInt(Helper.ParseHexColor((string)elementColor["color"]));
					// An entry with "names" holds one list per position, each a flat list of
					// probability and name pairs. [[0.5,"a",0.5,"b"]] gives one position with two
					// equally likely names. An entry that has neither "names" nor "name" is
					// ignored.
					if (elementColor.Keys.Contains("names")) {
						StageConfig.TypeAndName item = new StageConfig.TypeAndNames();
						config.elementColors.Add(color, item);
						item.name = string.Empty;
						item.type = type;
						
						StageConfig.TypeAndNames typeAndNames = (StageConfig.TypeAndNames)item;
						JsonData possData = elementColor["names"];
						for (int p = 0; p < possData.Count; ++p) {
							var posData = possData[p];
							StageConfig.TypeAndNames.OnePos onePos = new StageConfig.TypeAndNames.OnePos();
							typeAndNames.poses.Add(onePos);
							// Reads values two at a time, so each position list must hold an even
							// number of values.
							for (int n = 0; n < posData.Count; n += 2) {
								var probData = posData[n];
								var nameData = posData[n + 1];
								StageConfig.TypeAndNames.OnePos.OneName oneName = new StageConfig.TypeAndNames.OnePos.OneName();
								onePos.names.Add(oneName);
								
								oneName.prob = (float)(double)probData;
								oneName.name = (string)nameData;

							}
						}
					} else if (elementColor.Keys.Contains("name")) {
						string name = (string)elementColor["name"];
						StageConfig.TypeAndName item = new StageConfig.TypeAndName();
						config.elementColors.Add(color, item);
						item.type = type;
						item.name = name;
						
						// A "laneUnitBase" color also sets the level's base lane unit, which
						// loadModules copies into each module.
						if (item.type == "laneUnitBase") {
							config.laneUnitBase = item.name;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Maps each unit name to an object whose keys are binary strings. For example, "101"
		/// becomes key 5, holding a list of image file names.
		/// </summary>
		static bool readTileUnits(JsonData tileUnitsData, StageConfig.TileUnits tileUnits)
		{
			foreach (var key in tileUnitsData.Keys) {
				StageConfig.TileImages tileImages = new StageConfig.TileImages();
				tileUnits.Add(key, tileImages);

				JsonData tilesData = tileUnitsData[key];

				foreach (var tilesKey in tilesData.Keys) {
					uint binTileKey = Convert.ToUInt32(tilesKey, 2);

					StageConfig.Files files = new StageConfig.Files();
					tileImages.Add(binTileKey, files);

					JsonData filesData = tilesData[tilesKey];
					for (int k = 0; k < filesData.Count; ++k) {
						files.Add(filesData[k].ToString());
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Maps each unit name to {laneType, images}. The index of each images entry becomes its
		/// key, and laneType is stored under the same unit name.
		/// </summary>
		static bool readLaneUnits(JsonData tileUnitsData, StageConfig.TileUnits tileUnits, StageConfig.LaneTypes laneTypes)
		{
			foreach (var key in tileUnitsData.Keys) {
				StageConfig.TileImages tileImages = new StageConfig.TileImages();
				tileUnits.Add(key, tileImages);
				
				JsonData tilesData = tileUnitsData[key];
				laneTypes.Add(key, (int)tilesData["laneType"]);
				JsonData imagesData = tilesData["images"];
				for (int i = 0; i < imagesData.Count; ++i) {
					uint binTileKey = (uint)(i);
					
					StageConfig.Files files = new StageConfig.Files();
					tileImages.Add(binTileKey, files);
					
					JsonData filesData = imagesData[i];
					for (int k = 0; k < filesData.Count; ++k) {
						files.Add(filesData[k].ToString());
					}
				}
			}
			return true;
		}

		static bool readGoalConfig(JsonData goalData, StageConfig.Goal goal)
		{
			goal.title = (string)goalData["title"];
			goal.desc = (string)goalData["description"];
			// The success array must have room for at least four entries.
			goal.success[0] = (string)goalData["success0"];
			goal.success[1] = (string)goalData["success1"];
			goal.success[2] = (string)goalData["success2"];
			goal.success[3] = (string)goalData["success3"];
			if (goalData.Keys.Contains("limitTime")) {
				// The limit is multiplied by 100 and truncated, so 12.5 gives 1250. A missing key
				// gives 0.
				goal.limitTimeMS = (int)((double)goalData["limitTime"] * 100);
			} else {
				goal.limitTimeMS = 0;
			}
			goal.type = (string)goalData["type"];


			// "alive" and unknown types read no conditions. "time" conditions use the same ×100
			// scaling in count; item, monster and coin read a target name and det/undet pairs.
			if (goal.type == "alive") {
			} else if (goal.type == "time") {
				JsonData condsData = goalData["conditions"];
				for (int i = 0; i < condsData.Count; ++i) {
					int time = (int)((double)condsData[i] * 100);
					StageConfig.Goal.Condition cond = new StageConfig.Goal.Condition();
					goal.conditions.Add(cond);
					cond.count = time;
				}
			} else if (goal.type == "item" || goal.type == "monster" || goal.type == "coin") {
				goal.targetName = (string)goalData["targetName"];

				JsonData condsData = goalData["conditions"];
				for (int i = 0; i < condsData.Count; ++i) {
					var condData = condsData[i];
					StageConfig.Goal.Condition cond = new StageConfig.Goal.Condition();
					goal.conditions.Add(cond);
					cond.det = (float)(double)condData["det"];
					cond.undet = (float)(double)condData["undet"];
				}
			}

			JsonData rewardsData = goalData["rewards"];
			for (int i = 0; i < rewardsData.Count; ++i) {
				int reward = (int)(rewardsData[i]);
				goal.rewards.Add(reward);
			}

			if (goalData.Keys.Contains("otherHeroes")) {
				JsonData otherHeroesData = goalData["otherHeroes"];
				for (int i = 0; i < otherHeroesData.Count; ++i) {
					string type = (string)otherHeroesData[i];
					// Hero names that resolve to NONE are dropped.
					BaseHero.HeroType heroType = Helper.GetHeroType(type);
					if (heroType == BaseHero.HeroType.NONE) {
						continue;
					}
					goal.otherHeroes.Add(heroType);
				}
			}

			if (goalData.Keys.Contains("startBubbleChat")) {
				goal.startBubbleChat = (string)goalData["startBubbleChat"];
			} else {
				goal.startBubbleChat = string.Empty;
			}

			return true;
		}

		/// <summary>
		/// Checks the version against Common.moduleVersion first. The "lanes" key is optional, but
		/// "walls" is required. forVillage skips lane types, leaving lanePosTypes unset here.
		/// </summary>
		public static bool readModuleConfig(JsonData root, StageConfig.TileUnits laneUnits, StageConfig.LaneTypes laneTypes, StageConfig.TileUnits wallUnits, ModuleConfig config, string moduleName, AssetBundle bundle, bool forVillage = false)
		{
			config.version = (string)root["config"]["version"];
			if (config.version != Common.moduleVersion) {
				return false;
			}
			
			config.moduleFile = moduleName;
			config.assetBundle = bundle;
			
			config.length = (uint)(int)root["config"]["length"];

			config.spawnLane = (int)root["config"]["spawnLane"];

			if (root["config"].Keys.Contains("lanes")) {
				JsonData lanesData = root["config"]["lanes"];
				readTiles(lanesData, config.length, laneUnits, ref config.lanes);

				if (!forVillage) {
					readLanesMore(lanesData, config.length, laneTypes, ref config.lanePosTypes);
				}
			}
			JsonData wallsData = root["config"]["walls"];
			readTiles(wallsData, config.length, wallUnits, ref config.walls);

			return true;
		}
		
		/// <summary>
		/// Each entry is [pos, unit for lane 1, unit for lane 2, ...]. Slot 0 of tileImages stays
		/// null, so lane numbers index the array directly. Positions at or past the length are
		/// dropped, except 0; with length 40, pos 39 is kept and 40 is dropped.
		/// </summary>
		static bool readTiles(JsonData tilesData, uint length, StageConfig.TileUnits tileUnits, ref ModuleConfig.Tile[] tiles)
		{
			List<ModuleConfig.Tile> tileList = new List<ModuleConfig.Tile>();
			for (int i = 0; i < tilesData.Count; ++i) {
				var tileData = tilesData[i];
				uint pos = (uint)(int)tileData[0];
				if (pos >= length && pos != 0) {
					continue;
				}

				ModuleConfig.Tile tile = new ModuleConfig.Tile();
				tileList.Add(tile);
				tile.pos = pos;
				tile.tileImages = new StageConfig.TileImages[tileData.Count];
				for (int j = 1; j < tileData.Count; ++j) {
					tile.tileImages[j] = tileUnits[tileData[j].ToString()];
				}
			}
			tiles = tileList.ToArray();
			return true;
		}

		/// <summary>
		/// Has the same shape as readTiles, but stores each unit's laneType number instead of its
		/// images.
		/// </summary>
		static bool readLanesMore(JsonData tilesData, uint length, StageConfig.LaneTypes laneTypes, ref ModuleConfig.LanePosType[] lanePosTypes)
		{
			List<ModuleConfig.LanePosType> lanePosTypeList = new List<ModuleConfig.LanePosType>();
			for (int i = 0; i < tilesData.Count; ++i) {
				var tileData = tilesData[i];
				uint pos = (uint)(int)tileData[0];
				if (pos >= length && pos != 0) {
					continue;
				}
				
				ModuleConfig.LanePosType lanePosType = new ModuleConfig.LanePosType();
				lanePosTypeList.Add(lanePosType);
				lanePosType.pos = pos;
				lanePosType.laneTypes = new int[tileData.Count];
				for (int j = 1; j < tileData.Count; ++j) {
					lanePosType.laneTypes[j] = laneTypes[tileData[j].ToString()];
				}
			}
			lanePosTypes = lanePosTypeList.ToArray();
			return true;
		}

		/// <summary>
		/// Include paths always load from Resources, even for bundle modules. Null paths and
		/// missing files are skipped. False only means the key is absent.
		/// </summary>
		static bool readAdditionalSnippets(JsonData root, Snippets snippets)
		{
			if (!root["config"].Keys.Contains("include")) {
				return false;
			}
			JsonData includesData = root["config"]["include"];
			for (int i = 0; i < includesData.Count; ++i) {
				string filePath = (string)includesData[i];
				if (filePath == null) {
					continue;
				}

				JsonData json = loadJsonFile(filePath);
				if (json == null) {
					continue;
				}

				readSnippets(json, snippets);
			}
			return true;
		}

		/// <summary>
		/// Snippets with empty names are skipped. For duplicate names, the first definition read is
		/// kept.
		/// </summary>
		static bool readSnippets(JsonData root, Snippets snippets)
		{
			if (!root.Keys.Contains("snippets")) {
				return false;
			}
			JsonData snippetsData = root["snippets"];
			for (int i = 0; i < snippetsData.Count; ++i) {
				var snippetData = snippetsData[i];
				string snippetName = (string)snippetData["name"];
				if (snippetName == string.Empty) {
					continue;
				}
				if (snippets.ContainsKey(snippetName)) {
					continue;
				}
				Snippet snippet = new Snippet();
				snippets.Add(snippetName, snippet);
				JsonData elementsData = snippetData["elements"];
				readElements(elementsData, snippet.elements);
			}
			return true;
		}

		/// <summary>
		/// "basic" lists elements directly, "img" decodes them from an image, and "snippet" names a
		/// snippet plus a list of positions. Any other type is ignored, and "placements" is
		/// required.
		/// </summary>
		static bool readPlacements(JsonData root, StageConfig levelConfig, ModuleConfig moduleConfig, Placements placements)
		{
			JsonData placementsData = root["placements"];
			for (int i = 0; i < placementsData.Count; ++i) {
				var placementData = placementsData[i];
				string type = (string)placementData["type"];
				if (type == "basic") {
					BasicPlacement placement = new BasicPlacement();
					placements.Add(placement);
					JsonData elementsData = placementData["elements"];
					readElements(elementsData, placement.elements);
				} else if (type == "img") {

					BasicPlacement placement = new BasicPlacement();
					placements.Add(placement);

					readImgPlacement(placementData, levelConfig, moduleConfig, placement.elements);
				} else if (type == "snippet") {
					SnippetPlacement snippetPlacement = new SnippetPlacement();
					placements.Add(snippetPlacement);
					string name = (string)placementData["name"];
					snippetPlacement.name = name;
					JsonData positionsData = placementData["position"];
					for (int j = 0; j < positionsData.Count; ++j) {
						snippetPlacement.poses.Add((uint)(int)positionsData[j]);
					}
				}
			}
			return true;
		}

		static bool readImgPlacement(JsonData imgPlacementData, StageConfig levelConfig, ModuleConfig moduleConfig, Elements elements)
		{
			var elementColors = levelConfig.elementColors;

			string image = (string)imgPlacementData["image"];
			// A leading "&" appends the rest to the module file path; module "s1/m1" with "&_img"
			// gives "s1/m1_img".
			if (image.StartsWith("&")) {
				string localImagePath = image.Remove(0, 1);
				image = moduleConfig.moduleFile + localImagePath;
			}

			Texture2D texture;
			if (moduleConfig.assetBundle == null) {
				texture = Resources.Load<Texture2D>(image);
			}
			else {
				texture = moduleConfig.assetBundle.LoadAsset<Texture2D>(image + ".png");
			}
			if (texture == null) {
				return false;
			}

			Color32[] pixels = texture.GetPixels32();
			// The pixel array is copied out first, so unloading the texture does not affect it.
			Resources.UnloadAsset(texture);

			int length = (int)moduleConfig.length;

			Floor floor = Floor.NO_1;

			// The image is read as rows of width length, using the first row of each three-row
			// band: rows 1, 4, 7, 10 and 13 for floors 1 to 5. A pixel mapped to a non-item type
			// is ground; any other pixel opens a hole run. Ground at 0 and 1, hole at 2 to 4 and
			// ground at 5 give a hole at pos 2 with length 3.
			for (int height = 1; height < 16; height += 3, floor = floor + 1) {
				int preX = 0;
				bool preHole = false;
				for (int x = 0; x < length; ++x) {
					uint elementColor = Helper.Color32ToUInt(pixels[height * length + x]);

					StageConfig.TypeAndName typeAndName;
					if (elementColors.TryGetValue(elementColor, out typeAndName) && typeAndName.type != "item") {
						if (preHole) {
							addElementsToList<Hole>(string.Empty, (int)floor, 0, (uint)preX, (uint)(x - preX), elements.holes);
							preHole = false;
						}
						preX = x + 1;
					} else {
						// make hole
						preHole = true;
					}
				}
				// A hole run still open at the right edge is closed at the module length.
				if (preHole) {
					addElementsToList<Hole>(string.Empty, (int)floor, 0, (uint)preX, (uint)(length - (uint)preX), elements.holes);
				}
			}

			// Starts the static lane list with the base unit for every lane at pos 0, before the
			// pixel pass records lane unit changes.
			resetLane(moduleConfig);
			
			// Columns are the outer loop, so addLane sees positions in rising order. It compares
			// only with the last entry.
			for (int x = 0; x < length; ++x) {
				floor = Floor.NO_1;
				
				for (int height = 1; height < 16; height += 3, floor = floor + 1) {
					for (int _height = 0; _height < 3; ++_height) {

						// GetPixels32 lays out rows from bottom to top, so row 1 is the second row
						// from the bottom of the image.
						uint elementColor = Helper.Color32ToUInt(pixels[(height + _height) * length + x]);
						readElementsToListFromColors(elementColor, (int)floor, _height, (uint)x, elementColors, levelConfig, moduleConfig, elements);
					}
				}
			}

			// Replaces the lanes and lanePosTypes read from the module's "lanes" key with those
			// built from the image.
			applyLanes(moduleConfig.length, levelConfig.laneUnits, levelConfig.laneTypes, ref moduleConfig.lanes, ref moduleConfig.lanePosTypes);

			return true;
		}

		// only one element. Can not read multi elements in one color.
		static void readElementsToListFromColors(uint color, int lane, int height, uint pos, Dictionary<uint, StageConfig.TypeAndName> elementColors, StageConfig levelConfig, ModuleConfig moduleConfig, Elements elements)
		{
			StageConfig.TypeAndName typeAndName;
			if (!elementColors.TryGetValue(color, out typeAndName)) {
				return;
			}

			StageConfig.TypeAndNames typeAndNames = typeAndName as StageConfig.TypeAndNames;
			// The three rows of a band map to sub values -1, 0 and 1.
			int sub = height - 1;

			switch (typeAndName.type) {
			case "item":
				if (typeAndNames == null) {
					addElementsToList<Item>(typeAndName.name, lane, sub, pos, 1, elements.items);
				}
				else {
					addRandomElementsToList(typeAndNames.poses, lane, sub, pos, elements.items, levelConfig.random);
				}
				break;
			case "obstacle":
				if (typeAndNames == null) {
					addElementsToList<Obstacle>(typeAndName.name, lane, sub, pos, 1, elements.obstacles);
				} else {
					addRandomElementsToList(typeAndNames.poses, lane, sub, pos, elements.obstacles, levelConfig.random);
				}
				break;
			case "monster":
				if (typeAndNames == null) {
					addElementsToList<Monster>(typeAndName.name, lane, sub, pos, 1, elements.monsters);
				}
				else {
					addRandomElementsToList(typeAndNames.poses, lane, sub, pos, elements.monsters, levelConfig.random);
				}
				break;
			case "equipment":
				if (typeAndNames == null) {
					addElementsToList<Equipment>(typeAndName.name, lane, sub, pos, 1, elements.equipments);
				}
				else {
					addRandomElementsToList(typeAndNames.poses, lane, sub, pos, elements.equipments, levelConfig.random);
				}
				break;
			// Both lane unit types only record a lane change; other unknown types add nothing.
			case "laneUnitBase":
				addLane(typeAndName.name, lane, pos, moduleConfig);
				break;
			case "laneUnit":
				addLane(typeAndName.name, lane, pos, moduleConfig);
				break;
			}
		}

		static void addElementsToList<T>(string name, int lane, int sub, uint pos, uint length, List<T> set) where T : Element, new()
		{
			T element = new T();
			element.name = name;
			element.lane = lane;
			element.sub = sub;
			element.pos = pos;
			element.length = length;
			
			set.Add(element);
		}

		/// <summary>
		/// For each position i, draws a number in [0,100000) and picks the first name whose running
		/// probability total reaches it. The element is placed at pos + i. With probabilities 0.3
		/// and 0.5, a draw of 50000 picks the second name, and 90000 adds nothing.
		/// </summary>
		static void addRandomElementsToList<T>(List<StageConfig.TypeAndNames.OnePos> poses, int lane, int sub, uint pos, List<T> set, System.Random random) where T : Element, new()
		{
			for (int i = 0; i < poses.Count; ++i) {
				var onePos = poses[i];

				const int PER = 100000;
				int rand = random.Next(PER);

				int sum = 0;
				for (int j = 0; j < onePos.names.Count; ++j) {
					var oneName = onePos.names[j];
					int prob = (int)(oneName.prob * PER);
					sum += prob;
					if (sum >= rand) {
						addElementsToList<T>(oneName.name, lane, sub, pos + (uint)i, 1, set);
						break;
					}
				}

			}
		}

		/// <summary>
		/// Each entry is [name, lane, pos, length], and sub is always 0.
		/// </summary>
		static void readEachElements<T>(JsonData data, List<T> set) where T : Element, new()
		{
			for (int i = 0; i < data.Count; ++i) {
				var childData = data[i];
				addElementsToList<T>((string)childData[0], (int)childData[1], 0, (uint)(int)childData[2], (uint)(int)childData[3], set);
			}
		}

		/// <summary>
		/// Holes and antiholes are both [lane, pos, length] and go into the same list. Antiholes
		/// are told apart only by the name "anti". A non-object argument returns false with nothing
		/// read.
		/// </summary>
		static bool readElements(JsonData elementsData, Elements elements)
		{
			if (!elementsData.IsObject) {
				return false;
			}
			if (elementsData.Keys.Contains("holes")) {
				JsonData holesData = elementsData["holes"];
				for (int i = 0; i < holesData.Count; ++i) {
					var holeData = holesData[i];
					addElementsToList<Hole>(string.Empty, (int)holeData[0], 0, (uint)(int)holeData[1], (uint)(int)holeData[2], elements.holes);
				}
			}
			if (elementsData.Keys.Contains("antiholes")) {
				JsonData antiHolesData = elementsData["antiholes"];
				for (int i = 0; i < antiHolesData.Count; ++i) {
					var holeData = antiHolesData[i];
					addElementsToList<Hole>("anti", (int)holeData[0], 0, (uint)(int)holeData[1], (uint)(int)holeData[2], elements.holes);
				}
			}
			if (elementsData.Keys.Contains("obstacles")) {
				readEachElements<Obstacle>(elementsData["obstacles"], elements.obstacles);
			}
			if (elementsData.Keys.Contains("items")) {
				readEachElements<Item>(elementsData["items"], elements.items);
			}
			if (elementsData.Keys.Contains("monsters")) {
				readEachElements<Monster>(elementsData["monsters"], elements.monsters);
			}
			if (elementsData.Keys.Contains("equipments")) {
				readEachElements<Equipment>(elementsData["equipments"], elements.equipments);
			}
			return true;
		}

		static void resetLane(ModuleConfig moduleConfig)
		{
			posUnitsList.Clear();
			PosUnits posUnits = new PosUnits();
			posUnits.pos = 0;
			for (int i = 0; i < posUnits.floorUnits.Length; ++i) {
				posUnits.floorUnits[i] = moduleConfig.laneUnitBase;
			}
			posUnitsList.Add(posUnits);
		}

		/// <summary>
		/// This list is static and shared by every serializer. It is valid only between resetLane
		/// and applyLanes for one image.
		/// </summary>
		static List<PosUnits> posUnitsList = new List<PosUnits>();
		class PosUnits
		{
			public uint pos;
			/// <summary>
			/// One slot per lane plus slot 0, so lane numbers index it directly.
			/// </summary>
			public string[] floorUnits = new string[Common.lanesCount + 1];
		}

		/// <summary>
		/// Does nothing when the lane already has this unit. A change at the last entry's position
		/// overwrites that entry. Otherwise a new entry copies every lane: last {pos 0, lane 2 "A"}
		/// plus ("B", 2, 10) adds pos 10 with lane 2 "B".
		/// </summary>
		static void addLane(string name, int lane, uint pos, ModuleConfig moduleConfig)
		{
			var posUnits = posUnitsList[posUnitsList.Count - 1];
			if (posUnits.floorUnits[lane] != name) {
				if (posUnits.pos == pos) {
					posUnits.floorUnits[lane] = name;
					return;
				}

				PosUnits newPosUnits = new PosUnits();
				newPosUnits.pos = pos;
				newPosUnits.floorUnits = new string[posUnits.floorUnits.Length];
				posUnits.floorUnits.CopyTo(newPosUnits.floorUnits, 0);
				newPosUnits.floorUnits[lane] = name;
				posUnitsList.Add(newPosUnits);
			}
		}

		/// <summary>
		/// Turns each list entry into a tile and a lane type at its position, dropping positions at
		/// or past the length except 0. Every lane name from slot 1 up, including the base unit,
		/// must exist in both tileUnits and laneTypes.
		/// </summary>
		static void applyLanes(uint length, StageConfig.TileUnits tileUnits, StageConfig.LaneTypes laneTypes, ref ModuleConfig.Tile[] tiles, ref ModuleConfig.LanePosType[] lanePosTypes)
		{
			List<ModuleConfig.Tile> tileList = new List<ModuleConfig.Tile>();
			List<ModuleConfig.LanePosType> lanePosTypeList = new List<ModuleConfig.LanePosType>();
			for (int i = 0; i < posUnitsList.Count; ++i) {
				var posUnits = posUnitsList[i];
				uint pos = posUnits.pos;
				if (pos >= length && pos != 0) {
					continue;
				}
				
				ModuleConfig.Tile tile = new ModuleConfig.Tile();
				tileList.Add(tile);
				tile.pos = pos;
				tile.tileImages = new StageConfig.TileImages[posUnits.floorUnits.Length];

				ModuleConfig.LanePosType lanePosType = new ModuleConfig.LanePosType();
				lanePosTypeList.Add(lanePosType);
				lanePosType.pos = pos;
				lanePosType.laneTypes = new int[posUnits.floorUnits.Length];
				
				for (int j = 1; j < posUnits.floorUnits.Length; ++j) {
					tile.tileImages[j] = tileUnits[posUnits.floorUnits[j]];
					lanePosType.laneTypes[j] = laneTypes[posUnits.floorUnits[j]];
				}
			}
			tiles = tileList.ToArray();
			lanePosTypes = lanePosTypeList.ToArray();
		}
		

	}
}
