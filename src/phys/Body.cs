using UnityEngine;

namespace phys {
    /// <summary>
    /// A body's id, unique within its group. Ids are plain numbers: logic.ID gives the fixed ones.
    /// </summary>
    public enum BodyId : uint { }

    /// <summary>
    /// The groups of the world, updated in this order each tick.
    /// </summary>
    public enum GroupId { basic = 0, entity = 1, effect = 2 }

    /// <summary>
    /// Position, rotation and scale. A reference type: a body's BodyState holds its live transform.
    /// </summary>
    public class Transform {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        /// <summary>
        /// The shared value that State hands out for an unknown body.
        /// </summary>
        public static Transform identity = new Transform();

        public Transform() : this(Vector3.zero, Quaternion.identity, Vector3.one)
        {
        }

        public Transform(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }

        /// <summary>
        /// Blends x and y of a and b by their rates; z, rotation and scale come from a.
        /// </summary>
        public void setFromTwoWithoutZ(float rateA, Transform a, float rateB, Transform b)
        {
            position = new Vector3(a.position.x * rateA + b.position.x * rateB,
                                   a.position.y * rateA + b.position.y * rateB,
                                   a.position.z);
            rotation = a.rotation;
            scale = a.scale;
        }

        public void addPositionFrom(Transform t)
        {
            position += t.position;
        }
    }

    /// <summary>
    /// What a snapshot keeps of a body: a copy of its transform, and the body itself.
    /// </summary>
    public class BodyState {
        public Transform transform = new Transform();
        public Body owner;
        bool _absoluteTransform;

        /// <summary>
        /// Set for the frame in which the body jumped (a respawn): render does not blend it.
        /// </summary>
        public bool AbsoluteTransform { get { return _absoluteTransform; } }

        public void copyFrom(BodyState other)
        {
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            transform.scale = other.transform.scale;
            owner = other.owner;
            _absoluteTransform = other._absoluteTransform;
        }

        public void resetAbsoluteTransform()
        {
            _absoluteTransform = false;
        }

        public void toggleOnAbsoluteTransformForThisFrame()
        {
            _absoluteTransform = true;
        }
    }

    /// <summary>
    /// Something in the world. Its BodyState holds its live transform. update runs once a tick
    /// while its group updates; release runs when it is erased from its group.
    /// </summary>
    public abstract class Body {
        protected BodyId _id;
        readonly BodyState _bodyState = new BodyState();

        protected Body()
        {
            _bodyState.owner = this;
        }

        /// <summary>
        /// Takes the id and goes back to the origin, unscaled, so a pooled body starts afresh.
        /// </summary>
        public void reset(BodyId id)
        {
            _id = id;
            _bodyState.transform.position = Vector3.zero;
            _bodyState.transform.rotation = Quaternion.identity;
            _bodyState.transform.scale = Vector3.one;
            _bodyState.resetAbsoluteTransform();
        }

        public BodyId BodyId { get { return _id; } }
        public BodyState BodyState { get { return _bodyState; } }
        public Transform Transform { get { return _bodyState.transform; } }

        public void setPos(Vector3 pos) { _bodyState.transform.position = pos; }
        public void setPosX(float x) { Vector3 p = Transform.position; p.x = x; Transform.position = p; }
        public void setPosY(float y) { Vector3 p = Transform.position; p.y = y; Transform.position = p; }
        public void setPosZ(float z) { Vector3 p = Transform.position; p.z = z; Transform.position = p; }
        public void setScale(float scale) { Transform.scale = new Vector3(scale, scale, scale); }

        public abstract void update(uint seq);
        public abstract void release();
    }
}
