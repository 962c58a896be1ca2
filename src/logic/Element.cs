using System;
using System.Collections.Generic;

namespace logic
{
    namespace level
    {
        public abstract class Element
        {
            /// <summary>
            /// Equipment may span up to five lanes, one for each lane.
            /// </summary>
            public int lane;    // equipment에서는 최대 5개 까지 늘어날 수 있다. (모든 레인에 걸쳐있는 것)
            public int sub;     // equipment에서만 쓰임
            public uint pos;
            public uint length;
            public string name=string.Empty;

            protected ElementType _type;
            public ElementType Type { get { return _type; } }

            /// <summary>
            /// Ordering compares lane, then sub, then pos, then length. Equal elements are not less
            /// than each other.
            /// </summary>
            static public bool operator < (Element l, Element r)
            { 
                if (l.lane < r.lane) return true;
                else if(l.lane > r.lane) return false;
                
                if (l.sub < r.sub) return true;
                else if(l.sub > r.sub) return false;

                if (l.pos < r.pos) return true;
                else if(l.pos > r.pos) return false;

                if (l.length < r.length) return true;
                else if(l.length > r.length) return false;

                return false;
            }
            
            /// <summary>
            /// Defined as not-less, so equal elements also count as greater; this is really
            /// greater-or-equal.
            /// </summary>
            static public bool operator > (Element l, Element r)
            { return !(l<r); } 
        }

        // 이렇게 클래스를 여러개 만든 이유는 나중에 차지하는 데이터가 다를 수 있기 때문이다.
        // 추가 데이터를 넣기에 용이하도록 이런식으로 다 분리해 놓았다.

        public class Hole : Element
        { 
            /// <summary>
            /// Each subclass sets its ElementType, which Type exposes read-only.
            /// </summary>
            public Hole() { _type = ElementType.hole; }
        }

        public class Holes : List<Hole> {}

        public class Obstacle : Element
        { 
            public Obstacle() { _type = ElementType.obstacle; } 
        }

        public class Obstacles : List<Obstacle> { }

        public class Item : Element
        {
            public Item() { _type = ElementType.item; }
        }

        public class Items : List<Item> { }

        public class Monster : Element
        {
            public Monster() { _type = ElementType.monster; }
        }

        public class Monsters : List<Monster> { }

        public class Equipment : Element
        {
            public Equipment() { _type = ElementType.equipment; }
        }

        public class Equipments : List<Equipment> { }

        /// <summary>
        /// One list per element kind; a snippet or a basic placement holds one set of these.
        /// </summary>
        public class Elements
        {
            public Holes holes = new Holes();
            public Obstacles obstacles = new Obstacles();
            public Items items = new Items();
            public Monsters monsters = new Monsters();
            public Equipments equipments = new Equipments();
        }

        // 배치 요소들의 묶음
        public class Snippet
        {
            public Elements elements = new Elements();
        }

        /// <summary>
        /// Snippets are keyed by name, and SnippetPlacement.name refers to that key.
        /// </summary>
        public class Snippets : Dictionary<string, Snippet> { }

        // snippet과 달리 영구히 보존되어 placement 데이터를 실제로 가지고 있으면서 참조 값을 얻기 위한 데이터
        // (placement : 스테이지 배치 정보)
        public abstract class Placement
        {
        }

        // 배치 데이터 = snippet 이름 + 위치
        // 사용이 매우 간편하여 주로 이것을 많이 씀
        public class SnippetPlacement : Placement
        {
            public string name;
            /// <summary>
            /// A HashSet, so placing the same snippet twice at one position is stored once.
            /// </summary>
            public HashSet<uint> poses = new HashSet<uint>();
        }

        // 배치 데이터 = 몬, 장애물 등 배치 정보를 직접 가지고 있을 때 (스테이지 그린 것을 넣어줄 때 사용)
        // [주의] snippet 연산의 merge 효과를 활용할 수 없다는 단점이 있음.
        // 직접 배치시의 우선순위)
        // * 충돌하는 타입에 대하여
        // 1. hole - 장애물 - 어이템 - 몬스터 
        // * 충돌하지 않는 타입에 대하여 (어짜피 종류에 상관없이 겹쳐서 배치하면 안됨...)
        // 2. 선언된 순서
        public class BasicPlacement : Placement
        {
            public Elements elements = new Elements();
        }

        public class Placements : List<Placement> { }

        public class ModuleConfig
        {
            public string moduleFile;
            public UnityEngine.AssetBundle assetBundle;

            public string version;
            public uint length;
            public int spawnLane;
            public string laneUnitBase;

            public class Tile
            {
                public uint pos;
                public StageConfig.TileImages[] tileImages;
            }
            /// <summary>
            /// lanes and walls hold tile image sets, each tile keyed by the position it starts at.
            /// </summary>
            public Tile[] lanes;
            public Tile[] walls;

            public class LanePosType
            {
                public uint pos;
                /// <summary>
                /// One LaneType value per lane at this position.
                /// </summary>
                public int[] laneTypes; // lane별 LaneType
            }

            public LanePosType[] lanePosTypes; // 위치별 lane 타입 매핑 정보
        }

        public class StageConfig
        {
            public int hash;
            public string version;
            public System.Random random;

            public float U;
            public int bpm;

            public string name;
            public string title;
            public string description;
            public bool isTutorial;
            public string laneUnitBase;
            public string BGM;

            public Dictionary<string, List<string>> moduleSets = new Dictionary<string, List<string>>();
            public List<string> moduleOrder = new List<string>();

            public Goal goal = new Goal();
            public class Goal
            {
                public string title;
                public string desc;
                /// <summary>
                /// Time limit in milliseconds.
                /// </summary>
                public int limitTimeMS; // 성공 조건 중 2번 조건 달성의 제한 시간
                public string type;
                public string targetName;
                /// <summary>
                /// One entry per mission grade, with index 0 included, giving stageMissionMaxGrade
                /// + 1 slots.
                /// </summary>
                public string[] success = new string[Common.stageMissionMaxGrade + 1];
                public class Condition
                {
                    public float det;
                    public float undet;
                    public int count;
                }
                public List<Condition> conditions = new List<Condition>();
                public List<int> rewards = new List<int>();
                public string startBubbleChat;
                public List<BaseHero.HeroType> otherHeroes = new List<BaseHero.HeroType>();
            }

            public List<ShopBoost> shopBoosts = new List<ShopBoost>();
            public class ShopBoost
            {
                /// <summary>
                /// A relative weight, not a percentage: its chance is prob divided by the sum over
                /// the remaining candidates.
                /// </summary>
                public int prob;
                public string name;
                public string nameEng;
                public string desc;
                public int price;
                public string icon;
                /// <summary>
                /// image also decides which effect activateBoost applies, so it must exactly match
                /// one of the strings handled there.
                /// </summary>
                public string image;
            }

            public class TypeAndName
            {   // 중복된 이름의 아이템으로 스테이지를 짤 순 있겠지만 고려하지 않았다
                public string type;     // 보너스, 지형지물
                public string name;
            }

            public class TypeAndNames : TypeAndName
            {
                public List<OnePos> poses = new List<OnePos>();
                public class OnePos
                {
                    public List<OneName> names = new List<OneName>();
                    public class OneName
                    {
                        /// <summary>
                        /// Weight of this name among the alternatives at the same position.
                        /// </summary>
                        public float prob;
                        public string name;
                    };
                };
            }

            public Dictionary<uint, TypeAndName> elementColors = new Dictionary<uint, TypeAndName>();

            public class Files : List<string> { }
            /// <summary>
            /// Keyed by position, each holding the image files for that spot.
            /// </summary>
            public class TileImages : Dictionary<uint, Files> { }       // uint : pos
            public class TileUnits : Dictionary<string, TileImages> { } // string : lanefloor etc
            public TileUnits laneUnits = new TileUnits();
            public TileUnits wallUnits = new TileUnits();
            public class LaneTypes : Dictionary<string, int> { } // string : laneName , int : LaneType
            public LaneTypes laneTypes = new LaneTypes();

            public class BGLayer
            {
                public string spriteName;
                public float distance;
            }
            public class BGLayers : List<BGLayer> { }

            public class PosBG
            {
                public int pos;
                public BGLayers bgLayers = new BGLayers();
            }
            public class PosBGs : List<PosBG> { }

            public PosBGs posBGs = new PosBGs();

            public class PosMusic
            {
                public int pos;
                public string music;
            }

            public class WallSetting
            {
                /// <summary>
                /// Defaults are used when the stage config does not override them; hole sizes range
                /// from 2 to 7.
                /// </summary>
                public float holeFrequency = 0.025f;
                public int holeSizeMin = 2;
                public int holeSizeMax = 7;
            }

            public WallSetting wallSetting = new WallSetting();
        }

        // 풀(모듈)을 모은 난수를 생성하기 위한 데이터
        public class Level
        {
            public StageConfig config = new StageConfig();
        }

        public class Module
        {
            public ModuleConfig config = new ModuleConfig();
            public Snippets snippets = new Snippets();
            public Placements placements = new Placements();
        }
    }
}
