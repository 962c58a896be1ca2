using logic;
using logic.level;

namespace view
{
    /// <summary>
    /// Wall tiles ("stagedata/walls/FILE"), one per wall cell of two lane units. A cell's image
    /// is the one its tile set gives for the cell's wall type (Wall.decideTypes); a type with no
    /// image stays empty.
    /// </summary>
    public class WallsView : TilesView
    {
        public WallsView(ViewParent parent, object logic)
            : base(parent, logic, "Walls", "stagedata/walls/", 2, ((Platform)logic).WallsCount)
        {
        }

        protected override string getFile(int floor, uint cell, uint offset, StageConfig.TileImages images)
        {
            Wall wall = _platform.getWall((Floor)floor);
            StageConfig.Files files;
            if (!images.TryGetValue((uint)wall.getDatum((int)cell), out files) || files.Count == 0)
            {
                return null;
            }
            return files[(int)(cell % files.Count)];
        }

        protected override float getPosY(int floor)
        {
            return _platform.getWall((Floor)floor).Transform.position.y;
        }
    }
}
