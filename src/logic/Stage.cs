/*
 * Runs the shop shown between stages and sets up and ticks a stage. InterstageShop copies the
 * stage's boost list and draws up to three boosts at random by weight, without repeats. A purchase
 * first checks that the boost could take effect, then that the village has enough coins, then
 * spends them through the Stage and applies the boost to its Game. Stage starts the replay
 * recorders, runs the base setup with its state and incident counts and lane layout, hands itself
 * to the Game, and each fixed tick updates the Game before the base logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using logic.level;
using misc;

namespace logic
{
    public class InterstageShop
    {
        /// <summary>
        /// If there are fewer candidates than this, resetBoosts leaves the selected list empty.
        /// </summary>
        static public readonly int boostCount = 3;    // 한판에 고를 수 있는 셔플된 목록 개수

        /// <summary>
        /// A new list is filled here, so the removals made while drawing change only this list and
        /// not the list passed in.
        /// </summary>
        private List<StageConfig.ShopBoost> _candidateShopBoosts;    // 후보군
        private List<StageConfig.ShopBoost> _selectedShopBoosts;    // real 목록
        private Stage _stage = null;

        public InterstageShop(Stage stage, List<StageConfig.ShopBoost> shopBoosts)
        {
            _stage = stage;

            _candidateShopBoosts = new List<StageConfig.ShopBoost>();
            for (int i = 0; i < shopBoosts.Count; ++i)
                _candidateShopBoosts.Add(shopBoosts[i]);

            // resetBoosts is private and called only here, so the offer stays fixed for the life
            // of this shop.
            resetBoosts();
        }

        public List<StageConfig.ShopBoost> getSelected()
        {
            return _selectedShopBoosts;
        }

        /// <summary>
        /// The order of checks decides which popup shows: a boost that cannot take effect gets its
        /// confirm popup before coins are looked at. A coin shortfall triggers BUYCOINS with the
        /// missing amount, e.g. price 500 against 320 coins passes 180. Analytics are recorded only
        /// after subVillageCoins succeeds.
        /// </summary>
        public bool buy(int index)
        {
            if (index >= _selectedShopBoosts.Count)
                return false;

            // 구입 가능한 상태인지 먼저 체크 (구입 실패 혹은 팝업)
            if (false == isPossibleToActivateBoost(index))
                return false;

            StageConfig.ShopBoost boost = _selectedShopBoosts[index];

            int totalCoins = _stage.getVillageCoins();
            // 마을에서 소유한 코인과 비교
            if (totalCoins < boost.price)
            {
                int remainAmount = boost.price - totalCoins;
                _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.BUYCOINS, remainAmount, null, null);
                return false;
            }

            if (false == _stage.subVillageCoins(boost.price))
                return false;

            AnalyticsData.consumeCoins(boost.price, 0, 1);
            AnalyticsManager.newResourceEventBuyBoost(boost.image, boost.price);
            // 부스터 켜기
            activateBoost(index);
            return true;
        }

        public string getDesc(int index)
        {
            if (index >= _selectedShopBoosts.Count)
                return string.Empty;

            return _selectedShopBoosts[index].desc;
        }

        /// <summary>
        /// Draws by weight, like a roulette wheel. With candidate weights 5, 3, 2 the total is 10;
        /// a roll of 6 is not below 5 but is below 8, so the second is taken. The taken boost is
        /// removed and the total is recomputed, so no boost is offered twice. If every remaining
        /// weight is 0, Next(0, 0) returns 0, nothing matches and that draw adds no boost.
        /// </summary>
        private void resetBoosts()
        {
            _selectedShopBoosts = new List<StageConfig.ShopBoost>();

            if (_candidateShopBoosts.Count < boostCount)
                return;

            for (int i = 0; i < boostCount; ++i)
            {
                // 전체 확률 구함
                int probTotal = 0;
                for (int j = 0; j < _candidateShopBoosts.Count; ++j)
                    probTotal += _candidateShopBoosts[j].prob;

                // 임의의 수를 발생
                int randProb = G.random.Next(0, probTotal);
                int total = 0;
                for (int j = 0; j < _candidateShopBoosts.Count; ++j)
                {
                    var boost = _candidateShopBoosts[j];
                    total += boost.prob;

                    if (randProb < total)
                    {
                        _selectedShopBoosts.Add(boost);
                        _candidateShopBoosts.RemoveAt(j);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Boosts are matched by their image string, so config entries must use these exact
        /// strings. Hearts add 1 or 2 lives; the timed boosts are turned on with a value of 30.
        /// </summary>
        private void activateBoost(int index)
        {
            var boost = _selectedShopBoosts[index];

            if (boost.image == "boostHeart")
                _stage.Game.addLife(1);
            else if (boost.image == "boostHeart2")
                _stage.Game.addLife(2);
            else if (boost.image == "boostDoubleCoins")
                _stage.Game.boosts.turnOn(Boosts.Type.DOUBLECOINS, 30);
            else if (boost.image == "boostMagnet")
                _stage.Game.boosts.turnOn(Boosts.Type.MAGNET, 30);
            else if (boost.image == "boostInvincibility")
                _stage.Game.boosts.turnOn(Boosts.Type.INVINCIBILITY, 30);
        }

        /// <summary>
        /// Rejects a heart when life is already at its maximum and a timed boost while that boost
        /// is running, each time raising a CONFIRM popup with that case's code. Any other image
        /// string passes.
        /// </summary>
        private bool isPossibleToActivateBoost(int index)
        {
            var boost = _selectedShopBoosts[index];

            if (boost.image == "boostHeart")
            {
                // 이미 life가 최대라서 life를 추가할 수 없을 때
                if (_stage.Game.isLifeMax())
                {
                    _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 2, null, null);
                    return false;
                }
            }
            else if (boost.image == "boostHeart2")
            {
                // 이미 life가 최대라서 life를 추가할 수 없을 때
                if (_stage.Game.isLifeMax())
                {
                    _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 2, null, null);
                    return false;
                }
            }
            else if (boost.image == "boostDoubleCoins")
            {
                // 2배 코인이 이미 발동 중이라 시간 충전을 할 수 없을 때
                if (_stage.Game.boosts.isOn(Boosts.Type.DOUBLECOINS))
                {
                    _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 3, null, null);
                    return false;
                }
            }
            else if (boost.image == "boostMagnet")
            {
                // 자석이 이미 발동 중이라 시간 충전을 할 수 없을 때
                if (_stage.Game.boosts.isOn(Boosts.Type.MAGNET))
                {
                    _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 3, null, null);
                    return false;
                }
            }
            else if (boost.image == "boostInvincibility")
            {
                // 무적이 이미 발동 중이라 시간 충전을 할 수 없을 때
                if (_stage.Game.boosts.isOn(Boosts.Type.INVINCIBILITY))
                {
                    _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 3, null, null);
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// A Platform that adds the game's own states, incidents, recorders and goal sign.
    /// </summary>
    public class Stage : Platform
    {
        public string Name;
        private Game _game;

        public static HeroRecorder CurrentRecorder = null;
        public static HeroRecorder PrevRecorder;

        /// <summary>
        /// States are plain int codes. COUNT is passed to the base initialize as the number of
        /// states, so a new state needs a value below COUNT and COUNT must grow with it.
        /// </summary>
        public class State
        {
            public static readonly int ANY = 0;
            public static readonly int ENTRY = 1;
            public static readonly int RUN = 2;
            public static readonly int MIDREADY = 3;
            public static readonly int MIDSHOP = 4;
            public static readonly int MIDBOSS = 5;
            public static readonly int SECRET = 6;
            public static readonly int BOSS = 7;
            public static readonly int COMPLETE = 8;
            public static readonly int GOTONEXTSTAGE = 9;
            public static readonly int GAMEOVER = 10;
            public static readonly int RESTART = 11;
            public static readonly int END = 12;
            public static readonly int CONTINUE = 13;
            public static readonly int COUNT = 14;
        }

        /// <summary>
        /// As with State, COUNT sizes the incident set in the base initialize and must stay one
        /// past the last code.
        /// </summary>
        public class Incident
        {
            public static readonly int HEROLAND = 0;
            public static readonly int BURN = 1;
            public static readonly int HITBYOBSTACLE = 2;
            public static readonly int PUSHBYMONSTER = 3;
            public static readonly int OVERTHEBOTTOMMARGIN = 4;
            public static readonly int HITMONSTER = 5;
            public static readonly int MONSTERDEAD = 6;
            public static readonly int MONSTERCOLLIDEWALL = 7;
            public static readonly int OPENBOXMONSTER = 8;
            public static readonly int SHOWHELPTOUCHLEFT = 9;
            public static readonly int SHOWHELPTOUCHRIGHT = 10;
            public static readonly int COUNT = 11;
        }

        public Game Game { get { return _game; } }

        /// <summary>
        /// On a restart the last run's recorder is kept as PrevRecorder before a new one starts; a
        /// fresh start resets Everyplay and clears PrevRecorder. The base setup gets one more than
        /// the lane count as its last argument.
        /// </summary>
        public void initialize(System.Random random, bool isFollowingStage, bool isRestartedGame, Game game)
        {
            if (isRestartedGame)
            {
                // 재시작이면 이전 기록을 보관
                PrevRecorder = CurrentRecorder;
                CurrentRecorder = new HeroRecorder();
            }
            else
            {
                EveryplayManager.reset();
                CurrentRecorder = new HeroRecorder();
                PrevRecorder = null;
            }

            initialize(random, typeof(State), State.COUNT, typeof(Incident), Incident.COUNT,
                Common.lanesCount, Common.lanesYDistance, Common.lanesCount + 1);

            // _game is set before setupStage is called, so the Game property already returns it
            // during that call.
            _game = game;
            _game.setupStage(this, isFollowingStage, isRestartedGame);
        }

        public void locateCustomEntities()
        {
            locateGoal();
        }

        /// <summary>
        /// Once the state is END or RESTART, neither the Game nor the base logic advances.
        /// </summary>
        public void fixedUpdate()
        {
            if (StateController.CurrentState == State.END || StateController.CurrentState == State.RESTART)
                return;

            _game.update(_sequence);
            basicFixedUpdate();
        }

        // 골 표지판을 비어있지 않은 첫 레인에 배치
        private void locateGoal()
        {
            // The sign goes one unit past the stage length plus the hero's goal offset.
            int goalPos = _game.StageLength + Common.heroGoalPos + 1;

            // Lanes run from 1 to lanesCount. The loop stops at the first lane whose datum at
            // goalPos is not empty.
            int lane = 1;
            for (; lane <= Common.lanesCount; ++lane)
            {
                LaneDatum datum = getLane((Floor)lane).getDatum((UnitPos)(uint)goalPos);
                if ((uint)datum != (uint)LaneType.empty)
                    break;
            }

            // If every lane is empty there, the loop ends at lanesCount + 1, so it falls back to
            // lane 1.
            if (lane > Common.lanesCount)
                lane = 1;

            // pos and length are set for the element itself; its place on the track comes from
            // goalPos, passed to EntityManager.add.
            level.Equipment signpost = new level.Equipment();
            signpost.name = "EndSignpost";
            signpost.lane = lane;
            signpost.pos = 0;
            signpost.length = 1;
            EntityManager.add(signpost, (UnitPos)(uint)goalPos, uint.MaxValue);
        }
    }
}
