using UnityEngine;
using misc;
using phys;

namespace logic
{
    /// <summary>
    /// A pooled visual effect in the effect group; EffectsView draws it with the prefab of its
    /// Name, and with Sprite and SpriteColor when a sprite is set. It erases itself when its
    /// lifetime is over: the one given by setLifeTime, else defaultLifeSec. While it follows a
    /// target it keeps its offset to it; a target that was erased and reused is let go.
    /// </summary>
    public class Effect : Entity
    {
        /// <summary>
        /// Lifetime of an effect that is given none: long enough for the one-shot particles and
        /// for the follow effects (burning lasts Common.heroBurningSec, a goal item flies 1.5 s).
        /// </summary>
        static readonly float defaultLifeSec = 2.0f;

        static ObjectPool<Effect> _effectPool = new ObjectPool<Effect>();

        string _name;
        uint _remainedSeq;
        Entity _followTarget;
        BodyId _followTargetId;
        Vector2 _followOffset;

        public string Name { get { return _name; } }
        public Sprite Sprite { get; set; }
        public Color SpriteColor { get; set; }

        public static void Reserve()
        {
            _effectPool.reserve(Common.reserveCountEffect);
        }

        public static Effect Create(Platform platform, BodyId id, string name, Vector3 pos)
        {
            Effect effect = _effectPool.getObject();
            effect.reset(platform, id, name, pos);
            return effect;
        }

        public void reset(Platform platform, BodyId id, string name, Vector3 pos)
        {
            reset(platform, id, Common.basicEffectRadius);
            _name = name;
            setPos(pos);
            Sprite = null;
            SpriteColor = Color.white;
            _followTarget = null;
            setLifeTime(defaultLifeSec);
        }

        /// <summary>
        /// The effect lasts sec from now.
        /// </summary>
        public void setLifeTime(float sec)
        {
            _remainedSeq = (uint)(sec / Common.fixedDeltaTime);
        }

        /// <summary>
        /// Follows target from now, at the present offset; null stops following.
        /// </summary>
        public void setFollowTarget(Entity target)
        {
            _followTarget = target;
            if (target == null) {
                return;
            }
            _followTargetId = target.BodyId;
            _followOffset = (Vector2)Transform.position - (Vector2)target.Transform.position;
        }

        public override void update(uint seq)
        {
            if (_followTarget != null) {
                if (_followTarget.BodyId != _followTargetId) {
                    _followTarget = null;
                } else {
                    Vector2 pos = (Vector2)_followTarget.Transform.position + _followOffset;
                    setPosX(pos.x);
                    setPosY(pos.y);
                }
            }

            if (_remainedSeq == 0) {
                _platform.eraseBody(GID.effect, _id);
                return;
            }
            _remainedSeq--;
        }

        public override void release()
        {
            _followTarget = null;
            _effectPool.releaseObject(this);
        }
    }

    /// <summary>
    /// Adds effects to the effect group, each with a new id.
    /// </summary>
    public class EffectManager
    {
        Platform _platform;
        uint _lastId = 0;

        public EffectManager(Platform platform)
        {
            _platform = platform;
        }

        public Effect addEffect(string name, Vector3 pos)
        {
            _lastId++;
            Effect effect = Effect.Create(_platform, (BodyId)_lastId, name, pos);
            _platform.addBody(GID.effect, effect);
            return effect;
        }
    }
}
