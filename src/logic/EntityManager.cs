using System.Collections.Generic;
using UnityEngine;
using phys;

namespace logic
{
    /// <summary>
    /// Creates the stage's entities from the level's elements and puts them in the entity group
    /// as the camera comes near: an element at unit p spawns once p is within the camera's width
    /// plus Common.extraLaneUnitSize of the camera's left edge. An obstacle, item or monster
    /// element makes one entity per unit of its length (up to the module's end); an equipment
    /// element makes one. An element name may carry fields after '|': a monster's hit and dead
    /// drop specs ("CoinBox|[0,1],[0,0],coin|[-2,2],[0,1],coin,coin,(bit,ring)"), a help
    /// signpost's bubble width and message. Every entity gets a new id.
    /// </summary>
    public class EntityManager
    {
        class Waiting
        {
            public UnitPos pos;
            public Entity entity;
        }

        Platform _platform;
        uint _lastId = 0;
        /// <summary>
        /// Created entities not yet in the world, by position.
        /// </summary>
        List<Waiting> _waitings = new List<Waiting>();
        Dictionary<string, int> _determinedItemCounts = new Dictionary<string, int>();
        Dictionary<string, int> _determinedMonsterCounts = new Dictionary<string, int>();
        Dictionary<string, float> _undeterminedItemCounts = new Dictionary<string, float>();
        ItemDropper _itemDropper = new ItemDropper();

        public EntityManager(Platform platform)
        {
            _platform = platform;
            _itemDropper.reset(platform);
        }

        /// <summary>
        /// Places the element at basePos + element.pos; units at or past limitPos are dropped.
        /// Holes are the lanes' business and are ignored here.
        /// </summary>
        public void add(level.Element element, UnitPos basePos, uint limitPos)
        {
            string[] fields = element.name.Split('|');
            string name = fields[0];
            Floor floor = (Floor)element.lane;
            uint begin = (uint)basePos + element.pos;

            if (element.Type == level.ElementType.equipment) {
                if (begin < limitPos) {
                    string[] args = new string[fields.Length - 1];
                    System.Array.Copy(fields, 1, args, 0, args.Length);
                    wait(begin, Equipment.Create(_platform, newId(), floor, element.sub, name, begin, args));
                }
                return;
            }

            uint end = System.Math.Min(begin + element.length, limitPos);
            for (uint pos = begin; pos < end; ++pos) {
                switch (element.Type) {
                case level.ElementType.obstacle:
                    wait(pos, Obstacle.Create(_platform, newId(), floor, name, pos));
                    break;
                case level.ElementType.item:
                    Item item = Item.Create(_platform, newId(), floor, element.sub, name, pos);
                    count(_determinedItemCounts, item.getItemType().name);
                    wait(pos, item);
                    break;
                case level.ElementType.monster:
                    string itemsHit = fields.Length > 1 ? fields[1] : string.Empty;
                    string itemsDead = fields.Length > 2 ? fields[2] : string.Empty;
                    Monster monster = Monster.Create(_platform, newId(), floor, name, pos, itemsHit, itemsDead);
                    count(_determinedMonsterCounts, name);
                    addExpectations(itemsHit, monster.HP - 1);
                    addExpectations(itemsDead, 1);
                    wait(pos, monster);
                    break;
                }
            }
        }

        /// <summary>
        /// Spawns the waiting entities that the camera has come near.
        /// </summary>
        public void update(uint seq)
        {
            float cameraUnit = Mathf.Max(0f, _platform.Camera.Transform.position.x / Common.worldUnitWidth);
            uint limit = (uint)cameraUnit + (uint)Common.cameraWidthUnitSize + Common.extraLaneUnitSize;
            int n = 0;
            while (n < _waitings.Count && (uint)_waitings[n].pos <= limit) {
                _platform.addBody(GID.entity, _waitings[n].entity);
                ++n;
            }
            _waitings.RemoveRange(0, n);
        }

        /// <summary>
        /// Gives the entities that never spawned back to their pools; the spawned ones go back
        /// when the world releases its groups.
        /// </summary>
        public void release()
        {
            foreach (Waiting waiting in _waitings) {
                waiting.entity.release();
            }
            _waitings.Clear();
        }

        /// <summary>
        /// Items of that type placed in the level (random-type items count as the type they got).
        /// </summary>
        public int getDeterminedItemCount(string name)
        {
            int count;
            return _determinedItemCounts.TryGetValue(name, out count) ? count : 0;
        }

        /// <summary>
        /// Expected number of items of that name dropped by the placed monsters: each monster's
        /// hit drops count once per hit that leaves hp (hp - 1 hits of power 1), its dead drops
        /// once.
        /// </summary>
        public float getUndeterminedItemCount(string name)
        {
            float count;
            return _undeterminedItemCounts.TryGetValue(name, out count) ? count : 0f;
        }

        public int getDeterminedMonsterCount(string name)
        {
            int count;
            return _determinedMonsterCounts.TryGetValue(name, out count) ? count : 0;
        }

        /// <summary>
        /// An obstacle (a dropped bomb) in the world at once.
        /// </summary>
        public Obstacle generateObstacle(string name, Floor floor, UnitPos pos)
        {
            Obstacle obstacle = Obstacle.Create(_platform, newId(), floor, name, pos);
            _platform.addBody(GID.entity, obstacle);
            return obstacle;
        }

        /// <summary>
        /// An item (a drop) in the world at once.
        /// </summary>
        public Item generateItem(string name, Floor floor, UnitPos pos)
        {
            Item item = Item.Create(_platform, newId(), floor, 0, name, pos);
            _platform.addBody(GID.entity, item);
            return item;
        }

        BodyId newId()
        {
            _lastId++;
            return (BodyId)_lastId;
        }

        /// <summary>
        /// Keeps the list in position order; entities at one position spawn in the order added.
        /// </summary>
        void wait(UnitPos pos, Entity entity)
        {
            int i = _waitings.Count;
            while (i > 0 && _waitings[i - 1].pos > pos) {
                --i;
            }
            Waiting waiting = new Waiting();
            waiting.pos = pos;
            waiting.entity = entity;
            _waitings.Insert(i, waiting);
        }

        static void count(Dictionary<string, int> counts, string name)
        {
            int n;
            counts.TryGetValue(name, out n);
            counts[name] = n + 1;
        }

        void addExpectations(string dropSpec, int multi)
        {
            if (string.IsNullOrEmpty(dropSpec) || multi <= 0) {
                return;
            }
            _itemDropper.parseDropItems(dropSpec);
            _itemDropper.calculateExpectation(multi);
            foreach (KeyValuePair<string, float> expectation in _itemDropper.getItemExpectations()) {
                float n;
                _undeterminedItemCounts.TryGetValue(expectation.Key, out n);
                _undeterminedItemCounts[expectation.Key] = n + expectation.Value;
            }
        }
    }
}
