using UnityEngine;

namespace logic
{
    /// <summary>
    /// The player's hero. On a stage it walks in from the start, stops at Common.heroStartPos for
    /// the Ready screen (the interstage shop on a following stage), runs, and ends the stage
    /// Common.heroEndPos units before the stage end. Lives, pet and popups go to the stage, and
    /// everything it does is recorded in Stage.CurrentRecorder for a later replay.
    /// </summary>
    public class Hero : BaseHero
    {
        /// <summary>
        /// The tick that record entries belong to: the tick being updated, or between ticks the
        /// next one (input comes in before the world update of its tick).
        /// </summary>
        private uint _recordSeq;
        private int _points;
        private bool _isStartWalkOver;
        private bool _isEndReached;

        public Hero(Platform platform) : base(platform, ID.hero, (HeroType)PlayerData.getHero())
        {
            _recordSeq = 0;
            _points = 0;
            _isStartWalkOver = false;
            _isEndReached = false;
        }

        public override void update(uint seq)
        {
            _recordSeq = seq;
            base.update(seq);
            _recordSeq = seq + 1;
        }

        public override int getPoints()
        {
            return _points;
        }

        public override void recordPoint(int currentPoints)
        {
            _points = currentPoints;
            Stage.CurrentRecorder.addPoint(_recordSeq, currentPoints);
        }

        protected override void transitStageState(int stageState)
        {
            _platform.StateController.transit(stageState);
        }

        protected override void callIncident(int incident, int attribute = 0)
        {
            _platform.IncidentController.callIncidentFuncs(incident, attribute);
        }

        /// <summary>
        /// A lethal hit that the shield takes (the hero is not dead yet and the shield boost is on)
        /// costs no life.
        /// </summary>
        protected override void subLife(int i)
        {
            if (CurrentActState != ActState.DEAD && _stage.Game.boosts.isOn(Boosts.Type.SHIELD))
            {
                return;
            }
            _stage.Game.subLife(i);
        }

        protected override bool isLifeZero()
        {
            return _stage.Game.Life == 0;
        }

        protected override bool isInvincibleForAnyReason()
        {
            return Settings.invincibleMode || _stage.Game.boosts.isOn(Boosts.Type.INVINCIBILITY);
        }

        protected override void petReady()
        {
            _platform.Pet.setAttackReady();
        }

        protected override void petHold()
        {
            _platform.Pet.setAttackHold();
        }

        protected override void petReset()
        {
            _platform.Pet.resetPos();
        }

        /// <summary>
        /// Out of lives the continue popup decides: it continues (a life and a respawn) or
        /// respawns, which ends the game. The popup pauses the stage, so it is raised once.
        /// </summary>
        protected override void doAfterDead()
        {
            if (isLifeZero())
            {
                _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.CONTINUE, 0);
            }
            else
            {
                actRespawn();
            }
        }

        /// <summary>
        /// Runs every tick the hero stands, runs or jumps: distance, the stop at the start (the
        /// stage then waits in MIDREADY, or MIDSHOP on a following stage, until the run is
        /// started again), the timer from then on, and the end of the stage.
        /// </summary>
        protected override void checkGameProcess()
        {
            if (_stage == null)
            {
                return;
            }
            Game game = _stage.Game;
            int unitPos = (int)CurrentUnitPos;
            game.updateCurrentStageDistance(unitPos);
            Game.MyHeroPosX = Transform.position.x;
            if (!_isStartWalkOver)
            {
                if (unitPos >= Common.heroStartPos)
                {
                    _isStartWalkOver = true;
                    standAndPauseRecord();
                    transitStageState(game.IsFollowingStage ? Stage.State.MIDSHOP : Stage.State.MIDREADY);
                }
                return;
            }
            if (_isEndReached)
            {
                return;
            }
            if (unitPos >= game.StageLength + Common.heroEndPos)
            {
                _isEndReached = true;
                game.stopTimer();
                Game.SomeoneFinished = true;
                end();
                return;
            }
            if (!game.isTimerOn && _platform.StateController.CurrentState == Stage.State.RUN)
            {
                game.startTimer();
            }
        }

        protected override void pauseRecord()
        {
            Stage.CurrentRecorder.pause(_recordSeq);
        }

        protected override void resumeRecord()
        {
            Stage.CurrentRecorder.resume(_recordSeq);
        }

        protected override void recordCancelInput()
        {
            Stage.CurrentRecorder.addCancelInput(_recordSeq);
        }

        protected override void recordInput(bool isJump, TwoWaysControllerAct.State state, TwoWaysControllerAct.Dir dir)
        {
            Stage.CurrentRecorder.addInput(_recordSeq, isJump, state, dir);
        }

        protected override void recordAct(ActState act, int param, Vector3 velocity)
        {
            Stage.CurrentRecorder.addAct(_recordSeq, act, param, velocity);
        }

        protected override void recordEffect(string name, Vector3 diff, float lifetime, bool follow)
        {
            Stage.CurrentRecorder.addEffect(_recordSeq, name, diff, lifetime, follow);
        }

        protected override void recordAccX(float addSpeedX)
        {
            Stage.CurrentRecorder.addAccX(_recordSeq, addSpeedX);
        }
    }
}
