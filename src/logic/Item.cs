/*
 * Pooled pickup entities sit on a lane, take a type by name or by a weighted random draw, and each
 * frame either follow a jump arc, drift toward the hero under a magnet, or are picked up when the
 * hero touches them. Reserve must run before Create, because reset reads the name map and weight
 * distribution that setupTypes builds. Pickup pays coins, fires effects, sounds and the callback,
 * marks the item consumed and schedules its erase 1.5 seconds later. Until then update runs the
 * fly-to-goal animation for target items. release erases the follow effect and returns the item to
 * the pool.
 */
using System.Collections.Generic;
using logic.move;
using misc;
using phys;
using UnityEngine;

namespace logic
{
    public class Item : Entity
    {
        /// <summary>
        /// Offset shared by every item, added to the camera position plus (0, 7.2) to form the
        /// point a target item flies to once picked up.
        /// </summary>
        static public Vector3 posGainTarget;

        /// <summary>
        /// Static description of one kind of item. The name is both the lookup key in _mapTypes and
        /// the string reported to the goal and collectItem. value is paid out only for coin ids.
        /// weight is the entry's share in the random draw. isSmall picks the small pickup effect,
        /// and noPickupEffect suppresses that effect entirely.
        /// </summary>
        public class ItemType
        {
            public uint id;
            public string name;
            public int value;
            public int weight;
            public bool isSmall;
            public bool noPickupEffect;

            public ItemType()
            {
            }

            public ItemType(uint id, string name, int value, int weight, bool isSmall = false, bool noPickupEffect = false)
            {
                this.id = id;
                this.name = name;
                this.value = value;
                this.weight = weight;
                this.isSmall = isSmall;
                this.noPickupEffect = noPickupEffect;
            }
        }

        /// <summary>
        /// Called once on pickup with 1 when the goal counted the item as a target and 0 otherwise.
        /// </summary>
        public delegate void FuncGetItem(int arg);

        private int _sub;
        /// <summary>
        /// Set at pickup from the goal's answer; only target items run the fly-to-goal states in
        /// updateBeingGained.
        /// </summary>
        private bool _isTargetItem;
        /// <summary>
        /// Once true, update stops testing for pickup and magnet pull and drives updateBeingGained
        /// instead.
        /// </summary>
        private bool _isAlreadyConsumed;
        /// <summary>
        /// Hysteresis flag for the magnet: the pull starts inside the init distance but continues
        /// out to the max distance. While it is set, the one-lane proximity filter in update is
        /// skipped.
        /// </summary>
        private bool _beingPulled;
        private bool _firstUpdatePassed;
        /// <summary>
        /// Step of the fly-to-goal sequence: 0 launch, 1 slow down, 2 home in, 3 deliver, 4 hold at
        /// the target.
        /// </summary>
        private int _stateBeingGained;
        /// <summary>
        /// Kept so release can erase the following effect when the item goes back to the pool.
        /// </summary>
        private Effect _effectBeingGained;
        private FuncGetItem _funcGetItem;
        private JumpingMove _jumpingMove = new JumpingMove();
        private ItemType _type;
        /// <summary>
        /// uint.MaxValue means no erase is scheduled, since seq &gt; uint.MaxValue can never hold.
        /// gainedByHero replaces it with a real sequence number.
        /// </summary>
        private uint _removeSeq = uint.MaxValue;

        static private ObjectPool<Item> _itemPool = new ObjectPool<Item>();

        /// <summary>
        /// Array order matters: setupTypes feeds the weights to _dist in this order, so the index
        /// _dist returns selects the matching entry here. Names must be unique because setupTypes
        /// uses Dictionary.Add. Ids 1 to 3 are treated as coins by isCoin, and the ranges 301 to
        /// 307 and 311 to 317 trigger the speed boosts in processRing.
        /// </summary>
        static private ItemType[] _types = {
            new ItemType(id:     0, name: "empty",         value:  0, weight: 30, noPickupEffect: false),

            new ItemType(id:     1, name: "bit",           value: (int)Common.coinValueBit,  weight: 30, isSmall: true),
            new ItemType(id:     2, name: "coin",          value: (int)Common.coinValueCoin, weight: 30),
            new ItemType(id:     3, name: "ring",          value: (int)Common.coinValueRing, weight: 30),

            new ItemType(id:    11, name: "apple",         value:  1,  weight: 30, isSmall: true),
            new ItemType(id:    12, name: "cheese",        value:  1,  weight: 30),
            new ItemType(id:    13, name: "cherry",        value:  1,  weight: 30),
            new ItemType(id:    16, name: "ruby",          value:  1,  weight: 20, isSmall: true),
            new ItemType(id:    18, name: "emerald",       value:  1,  weight: 20, isSmall: true),
            new ItemType(id:    19, name: "sapphire",      value:  1,  weight: 20, isSmall: true),
            new ItemType(id:    20, name: "rings",         value:  5,  weight: 20, isSmall: true),
            new ItemType(id:   104, name: "package",       value:  5,  weight: 20),
            new ItemType(id:   105, name: "book_red",      value:  5,  weight: 20, isSmall: true),
            new ItemType(id:   106, name: "potion",        value:  5,  weight: 20, isSmall: true),
            new ItemType(id:   108, name: "pot",           value:  5,  weight: 20),
            new ItemType(id:   109, name: "bread",         value:  1,  weight: 15, isSmall: true),
            new ItemType(id:   111, name: "cake",          value:  5,  weight:  5, isSmall: true),

            new ItemType(id:   201, name: "apple_gold",     value:  5,  weight: 30),
            new ItemType(id:   202, name: "apple_red",      value:  1,  weight: 30),
            new ItemType(id:   203, name: "aquamarine",     value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   204, name: "bone",           value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   205, name: "book2",          value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   206, name: "book3",          value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   207, name: "bucket",         value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   208, name: "cake2",          value:  1,  weight: 30),
            new ItemType(id:   209, name: "candy",          value:  1,  weight: 30),
            new ItemType(id:   210, name: "clover",         value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   211, name: "crystal",        value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   212, name: "diamond2",       value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   213, name: "diamond_big",    value:  5,  weight: 30, isSmall: true),
            new ItemType(id:   214, name: "diamond_rainbow", value:  10,  weight: 30, isSmall: true),
            new ItemType(id:   215, name: "flask",          value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   216, name: "garnet",         value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   217, name: "map",            value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   218, name: "meat",           value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   219, name: "mushroom",       value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   220, name: "peridot",        value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   221, name: "potion_b",       value:  1,  weight: 30),
            new ItemType(id:   222, name: "potion_g",       value:  1,  weight: 30),
            new ItemType(id:   223, name: "potion_p",       value:  5,  weight: 30, isSmall: true),
            new ItemType(id:   224, name: "potion_r",       value:  5,  weight: 30),
            new ItemType(id:   225, name: "ring_dia",       value:  5,  weight: 30, isSmall: true),
            new ItemType(id:   226, name: "ring_emeraid",   value:  5,  weight: 30, isSmall: true),
            new ItemType(id:   227, name: "ring_opal",      value:  5,  weight: 30, isSmall: true),
            new ItemType(id:   228, name: "ring_ruby",      value:  5,  weight: 30, isSmall: true),
            new ItemType(id:   229, name: "ring_sapphire",  value:  5,  weight: 30, isSmall: true),
            new ItemType(id:   230, name: "ring_skeleton",  value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   231, name: "scroll",         value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   232, name: "sickle",         value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   233, name: "stone",          value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   234, name: "sword_wood",     value:  1,  weight: 30, isSmall: true),
            new ItemType(id:   235, name: "acorn",          value:  1,  weight: 30),
            new ItemType(id:   236, name: "bar_copper",     value:  1,  weight: 30),
            new ItemType(id:   237, name: "bar_gold",       value:  1,  weight: 30),
            new ItemType(id:   238, name: "bar_silver",     value:  1,  weight: 30),
            new ItemType(id:   239, name: "berry_b",        value:  1,  weight: 30),
            new ItemType(id:   240, name: "book_b",         value:  1,  weight: 30),
            new ItemType(id:   241, name: "book_r",         value:  1,  weight: 30),
            new ItemType(id:   242, name: "box_wood",       value:  1,  weight: 30),
            new ItemType(id:   243, name: "bread1",         value:  1,  weight: 15),
            new ItemType(id:   244, name: "bread2",         value:  1,  weight: 15),
            new ItemType(id:   245, name: "broccoli",       value:  1,  weight: 30),
            new ItemType(id:   246, name: "bucket_wood",    value:  1,  weight: 30),
            new ItemType(id:   247, name: "button",         value:  1,  weight: 30),
            new ItemType(id:   248, name: "cake1",          value:  1,  weight: 15),
            new ItemType(id:   249, name: "carrot",         value:  1,  weight: 20),
            new ItemType(id:   250, name: "chicken",        value:  1,  weight: 20),
            new ItemType(id:   251, name: "coffee",         value:  1,  weight: 15),
            new ItemType(id:   252, name: "corn",           value:  1,  weight: 20),
            new ItemType(id:   253, name: "crystal_stone",  value:  10,  weight: 30),
            new ItemType(id:   254, name: "diamond",        value:  10,  weight: 30),
            new ItemType(id:   255, name: "egg",            value:  1,  weight: 15),
            new ItemType(id:   256, name: "eggplant",       value:  1,  weight: 20),
            new ItemType(id:   257, name: "fish1",          value:  1,  weight: 20),
            new ItemType(id:   258, name: "fish2",          value:  1,  weight: 20),
            new ItemType(id:   259, name: "garlic",         value:  1,  weight: 15),
            new ItemType(id:   260, name: "herb",           value:  1,  weight: 30),
            new ItemType(id:   261, name: "horn",           value:  1,  weight: 30),
            new ItemType(id:   262, name: "meat1",          value:  1,  weight: 25),
            new ItemType(id:   263, name: "mushroom1",      value:  1,  weight: 20),
            new ItemType(id:   264, name: "mushroom2",      value:  1,  weight: 20),
            new ItemType(id:   265, name: "mushroom3",      value:  1,  weight: 20),
            new ItemType(id:   266, name: "mushroom4",      value:  1,  weight: 20),
            new ItemType(id:   267, name: "mushroom5",      value:  1,  weight: 20),
            new ItemType(id:   268, name: "peach",          value:  1,  weight: 20),
            new ItemType(id:   269, name: "pepper_r",       value:  1,  weight: 15),
            new ItemType(id:   270, name: "plum",           value:  1,  weight: 20),
            new ItemType(id:   271, name: "pocket_p",       value:  1,  weight: 25),
            new ItemType(id:   272, name: "pot_milk",       value:  1,  weight: 30),
            new ItemType(id:   273, name: "pumpkin",        value:  1,  weight: 30),
            new ItemType(id:   274, name: "quartz_p",       value:  1,  weight: 25),
            new ItemType(id:   275, name: "quartz_w",       value:  1,  weight: 25),
            new ItemType(id:   276, name: "rune_b",         value:  5,  weight: 30),
            new ItemType(id:   277, name: "rune_r",         value:  5,  weight: 30),
            new ItemType(id:   278, name: "sandwich",       value:  1,  weight: 20),
            new ItemType(id:   279, name: "screw",          value:  1,  weight: 20),
            new ItemType(id:   280, name: "scroll_r",       value:  1,  weight: 15),
            new ItemType(id:   281, name: "scroll_w",       value:  1,  weight: 15),
            new ItemType(id:   282, name: "stone_b",        value:  1,  weight: 30),
            new ItemType(id:   283, name: "stone_blue",     value:  5,  weight: 30),
            new ItemType(id:   284, name: "stone_grey",     value:  5,  weight: 30),
            new ItemType(id:   285, name: "thread1",        value:  1,  weight: 15),
            new ItemType(id:   286, name: "thread2",        value:  1,  weight: 15),
            new ItemType(id:   287, name: "topaz_pink",     value:  1,  weight: 30),
            new ItemType(id:   288, name: "watermelon",     value:  1,  weight: 30),

            new ItemType(id:   300, name: "rbcake1",        value:  0,  weight: 30),
			new ItemType(id:   301, name: "ring_s1",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   302, name: "ring_s2",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   303, name: "ring_s3",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   304, name: "ring_s4",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   305, name: "ring_s5",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   306, name: "ring_s6",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   307, name: "wing_s",          value:  0,   weight: 30, isSmall: false, noPickupEffect: true),

			new ItemType(id:   311, name: "ring_b1",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   312, name: "ring_b2",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   313, name: "ring_b3",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   314, name: "ring_b4",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   315, name: "ring_b5",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   316, name: "ring_b6",         value:  0,   weight: 30, isSmall: false, noPickupEffect: true),
			new ItemType(id:   317, name: "wing_b",          value:  0,   weight: 30, isSmall: false, noPickupEffect: true),

            new ItemType(id:  1010, name: "small_box", value:  5, weight: 15),
        };

        /// <summary>
        /// Null until setupTypes runs; it stays built from then on.
        /// </summary>
        static private Dictionary<string, ItemType> _mapTypes;
        /// <summary>
        /// Seconds a picked-up item lingers, converted to a count of fixed steps for _removeSeq.
        /// </summary>
        static readonly private float finishingSec = 1.5f;

        static private DiscreteDistributionRnd _dist;

        public Item()
        {
        }

        /// <summary>
        /// Reuses a pooled instance and reinitializes all of its state. Reserve must have run
        /// first: decideType otherwise reads a null map or distribution.
        /// </summary>
        static public Item Create(Platform platform, BodyId id, Floor floor, int sub, string name, UnitPos pos)
        {
            Item e = _itemPool.getObject();
            e.reset(platform, id, floor, sub, name, pos);
            return e;
        }

        /// <summary>
        /// setupTypes builds its tables only on the first call, so a repeated Reserve only touches
        /// the pool.
        /// </summary>
        static public void Reserve()
        {
            _itemPool.reserve(Common.reserveCountItem);
            setupTypes();
        }
        
        /// <summary>
        /// base.reset gets the platform before decideType draws from _platform.random, so the order
        /// of these first calls matters. Every per-pickup field is cleared because a pooled object
        /// may carry state from an earlier use.
        /// </summary>
        public virtual void reset(Platform platform, BodyId id, Floor floor, int sub, string name, UnitPos pos)
        {
            base.reset(platform, id, Common.basicItemRadius);
            decideType(name);
            moveToLane(floor, sub);
            _sub = sub;
            _removeSeq = uint.MaxValue;
            _isAlreadyConsumed = false;
            _beingPulled = false;
            _velocity = Vector3.zero;
            _funcGetItem = null;
            _isTargetItem = false;
            _firstUpdatePassed = false;
            _stateBeingGained = 0;
            _effectBeingGained = null;

            // Centers the item in its unit cell. With a unit width of 2, pos 3 gives x = 3 * 2 + 1
            // = 7.
            setPosX((uint)pos * Common.worldUnitWidth + Common.worldUnitWidth * 0.5f);
            setPosZ(ZOrder.item);
            setScale(1.0f);

            // Stops a recycled item from continuing a jump left over from its previous use.
            _jumpingMove.reset();
        }

        /// <summary>
        /// Starts an arc from the current position to the given floor and unit position, taking the
        /// given time under 1.2 times normal gravity. update then follows the arc through
        /// updateJumping and skips magnet and pickup until the arc ends.
        /// </summary>
        public void jumpTo(Floor floor, UnitPos pos, float time)
        {
            _jumpingMove.act(_platform,
                             _platform.CurrentState.Sequence,
                             Transform.position,
                             Common.gravity * 1.2f,
                             Radius,
                             time,
                             floor, pos, 1);
        }

        /// <summary>
        /// Order of checks per frame: erase when off camera, erase once the linger time after
        /// pickup has passed, then either animate the consumed item or handle jump, magnet and
        /// touch.
        /// </summary>
        public override void update(uint seq)
        {
            // The flag is set here but never read.
            if(!_firstUpdatePassed)
            {
                _firstUpdatePassed = true;
            }

            if (eraseWhenOutOfCamera())
            {
                return;
            }

            // Stays false until gainedByHero sets _removeSeq. Afterwards the item is erased on the
            // first frame past that sequence.
            if (seq > _removeSeq)
            {
                _platform.eraseBody(GID.entity, _id);
                return;
            }

            if (_isAlreadyConsumed)
            {
                updateBeingGained(seq);
            }
            else
            {
                // While a jump is in progress the item can neither be pulled nor picked up.
                if (updateJumping(seq))
                    return;

                updateMagnet(seq);

                Hero h = _platform.Hero;
                uint myLane = (uint)CurrentUnitPos;
                uint heroLane = (uint)h.CurrentUnitPos;
                // If the item is not being pulled, it is only tested when the hero is within one
                // lane.
                if(!_beingPulled)
                {
                    // The lanes are compared as uints, so the check never goes negative. With the
                    // item in lane 3, hero lanes 2, 3 and 4 pass. Lane 5 fails because 5 > 4, and
                    // lane 1 fails because 1 + 1 < 3.
                    if (heroLane > myLane + 1 ||
                        heroLane + 1 < myLane)
                        return;
                }
                // Distance is measured on Vector2 values, so z plays no part. A hero that is not
                // running or is burning cannot pick items up.
                if (Vector2.Distance(Transform.position, h.Transform.position) < Common.heroTouchRadiusForItem &&
                	h.isRunningState() && h.CurrentHeroState!=BaseHero.HeroState.BURNING)
                {
                    gainedByHero(seq);
                }
            }
        }

        /// <summary>
        /// The effect is erased before the item returns to the pool, because reset only drops the
        /// reference and does not remove the body.
        /// </summary>
        public override void release()
        {
            if (_effectBeingGained != null)
            {
                _platform.eraseBody(GID.effect, _effectBeingGained.BodyId);
            }
            
            _itemPool.releaseObject(this);
        }

        /// <summary>
        /// reset clears the callback, so it must be set after Create for each use.
        /// </summary>
        public void setFuncGetItem(FuncGetItem func)
        {
            _funcGetItem = func;
        }

        public ItemType getItemType()
        {
            return _type;
        }

        public int getSub()
        {
            return _sub;
        }

        /// <summary>
        /// A known name forces that type. A null, empty or unknown name falls back to a weighted
        /// random index, so "coin" always gives id 2 while an unknown name gives any entry,
        /// including "empty".
        /// </summary>
        private void decideType(string name)
        {
            ItemType forcedType;
            if (!string.IsNullOrEmpty(name) && _mapTypes.TryGetValue(name, out forcedType))
            {
                _type = forcedType;
            }
            else
            {
                int i = _dist.Next(_platform.random);
                _type = _types[i];
            }
        }

        /// <summary>
        /// Returns true while the jump arc is active, after moving the item to the arc's position
        /// for this step.
        /// </summary>
        private bool updateJumping(uint seq)
        {
            Vector3 pos = Transform.position;
            if (_jumpingMove.update(seq, ref pos))
            {
                setPos(pos);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs only on a Stage, and only when the magnet setting or the MAGNET boost is on and the
        /// hero is running.
        /// </summary>
        private void updateMagnet(uint seq)
        {
            Stage stage = _platform as Stage;
            if(stage==null)
            {
                return;
            }
            if(!Settings.magnetField)
            {
                if(!stage.Game.boosts.isOn(Boosts.Type.MAGNET))
                {
                    return;
                }
            }

            Hero h = _platform.Hero;
            if(!h.isRunningState())
            {
                return;
            }

            float distFromHero = Vector2.Distance(h.Transform.position, Transform.position);
            if(!_beingPulled)
            {
                if(distFromHero >= Common.boostMagnetInitDist)
                {
                    return;
                }
            }
            // Past the max distance the pull is dropped; it restarts only when the item comes back
            // inside the init distance.
            if(distFromHero >= Common.boostMagnetMaxDist)
            {
                _beingPulled = false;
                return;
            }

            _beingPulled = true;
            
            // Aims at where the hero will be after the time the item would need at top speed. The
            // guess assumes the hero keeps running right at the normal running speed.
            float estimatedSec = distFromHero / Common.boostMagnetMaxSpeed;
            Vector3 nextHeroPos = h.Transform.position + Vector3.right * Common.heroRunningSpeed * estimatedSec;

            Vector3 relPos = nextHeroPos - Transform.position;
            Vector3 relPosN = Vector3.Normalize(relPos);
            // Inverse-square pull toward that point, so doubling the distance quarters the
            // acceleration. It is integrated over one fixed step and then capped at the magnet's
            // top speed.
            Vector3 accel = relPosN * Common.boostMagnetCoef / distFromHero / distFromHero;
            _velocity += accel * Common.fixedDeltaTime;

            if(_velocity.magnitude > Common.boostMagnetMaxSpeed)
            {
                _velocity = _velocity.normalized * Common.boostMagnetMaxSpeed;
            }

            applyVelocity();
        }

        /// <summary>
        /// Consumed items that are not targets return here every frame. They stay still until
        /// update erases them at _removeSeq.
        /// </summary>
        private void updateBeingGained(uint seq)
        {
            if(!_isAlreadyConsumed)
            {
                return;
            }

            if(!_isTargetItem)
            {
                return;
            }

            Stage stage = _platform as Stage;
            if (stage == null)
                return;

            Camera cam = _platform.Camera;
            // Recomputed every frame from the camera, so the goal point moves with the view.
            Vector3 targetPos = (cam.Transform.position + new Vector3(0, 7.2f)) + posGainTarget;
            if(_stateBeingGained == 0)
            {
                Hero h = _platform.Hero;
                // Launch velocity comes from the hero: horizontal times 2.5, vertical times 0.75
                // but never downward, plus a randomized kick. For hero velocity (10, -2) and a
                // draw of 0.5 in both terms, the base (25, 0) plus the kick (2.5, 10) gives (27.5,
                // 10).
                _velocity = new Vector2(h.Velocity.x * 2.5f, System.Math.Max(0, h.Velocity.y * 0.75f));
                Vector3 randomVel = new Vector3((float)(h.Velocity.x * G.random.NextDouble() * 0.5),
                                               (float)(System.Math.Abs(h.Velocity.x) * (0.5 + G.random.NextDouble()) * 1),
                                               0);
                _velocity += randomVel;
                _stateBeingGained = 1;
                applyVelocity();
                showBeingGainedEffect();
            }
            else if(_stateBeingGained == 1)
            {
                // Damps speed by 10% per step until it falls under 1.5. From speed 10 this takes
                // 19 steps, because 10 * 0.9^18 is about 1.501 and 10 * 0.9^19 is about 1.35.
                _velocity *= 0.9f;
                if(_velocity.magnitude<1.5f)
                {
                    _stateBeingGained = 2;
                }
                applyVelocity();
            }
            else if(_stateBeingGained == 2)
            {
                Vector3 relPos = targetPos - Transform.position;
                float distToTarget = relPos.magnitude;
                Vector3 relPosN = Vector3.Normalize(relPos);
                Vector3 accel = relPosN * Common.boostMagnetCoef;
                // Keeps the current speed but turns it straight at the target, then adds a
                // constant-size acceleration.
                _velocity = relPosN * _velocity.magnitude;
                _velocity += accel * Common.fixedDeltaTime;
                float maxSpeed = Common.boostMagnetMaxSpeed * 2;
                float motionDist = maxSpeed * Common.fixedDeltaTime + 0.1f;
                // Within one unit of the target the speed cap shrinks in proportion to the
                // distance. At 0.5 units the cap is half of twice the magnet top speed.
                if(distToTarget<1)
                {
                    maxSpeed *= distToTarget;
                }
                if(_velocity.magnitude > maxSpeed)
                {
                    _velocity = _velocity.normalized * maxSpeed;
                }

                // Snaps on the next step once the target is closer than one full-speed step plus
                // 0.1, so the item does not overshoot.
                if(distToTarget < motionDist)
                {
                    _stateBeingGained = 3;
                }
                applyVelocity();
            }
            else if(_stateBeingGained == 3)
            {
                setPos(targetPos);
                // The goal is told about the item only here, when it arrives, even though
                // isTargetItemAndObtainLogically already answered at pickup.
                stage.Game.Goal.obtainItem(_type.name, 1);
                SoundManager.Instance().play(SoundManager.Instance().soundGainTarget);
                _stateBeingGained = 4;
            }
            else if(_stateBeingGained == 4)
            {
                // Holds the item on the moving target until _removeSeq erases it.
                setPos(targetPos);
            }
        }

        /// <summary>
        /// Runs once per pickup, because update skips this path once _isAlreadyConsumed is set. The
        /// coins, consumed flag, target answer, effects, speed ring, callback, removal time, sound
        /// and collect call all happen in one frame.
        /// </summary>
        private void gainedByHero(uint seq)
        {
            Stage stage = _platform as Stage;
            if (stage == null)
                return;

            int coinValue = 0;
            if(isCoin(_type.id))
            {
                coinValue = _type.value;

                // 2XCOIN
                bool doubleCoins = stage.Game.boosts.isOn(Boosts.Type.DOUBLECOINS);
                // A coin worth 5 pays 10 while DOUBLECOINS is active, and the doubled value also
                // selects the number effect below.
                if (doubleCoins)
                    coinValue *= 2;

                stage.Game.gainCoins(coinValue);
            }

            _isAlreadyConsumed = true;
            _isTargetItem = stage.Game.Goal.isTargetItemAndObtainLogically(_type.name, 1);

            if(!_type.noPickupEffect)
            {
                Vector3 pos = Transform.position + Vector3.up * 0.1f;
                string pickupEffect;
                if(_type.isSmall)
                {
                    pickupEffect = "PickupSmallEffect";
                }
                else
                {
                    pickupEffect = "PickupEffect";
                }
                stage.EffectManager.addEffect(pickupEffect, pos);
            }

            if(_type.id == 0)
            {
                // do nothing
            }
            else
            {
                string goldEffect;
                // Non-coin items keep coinValue 0 and show no number effect. Coin values with no
                // case of their own fall back to the 1 effect: a value of 4 shows NumGold1Effect.
                switch(coinValue)
                {
                case      0: goldEffect = string.Empty;       break;
                case      1: goldEffect = "NumGold1Effect";   break;
                case      2: goldEffect = "NumGold2Effect";   break;
                case      3: goldEffect = "NumGold3Effect";   break;
                case      5: goldEffect = "NumGold5Effect";   break;
                case     10: goldEffect = "NumGold10Effect";  break;
                case     15: goldEffect = "NumGold15Effect";  break;
                case     20: goldEffect = "NumGold20Effect";  break;
                case     30: goldEffect = "NumGold30Effect";  break;
                default:     goldEffect = "NumGold1Effect";   break;
                }

                if(goldEffect != string.Empty)
                {
                    stage.EffectManager.addEffect(goldEffect, Transform.position);
                }
            }

            processRing();

            if(_funcGetItem != null)
            {
                if(_isTargetItem)
                    _funcGetItem(1);
                else
                    _funcGetItem(0);
            }
            // The linger time is truncated to whole fixed steps. With a step of 0.02 s that is
            // about 75 steps after the pickup frame.
            _removeSeq = seq + (uint)(finishingSec/Common.fixedDeltaTime);

            if(isCoin(_type.id))
            {
                SoundManager.Instance().play(SoundManager.Instance().soundGetItemCoin);
            }
            else
            {
                SoundManager.Instance().play(SoundManager.Instance().soundGetItemDefault);
            }

            stage.Game.collectItem(_type.name, 1);
        }

        /// <summary>
        /// Ids 301 to 307 give the hero the small horizontal boost and 311 to 317 the big one. The
        /// speed-up effects show only while the hero is in the RUN act state.
        /// </summary>
        private void processRing()
        {
            bool applySpeedRing = false;
            Hero h = _platform.Hero;
            if (_type.id >= 301 && _type.id <= 307)
            {
                h.accX(Common.heroAccSpeedXSmall);
                applySpeedRing = true;
            }
            else if (_type.id >= 311 && _type.id <= 317)
            {
                h.accX(Common.heroAccSpeedXBig);
                applySpeedRing = true;
            }

            if (applySpeedRing && h.CurrentActState == BaseHero.ActState.RUN)
            {
                // Two effects placed 0.35 below the hero, 0.4 apart horizontally.
                Vector3 pos1 = new Vector3(h.Transform.position.x, h.Transform.position.y - 0.35f, h.Transform.position.z);
                Vector3 pos2 = new Vector3(h.Transform.position.x + 0.4f, h.Transform.position.y - 0.35f, h.Transform.position.z);
                _platform.EffectManager.addEffect("SpeedUpEffect", pos1);
                _platform.EffectManager.addEffect("SpeedUpEffect", pos2);
            }
        }

        private void showBeingGainedEffect()
        {
            // The effect follows the item through its flight and is kept so release can erase it.
            _effectBeingGained = _platform.EffectManager.addEffect("TargetItemEffect", Transform.position);
            _effectBeingGained.setFollowTarget(this);
        }

        /// <summary>
        /// Only ids 1 to 3 (bit, coin, ring) pay coins and use the coin sound.
        /// </summary>
        static private bool isCoin(uint id)
        {
            if(id==1 || id==2 || id==3)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Builds the name map and the weight list in a single pass over _types, so each weight
        /// lines up with its array index. The null check makes repeat calls do nothing, and a
        /// duplicate name would make Dictionary.Add throw.
        /// </summary>
        static private void setupTypes()
        {
            if (_mapTypes == null)
            {
                _mapTypes = new Dictionary<string, ItemType>();
                List<int> weights = new List<int>();
                foreach (ItemType type in _types)
                {
                    _mapTypes.Add(type.name, type);
                    weights.Add(type.weight);
                }
                _dist = new DiscreteDistributionRnd(weights);
            }
        }
    }
}
