// The start's stand-in for the scene's asset registries as the editor filled them: the names of
// the prefabs, sprites and animator controllers that the scripts and the game's data ask for, each
// given as a blank placeholder (Resources.Load).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using logic;

namespace Example
{
    public static class Assets
    {
        /// <summary>
        /// Prefabs that the views instantiate, with the effects of view/EffectsView.cs.
        /// </summary>
        static readonly string[] _prefabs = {
            "BasicEntity", "ChapterItem", "ChapterItemEmpty", "ChapterPage", "HeartTree", "HelpSignpost",
            "HeroEntity", "LevelBtn", "PageBullet", "PortalGate", "Signpost", "StageItem", "StageItemGoToChapter",
            "StagePage", "VillageChest",
            "PickupEffect", "PickupSmallEffect", "BasicHitEffect", "BurningEffect", "TrapHitEffect",
            "MonsterHitEffect", "MonsterDeadFollowEffect", "MonsterCollideWallEffect", "SwordHitEffect",
            "OpenBoxEffect", "StoneCollideEffect", "TargetItemEffect", "NumGold1Effect", "NumGold2Effect",
            "NumGold3Effect", "NumGold5Effect", "NumGold10Effect", "NumGold15Effect", "NumGold20Effect",
            "NumGold30Effect", "SpeedUpEffect", "TrailGhostEffect", "TrailGhostShortEffect", "TrailGhostWeakEffect",
            "JumpSmokeEffect", "LandSmokeEffect", "DoubleJumpEffect", "JumpMarkEffect",
        };

        /// <summary>
        /// Sprites by their SpritesHolder key; "face_KEY" for each hero and the stage-data names are
        /// added in sprites().
        /// </summary>
        static readonly string[] _sprites = {
            "interfacedata/bt_Gr01", "interfacedata/bt_Gr01_disable", "interfacedata/bt_Gr02", "interfacedata/bt_Gr02_disable",
            "interfacedata/bt_Gr03", "interfacedata/bt_Gr03_disable", "interfacedata/clock", "interfacedata/coinunit",
            "interfacedata/diamondunit", "interfacedata/downbt_down", "interfacedata/downbt_up", "interfacedata/leftbt_down",
            "interfacedata/leftbt_up", "interfacedata/notice_letter", "interfacedata/rewardTrophyCoin", "interfacedata/rightbt_down",
            "interfacedata/rightbt_up", "interfacedata/runner_in", "interfacedata/runner_yellow", "interfacedata/skull",
            "interfacedata/star0", "interfacedata/star1", "interfacedata/star2", "interfacedata/star3",
            "interfacedata/ticketGr02", "interfacedata/ticketGr03", "interfacedata/upbt_down", "interfacedata/upbt_up",
            "interfacedata/coinicon", "interfacedata/coinicon_flat", "interfacedata/rank_list1", "interfacedata/rank_list2",
            "interfacedata/rank_list3", "interfacedata/stage_bt1", "interfacedata/stage_bt2", "interfacedata/stage_bt3",
            "interfacedata/stage_danger", "interfacedata/book_coins", "interfacedata/shield_icon", "interfacedata/book_diamonds_s",
            "interfacedata/doubleCoinBoost",
            "stagedata/ddotty-start1", "stagedata/ddotty-restart1", "stagedata/ddotty-doublejump1", "stagedata/ddotty-falldie1",
            "stagedata/ddotty-speed1", "stagedata/ddotty-success1", "stagedata/ddotty-banana1", "stagedata/ddotty-die1",
            "stagedata/ddotty-die2", "stagedata/entities/shadow-ETC", "stagedata/equipments/EndSignpost",
            "stagedata/items/coin", "stagedata/items/bit", "stagedata/items/ring",
        };

        /// <summary>
        /// Animator controllers of the obstacles (view/ObstacleView.cs); the hero, hero-shop,
        /// contest-result and pet ones are added per hero in controllers().
        /// </summary>
        static readonly string[] _controllers = {
            "Fire", "TrapIron", "TrapForestMid", "CircularSaw", "Bomb", "BananaPeel", "BananaPeelBlue", "BananaPeelRed",
            "Poop", "Jumper", "Jumper2", "SpeedTile", "SlowTile", "HeroShopNone",
        };

        public static List<GameObject> prefabs()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (string name in _prefabs)
            {
                list.Add(Resources.Load<GameObject>(name));
            }
            return list;
        }

        public static List<RuntimeAnimatorController> controllers()
        {
            SortedSet<string> names = new SortedSet<string>(_controllers, StringComparer.Ordinal);
            for (BaseHero.HeroType hero = BaseHero.HeroType.NONE; hero < BaseHero.HeroType.COUNT; ++hero)
            {
                names.Add(misc.ViewHelper.getPetACName(hero));
                if (hero == BaseHero.HeroType.NONE)
                {
                    continue;
                }
                string key = misc.Helper.GetHeroName(hero);
                names.Add("Hero-" + key);
                names.Add("HeroShop" + key);
                names.Add("ContestResult" + key);
            }
            List<RuntimeAnimatorController> list = new List<RuntimeAnimatorController>();
            foreach (string name in names)
            {
                list.Add(Resources.Load<RuntimeAnimatorController>(name));
            }
            return list;
        }

        /// <summary>
        /// Fills the holder's lists, each sprite in the list that gives its key prefix.
        /// </summary>
        public static void fill(SpritesHolder holder)
        {
            foreach (string key in sprites())
            {
                Sprite sprite = Resources.Load<Sprite>(key);
                if (key.StartsWith("interfacedata/")) holder.interfacedataRoot.Add(sprite);
                else if (key.StartsWith("stagedata/lanes/")) holder.stagedataLanes.Add(sprite);
                else if (key.StartsWith("stagedata/walls/")) holder.stagedataWalls.Add(sprite);
                else if (key.StartsWith("stagedata/entities/")) holder.stagedataEntities.Add(sprite);
                else if (key.StartsWith("stagedata/items/")) holder.stagedataItems.Add(sprite);
                else if (key.StartsWith("stagedata/equipments/")) holder.stagedataEquipments.Add(sprite);
                else if (key.StartsWith("stagedata/")) holder.stagedataRoot.Add(sprite);
                else if (key.StartsWith("backgrounddata/")) holder.backgrounddataRoot.Add(sprite);
            }
        }

        /// <summary>
        /// The sprite folder of the names that the game's data gives under each key: the
        /// backgrounds of chapters and stages, the lane and wall tiles, the shop boosts' icons and
        /// images, and the names of the placed elements.
        /// </summary>
        static readonly Dictionary<string, string> _folders = new Dictionary<string, string> {
            { "BGs", "backgrounddata/" }, { "laneUnits", "stagedata/lanes/" }, { "wallUnits", "stagedata/walls/" },
            { "icon", "interfacedata/" }, { "image", "interfacedata/" }, { "items", "stagedata/items/" },
            { "equipments", "stagedata/equipments/" }, { "obstacles", "stagedata/entities/" }, { "monsters", "stagedata/entities/" },
        };

        /// <summary>
        /// The fixed names, a face per hero, and the names in the game's data (the chapter list and
        /// the stages; the event stages that the server serves use the same art).
        /// </summary>
        static SortedSet<string> sprites()
        {
            SortedSet<string> keys = new SortedSet<string>(_sprites, StringComparer.Ordinal);
            for (BaseHero.HeroType hero = BaseHero.HeroType.DT; hero < BaseHero.HeroType.COUNT; ++hero)
            {
                keys.Add("interfacedata/face_" + misc.Helper.GetHeroName(hero));
            }
            foreach (string file in Directory.GetFiles(EngineHost.ResourcesPath, "*.json", SearchOption.AllDirectories))
            {
                addNames(JsonNode.Parse(File.ReadAllText(file)), null, keys);
            }
            return keys;
        }

        /// <summary>
        /// Adds every string under a key of _folders in that key's folder (a placed element's one
        /// string is its name).
        /// </summary>
        static void addNames(JsonNode node, string folder, SortedSet<string> keys)
        {
            if (node is JsonObject)
            {
                foreach (KeyValuePair<string, JsonNode> pair in node.AsObject())
                {
                    string inner;
                    addNames(pair.Value, _folders.TryGetValue(pair.Key, out inner) ? inner : folder, keys);
                }
            }
            else if (node is JsonArray)
            {
                foreach (JsonNode child in node.AsArray())
                {
                    addNames(child, folder, keys);
                }
            }
            else if (folder != null && node.GetValueKind() == JsonValueKind.String)
            {
                keys.Add(folder + (string)node);
            }
        }
    }
}
