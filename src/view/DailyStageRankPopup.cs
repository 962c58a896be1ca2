/*
 * Shows a popup that lists up to ten rankings for a stage named in text, with the stage's info and
 * a countdown to the ranking's end. setup caches the scene objects in static fields on first use,
 * hides the rows, registers the back handler and close button, and resets state. setText stores
 * the stage name and fills the rows. While the popup is active, viewUpdate polls the stage-rank
 * cache every 0.1 s and redraws only on a newer version. Each redraw also picks event or normal
 * wording from the current stage's chapter type. Once a second the timer is recomputed from the
 * stored end timestamp, except on event stages, which show fixed event text until the end passes.
 */
using logic;
using misc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace view
{
    public class DailyStageRankPopup : PopupDialog
    {
        const int ItemCount = 10;
        const float ItemHeight = 100.0f;
        /// <summary>
        /// These fields are static, so the lookups in setup happen once and every later popup
        /// reuses the same scene objects.
        /// </summary>
        static RectTransform Content = null;
        static GameObject[] Items = new GameObject[ItemCount];
        static GameObject Close = null;
        static Text InfoWorld = null;
        static Text InfoStage = null;
        static Text InfoTimeText = null;
        static Text InfoDurDesc = null;
        static Text InfoDesc = null;

        float _refreshSec = 0.0f;
        float _timerRefreshSec = 0.0f;
        /// <summary>
        /// This is the stage key passed to getStageRanks. setupItems does nothing while it is null.
        /// </summary>
        string _stageName = null;
        /// <summary>
        /// Starting at -1 lets the first cached version of 0 or higher be drawn.
        /// </summary>
        int _currentVersion = -1;
        bool _isEnabled = false;
        /// <summary>
        /// True when the current stage's chapter is an Event or Contest type. It switches both the
        /// info labels and the timer wording.
        /// </summary>
        bool _isEvent = false;
        /// <summary>
        /// The end time in milliseconds, since refreshTime divides it by 1000 before converting.
        /// </summary>
        long _endTS = 0;

        public DailyStageRankPopup(ViewParent viewParent, Platform platform)
            : base(viewParent, platform, "/Game/DailyStageRank", Platform.PopupIncident.DAILYSTAGERANK)
        {
            _needPlatformPause = false;
            _needViewPause = false;
        }


        protected override bool setup(int arg)
        {
            if (Close == null) { Close = GameObject.Find(_inside + "/Close"); }
            if (InfoWorld == null) { InfoWorld = GameObject.Find(_inside + "/Info/World").GetComponent<Text>(); }
            if (InfoStage == null) { InfoStage = GameObject.Find(_inside + "/Info/Stage").GetComponent<Text>(); }

            if (InfoTimeText == null) { InfoTimeText = GameObject.Find(_inside + "/Info/TimerBack/Text").GetComponent<Text>(); }
            if (InfoDurDesc == null) { InfoDurDesc = GameObject.Find(_inside + "/Info/DurDesc").GetComponent<Text>(); }
            if (InfoDesc == null) { InfoDesc = GameObject.Find(_inside + "/Info/Desc").GetComponent<Text>(); }

            if (Content == null)
            {
                Content = GameObject.Find(_inside + "/Scroll/Viewport/Content").GetComponent<RectTransform>();
                // Content must hold children named Item1 to Item10. A missing one makes the
                // .gameObject access throw.
                for (int i = 0; i < Items.Length; ++i) { Items[i] = Content.Find("Item" + (i + 1)).gameObject; }
            }

            // This push is paired with the pop in closeAndResetAndroidBack, which both the back
            // key and Close reach.
            _platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);

            ViewHelper.setupButton(Close, () => closeAndResetAndroidBack());

            SoundManager.Instance().play(SoundManager.Instance().soundNoticeSlideIn);

            // The rows are shared statics, so rows left from an earlier showing are hidden until
            // fresh data is drawn.
            for (int i = 0; i < Items.Length; ++i)
            {
                var item = Items[i];
                item.SetActive(false);
            }

            // Resetting the version and flags makes the next setupItems redraw even if the cache
            // version has not changed since the last showing.
            _currentVersion = -1;
            _isEnabled = false;
            _isEvent = false;
            _endTS = 0;

            return true;
        }

        protected override void setText(string str)
        {
            _stageName = str;
            setupItems();
        }

        public override void viewUpdate(float dt)
        {
            if (_isActiveNow == false) { return; }

            refresh(dt);

            refreshTime(dt);
        }


        void refresh(float dt)
        {
            _refreshSec += dt;
            // The delta times are summed, and the cache is checked at most once per 0.1 s.
            if (_refreshSec < 0.1f) { return; }
            _refreshSec = 0.0f;

            setupItems();
        }

        void refreshTime(float dt)
        {
            _timerRefreshSec += dt;
            // The timer is rebuilt at most once per accumulated second.
            if (_timerRefreshSec < 1.0f) { return; }
            _timerRefreshSec = 0.0f;

            string strTime = string.Empty;
            if (_isEnabled == true)
            {
                long utc = Helper.GetUtcSec();
                // Integer division drops the sub-second part. For example, an end of 90,500 ms
                // becomes 90 s before conversion.
                long utcEnd = Helper.GetUtcSecFromUnixTimestamp(_endTS / 1000);

                // Equal times still count as running. With utcEnd 1000 and utc 910, remained is
                // 90.
                if (utcEnd >= utc)
                {
                    long remained = utcEnd - utc;
                    // Event and contest stages show fixed event text instead of a countdown, but
                    // they still switch to 'over' once the end passes.
                    if (_isEvent)
                    {
                        strTime = logic.Text.dailyStageRank_event;
                    }
                    else
                    {
                        strTime = logic.Text.dailyStageRank_remained + Helper.secToTimerText((int)remained);
                    }
                }
                else
                {
                    // From here the timer shows the 'over' text until a newer version arrives with
                    // enable set.
                    _isEnabled = false;
                }
            }

            if (_isEnabled == false)
            {
                strTime = logic.Text.dailyStageRank_over;
            }

            InfoTimeText.text = strTime;
        }


        void setupItems()
        {
            if (_stageName == null) { return; }
            if (Content == null) { return; }

            var items = StageRankCache.Instance().getStageRanks(_stageName);
            if (items == null) { return; }
            // Only a strictly newer cache version redraws, which keeps the 0.1 s polling cheap.
            if (items.version <= _currentVersion) { return; }
            _currentVersion = items.version;
            _isEnabled = items.enable;
            _endTS = items.endTS;

            var ps = PortalToGame.CurrentStage;
            // PortalToGame.CurrentStage must be set whenever a new version is drawn, because its
            // chapter is read here.
            _isEvent = (ps.chapter.gameType == PortalToGame.Chapter.GameType.Event || ps.chapter.gameType == PortalToGame.Chapter.GameType.Contest);
            if (_isEvent)
            {
                InfoWorld.text = "EVENT";
                InfoStage.text = "STAGE";
                InfoDurDesc.text = ps.title;
                InfoDesc.text = logic.Text.dailyStageRank_Desc_All;
            }
            else
            {
                InfoWorld.text = ps.chapter.title;
                InfoStage.text = ps.title;
                // The hours are padded to two digits, so 9 becomes "09".
                InfoDurDesc.text = string.Format(logic.Text.dailyStageRank_DurDesc, items.month, items.day, items.startH.ToString("00"), items.endH.ToString("00"));
                // The chapter index is zero-based, so index 0 is shown as 1.
                InfoDesc.text = string.Format(logic.Text.dailyStageRank_Desc, ps.chapter.index + 1);
            }

            // Passing 1 fills the timer accumulator, so the timer text updates immediately for the
            // new enable and event state.
            refreshTime(1);

            // The height is the row count clamped to 1..10, times 100. Zero entries still give one
            // row's height of 100.
            Content.sizeDelta = new Vector2(Content.sizeDelta.x, Mathf.Clamp(items.items.Count, 1, ItemCount) * ItemHeight);

            // Rows past the entry count are hidden. At most ten entries are shown.
            for (int i = 0; i < Items.Length; ++i)
            {
                var item = Items[i];
                if (i >= items.items.Count)
                {
                    item.SetActive(false);
                    continue;
                }

                var ri = items.items[i];

                item.SetActive(true);

                Text rankText = item.transform.Find("Rank").GetComponent<Text>();
                Text nameText = item.transform.Find("Name").GetComponent<Text>();
                Text scoreText = item.transform.Find("Score").GetComponent<Text>();
                Image rankImage = item.transform.Find("Back").GetComponent<Image>();
                Image faceImage = item.transform.Find("Face/Image").GetComponent<Image>();

                // Ranks 4 and below use rank_list3. Ranks 2 and 3 share rank_list2.
                string rankName = "rank_list3";
                if (ri.rank == 1)
                {
                    rankText.text = string.Format(logic.Text.dailyStageRank_rank_1, 1);
                    rankName = "rank_list1";
                }
                else if (ri.rank == 2)
                {
                    rankText.text = string.Format(logic.Text.dailyStageRank_rank_2, 2);
                    rankName = "rank_list2";
                }
                else if (ri.rank == 3)
                {
                    rankText.text = string.Format(logic.Text.dailyStageRank_rank_3, 3);
                    rankName = "rank_list2";
                }
                else
                {
                    rankText.text = string.Format(logic.Text.dailyStageRank_rank_others, ri.rank);
                }

                nameText.text = ri.name;
                scoreText.text = ri.score;

                // The face sprite is loaded from "interfacedata/face_" plus the hero name for the
                // entry's hero type.
                var hero = Helper.GetHeroName((BaseHero.HeroType)ri.hero);
                hero = "face_" + hero;
                faceImage.sprite = SpritesPool.loadSprite("interfacedata/" + hero);
                rankImage.sprite = SpritesPool.loadSprite("interfacedata/" + rankName);
            }
        }

        void closeAndResetAndroidBack()
        {
            SoundManager.Instance().play(SoundManager.Instance().soundNoticeSlideOut);

            closeWS();

            _platform.InputManager.popAndroidBackFunc();
        }
    }
}
