using System;
using System.Collections.Generic;
using UnityEngine;
using misc;
using phys;
using Math = System.Math;

namespace logic
{
    /// <summary>
    /// A pooled fixture standing on a lane: signposts and the village's portal, heart tree and
    /// chest. Its kind is chosen by name: "Portal..." Portal, "HeartTree" HeartTree, "...Chest"
    /// Chest, "HelpSignpost..." HelpSignpost, "PanelReady" PanelReady; any other name (such as
    /// "EndSignpost") is a plain Equipment that is only drawn. args are the fields that followed
    /// the name in the level data ("name|arg|arg").
    /// </summary>
    public class Equipment : Entity
    {
        static KindPools<Equipment> _pools = new KindPools<Equipment>()
            .add<Portal>(name => name.StartsWith("Portal"))
            .add<HeartTree>(name => name == "HeartTree")
            .add<Chest>(name => name.EndsWith("Chest"))
            .add<HelpSignpost>(name => name.StartsWith("HelpSignpost"))
            .add<PanelReady>(name => name == "PanelReady")
            .add<Equipment>(name => true);

        string _name;

        public string Name { get { return _name; } }

        public static void Reserve()
        {
            _pools.reserve(Common.reserveCountEachEquipment);
        }

        public static Equipment Create(Platform platform, BodyId id, Floor floor, int sub, string name, UnitPos pos, string[] args)
        {
            Equipment equipment = _pools.getObject(name);
            equipment.reset(platform, id, floor, sub, name, pos, args);
            return equipment;
        }

        /// <summary>
        /// Stands it at the centre of the unit on the lane, raised by sub steps.
        /// </summary>
        public virtual void reset(Platform platform, BodyId id, Floor floor, int sub, string name, UnitPos pos, string[] args)
        {
            reset(platform, id, Common.basicEquipmentRadius);
            _name = name;
            moveToLane(floor, sub);
            setPosX((uint)pos * Common.worldUnitWidth + Common.worldUnitWidth * 0.5f);
            setPosZ(ZOrder.item);
        }

        public override void release()
        {
            _pools.releaseObject(this);
        }

        public override void update(uint seq)
        {
            eraseWhenOutOfCamera();
        }
    }

    /// <summary>
    /// The village gate to the stages: going through it opens the stage selection.
    /// </summary>
    public class Portal : Equipment
    {
        public void goToStage()
        {
            _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.SELECT_STAGE, 0);
        }
    }

    /// <summary>
    /// The village chest; its view opens the diamond store on a tap.
    /// </summary>
    public class Chest : Equipment
    {
    }

    /// <summary>
    /// The village heart tree. Its hearts are kept in PlayerData; picking one gives the hero a
    /// life for the next run.
    /// </summary>
    public class HeartTree : Equipment
    {
        /// <summary>
        /// The tree's hearts: up to maxTreeHearts, one regrowing every secToRegen seconds after the
        /// tree stops being full. Listeners get the count and the seconds to the next heart (0
        /// when full) whenever either changes.
        /// </summary>
        public class HeartTreeData
        {
            public static readonly int maxTreeHearts = 3;
            public static readonly long secToRegen = 600;

            List<Action<int, long>> _funcsHeartTreeChanged = new List<Action<int, long>>();
            int _lastHearts = -1;
            long _lastSecs = -1;

            public void pushFuncHeartTreeChanged(Action<int, long> func)
            {
                _funcsHeartTreeChanged.Add(func);
                _lastHearts = -1;
            }

            public void update()
            {
                regrow();
                int hearts = PlayerData.getTreeHearts();
                long secs = getSecTimeNeedToRegen(hearts);
                if (hearts == _lastHearts && secs == _lastSecs) {
                    return;
                }
                _lastHearts = hearts;
                _lastSecs = secs;
                foreach (Action<int, long> func in _funcsHeartTreeChanged) {
                    func(hearts, secs);
                }
            }

            /// <summary>
            /// Gives one heart to the hero (up to Common.heroMaxLife). Returns the index of the
            /// picked heart, or -1 when the tree is bare or the hero's lives are full.
            /// </summary>
            public int pickHeartFromTree()
            {
                regrow();
                int hearts = PlayerData.getTreeHearts();
                if (hearts <= 0 || PlayerData.getHearts() >= Common.heroMaxLife) {
                    return -1;
                }
                if (hearts >= maxTreeHearts) {
                    PlayerData.setTreeLastAddedTime(Helper.GetUtcSec());
                }
                hearts--;
                PlayerData.setTreeHearts(hearts);
                PlayerData.setHearts(PlayerData.getHearts() + 1);
                update();
                return hearts;
            }

            void regrow()
            {
                int hearts = PlayerData.getTreeHearts();
                if (hearts >= maxTreeHearts) {
                    return;
                }
                long now = Helper.GetUtcSec();
                long last = PlayerData.getTreeLastAddedTime();
                int grown = (int)Math.Min((now - last) / secToRegen, maxTreeHearts - hearts);
                if (grown <= 0) {
                    return;
                }
                PlayerData.setTreeHearts(hearts + grown);
                PlayerData.setTreeLastAddedTime(last + grown * secToRegen);
            }

            long getSecTimeNeedToRegen(int hearts)
            {
                if (hearts >= maxTreeHearts) {
                    return 0;
                }
                return secToRegen - (Helper.GetUtcSec() - PlayerData.getTreeLastAddedTime());
            }
        }

        HeartTreeData _data = new HeartTreeData();

        public HeartTreeData Data { get { return _data; } }
        public string TimeText { get; private set; }

        public override void reset(Platform platform, BodyId id, Floor floor, int sub, string name, UnitPos pos, string[] args)
        {
            base.reset(platform, id, floor, sub, name, pos, args);
            _data = new HeartTreeData();
            TimeText = string.Empty;
        }

        /// <summary>
        /// TimeText: the count-down to the next heart, empty when the tree is full.
        /// </summary>
        public void setupText(int treeHearts, long secTimeNeedToRegen)
        {
            TimeText = (treeHearts >= HeartTreeData.maxTreeHearts) ? string.Empty : Helper.secToTimerText((int)secTimeNeedToRegen);
        }

        public override void update(uint seq)
        {
            base.update(seq);
            _data.update();
        }
    }

    /// <summary>
    /// A tutorial signpost, named "HelpSignpost" + its HelpType (the view plays
    /// "helpSignpost" + HelpType). Its args are the message bubble's width (pixels) and the
    /// message. When the hero passes it, it becomes his respawn reference.
    /// </summary>
    public class HelpSignpost : Equipment
    {
        bool _passed;

        public string HelpType { get; private set; }
        public float Width { get; private set; }
        public string Desc { get; private set; }

        public override void reset(Platform platform, BodyId id, Floor floor, int sub, string name, UnitPos pos, string[] args)
        {
            base.reset(platform, id, floor, sub, name, pos, args);
            HelpType = name.Substring("HelpSignpost".Length);
            Width = (args.Length > 0) ? float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 0f;
            Desc = (args.Length > 1) ? args[1] : string.Empty;
            _passed = false;
        }

        public override void update(uint seq)
        {
            base.update(seq);
            if (_passed || !(_platform is Stage)) {
                return;
            }
            Hero hero = _platform.Hero;
            if (hero.Transform.position.x >= Transform.position.x) {
                _passed = true;
                hero.setLastHelpSignpostPos(Transform.position.x, CurrentLane);
            }
        }
    }

    /// <summary>
    /// The signpost of the stage's goal: its target is the goal's type and target name.
    /// </summary>
    public class PanelReady : Equipment
    {
        public string TargetType { get { return goal().type; } }
        public string TargetName { get { return goal().targetName; } }

        level.StageConfig.Goal goal()
        {
            return ((Stage)_platform).Game.Goal.getGoal();
        }
    }
}
