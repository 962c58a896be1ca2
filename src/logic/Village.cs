namespace logic
{
    /// <summary>
    /// The village platform. No village scene is built: the class holds only what the heroes,
    /// the pet, the camera and the hero view ask of it.
    /// </summary>
    public class Village : Platform
    {
        public class Incident
        {
            /// <summary>
            /// Equal to Stage.Incident.HEROLAND: the hero raises the stage's incident numbers.
            /// </summary>
            public static readonly int HEROLAND = Stage.Incident.HEROLAND;
        }

        /// <summary>
        /// The units the hero may walk between: the one screen the camera shows.
        /// </summary>
        public static UnitPos LeftMargin = 1u;
        public static UnitPos RightMargin = 15u;
    }
}
