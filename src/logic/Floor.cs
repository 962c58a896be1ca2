namespace logic
{
    /// <summary>
    /// A floor of the stage, counted from the bottom: lanes are 1 to Common.lanesCount (5), walls
    /// 1 to lanesCount + 1. NONE is no lane.
    /// </summary>
    public enum Floor
    {
        NONE = 0,
        BASIC = 1,
        ONE = 1,
        NO_1 = 1,
        First = 1,
        campin = 1,		// the lowest lane
        jukum = 5,		// the top lane
    }

    /// <summary>
    /// What a lane unit is, as the stage data's "laneType" numbers give it: empty is a hole.
    /// </summary>
    public enum LaneType
    {
        empty = 0,
        normal = 1,
        end = 2,
        jumper = 3,
        speed = 4,
        speed_end = 5,
        slow = 6,
        slow_end = 7,
    }

    /// <summary>
    /// The content of one lane unit: a LaneType number.
    /// </summary>
    public enum LaneDatum : uint
    {
    }
}
