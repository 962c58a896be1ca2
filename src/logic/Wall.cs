/*
 * Represents one floor's wall as a physics body whose height comes from its floor number, with its
 * layout held in a TiledData row at half the lane's resolution. The row is filled from a lane by
 * makeWallFromLane, or left empty by makeWallTopper. addGradual widens it under an upper wall, and
 * addRandomHoles cuts random gaps. decideTypes then overwrites the 0/1 values those methods test
 * with shape codes from each cell's four neighbours, so it comes after them.
 */
using UnityEngine;
using System;

namespace logic
{
    public class Wall : phys.Body
    {
        public static int MAX_MID = 100;
        public static int PAD_LEFT = 101;
        public static int PAD_RIGHT = 102;
        public static int PAD_CRACK = 103;
        public static int TOPPER = 200;
        /// <summary>
        /// Shape codes: bits 128, 64, 32 and 16 mean filled up, left, down and right; TYPE_11111
        /// also sets 8, which decideTypes reads as filled.
        /// </summary>
        public static int TYPE_11111 = Convert.ToInt32("11111000", 2);
        public static int TYPE_00000 = Convert.ToInt32("00000000", 2);

        public static int TYPE_10000 = Convert.ToInt32("10000000", 2);
        public static int TYPE_01000 = Convert.ToInt32("01000000", 2);
        public static int TYPE_00100 = Convert.ToInt32("00100000", 2);
        public static int TYPE_00010 = Convert.ToInt32("00010000", 2);
        public static int TYPE_11000 = Convert.ToInt32("11000000", 2);
        public static int TYPE_01100 = Convert.ToInt32("01100000", 2);
        public static int TYPE_00110 = Convert.ToInt32("00110000", 2);
        public static int TYPE_10100 = Convert.ToInt32("10100000", 2);
        public static int TYPE_01010 = Convert.ToInt32("01010000", 2);
        public static int TYPE_10010 = Convert.ToInt32("10010000", 2);
        public static int TYPE_01110 = Convert.ToInt32("01110000", 2);
        public static int TYPE_10110 = Convert.ToInt32("10110000", 2);
        public static int TYPE_11010 = Convert.ToInt32("11010000", 2);
        public static int TYPE_11100 = Convert.ToInt32("11100000", 2);
        public static int TYPE_11110 = Convert.ToInt32("11110000", 2);

        private float _interval;
        private float _lowest;
        
        private TiledData _data = new TiledData();
        private Floor _floor;

        private System.Random _random;

        public Wall(System.Random random, float lowest, float interval, Floor floor)
        {
            this.reset((phys.BodyId)((int)ID.baseWall + (int)floor));
            _random = random;

            _lowest = lowest;
            _interval = interval;
            Floor = floor;
        }
        public override void release()
        {
        }

        public Floor Floor
        {
            get { return _floor; }
            private set
            {
                _floor = value;
                this.setPosX(0);
                // Floor 1 sits at _lowest; for example floor 3 is at _lowest + 2 * _interval.
                this.setPosY(_lowest +
                        _interval * (int)(_floor - 1));
            }
        }

        public int getLength() { return _data.Count; }
        public int getDatum(int pos) { return _data.getDatum(pos); }

        public void arrangeData(int tileSize)
        {
	        // Larger sizes are ignored, leaving the previous arrangement and tile size in place.
	        if (tileSize > 5) return;
		
	        _data.arrangeData(tileSize);
        }

        public void makeWallFromLane(Lane lane)
        {
	        // Each cell covers two lane positions, so a lane of 5 gives 3 cells, the last built
	        // from position 4 alone; a cell is filled if either position is not empty.
	        _data.clearData((lane.getLength() + 1) / 2, 1);

	        int len = lane.getLength();
	        for (int i = 0; i < len; i += 2) {
                int d;
                if (i + 1 >= len)
                {
                    d = (((int)lane.getDatum((UnitPos)i) != (int)LaneType.empty) ? 1 : 0);
                }
                else
                {
                    d = ((((int)lane.getDatum((UnitPos)i) != (int)LaneType.empty) ||
                            ((int)lane.getDatum((UnitPos)(i + 1)) != (int)LaneType.empty)) ? 1 : 0);
                }
		        _data.setDatum(i / 2, d);
	        }
        }

        public void addGradual(Wall upperWall)
        {
            int len = getLength();
            for (int i = 0; i < len; ++i)
            {
                // Only upper cells exactly 1 count, so tiled values there are ignored; cells are
                // only set to 1 here, never cleared.
                if (upperWall.getDatum(i) == 1)
                {
                    _data.setDatum(i, 1);
                    continue;
                }
                // Each filled upper cell also fills one cell to each side below it.
                if (i > 0 && upperWall.getDatum(i - 1) == 1 ||
                        i < len - 1 && upperWall.getDatum(i + 1) == 1)
                {
                    _data.setDatum(i, 1);
                }
            }
        }

        public void addRandomHoles(UnitPos pos, uint length, float probUnit, int min, int max)
        {
	        float acc = 0;
	        int remain = 0;
	        // pos and length are lane units, halved to cells; pos 6 with length 10 covers cells 3
	        // to 7.
	        for (int i = (int)pos / 2; i < (int)pos / 2 + (int)(length / 2); ++i) {
		        if (remain > 0) {
			        remain--;
			        acc = 0;
			        _data.setDatum(i, 0);
			        continue;
		        }
		        int cur = _data.getDatum(i);
		        // The chance grows by probUnit for each solid cell in a row, up to about 1, and
		        // drops to zero at gaps. With probUnit 0.25 it reaches 0.25, 0.5, 0.75, 1.0.
		        if (cur == 0) {
			        acc = 0;
		        } else if (acc < 1) {
			        acc += probUnit;
		        }

		        if (acc < probUnit) {
			        continue;
		        }

		        // Once acc reaches 1 the roll always succeeds, since NextDouble is below 1.
		        if(_random.NextDouble() > acc) {
			        continue;
		        }
		        // Next excludes max, so min 2 and max 4 clear the next 2 or 3 cells, within the
		        // scanned range; the rolling cell stays filled.
		        remain = _random.Next(min, max);
	        }
        }

        public void makeWallTopper(Wall lowerWall)
        {
            _data.clearData(lowerWall.getLength(), 0);
        }

        public void decideTypes(Wall upperWall, Wall lowerWall)
        {
	        int len = this.getLength();
	        for (int i = 0; i < len; ++i) {
		        int cur = _data.getDatum(i);
		        // Cells left of i were already rewritten by this loop, and % 16 still reads them
		        // correctly: TYPE_11111 leaves 8, while neighbour masks are multiples of 16 and
		        // read as empty.
		        int up = (upperWall == null ? 0 : (upperWall.getDatum(i) % 16 > 0 ? 1 : 0));
		        int down = (lowerWall == null ? 0 : (lowerWall.getDatum(i) % 16 > 0 ? 1 : 0));
		        int left = (i < 1 ? 0 :			(_data.getDatum(i - 1) % 16 > 0 ? 1 : 0));
		        int right = (i >= len - 1 ? 0 :	(_data.getDatum(i + 1) % 16 > 0 ? 1 : 0));
		        // Only cells equal to 1 become fully filled; every other value, 0 included, gets a
		        // neighbour mask, e.g. filled above and right gives 128 + 16 = 144, TYPE_10010.
		        if (cur == 1) {
			        _data.setDatum(i, Wall.TYPE_11111);
			        continue;
		        }
		
		        int type = 0;
		        type += 128 * up;
		        type += 64 * left;
		        type += 32 * down;
		        type += 16 * right;
		        _data.setDatum(i, type);
	        }
        }

        public override void update(uint seq)
        {
        }

        public float Interval { get { return _interval; } }
    }
}
