/*
 * Keeps one snapshot of every body's state, bucketed by group index into dictionaries keyed by
 * body id, with BodyState objects taken from and returned to a private pool. update copies a
 * snapshot from live groups, and updateFromStates builds one by blending two other snapshots. Both
 * clear first and then refill through getBodyState, so no entry survives from one rebuild to the
 * next. Readers look states up by group and body id, and the add methods shift positions in place.
 */
using System;
using System.Collections.Generic;

namespace phys {
    public class State {
        /// <summary>
        /// Per-group map from body id to that body's state.
        /// </summary>
        public class BodyStates : Dictionary<uint, BodyState> { }

        public State()
        {
            _sequence = 0;
        }

        // state の更新
        public void updateFromStates(float baseRate, State baseState, State subState)
        {
            // Clamps the base weight into [0,1] and gives the rest to the sub state: 1.3 becomes 1
            // with subRate 0, and 0.25 gives subRate 0.75.
            baseRate = Math.Max(baseRate, 0.0f);
            baseRate = Math.Min(1.0f, baseRate);
            float subRate = 1.0f - baseRate;

            // Takes the newer sequence number. The target must be a different State from both
            // inputs, because the clear that follows returns this object's entries to its pool,
            // and blending into baseState or subState would leave nothing to read.
            _sequence = Math.Max(baseState._sequence, subState._sequence);

            // 状態をクリア
            clearGroupStates();

            // baseState.groupStates を回す
            for (int gid = 0; gid < baseState._groupStates.Length; ++gid) {
                // Only bodies present in baseState are output; a body that exists only in subState
                // is dropped from the result.
                BodyStates baseGroupState = baseState._groupStates[gid];
                if (baseGroupState == null) {
                    continue;
                }
                
                foreach (var kvp in baseGroupState) {
                    BodyId id = (BodyId)kvp.Key;
                    BodyState baseBodyState = kvp.Value;
                    Transform baseTransform = baseBodyState.transform;

                    // baseState にはあって subState には無い、されているものは出力だけ行う
                    BodyStates subGroupState = subState._groupStates[gid];
                    // The whole group is missing from subState, so the base state is copied as is.
                    if (subGroupState == null) {
                        BodyState state = getBodyState(gid, id);
                        state.copyFrom(baseBodyState);

                        continue;
                    }

                    BodyState subBodyState;
                    bool isExist = subGroupState.TryGetValue((uint)id, out subBodyState);
                    // Base bodies flagged AbsoluteTransform, or with no match in subState, take
                    // the base values in full rather than a mix.
                    if (baseBodyState.AbsoluteTransform || !isExist) {
                        BodyState state = getBodyState(gid, id);
                        state.copyFrom(baseBodyState);
                    }
                    else {
                        Transform subTransform = subBodyState.transform;
                        BodyState state = getBodyState(gid, id);

                        // ２つの Transform の合成
                        state.transform.setFromTwoWithoutZ(baseRate, baseTransform, subRate, subTransform);
                        // On this path only the transform, mixed by baseRate and subRate through
                        // setFromTwoWithoutZ, and the owner are written; the owner always comes
                        // from the base.
                        state.owner = baseBodyState.owner;
                    }
                }
            };
        }

        /// <summary>
        /// ステートを更新
        /// </summary>
        public void update(uint seq, Group[] groups)
        {
            _sequence = seq;

            // 状態をクリア
            clearGroupStates();

            for (int gid = 0; gid < groups.Length; ++gid) {
                // Null group slots are skipped, which leaves that group empty in the snapshot.
                if (groups[gid] == null) {
                    continue;
                }

                foreach (var kvp in groups[gid].Bodies) {
                    uint id = kvp.Key;
                    Body body = kvp.Value;
                    
                    BodyState state = getBodyState(gid, (BodyId)id);
                    state.copyFrom(body.BodyState);
                    
                    // Resetting after the copy limits a body's AbsoluteTransform flag to the one
                    // snapshot taken now; later blends see it only through this copy.
                    body.BodyState.resetAbsoluteTransform();
                }
            }
        }

        public Transform getTransformById(GroupId gid, BodyId id)
        {
            // Falls back to Transform.identity when the group or body has no entry.
            BodyState state = getBodyStateById(gid, id);
            if (state == null) {
                return Transform.identity;
            }

            return state.transform;
        }

        public BodyState getBodyStateById(GroupId gid, BodyId id)
        {
            // gid is used directly as an index into the MaxGID-sized array; returns null when the
            // group was never filled or the id is absent.
            BodyStates bodyStates = _groupStates[(int)gid];
            if (bodyStates == null) {
                return null;
            }

            BodyState state;
            bool isExist = bodyStates.TryGetValue((uint)id, out state);
            if (!isExist) {
                return null;
            }

            return state;
        }
        
        public BodyStates getBodyStates(GroupId gid)
        {
            BodyStates bodyStates = _groupStates[(int)gid];
            if (bodyStates == null) {
                return null;
            }

            return bodyStates;
        }

        // 現在の全オブジェクトに指定の Transform を加算する
        public void addTransformToAll(Transform t)
        {
            for (int gid = 0; gid < _groupStates.Length; ++gid) {
                BodyStates groupState = _groupStates[gid];
                if (groupState == null) {
                    continue;
                }

                foreach (var keyValue in groupState) {
                    BodyState state = keyValue.Value;
                    // Shifts each state's transform by t through addPositionFrom; empty group
                    // slots are skipped.
                    state.transform.addPositionFrom(t);
                }
            }
        }

        // 指定したオブジェクトに指定の Transform を加算する
        public void addTransform(GroupId gid, BodyId id, Transform t)
        {
            getTransformById(gid, id).addPositionFrom(t);
        }

        public uint Sequence
        {
            get { return _sequence; }
        }

        /// <summary>
        /// 状態を消す
        /// </summary>
        void clearGroupStates()
        {
            // Every pooled state goes back to the pool before Clear; the dictionaries themselves
            // are kept for reuse.
            for (int i = 0; i < _groupStates.Length; ++i) {
                BodyStates bodyStates = _groupStates[i];
                if (bodyStates == null) {
                    continue;
                }
                
                foreach (var kvp in bodyStates) {
                    _bodyStatePool.releaseObject(kvp.Value);
                }
                bodyStates.Clear();
            }
        }
        
        /// <summary>
        /// 状態を取得する。無い場合はプールから取得して登録する。
        /// </summary>
        BodyState getBodyState(int gid, BodyId id)
        {
            // Group dictionaries are created on first write; a second call with the same id during
            // one rebuild returns the same object.
            if (_groupStates[gid] == null) {
                _groupStates[gid] = new BodyStates();
            }

            BodyState bodyState;
            BodyStates stateDics = _groupStates[gid];
            bool doesExist = stateDics.TryGetValue((uint)id, out bodyState);
            if (!doesExist) {
                bodyState = _bodyStatePool.getObject();
                stateDics.Add((uint)id, bodyState);
            }

            return bodyState;
        }

        uint _sequence;
        /// <summary>
        /// One slot per group id, sized from World.MaxGID.
        /// </summary>
        BodyStates [] _groupStates = new BodyStates[World.MaxGID];
        misc.ObjectPool<BodyState> _bodyStatePool = new misc.ObjectPool<BodyState>();
    }
}
