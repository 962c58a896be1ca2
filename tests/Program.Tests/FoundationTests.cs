using System;
using System.Collections.Generic;
using System.IO;
using logic;
using logic.level;
using phys;
using UnityEngine;
using Xunit;
using Version = logic.Version;

namespace Program.Tests
{
    public class FoundationTests : EngineTest
    {
        class States { public static readonly int ANY = 0, ENTRY = 1, RUN = 2, COMPLETE = 3, RESTART = 4, COUNT = 5; }
        /// <summary>
        /// Reuses the number of COMPLETE under another type, so a handler pushed with it shows that
        /// handlers are keyed by type as well as by number.
        /// </summary>
        class OtherStates { public static readonly int COMPLETE = 3; }

        [Fact]
        public void TransitRunsTheStatesHandlersInPushOrderAndAHandlerMayTransitAgain()
        {
            StateController states = new StateController();
            states.reset(typeof(States), States.COUNT);
            List<string> calls = new List<string>();
            states.pushFuncTransit(typeof(States), States.COMPLETE, () => calls.Add("save"));
            states.pushFuncTransit(typeof(States), States.COMPLETE, () => { calls.Add("again"); states.transit(States.RESTART); });
            states.pushFuncTransit(typeof(OtherStates), OtherStates.COMPLETE, () => calls.Add("foreign"));
            states.pushFuncTransit(typeof(States), States.RESTART, () => calls.Add("restart at " + states.CurrentState));

            // A reset controller starts in ENTRY (1), not ANY (0), and RUN has no handlers, so the
            // move to RUN adds no calls.
            Assert.Equal(States.ENTRY, states.CurrentState);
            states.transit(States.RUN);
            Assert.Empty(calls);
            states.transit(States.COMPLETE);
            // The COMPLETE handlers run in push order, and the nested transit runs the RESTART
            // handler with CurrentState already 4, before control returns. The handler pushed
            // under OtherStates never runs.
            Assert.Equal(new[] { "save", "again", "restart at 4" }, calls);
            Assert.Equal(States.RESTART, states.CurrentState);
        }

        /// <summary>
        /// Index 1 is left without a name, so COUNT 3 covers the gap.
        /// </summary>
        class Popups { public static readonly int BUYCOINS = 0, CONFIRM = 2, COUNT = 3; }

        [Fact]
        public void PopupIncidentReachesEveryPopupPushedForItWithItsArguments()
        {
            IncidentControllerPopup popups = new IncidentControllerPopup();
            popups.reset(typeof(Popups), Popups.COUNT);
            List<string> shown = new List<string>();
            popups.pushFuncIncident(typeof(Popups), Popups.CONFIRM, (arg, f, text) => { shown.Add("a" + arg + text); if (f != null) f(); });
            popups.pushFuncIncident(typeof(Popups), Popups.CONFIRM, (arg, f, text) => shown.Add("b" + arg + (text ?? "-")));
            popups.pushFuncIncident(typeof(States), Popups.CONFIRM, (arg, f, text) => shown.Add("foreign"));

            popups.callIncidentFuncs(Popups.CONFIRM);
            popups.callIncidentFuncs(Popups.CONFIRM, 7);
            popups.callIncidentFuncs(Popups.CONFIRM, 8, () => shown.Add("callback"));
            popups.callIncidentFuncs(Popups.CONFIRM, 9, null, "!");
            popups.callIncidentFuncs(Popups.BUYCOINS, 1);

            // A call without arguments reaches the handlers with 0 and a null text ("-"). The
            // callback runs inside handler a, so it lands between a8 and b8. BUYCOINS has no
            // handler, and the one pushed under States never fires.
            Assert.Equal(new[] { "a0", "b0-", "a7", "b7-", "a8", "callback", "b8-", "a9!", "b9!" }, shown);
        }

        /// <summary>
        /// Records each update sequence number and whether it was released, with an optional hook
        /// that runs during its own update.
        /// </summary>
        class TestBody : Body
        {
            public Action<uint> onUpdate;
            public List<uint> updates = new List<uint>();
            public bool released;

            public TestBody(uint id) { reset((BodyId)id); }
            public override void update(uint seq) { updates.Add(seq); if (onUpdate != null) onUpdate(seq); }
            public override void release() { released = true; }
        }

        [Fact]
        public void BodiesAddedOrErasedWhileTheWorldUpdatesTakeEffectAfterTheirGroupsWalk()
        {
            World world = new World();
            Group entities = world.getGroup(GroupId.entity);
            TestBody selfEraser = new TestBody(4);
            TestBody victim = new TestBody(6);
            TestBody dropped = new TestBody(5);
            // Erases itself from inside its own update.
            selfEraser.onUpdate = seq => entities.eraseBody(selfEraser.BodyId);
            entities.addBody(selfEraser);
            entities.addBody(victim);
            TestBody sword = new TestBody(1);
            // Erases the victim and adds a body while the entity group's dictionary is being
            // walked; the walk must not break. A second body with the pending id 5 is refused.
            sword.onUpdate = seq =>
            {
                foreach (KeyValuePair<uint, Body> kv in entities.Bodies)
                {
                    if (kv.Key == 6)
                    {
                        entities.eraseBody((BodyId)6);
                        Assert.True(entities.addBody(dropped));
                        Assert.False(entities.addBody(new TestBody(5)));
                    }
                }
            };
            world.getGroup(GroupId.basic).addBody(sword);

            world.update(0, false);
            world.update(1, false);

            // After two updates only id 5 is left. Both erased bodies were released, the victim
            // was never updated, and the self-eraser and the added body were updated once each, at
            // sequence 1.
            Assert.Equal(new uint[] { 5 }, entities.Bodies.Keys);
            Assert.True(victim.released);
            Assert.True(selfEraser.released);
            Assert.Equal(new uint[] { 1 }, selfEraser.updates);
            Assert.Empty(victim.updates);
            Assert.Equal(new uint[] { 1 }, dropped.updates);
            Assert.NotNull(world.CurrentState.getBodyStateById(GroupId.entity, (BodyId)5));
            Assert.False(entities.addBody(new TestBody(5)));
        }

        [Fact]
        public void RenderBlendsTwoSnapshotsInXAndYButNotABodyThatJumped()
        {
            World world = new World();
            TestBody runner = new TestBody(1);
            TestBody respawned = new TestBody(2);
            runner.setPos(new Vector3(0f, 0f, 3f));
            respawned.setPos(new Vector3(0f, 0f, 0f));
            world.getGroup(GroupId.basic).addBody(runner);
            world.getGroup(GroupId.basic).addBody(respawned);
            world.update(0, false);
            runner.setPos(new Vector3(4f, 2f, 9f));
            respawned.setPos(new Vector3(8f, 8f, 0f));
            respawned.BodyState.toggleOnAbsoluteTransformForThisFrame();
            world.update(1, false);

            State render = new State();
            // At 0.25 the runner moves a quarter of the way from the previous snapshot: x 0→4
            // gives 1, and y 0→2 gives 0.5. Its z comes from the current snapshot, 9, unblended.
            // The jumped body takes its current position (8,8,0).
            render.updateFromStates(0.25f, world.CurrentState, world.PreviousState);

            Assert.Equal(new Vector3(1f, 0.5f, 9f), render.getTransformById(GroupId.basic, (BodyId)1).position);
            Assert.Equal(new Vector3(8f, 8f, 0f), render.getTransformById(GroupId.basic, (BodyId)2).position);
            // The absolute flag applies to one frame only and is off again by this point.
            Assert.False(respawned.BodyState.AbsoluteTransform);
        }

        [Fact]
        public void AStageWhoseModuleIsOfAnotherVersionDoesNotLoad()
        {
            // Builds a copy of W1S1 beside it, with m2's module version string swapped for another
            // one. The finally block removes the copy so that no other test loads it.
            string stage = Path.Combine(AppContext.BaseDirectory, "Resources", "level", "W1S1");
            string copy = Path.Combine(AppContext.BaseDirectory, "Resources", "level", "OldModule");
            Directory.CreateDirectory(copy);
            try
            {
                File.Copy(Path.Combine(stage, "stage.json"), Path.Combine(copy, "stage.json"));
                File.Copy(Path.Combine(stage, "m1.json"), Path.Combine(copy, "m1.json"));
                File.WriteAllText(Path.Combine(copy, "m2.json"), File.ReadAllText(Path.Combine(stage, "m2.json")).Replace(Common.moduleVersion, "0.4-160101"));

                Assert.True(new LevelSerializer().loadStage("level/W1S1/stage", null));
                Assert.False(new LevelSerializer().loadStage("level/OldModule/stage", null));
            }
            finally
            {
                Directory.Delete(copy, true);
            }
        }

        [Fact]
        public void VersionCheckAsksForAnUpdateByWhichPartOfTheVersionIsNewer()
        {
            // EngineHost is static, so the app version is put back even when an assertion fails.
            string appVersion = EngineHost.AppVersion;
            EngineHost.AppVersion = "1.3.2";
            try
            {
                Version version = new Version();
                version.resetFromSystem();

                Assert.Equal(Version.CheckResult.NO_UPDATE, version.check("1.3.2"));
                Assert.Equal(Version.CheckResult.NO_UPDATE, version.check("1.2.9"));
                // A patch of 10 beats 2, so the parts compare as numbers, not text. A newer minor
                // part asks for an update, and a newer major part (spaces trimmed) forces one.
                // Text that is not a version gives no update.
                Assert.Equal(Version.CheckResult.JUST_NOTIFY, version.check("1.3.10"));
                Assert.Equal(Version.CheckResult.NEED_UPDATE, version.check("1.4"));
                Assert.Equal(Version.CheckResult.FORCE_UPDATE, version.check(" 2.0.0 "));
                Assert.Equal(Version.CheckResult.NO_UPDATE, version.check("<html>"));
            }
            finally
            {
                EngineHost.AppVersion = appVersion;
            }
        }
    }
}
