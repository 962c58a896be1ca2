using UnityEngine;
using phys;

namespace logic
{
    /// <summary>
    /// A body of the stage that stands on the lanes: the heroes, the pet, items, monsters,
    /// obstacles, equipment and effects. Positions are kept on a grid of 1/Common.discreteRatio
    /// units, so the same input gives the same run.
    /// </summary>
    public abstract class Entity : phys.Body
    {
        protected Platform _platform;
        protected Floor _floor;
        protected float _radius;
        protected Vector3 _velocity;

        /// <summary>
        /// Takes the id and starts afresh at the origin, on no lane, at rest.
        /// </summary>
        public void reset(Platform platform, BodyId id, float radius)
        {
            reset(id);
            _platform = platform;
            _radius = radius;
            _floor = Floor.NONE;
            _velocity = Vector3.zero;
        }

        public float Radius { get { return _radius; } }
        public Vector3 Velocity { get { return _velocity; } }
        public Floor CurrentLane { get { return _floor; } }

        /// <summary>
        /// The lane unit under the centre: floor(x / Common.worldUnitWidth); 0 left of the start.
        /// </summary>
        public UnitPos CurrentUnitPos { get { return unitPosOf(Transform.position.x); } }

        public void moveToLane(Floor floor)
        {
            moveToLane(floor, 0);
        }

        /// <summary>
        /// Stands the entity on the lane: y = lane top + radius, raised by sub steps of
        /// Common.lanesSubYDistance, truncated to the grid as BaseHero.isOnCurrentLane expects.
        /// </summary>
        public void moveToLane(Floor floor, int sub)
        {
            _floor = floor;
            Lane lane = _platform.getLane(floor);
            float laneY = lane.Transform.position.y + _radius;
            laneY += sub * Common.lanesSubYDistance;
            setPosY((long)(laneY * Common.discreteRatio) / Common.discreteRatio);
        }

        public LaneDatum getCurrentLaneDatum(Floor floor)
        {
            return _platform.getLane(floor).getDatum(CurrentUnitPos);
        }

        /// <summary>
        /// True when the lane has no ground under the entity. The sides of a hole are
        /// Common.emptyLaneSideBufferWidth wide on the ground's side: the entity falls only when the
        /// lane is empty both that far behind and that far ahead of its centre.
        /// </summary>
        public bool checkFallDown(Floor floor)
        {
            Lane lane = _platform.getLane(floor);
            float x = Transform.position.x;
            return (uint)lane.getDatum(unitPosOf(x - Common.emptyLaneSideBufferWidth)) == (uint)LaneType.empty &&
                (uint)lane.getDatum(unitPosOf(x + Common.emptyLaneSideBufferWidth)) == (uint)LaneType.empty;
        }

        /// <summary>
        /// Moves by one tick of _velocity; x and y are rounded to the grid.
        /// </summary>
        public void applyVelocity()
        {
            Vector3 pos = Transform.position + _velocity * Common.fixedDeltaTime;
            pos.x = toGrid(pos.x);
            pos.y = toGrid(pos.y);
            setPos(pos);
        }

        /// <summary>
        /// Erases the entity from the entity group once it is Common.minEntityUnitSizeOutOfCamera
        /// units left of the camera's left edge. True when it was erased.
        /// </summary>
        public bool eraseWhenOutOfCamera()
        {
            float limitX = _platform.Camera.Transform.position.x - Common.minEntityUnitSizeOutOfCamera * Common.worldUnitWidth;
            if (Transform.position.x >= limitX) {
                return false;
            }
            _platform.eraseBody(GID.entity, _id);
            return true;
        }

        static UnitPos unitPosOf(float x)
        {
            double unit = System.Math.Floor(x / Common.worldUnitWidth);
            return unit > 0 ? (UnitPos)(uint)unit : UnitPos.NO_0;
        }

        static float toGrid(float v)
        {
            long i = (long)System.Math.Round((double)v * Common.discreteRatio);
            return i / Common.discreteRatio;
        }
    }
}
