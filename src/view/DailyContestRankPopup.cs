/*
 * Shows a popup that lists up to ten contest rankings for a grade key passed in as text, plus a
 * countdown to the end of the contest. setup finds the scene objects once and caches them in
 * static fields. It then hides every row, registers the back handler and the close button, and
 * resets the version state. setText stores the key and fills the rows. While the popup is active,
 * viewUpdate polls the contest cache every 0.1 s and redraws only when the cached ranking version
 * is newer. It also rewrites the timer text once per second. Closing plays a sound, closes the
 * popup and pops the back handler that setup pushed.
 */
using logic;
using misc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace view
{
    public class DailyContestRankPopup : PopupDialog
    {
        const int ItemCount = 10;
        const float ItemHeight = 100.0f;
        /// <summary>
        /// These fields are static, so the scene lookups in setup run only for the first popup, and
        /// every later instance reuses the same objects.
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
        /// This is the grade key passed to getContestRanks. It stays null until setText runs, and
        /// until then setupItems draws nothing.
        /// </summary>
        string _gradeTS = null;
        /// <summary>
        /// This is the last ranking version drawn. Starting at -1 lets the first cached list with
        /// version 0 or higher be drawn.
        /// </summary>
        int _currentVersion = -1;
        /// <summary>
        /// Copied from the ranking data. refreshTime clears it once secLeft goes negative, and from
        /// then on the timer shows the 'over' text.
        /// </summary>
        bool _isEnabled = false;
        long _endTS = 0;

        public DailyContestRankPopup(ViewParent viewParent, Platform platform)
            : base(viewParent, platform, "/Game/DailyContestRank", Platform.PopupIncident.DAILYCONTESTRANK)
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
                // The rows are bound by child name, so Content must hold children named Item1 to
                // Item10. A missing child makes the .gameObject access throw.
                for (int i = 0; i < Items.Length; ++i) { Items[i] = Content.Find("Item" + (i + 1)).gameObject; }
            }

            // This push is matched by the pop in closeAndResetAndroidBack, which both the back key
            // and the Close button reach.
            _platform.InputManager.pushAndroidBackFunc(closeAndResetAndroidBack);

            ViewHelper.setupButton(Close, () => closeAndResetAndroidBack());

            SoundManager.Instance().play(SoundManager.Instance().soundNoticeSlideIn);

            // The row objects are shared statics, so rows filled during an earlier showing are
            // hidden until new data arrives.
            for (int i = 0; i < Items.Length; ++i)
            {
                var item = Items[i];
                item.SetActive(false);
            }

            // Resetting the version makes the next setupItems redraw, even when the cache still
            // holds the version an earlier showing drew.
            _currentVersion = -1;
            _isEnabled = false;
            _endTS = 0;

            return true;
        }

        protected override void setText(string str)
        {
            // The text argument carries the grade key rather than text to display.
            _gradeTS = str;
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
            // The delta times are summed, and the cache is polled at most once per 0.1 s. At 60
            // fps that is about every sixth frame.
            if (_refreshSec < 0.1f) { return; }
            _refreshSec = 0.0f;

            setupItems();
        }

        void refreshTime(float dt)
        {
            _timerRefreshSec += dt;
            // The timer text changes only in whole seconds, so it is rebuilt at most once per
            // accumulated second.
            if (_timerRefreshSec < 1.0f) { return; }
            _timerRefreshSec = 0.0f;

            string strTime = string.Empty;
            if (_isEnabled == true)
            {
                // The remaining time comes from the contest cache, not from _endTS.
                long remained = DailyContestCache.Instance().secLeft();

                // Zero still counts as running. For example, 90 seconds left gives the remained
                // label followed by Helper.secToTimerText(90).
                if (remained >= 0)
                {
                    strTime = logic.Text.dailyStageRank_remained + Helper.secToTimerText((int)remained);
                }
                else
                {
                    // Once disabled, the timer stays on the 'over' text until setupItems sees a
                    // newer version whose enable flag is true.
                    _isEnabled = false;
                }
            }

            // This branch covers both data that arrived disabled and a contest that has just run
            // out above.
            if (_isEnabled == false)
            {
                strTime = logic.Text.dailyStageRank_over;
            }

            InfoTimeText.text = strTime;
        }


        void setupItems()
        {
            if (_gradeTS == null) { return; }

            if (Content == null) { return; }

            var items = DailyContestCache.Instance().getContestRanks(_gradeTS);
            if (items == null) { return; }
            // Only a strictly newer version passes, so the frequent polling rewrites the rows only
            // when the cache has changed.
            if (items.version <= _currentVersion) { return; }

            _currentVersion = items.version;
            _isEnabled = items.enable;
            _endTS = items.endTS;

            InfoDesc.text = logic.Text.dailyContestRank_Desc_All;

            var ps = PortalToGame.CurrentStage;
            if (ps != null)
            {
                InfoDurDesc.text = ps.title;
            }

            // Passing 1 pushes the timer accumulator past its one-second threshold, so the timer
            // reflects the new enable state at once.
            refreshTime(1);

            // The content height is the row count clamped to 1..10, times 100. Zero entries give
            // 100, four give 400, and twenty-five give 1000.
            Content.sizeDelta = new Vector2(Content.sizeDelta.x, Mathf.Clamp(items.items.Count, 1, ItemCount) * ItemHeight);

            // Rows past the entry count are hidden. Entries past the tenth have no row and are
            // never shown.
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

                // Ranks 4 and below use the rank_list3 background. Ranks 2 and 3 share rank_list2.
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

                // The face sprite path is "interfacedata/face_" followed by the hero name for the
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
