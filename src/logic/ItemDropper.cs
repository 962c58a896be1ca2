/*
 * Turns a drop specification string into a rectangle of floor and position offsets plus a list of
 * drop slots, each holding one name or a group of equally likely names. Parsed specs are cached in
 * a static map keyed by the string's hash, so droppers parsing the same string share one object.
 * dropItemsFrom then picks a name per slot and a distinct offset cell, and spawns an item or bomb
 * that jumps there. reset must supply the platform first, since parsing groups and dropping both
 * draw from its random.
 */
using System.Collections.Generic;
using phys;
using UnityEngine;

namespace logic
{
    public class ItemDropper
    {
        /// <summary>
        /// One drop slot; one name is chosen at random from names, and an empty name means the slot
        /// drops nothing.
        /// </summary>
        public class DropItem
        {
            public List<string> names = new List<string>();

            public DropItem(string name)
            {
                names.Add(name);
            }

            public DropItem(List<string> names)
            {
                this.names = names;
            }
        }

        public class DropItems
        {
            /// <summary>
            /// The min fields are inclusive and the max fields exclusive, because parsing adds 1 to
            /// each parsed max.
            /// </summary>
            public int posDiffMin;
            public int posDiffMax;
            public int floorDiffMax;
            public int floorDiffMin;
            public List<DropItem> dropItems = new List<DropItem>();
        }

        private static readonly int POSDIFFMARGIN = 10;
        private static readonly int FLOORDIFFMARGIN = 2;
        private static Dictionary<int, DropItems> _hashToDropItems = new Dictionary<int, DropItems>();

        private Platform _platform;
        private DropItems dropItems;
        private Dictionary<string, float> _itemExpectations = new Dictionary<string, float>();

        public ItemDropper()
        {
        }

        public void reset(Platform platform)
        {
            _platform = platform;
        }

        public void dropItemsFrom(Floor floor, UnitPos pos, Vector3 startPos = default(Vector3))
        {
            if (dropItems == null)
                return;

            int posN = dropItems.posDiffMax - dropItems.posDiffMin;
            int floorN = dropItems.floorDiffMax - dropItems.floorDiffMin;
            // Each offset cell is packed into one int as 1000 * (floor offset + 2) + (pos offset +
            // 10). The margins keep both parts non-negative. Floor offset 1 and pos offset -2 give
            // 3000 + 8 = 3008.
            List<int> avails = new List<int>(new int[posN * floorN]);
            for (int iFloor = 0; iFloor < floorN; iFloor++)
            {
                for (int iPos = 0; iPos < posN; iPos++)
                {
                    int floorDiff = 1000 * (FLOORDIFFMARGIN + iFloor + dropItems.floorDiffMin);
                    int posDiff = POSDIFFMARGIN + iPos + dropItems.posDiffMin;
                    avails[iFloor * posN + iPos] = floorDiff + posDiff;
                }
            }

            for (int i = 0; i < dropItems.dropItems.Count; ++i)
            {
                DropItem dropItem = dropItems.dropItems[i];
                string name = dropItem.names[_platform.random.Next(dropItem.names.Count)];
                if (name == string.Empty)
                {
                    continue;
                }

                // Cells are removed as they are used, so two drops never land on the same cell,
                // and slots beyond the number of cells are dropped. Empty names do not use up a
                // cell.
                if (avails.Count == 0)
                    break;

                int idx = _platform.random.Next(avails.Count);
                int val = avails[idx];
                avails.RemoveAt(idx);

                // Unpacks the cell: 3008 / 1000 - 2 = 1 floor and 3008 % 1000 - 10 = -2 positions.
                // This holds only for pos offsets from -10 to 989 and floor offsets of -2 or more.
                int dFloor = val / 1000 - FLOORDIFFMARGIN;
                int dPos = val % 1000 - POSDIFFMARGIN;
                // Floor steps count double in the distance. The flight time scales with it:
                // offsets (-2, 1) give 2 + sqrt(4 + 4), about 4.83, and a draw of 10 gives 10 *
                // 0.005 * 4.83, about 0.24 s.
                float dist = 2.0f + Mathf.Sqrt(dPos*dPos + 4*dFloor*dFloor);
                float sec = _platform.random.Next(8, 13) * 0.005f * (dist);

                if(name.StartsWith("Bomb"))
                {
                    Obstacle o = _platform.EntityManager.generateObstacle(name, floor, pos);
                    Bomb b = o as Bomb;
                    if(b!=null)
                    {
                        // A startPos of exactly zero counts as not given, leaving the spawned body
                        // where the entity manager placed it.
                        if(startPos!=default(Vector3))
                        {
                            b.setPosX(startPos.x);
                            b.setPosY(startPos.y);
                        }
                        b.jumpTo(floor + dFloor, (UnitPos)((uint)pos + dPos), sec);
                    }
                }
                else
                {
                    Item item = _platform.EntityManager.generateItem(name, floor, pos);
                    if(startPos!=default(Vector3))
                    {
                        item.setPosX(startPos.x);
                        item.setPosY(startPos.y);
                    }
                    item.jumpTo(floor + dFloor, (UnitPos)((uint)pos + dPos), sec);
                }
            }
        }

        public Dictionary<string, float> getItemExpectations()
        {
            return _itemExpectations;
        }

        public void parseDropItems(string itemsString)
        {
            // An empty string clears the spec, so later drops do nothing and the expectations come
            // out empty.
            if (itemsString == string.Empty)
            {
                dropItems = null;
                return;
            }

            int hashCode = itemsString.GetHashCode();
            if (_hashToDropItems.TryGetValue(hashCode, out dropItems))
            {
                return;
            }
            dropItems = new DropItems();
            _hashToDropItems.Add(hashCode, dropItems);

            string[] toks = itemsString.Split(',');
            int beginDropIdx = 4;
            if (toks.Length < beginDropIdx)
                return;

            // The first and last character of each range pair is removed whatever it is.
            // "[-2,3],[0,1],coin" gives pos offsets -2 to 3 (max stored as 4) and floor offsets 0
            // to 1 (max stored as 2). With fewer than four tokens an empty spec stays cached and
            // drops nothing.
            dropItems.posDiffMin = int.Parse(toks[0].Remove(0, 1));
            dropItems.posDiffMax = int.Parse(toks[1].Remove(toks[1].Length - 1, 1)) + 1;
            dropItems.floorDiffMin = int.Parse(toks[2].Remove(0, 1));
            dropItems.floorDiffMax = int.Parse(toks[3].Remove(toks[3].Length - 1, 1)) + 1;

            dropItems.dropItems.Clear();
            int dropN = toks.Length - beginDropIdx;
            bool sameProb = false;
            List<string> sameProbNames = new List<string>();
            for(int i=0; i<dropN; ++i)
            {
                string tok = toks[i + beginDropIdx];
                // "(bit,ring)" becomes one slot choosing bit or ring, and "(,coin)" becomes a slot
                // that drops coin or nothing with equal odds.
                if(tok.Length>0 && tok[0] == '(')
                {
                    sameProb = true;
                    tok = tok.Remove(0, 1);
                }

                if(tok.Length>0 && tok[tok.Length-1]==')')
                {
                    sameProb = false;
                    tok = tok.Remove(tok.Length - 1, 1);
                    sameProbNames.Add(tok);
                    _platform.random.Next(sameProbNames.Count);
                    dropItems.dropItems.Add(new DropItem(sameProbNames));
                    sameProbNames = new List<string>();
                }
                else if(sameProb)
                {
                    sameProbNames.Add(tok);
                }
                else
                {
                    dropItems.dropItems.Add(new DropItem(tok));
                }
            }
        }

        /// <summary>
        /// Expected count per name over multi drops: each slot adds multi divided by its number of
        /// names. With multi 3, "coin" gets 3 and bit and ring get 1.5 each. The dictionary
        /// returned by getItemExpectations is this same object, so each call changes it in place.
        /// </summary>
        public void calculateExpectation(int multi)
        {
            _itemExpectations.Clear();
            if (multi <= 0)
                return;

            if (dropItems == null)
                return;

            for (int i = 0; i < dropItems.dropItems.Count; ++i)
            {
                DropItem dropItem = dropItems.dropItems[i];
                for (int j = 0; j < dropItem.names.Count; ++j)
                {
                    string name = dropItem.names[j];
                    float expectation = (float)multi / dropItem.names.Count;
                    float total;
                    if (!_itemExpectations.TryGetValue(name, out total))
                    {
                        _itemExpectations.Add(name, expectation);
                    }
                    else
                    {
                        _itemExpectations[name] = total + expectation;
                    }
                }
            }
        }
    }
}
