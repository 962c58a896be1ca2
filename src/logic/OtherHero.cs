using System.Collections.Generic;
using UnityEngine;

namespace logic
{
    /// <summary>
    /// A rival that replays a recorded run (HeroRecorder) beside the player's hero. It moves by the
    /// same physics and feeds the recorded inputs and acts back in at the ticks they happened; it
    /// waits where the recording paused until resumeRecordedPlay. It never loses lives: it
    /// respawns after every death, and it stops Common.otherHeroEndPos units before the stage
    /// end. Category is the stage goal type it races in ("time", "item", "monster", "coin").
    /// </summary>
    public class OtherHero : BaseHero
    {
        public enum ResultChat {win, lose, draw}

        /// <summary>
        /// The unit from which a rival is shown and heard (HeroView): where the run starts.
        /// </summary>
        public static uint replayHeroShowPos = (uint)Common.heroStartPos;

        private HeroRecorder _recorder;
        private int _dataIndex;
        /// <summary>
        /// The tick being updated, or between ticks the next one.
        /// </summary>
        private uint _seq;
        private bool _isPlayPaused;
        private uint _pausedSeq;
        private uint _pausedSeqTotal;
        /// <summary>
        /// Resumes that came before the rival reached its pause; that many pauses are passed by.
        /// </summary>
        private int _earlyResumeCount;
        private int _points;
        private bool _isEndReached;
        private string _readyChat;

        public string Category { get; private set; }

        public OtherHero(Platform platform, phys.BodyId id, HeroType heroType, string category, HeroRecorder recorder)
            : base(platform, id, heroType)
        {
            Category = category;
            _recorder = recorder;
            _dataIndex = 0;
            _seq = 0;
            _isPlayPaused = false;
            _pausedSeqTotal = 0;
            _earlyResumeCount = 0;
            _points = 0;
            _isEndReached = false;
            _readyChat = string.Empty;
        }

        public override void update(uint seq)
        {
            _seq = seq;
            playRecorded();
            base.update(seq);
            _seq = seq + 1;
        }

        public override int getPoints()
        {
            return _points;
        }

        public override void pauseRecordedPlay()
        {
            if (_isPlayPaused)
            {
                return;
            }
            _isPlayPaused = true;
            _pausedSeq = _seq;
        }

        public override void resumeRecordedPlay()
        {
            if (!_isPlayPaused)
            {
                _earlyResumeCount++;
                return;
            }
            _isPlayPaused = false;
            _pausedSeqTotal += _seq - _pausedSeq;
        }

        /// <summary>
        /// The stage's own start line replaces the random ready line.
        /// </summary>
        public void setReadyChat(string text)
        {
            _readyChat = text;
        }

        public void showReadyChat()
        {
            if (_stage.Game.IsRestartedGame)
            {
                chat(pickLine(getChats(Text.coinRestartChat, Text.timeRestartChat, Text.itemRestartChat, Text.monsterRestartChat)));
            }
            else if (!string.IsNullOrEmpty(_readyChat))
            {
                chat(_readyChat);
            }
            else
            {
                chat(pickLine(getChats(Text.coinReadyChat, Text.timeReadyChat, Text.itemReadyChat, Text.monsterReadyChat)));
            }
        }

        public void showResultChat(ResultChat result)
        {
            switch (result)
            {
            case ResultChat.win:
                chat(pickLine(getChats(null, Text.timeWinChat, Text.itemWinChat, Text.monsterWinChat)));
                break;
            case ResultChat.lose:
                chat(pickLine(getChats(null, Text.timeLoseChat, Text.itemLoseChat, Text.monsterLoseChat)));
                break;
            case ResultChat.draw:
                chat(pickLine(getChats(null, Text.timeDrawChat, Text.itemDrawChat, Text.monsterDrawChat)));
                break;
            }
        }

        public void offChat()
        {
            chat(string.Empty);
        }

        protected override void doAfterDead()
        {
            actRespawn();
        }

        protected override void checkGameProcess()
        {
            if (_stage == null)
            {
                return;
            }
            Game.OtherHeroPosX = Transform.position.x;
            if (_isEndReached)
            {
                return;
            }
            if ((int)CurrentUnitPos >= _stage.Game.StageLength + Common.otherHeroEndPos)
            {
                _isEndReached = true;
                Game.SomeoneFinished = true;
                end();
            }
        }

        /// <summary>
        /// Feeds in every entry up to the recording's clock for this tick; a pause entry stops
        /// the clock until resumeRecordedPlay.
        /// </summary>
        private void playRecorded()
        {
            if (_recorder == null || _isPlayPaused)
            {
                return;
            }
            uint recordSeq = _seq - _pausedSeqTotal;
            while (_dataIndex < _recorder.DataCount)
            {
                HeroRecorder.Data data = _recorder.getData(_dataIndex);
                if (data.seq > recordSeq)
                {
                    return;
                }
                _dataIndex++;
                switch (data.kind)
                {
                case HeroRecorder.Kind.input:
                    inputFromRecorded(data.isJump, data.state, data.dir);
                    break;
                case HeroRecorder.Kind.cancel:
                    cancelInputFromRecorded();
                    break;
                case HeroRecorder.Kind.act:
                    actFromRecorded(data.act, data.param, data.velocity);
                    break;
                case HeroRecorder.Kind.effect:
                    addEffectFromRecorded(data.name, data.diff, data.lifetime, data.follow);
                    break;
                case HeroRecorder.Kind.accX:
                    accXFromRecorded(data.value);
                    break;
                case HeroRecorder.Kind.point:
                    _points = data.points;
                    _stage.Game.Goal.notifyOtherHeroPoints(_points);
                    break;
                case HeroRecorder.Kind.pause:
                    if (_earlyResumeCount > 0)
                    {
                        _earlyResumeCount--;
                        break;
                    }
                    pauseRecordedPlay();
                    return;
                }
            }
        }

        /// <summary>
        /// The logic.Text lines of this rival's category; null when the category has none.
        /// </summary>
        private string[] getChats(string[] coin, string[] time, string[] item, string[] monster)
        {
            switch (Category)
            {
            case "coin":
                return coin;
            case "time":
                return time;
            case "item":
                return item;
            case "monster":
                return monster;
            }
            return null;
        }

        /// <summary>
        /// A random line; {0} becomes the goal target's name (item or monster lines use it).
        /// </summary>
        private string pickLine(string[] lines)
        {
            if (lines == null || lines.Length == 0)
            {
                return string.Empty;
            }
            string line = lines[misc.G.random.Next(lines.Length)];
            return string.Format(line, getTargetName());
        }

        private string getTargetName()
        {
            string targetName = _stage.Game.Goal.getGoal().targetName;
            Dictionary<string, string> names = (Category == "monster") ? Text.monsterNames : Text.itemNames;
            string name;
            if (targetName == null || !names.TryGetValue(targetName, out name))
            {
                name = names["default"];
            }
            return name;
        }
    }

    /// <summary>
    /// The rivals of a stage, in the basic group with ids ID.baseOtherHero + n. A new manager
    /// clears the shared positions and finish flag of Game.
    /// </summary>
    public class OtherHeroManager
    {
        private Platform _platform;
        private List<OtherHero> _heroes = new List<OtherHero>();

        public OtherHeroManager(Platform platform)
        {
            _platform = platform;
            Game.MyHeroPosX = 0f;
            Game.OtherHeroPosX = 0f;
            Game.SomeoneFinished = false;
        }

        /// <summary>
        /// goalType becomes the rival's Category; getHero finds it by that. Null when the body
        /// could not be added.
        /// </summary>
        public OtherHero addHero(string goalType, BaseHero.HeroType heroType, Vector3 pos, HeroRecorder recorder)
        {
            phys.BodyId id = (phys.BodyId)((uint)ID.baseOtherHero + (uint)_heroes.Count);
            OtherHero hero = new OtherHero(_platform, id, heroType, goalType, recorder);
            hero.setPos(pos);
            if (!_platform.addBody(GID.basic, hero))
            {
                return null;
            }
            _heroes.Add(hero);
            return hero;
        }

        public OtherHero getHero(string type)
        {
            foreach (OtherHero hero in _heroes)
            {
                if (hero.Category == type)
                {
                    return hero;
                }
            }
            return null;
        }

        public void resumeRecordedPlay()
        {
            foreach (OtherHero hero in _heroes)
            {
                hero.resumeRecordedPlay();
            }
        }
    }
}
