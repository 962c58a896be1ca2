using System.Collections.Generic;
using logic;
using logic.level;
using misc;
using UnityEngine;

namespace view
{
    /// <summary>
    /// Draws the tiles of lanes or walls for the columns the camera can see. The stage loader
    /// gives the tile sets per module (initImages, then addImages); a subclass picks the file of
    /// each cell. Cells are sprites under one root object that follows the camera, since the
    /// render state is camera-relative.
    /// </summary>
    public abstract class TilesView : View
    {
        /// <summary>
        /// One tile set entry: the units from begin up to end use images, indexed by floor.
        /// </summary>
        private class Run
        {
            public uint begin;
            public uint end;
            public StageConfig.TileImages[] images;
        }

        protected Platform _platform;

        private List<Run> _runs = new List<Run>();
        private uint _unitsCount;
        private string _spriteFolder;
        private uint _cellUnits;
        private int _floorsCount;
        private GameObject _root;
        private Dictionary<uint, List<GameObject>> _shownCells = new Dictionary<uint, List<GameObject>>();
        private ObjectPool<GameObject> _pool;
        private List<uint> _removeTargets = new List<uint>();

        public TilesView(ViewParent parent, object logic, string rootName, string spriteFolder, uint cellUnits, int floorsCount)
            : base(parent, logic)
        {
            _platform = (Platform)logic;
            _root = GameObject.Find("/" + rootName);
            _spriteFolder = spriteFolder;
            _cellUnits = cellUnits;
            _floorsCount = floorsCount;
            _pool = new ObjectPool<GameObject>(makeTile);
        }

        public void initImages(int tileCount)
        {
            _runs = new List<Run>(tileCount);
            _unitsCount = 0;
        }

        /// <summary>
        /// Adds one module's tiles; a tile reaches to the next tile or to the module's end.
        /// </summary>
        public void addImages(UnitPos pos, uint len, ModuleConfig.Tile[] tiles)
        {
            for (int i = 0; i < tiles.Length; ++i)
            {
                Run run = new Run();
                run.begin = (uint)pos + tiles[i].pos;
                run.end = (uint)pos + (i + 1 < tiles.Length ? tiles[i + 1].pos : len);
                run.images = tiles[i].tileImages;
                _runs.Add(run);
            }
            _unitsCount = (uint)pos + len;
        }

        /// <summary>
        /// Every tile made, shown or kept in the pool, is a child of the root.
        /// </summary>
        public override void releaseGameObjects()
        {
            foreach (Transform tile in _root.transform)
            {
                UnityEngine.Object.Destroy(tile.gameObject);
            }
            _shownCells.Clear();
        }

        public override void viewUpdate(float dt)
        {
            logic.Camera cam = _platform.Camera;
            if (cam.StateForRender.Sequence == 0)
            {
                return;
            }
            Vector2 camPos = cam.Rect.position;
            _root.transform.position = new Vector3(-camPos.x, -camPos.y, ZOrder.wall);

            // One cell more on each side than the camera width covers.
            float cellWidth = Common.worldUnitWidth * _cellUnits;
            long first = (long)System.Math.Floor(camPos.x / cellWidth) - 1;
            long last = (long)System.Math.Floor((camPos.x + Common.cameraWidth) / cellWidth) + 1;
            long cellsCount = (_unitsCount + _cellUnits - 1) / _cellUnits;
            if (first < 0)
            {
                first = 0;
            }
            if (last > cellsCount - 1)
            {
                last = cellsCount - 1;
            }

            _removeTargets.Clear();
            foreach (var e in _shownCells)
            {
                if (e.Key < first || e.Key > last)
                {
                    _removeTargets.Add(e.Key);
                }
            }
            foreach (uint cell in _removeTargets)
            {
                foreach (GameObject obj in _shownCells[cell])
                {
                    obj.SetActive(false);
                    _pool.releaseObject(obj);
                }
                _shownCells.Remove(cell);
            }

            for (long cell = first; cell <= last; ++cell)
            {
                if (!_shownCells.ContainsKey((uint)cell))
                {
                    _shownCells.Add((uint)cell, makeCell((uint)cell));
                }
            }
        }

        /// <summary>
        /// The file of the cell on this floor, or null for none. offset is the cell's first unit
        /// counted from the start of its tile, images the tile's set for this floor.
        /// </summary>
        protected abstract string getFile(int floor, uint cell, uint offset, StageConfig.TileImages images);

        /// <summary>
        /// The height of the floor's tiles.
        /// </summary>
        protected abstract float getPosY(int floor);

        private List<GameObject> makeCell(uint cell)
        {
            List<GameObject> objs = new List<GameObject>();
            uint unit = cell * _cellUnits;
            Run run = findRun(unit);
            if (run == null)
            {
                return objs;
            }
            for (int floor = 1; floor <= _floorsCount; ++floor)
            {
                if (floor >= run.images.Length || run.images[floor] == null)
                {
                    continue;
                }
                string file = getFile(floor, cell, unit - run.begin, run.images[floor]);
                if (string.IsNullOrEmpty(file))
                {
                    continue;
                }
                GameObject obj = _pool.getObject();
                obj.transform.localPosition = new Vector3((unit + _cellUnits * 0.5f) * Common.worldUnitWidth, getPosY(floor), 0);
                obj.GetComponent<SpriteRenderer>().sprite = SpritesPool.loadSprite(_spriteFolder + file);
                obj.SetActive(true);
                objs.Add(obj);
            }
            return objs;
        }

        private Run findRun(uint unit)
        {
            foreach (Run run in _runs)
            {
                if (unit >= run.begin && unit < run.end)
                {
                    return run;
                }
            }
            return null;
        }

        private GameObject makeTile()
        {
            GameObject obj = new GameObject("Tile");
            obj.AddComponent<SpriteRenderer>();
            obj.transform.SetParent(_root.transform, false);
            return obj;
        }
    }
}
