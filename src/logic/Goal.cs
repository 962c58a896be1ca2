/*
 * Tracks progress toward one stage goal (time, monster, item, coin or alive) against an ordered
 * list of thresholds. The constructor turns each condition's det and undet weights into a count
 * taken from the stage's entities. Counting calls from the game then raise a visible count that
 * climbs through the thresholds, plus a separate logic count used for recording, rival points and
 * ranking. For time goals the visible count is instead the remaining time pushed in by
 * notifyRemainedTime. Grade and reward are read from the threshold index reached, and an optional
 * callback is told after each change.
 */
using System;
using misc;
using Math = System.Math;
using logic.level;
using UnityEngine;

namespace logic
{
    public class Goal
    {
        // delegate
        public delegate void FuncUpdateGoalStatus();
        public delegate void FuncUpdateVSPoints(int points);

        Stage _stage;
        StageConfig.Goal _goal;
        
        /// <summary>
        /// Index of the threshold being worked toward; for time goals it is recomputed from the
        /// remaining time.
        /// </summary>
        int _currentTargetIndex;
        /// <summary>
        /// Visible progress, which stops rising once the goal is completed; for time goals it holds
        /// the remaining time.
        /// </summary>
        int _currentCount;
        /// <summary>
        /// Counts every target hit, including after completion, for the recording and rival points.
        /// </summary>
        int _currentLogicCount;
        
        bool _isCompleted;
        /// <summary>
        /// Set once the logic count reaches the top threshold; only isTargetItemAndObtainLogically
        /// reads it.
        /// </summary>
        bool _isCompletedLogically;
        FuncUpdateGoalStatus _funcUpdateGoalStatus;
        FuncUpdateVSPoints _funcUpdateOtherHeroPoints; // points are count of monsters or items
        FuncUpdateVSPoints _funcUpdateHeroPoints; // points are count of monsters or items

        // instance
        public Goal(StageConfig.Goal goal, Stage stage)
        {
            _stage = stage;
            _goal = goal;
            countGoalConditions(stage);
            // Time goals begin at the top threshold and complete, and lose grade as
            // notifyRemainedTime reports less time.
            if (_goal.type == "time")
            {
                _currentTargetIndex = _goal.conditions.Count - 1;
                _currentCount = _goal.conditions[_currentTargetIndex].count; // remained time from limit time for timer-ui
                _isCompleted = true;// for time stage, complete flag is reserved
            }
            else
            {
                _currentTargetIndex = 0;
                _currentCount = 0;
                _isCompleted = false;
            }
            _currentLogicCount = 0;
            _isCompletedLogically = false;
            // The callbacks stay unset until setFuncUpdateGoalStatus, and each notify checks them
            // for null.
            _funcUpdateGoalStatus = null;
            _funcUpdateHeroPoints = null;
            _funcUpdateOtherHeroPoints = null;
        }
        public void setFuncUpdateGoalStatus(FuncUpdateGoalStatus funcUpdateGoalStatus, FuncUpdateVSPoints funcUpdateHeroPoints, FuncUpdateVSPoints funcUpdateOtherHeroPoints)
        {
            _funcUpdateGoalStatus = funcUpdateGoalStatus;
            _funcUpdateHeroPoints = funcUpdateHeroPoints;
            _funcUpdateOtherHeroPoints = funcUpdateOtherHeroPoints;

        }
        public void update(uint seq)
        {

        }

        public StageConfig.Goal getGoal()
        {
            return _goal;
        }
        public int getCurrentCount()
        {
            return _currentCount;
        }

        public int getCurrentLogicCount()
        {
            return _currentLogicCount;
        }

        public int getCurrentIndex()
        {
            return _currentTargetIndex;
        }

        public void notifyOtherHeroPoints(int points)
        {
            if (_funcUpdateOtherHeroPoints != null)
                _funcUpdateOtherHeroPoints(points);
        }

        public void notifyRemainedTime(int remainedMS)
        {
            if (_goal.type != "time")
                return;

            _currentCount = remainedMS;
            if (_currentCount <= 0)
            {
                // Running out of time clears completion and drops to index 0, which getGrade
                // reports as grade 0.
                _currentCount = 0;
                _currentTargetIndex = 0;
                _isCompleted = false;
            }
            else
            {
                refreshCurrentIndexForTime();
            }

            if (_funcUpdateGoalStatus != null)
                _funcUpdateGoalStatus();
        }

        /// <summary>
        /// Needs at least three conditions. Remaining time at or above the top threshold completes
        /// the goal; at or above the middle one the index is 2; at or above the first it is 1;
        /// otherwise it is 0.
        /// </summary>
        private void refreshCurrentIndexForTime()
        {
            _isCompleted = false;
            if (_currentCount >= _goal.conditions[2].count)
            {
                _currentTargetIndex = 2;
                _isCompleted = true;
            }
            else if (_currentCount >= _goal.conditions[1].count)
            {
                _currentTargetIndex = 2;
            }
            else if (_currentCount >= _goal.conditions[0].count)
            {
                _currentTargetIndex = 1;
            }
            else
            {
                _currentTargetIndex = 0;
            }
        }

        /// <summary>
        /// Only monster goals count kills, and only for the target name.
        /// </summary>
        public void killMonster(string name, int count = 1)
        {
            if (_goal.type != "monster")
                return;

            // SlimeOLV는 slime에 포함 되게 한다.
            if (name == "SlimeOLV")
                name = "slime";

            if (name != _goal.targetName)
                return;

            // The logic count and recorded point rise on every target kill, even after completion,
            // while the visible count stops at completion.
            _currentLogicCount += count;
            _stage.Hero.recordPoint(_currentLogicCount);

            if (_funcUpdateHeroPoints != null)
                _funcUpdateHeroPoints(_currentLogicCount);

            if (_isCompleted)
                return;

            _currentCount += count;
            refreshCurrentIndex();

            if (_funcUpdateGoalStatus != null)
                _funcUpdateGoalStatus();
        }

        /// <summary>
        /// Adds to the logic count for matching items or coins and returns true until the logic
        /// count has reached the top threshold. The pickup that reaches it still returns true;
        /// later ones return false.
        /// </summary>
        public bool isTargetItemAndObtainLogically(string name, int count = 1)
        {
            if (_goal.type == "item")
            {
                if (name != _goal.targetName)
                    return false;
            }
            else if (_goal.type == "coin")
            {
                if (name != "coin")
                    return false;
            }
            else
            {
                return false;
            }

            _currentLogicCount += count;
            _stage.Hero.recordPoint(_currentLogicCount);

            if (_funcUpdateHeroPoints != null)
                _funcUpdateHeroPoints(_currentLogicCount);

            if (_isCompletedLogically)
                return false;

            int maxNeedCount = _goal.conditions[_goal.conditions.Count - 1].count;
            if (_currentLogicCount >= maxNeedCount)
                _isCompletedLogically = true;

            return true;
        }

        /// <summary>
        /// Visible counterpart: returns false once completed, or for a goal type or name that does
        /// not match. Otherwise it raises the count and moves through the thresholds.
        /// </summary>
        public bool obtainItem(string name, int count = 1)
        {
            if (_isCompleted)
                return false;

            if (_goal.type == "item")
            {
                if (name != _goal.targetName)
                    return false;

                _currentCount += count;
            }
            else if (_goal.type == "coin")
            {
                if (name == "coin")
                {
                    _currentCount += count;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            refreshCurrentIndex();

            if (_funcUpdateGoalStatus != null)
                _funcUpdateGoalStatus();
            
            return true;
        }

        public bool isCompleted()
        {
            return _isCompleted;
        }

        /// <summary>
        /// Returns level of stage achivement which direction proportial.
        /// </summary>
        public int getGrade()
        {
            // A completed goal gets the maximum grade; otherwise the grade is the index of the
            // next unmet threshold.
            if (_isCompleted)
                return Common.stageMissionMaxGrade;
            return _currentTargetIndex;
        }

        public int getReward()
        {
            int grade = getGrade();
            // Grade 0 gives no reward; grade g reads rewards[g - 1].
            if (grade == 0) return 0;
            int index = grade - 1;
            return _goal.rewards[index];
        }
        // inner implementation
        private void refreshCurrentIndex()
        {
            // Recurses so that one large gain can pass several thresholds. With 5, 10, 15 and a
            // count of 12 from index 0, it stops at index 2; reaching 15 there completes the goal
            // without moving past the last index.
            int needCount = _goal.conditions[_currentTargetIndex].count;
            if (_currentCount >= needCount)
            {
                if (_currentTargetIndex + 1 >= _goal.conditions.Count)
                {
                    _isCompleted = true;
                    return;
                }
                _currentTargetIndex++;
                refreshCurrentIndex();
            }
        }
        private void countGoalConditions(Stage stage)
        {
            if (_goal.type == "alive" || _goal.type == "time")
                return; // not effected

            // Determined and undetermined entity counts for the target. Monster goals use only
            // determined ones, with SlimeOLV counted toward slime.
            int detCnt = 0;
            float undetCnt = 0;
            if (_goal.type == "item")
            {
                detCnt = stage.EntityManager.getDeterminedItemCount(_goal.targetName);
                undetCnt = stage.EntityManager.getUndeterminedItemCount(_goal.targetName);
            }
            else if (_goal.type == "monster")
            {
                detCnt = stage.EntityManager.getDeterminedMonsterCount(_goal.targetName);
                if (_goal.targetName == "slime")
                    detCnt += stage.EntityManager.getDeterminedMonsterCount("SlimeOLV");
            }
            else if (_goal.type == "coin")
            {
                detCnt = stage.EntityManager.getDeterminedItemCount("coin");
                undetCnt = stage.EntityManager.getUndeterminedItemCount("coin");
            }

            for (int i = 0; i < _goal.conditions.Count; i++)
            {
                StageConfig.Goal.Condition condition = _goal.conditions[i];
                if (condition == null)
                    continue;
                // Each threshold is its det weight times the determined count plus its undet
                // weight times the undetermined count, truncated and at least 1. For example, det
                // 0.5 with 40 determined and undet 0.2 with 10 undetermined gives 22.
                condition.count = Math.Max(1, (int)(condition.det * detCnt + condition.undet * undetCnt));
            }
        }
    }
}
