using logic;
using logic.level;

namespace view
{
    /// <summary>
    /// Lane tiles ("stagedata/lanes/FILE"), one per lane unit; holes stay empty. A lane unit's
    /// images repeat along its tile, and a cell takes a variant of its image by position.
    /// </summary>
    public class LanesView : TilesView
    {
        public LanesView(ViewParent parent, object logic)
            : base(parent, logic, "Lanes", "stagedata/lanes/", 1, ((Platform)logic).LanesCount)
        {
        }

        protected override string getFile(int floor, uint cell, uint offset, StageConfig.TileImages images)
        {
            if ((uint)_platform.getLane((Floor)floor).getDatum((UnitPos)cell) == (uint)LaneType.empty)
            {
                return null;
            }
            StageConfig.Files files;
            if (images.Count == 0 || !images.TryGetValue((uint)(offset % images.Count), out files) || files.Count == 0)
            {
                return null;
            }
            return files[(int)(cell % files.Count)];
        }

        protected override float getPosY(int floor)
        {
            return _platform.getLane((Floor)floor).Transform.position.y;
        }
    }
}
