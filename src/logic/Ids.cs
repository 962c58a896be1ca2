namespace logic
{
    /// <summary>
    /// The world's groups: the stage itself (lanes, walls, heroes, pet, camera), the entities, and
    /// the effects, updated after the entities so that they follow what moved.
    /// </summary>
    public static class GID
    {
        public static readonly phys.GroupId basic = phys.GroupId.basic;
        public static readonly phys.GroupId entity = phys.GroupId.entity;
        public static readonly phys.GroupId effect = phys.GroupId.effect;
    }

    /// <summary>
    /// The fixed body ids of the basic group; a lane's id is baseLane + its floor, a wall's
    /// baseWall + its floor, another hero's baseOtherHero + its number.
    /// </summary>
    public static class ID
    {
        public static readonly phys.BodyId camera = (phys.BodyId)1;
        public static readonly phys.BodyId pet = (phys.BodyId)2;
        public static readonly phys.BodyId hero = (phys.BodyId)3;
        public static readonly phys.BodyId baseLane = (phys.BodyId)10;
        public static readonly phys.BodyId baseWall = (phys.BodyId)20;
        public static readonly phys.BodyId baseOtherHero = (phys.BodyId)40;
    }

    /// <summary>
    /// Draw depth (z): the larger, the further back.
    /// </summary>
    public static class ZOrder
    {
        public static readonly float front_monster = -0.2f;
        public static readonly float hero = 0f;
        public static readonly float pet = 0.1f;
        public static readonly float monster = 0.2f;
        public static readonly float item = 0.3f;
        public static readonly float wall = 1f;
    }
}
