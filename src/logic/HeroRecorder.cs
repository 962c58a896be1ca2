using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace logic
{
    /// <summary>
    /// One run of a hero, as the record hooks of BaseHero give it, so that an OtherHero can replay
    /// it. Every entry carries a sequence: the stage tick it happened in, less the ticks spent
    /// while the recording was paused (the hero standing at the Ready screen or the interstage
    /// shop), so a replay lines up with its own run however long those screens took.
    ///
    /// JSON written by toJson and read by fromJson (Resources "playdata/..." files are the same):
    /// {"metaInfo": {"stageIndex": 0, "type": "time", "worldIndex": 0, "eventTitle": "W1S1",
    ///               "complete": true, "elapsedSeq": 3000, "points": 0, "hash": 0},
    ///  "data": [{"seq": 12, "kind": "input", "jump": true, "state": "START", "dir": "A"},
    ///           {"seq": 12, "kind": "cancel"},
    ///           {"seq": 30, "kind": "act", "act": "HIT_BY", "param": 0, "vx": 0.0, "vy": 9.6},
    ///           {"seq": 30, "kind": "effect", "name": "BasicHitEffect", "dx": 0.0, "dy": 0.0,
    ///            "lifetime": 0.0, "follow": false},
    ///           {"seq": 41, "kind": "accX", "value": 1.28},
    ///           {"seq": 50, "kind": "point", "points": 1},
    ///           {"seq": 176, "kind": "pause"},
    ///           {"seq": 3100, "kind": "empty"}]}
    /// stageIndex and worldIndex are 0-based (PortalToGame stage and chapter index); eventTitle is
    /// chapter id + stage id; elapsedSeq is the timer in ticks. act, state and dir are the names of
    /// BaseHero.ActState and TwoWaysControllerAct.State/Dir. "input" is a jump (jump true) or walk
    /// press/release, "cancel" a cancelAllInput, "act" an act with the velocity the hero had,
    /// "effect" an effect relative to the hero, "accX" a speed boost, "point" the goal points so
    /// far, "pause" where the recording paused (the replay waits there for resumeRecordedPlay),
    /// "empty" the end of the run. Entries are in the order they happened.
    /// </summary>
    public class HeroRecorder
    {
        public enum Kind {input, cancel, act, effect, accX, point, pause, empty}

        public class MetaInfo
        {
            public int stageIndex;
            public string type = string.Empty;
            public int worldIndex;
            public string eventTitle = string.Empty;
            public bool complete;
            public int elapsedSeq;
            public int points;
            public int hash;
        }

        public class Data
        {
            public uint seq;
            public Kind kind;
            public bool isJump;
            public TwoWaysControllerAct.State state;
            public TwoWaysControllerAct.Dir dir;
            public BaseHero.ActState act;
            public int param;
            public Vector3 velocity;
            public string name;
            public Vector3 diff;
            public float lifetime;
            public bool follow;
            public float value;
            public int points;
        }

        public MetaInfo metaInfo = new MetaInfo();
        private List<Data> _data = new List<Data>();
        private bool _isPaused;
        private uint _pausedSeq;
        private uint _pausedSeqTotal;

        public HeroRecorder()
        {
        }

        public int DataCount { get { return _data.Count; } }

        public Data getData(int index)
        {
            return _data[index];
        }

        public void setInitialInfo(PortalToGame.Stage stage, int hash)
        {
            metaInfo = new MetaInfo();
            metaInfo.stageIndex = stage.index;
            metaInfo.type = stage.type;
            metaInfo.worldIndex = stage.chapter.index;
            metaInfo.eventTitle = stage.chapter.id + stage.id;
            metaInfo.hash = hash;
            _data.Clear();
            _isPaused = false;
            _pausedSeqTotal = 0;
        }

        public void setCompleteResult(int points, int elapsedSeq)
        {
            metaInfo.complete = true;
            metaInfo.points = points;
            metaInfo.elapsedSeq = elapsedSeq;
        }

        /// <summary>
        /// Stops the recording clock at seq; resume(seq) takes the ticks in between out of every
        /// later entry.
        /// </summary>
        public void pause(uint seq)
        {
            if (_isPaused)
            {
                return;
            }
            add(seq, Kind.pause);
            _isPaused = true;
            _pausedSeq = seq;
        }

        public void resume(uint seq)
        {
            if (!_isPaused)
            {
                return;
            }
            _isPaused = false;
            _pausedSeqTotal += seq - _pausedSeq;
        }

        public void addInput(uint seq, bool isJump, TwoWaysControllerAct.State state, TwoWaysControllerAct.Dir dir)
        {
            Data data = add(seq, Kind.input);
            data.isJump = isJump;
            data.state = state;
            data.dir = dir;
        }

        public void addCancelInput(uint seq)
        {
            add(seq, Kind.cancel);
        }

        public void addAct(uint seq, BaseHero.ActState act, int param, Vector3 velocity)
        {
            Data data = add(seq, Kind.act);
            data.act = act;
            data.param = param;
            data.velocity = velocity;
        }

        public void addEffect(uint seq, string name, Vector3 diff, float lifetime, bool follow)
        {
            Data data = add(seq, Kind.effect);
            data.name = name;
            data.diff = diff;
            data.lifetime = lifetime;
            data.follow = follow;
        }

        public void addAccX(uint seq, float addSpeedX)
        {
            Data data = add(seq, Kind.accX);
            data.value = addSpeedX;
        }

        public void addPoint(uint seq, int points)
        {
            Data data = add(seq, Kind.point);
            data.points = points;
        }

        /// <summary>
        /// Marks the end of the run.
        /// </summary>
        public void addEmptyData(uint seq)
        {
            add(seq, Kind.empty);
        }

        public string toJson()
        {
            JsonWriter writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("metaInfo");
            writer.WriteObjectStart();
            write(writer, "stageIndex", metaInfo.stageIndex);
            write(writer, "type", metaInfo.type);
            write(writer, "worldIndex", metaInfo.worldIndex);
            write(writer, "eventTitle", metaInfo.eventTitle);
            write(writer, "complete", metaInfo.complete);
            write(writer, "elapsedSeq", metaInfo.elapsedSeq);
            write(writer, "points", metaInfo.points);
            write(writer, "hash", metaInfo.hash);
            writer.WriteObjectEnd();
            writer.WritePropertyName("data");
            writer.WriteArrayStart();
            foreach (Data data in _data)
            {
                writer.WriteObjectStart();
                write(writer, "seq", data.seq);
                write(writer, "kind", data.kind.ToString());
                switch (data.kind)
                {
                case Kind.input:
                    write(writer, "jump", data.isJump);
                    write(writer, "state", data.state.ToString());
                    write(writer, "dir", data.dir.ToString());
                    break;
                case Kind.act:
                    write(writer, "act", data.act.ToString());
                    write(writer, "param", data.param);
                    write(writer, "vx", data.velocity.x);
                    write(writer, "vy", data.velocity.y);
                    break;
                case Kind.effect:
                    write(writer, "name", data.name);
                    write(writer, "dx", data.diff.x);
                    write(writer, "dy", data.diff.y);
                    write(writer, "lifetime", data.lifetime);
                    write(writer, "follow", data.follow);
                    break;
                case Kind.accX:
                    write(writer, "value", data.value);
                    break;
                case Kind.point:
                    write(writer, "points", data.points);
                    break;
                }
                writer.WriteObjectEnd();
            }
            writer.WriteArrayEnd();
            writer.WriteObjectEnd();
            return writer.ToString();
        }

        /// <summary>
        /// Replaces this recording with the one in json (as toJson writes it). An entry's fields
        /// that its kind does not write read as 0, false or empty.
        /// </summary>
        public void fromJson(string json)
        {
            JsonData root = JsonMapper.ToObject(json);
            metaInfo = new MetaInfo();
            _data.Clear();
            JsonData meta = root["metaInfo"];
            metaInfo.stageIndex = getInt(meta, "stageIndex");
            metaInfo.type = getString(meta, "type");
            metaInfo.worldIndex = getInt(meta, "worldIndex");
            metaInfo.eventTitle = getString(meta, "eventTitle");
            metaInfo.complete = has(meta, "complete") && (bool)meta["complete"];
            metaInfo.elapsedSeq = getInt(meta, "elapsedSeq");
            metaInfo.points = getInt(meta, "points");
            metaInfo.hash = getInt(meta, "hash");
            JsonData list = root["data"];
            for (int i = 0; i < list.Count; ++i)
            {
                JsonData item = list[i];
                Data data = new Data();
                data.seq = (uint)getInt(item, "seq");
                data.kind = (Kind)Enum.Parse(typeof(Kind), getString(item, "kind"));
                data.isJump = has(item, "jump") && (bool)item["jump"];
                if (has(item, "state"))
                {
                    data.state = (TwoWaysControllerAct.State)Enum.Parse(typeof(TwoWaysControllerAct.State), (string)item["state"]);
                }
                if (has(item, "dir"))
                {
                    data.dir = (TwoWaysControllerAct.Dir)Enum.Parse(typeof(TwoWaysControllerAct.Dir), (string)item["dir"]);
                }
                if (has(item, "act"))
                {
                    data.act = (BaseHero.ActState)Enum.Parse(typeof(BaseHero.ActState), (string)item["act"]);
                }
                data.param = getInt(item, "param");
                data.velocity = new Vector3(getFloat(item, "vx"), getFloat(item, "vy"), 0f);
                data.name = getString(item, "name");
                data.diff = new Vector3(getFloat(item, "dx"), getFloat(item, "dy"), 0f);
                data.lifetime = getFloat(item, "lifetime");
                data.follow = has(item, "follow") && (bool)item["follow"];
                data.value = getFloat(item, "value");
                data.points = getInt(item, "points");
                _data.Add(data);
            }
        }

        private Data add(uint seq, Kind kind)
        {
            Data data = new Data();
            data.seq = (_isPaused ? _pausedSeq : seq) - _pausedSeqTotal;
            data.kind = kind;
            _data.Add(data);
            return data;
        }

        private static void write(JsonWriter writer, string name, string value)
        {
            writer.WritePropertyName(name);
            writer.Write(value);
        }

        private static void write(JsonWriter writer, string name, long value)
        {
            writer.WritePropertyName(name);
            writer.Write(value);
        }

        private static void write(JsonWriter writer, string name, double value)
        {
            writer.WritePropertyName(name);
            writer.Write(value);
        }

        private static void write(JsonWriter writer, string name, bool value)
        {
            writer.WritePropertyName(name);
            writer.Write(value);
        }

        private static bool has(JsonData obj, string key)
        {
            return obj.IsObject && obj.Keys.Contains(key) && obj[key] != null;
        }

        private static string getString(JsonData obj, string key)
        {
            return has(obj, key) ? (string)obj[key] : string.Empty;
        }

        private static int getInt(JsonData obj, string key)
        {
            return has(obj, key) ? (int)obj[key] : 0;
        }

        /// <summary>
        /// toJson writes every decimal with a point, so it reads back as a double.
        /// </summary>
        private static float getFloat(JsonData obj, string key)
        {
            return has(obj, key) ? (float)(double)obj[key] : 0f;
        }
    }
}
