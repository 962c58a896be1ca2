/*
 * Holds a row of integer cells, where 0 is empty and any other value is filled, and can group runs
 * of filled cells into tiles. clearData sizes and fills the row and resets the tile size, so it
 * must run before any other call. arrangeData marks each tile by writing the tile size into its
 * first cell and SUBTILE into the rest. patchDatum toggles single cells afterwards, turning a tile
 * back into plain 1 cells when one of its cells is cleared, and reports the span that changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace logic
{
    public class TiledData
    {
        public static readonly int SUBTILE = 9;

        private List<int> _data;
        /// <summary>
        /// Set by the last arrangeData call and reset to 0 by clearData; patchDatum only splits
        /// tiles when it is 2 or more.
        /// </summary>
        private int _tileSize;

        public TiledData()
        {

        }
	    public void clearData(int length, int value)
	    {
            _tileSize = 0;
            _data = new List<int>(length);
            _data = Enumerable.Repeat(value, length).ToList();
	    }
        public int Count { get { return _data.Count; } }

        public int getDatum(int pos)
        {
            // Out-of-range reads give 0, so callers can probe neighbours past either end as empty.
            if (pos >= _data.Count || pos < 0) return 0;
            return _data[pos];
        }

        public void setDatum(int pos, int value)
        {
            _data[pos] = value;
        }

        public void setData(int begin, int end, int value)
        {
            for (int i = begin; i < end; ++i)
			{
                _data[i] = value;
            }
        }

        public void arrangeData(int tileSize)
        {
            _tileSize = tileSize;
            if (tileSize < 2) return;
            this.arrangeData(0, _data.Count);
        }

	    public bool patchDatum(int pos, bool on, ref int lpos, ref int rpos)
	    {
		    // Returns false, meaning nothing changed, when pos is past the end or the cell already
		    // has the requested state; any nonzero value counts as on.
		    if (pos >= _data.Count) return false;
		    if (on && _data[pos] != 0) return false;
		    if (!on && _data[pos] == 0) return false;

		    _data[pos] = on ? 1 : 0;

		    // Turning a cell on never splits a tile, so only the cell and its two neighbours are
		    // reported.
		    if (_tileSize < 2 || on) {
			    lpos = Math.Max(pos - 1, 0);
			    rpos = Math.Min(pos + 1, _data.Count - 1);
			    return true;
		    }
		    lpos = pos;
		    // Walks left turning SUBTILE cells into 1; a tile head (any value other than 0, 1 or
		    // SUBTILE) also becomes 1 and ends the walk.
		    while (lpos > 0) {
			    lpos--;
			    if (_data[lpos] == 1 || _data[lpos] == 0)
				    break;
			    else if (_data[lpos] != SUBTILE) {
				    _data[lpos] = 1;
				    break;
			    }
                _data[lpos] = 1;
		    }

		    rpos = pos + 1;
		    // The next cell is converted only if it belongs to a tile; the walk then turns
		    // following SUBTILE cells into 1 and stops on the first other cell.
		    if (rpos >= _data.Count || _data[rpos] == 1 || _data[rpos] == 0) {
			    rpos = pos;
		    } else {
			    _data[rpos] = 1;
			    while (rpos < _data.Count - 1) {
				    rpos++;
				    if (_data[rpos] != SUBTILE) break;
				    _data[rpos] = 1;
			    }
		    }

		    lpos = Math.Max(lpos - 1, 0);
		    rpos = Math.Min(rpos + 1, _data.Count - 1);
		    return true;
        }

        private void arrangeData(int begin, int end)
        {
            // A match needs tileSize+1 nonzero cells from i, with cell i-1 also nonzero, but
            // rewrites only tileSize of them. With tileSize 3 and eight 1s, cells 1 and 4 become
            // heads, giving 1,3,9,9,3,9,9,1.
            for (int i = begin + 1; i < end; ++i)
            {
                if (_data[i - 1] == 0) continue;
                if ((i + _tileSize + 1) > end) break;
                
                bool all = true;
                for (int j = i; j < i + _tileSize + 1; ++j)
                {
                    if (_data[j] == 0)
                    {
                        all = false;
                        break;
                    }
                }
                if (all)
                {
                    _data[i] = _tileSize;
                    for (int j = i + 1; j < i + _tileSize; ++j)
                    {
                        _data[j] = SUBTILE;
                    }
                }
                // Together with ++i this advances i by tileSize whether or not a tile was placed.
                i += _tileSize - 1;
            }
        }
    }
}
