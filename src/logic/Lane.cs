using phys;

namespace logic
{
    /// <summary>
    /// One lane (floor) of the stage: a horizontal ground whose top is at Transform.position.y,
    /// and a LaneType number per lane unit, built by LevelSerializer. Units outside the lane read
    /// as empty.
    /// </summary>
    public class Lane : phys.Body
    {
        Floor _floor;
        TiledData _data = new TiledData();

        public Lane(float initialHeight, float interval, Floor floor)
        {
            reset((BodyId)((uint)ID.baseLane + (uint)floor));
            _floor = floor;
            _data.clearData(0, (int)LaneType.empty);

            setPosX(0);
            setPosY(initialHeight + interval * ((int)floor - 1));
        }

        public Floor Floor { get { return _floor; } }

        public LaneDatum getDatum(UnitPos pos)
        {
            return (LaneDatum)(uint)_data.getDatum((int)pos);
        }

        public int getLength()
        {
            return _data.Count;
        }

        /// <summary>
        /// Makes the lane length units long, with ground (normal) everywhere.
        /// </summary>
        public void clearHoles(uint length)
        {
            _data.clearData((int)length, (int)LaneType.normal);
        }

        /// <summary>
        /// Sets the lane types of one module starting at pos: each entry holds from its position
        /// (relative to the module) up to the next entry's, the last one up to the module's end.
        /// </summary>
        public void setupLaneTypes(UnitPos pos, uint len, level.ModuleConfig.LanePosType[] lanePosTypes)
        {
            for (int i = 0; i < lanePosTypes.Length; ++i) {
                uint end = (i + 1 < lanePosTypes.Length) ? lanePosTypes[i + 1].pos : len;
                if (end > len) {
                    end = len;
                }
                _data.setData((int)(pos + lanePosTypes[i].pos), (int)(pos + end), lanePosTypes[i].laneTypes[(int)_floor]);
            }
        }

        /// <summary>
        /// Cuts the hole into the lane from basePos + hole.pos, hole.length units long, not past
        /// limit. A hole named "anti" fills instead: its empty units become ground.
        /// </summary>
        public void addHoles(level.Hole hole, UnitPos basePos, UnitPos limit)
        {
            uint begin = (uint)basePos + hole.pos;
            uint end = System.Math.Min(begin + hole.length, System.Math.Min((uint)limit, (uint)_data.Count));
            for (uint i = begin; i < end; ++i) {
                if (hole.name == "anti") {
                    if (_data.getDatum((int)i) == (int)LaneType.empty) {
                        _data.setDatum((int)i, (int)LaneType.normal);
                    }
                } else {
                    _data.setDatum((int)i, (int)LaneType.empty);
                }
            }
        }

        /// <summary>
        /// Groups the units into tiles of the given size, as Wall.arrangeData does; a size below 2
        /// keeps the lane types as they are.
        /// </summary>
        public void arrangeData(uint tileSize)
        {
            _data.arrangeData((int)tileSize);
        }

        public override void update(uint seq)
        {
        }

        public override void release()
        {
        }
    }
}
