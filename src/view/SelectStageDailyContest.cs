/*
 * Drives the daily contest badge on the stage select screen, mirroring DailyContestCache and
 * PlayerData state into cached UI objects. The constructor looks up the objects, wires both open
 * controls to the contest popup, fills the point count and panels, then asks the network for the
 * player's rank. After that, update must be called every frame: it advances a quarter-second tick
 * that re-evaluates whether the contest is open, refreshes countdown and rank text on their own
 * slower schedules, and re-requests the rank every ten seconds. Pending result or reserved popups
 * are raised through the stage's PopupController and their flags cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using logic;
using misc;

namespace view
{
    public class SelectStageDailyContest
    {
        //====================================================================
        //인포
        //====================================================================
        private logic.SelectStage _selectStage;
        /// <summary>
        /// Text colour of the point count when no contest is open; OpenCountColor is used while one
        /// is.
        /// </summary>
        private static Color ClosedCountColor = new Color(27.0f / 255.0f, 54.0f / 255.0f, 76.0f / 255.0f);
        private static Color OpenCountColor = new Color(255.0f / 255.0f, 208.0f / 255.0f, 17.0f / 255.0f);
        /// <summary>
        /// These UI references are static, so they are shared by every instance and are looked up
        /// only while still null; a later instance built with a different inside path keeps the
        /// objects found first.
        /// </summary>
        private static GameObject Contest = null;
        private static GameObject ContestIcon = null;
        private static GameObject ContestInfoOpenBtn = null;
        private static GameObject InfoOpen = null;
        private static GameObject InfoClose = null;
        private static UnityEngine.UI.Text InfoOpenTitle = null;
        private static UnityEngine.UI.Text InfoOpenTime = null;
        private static UnityEngine.UI.Text InfoCloseTime = null;
        private static UnityEngine.UI.Text Count = null;
        /// <summary>
        /// Seconds gathered toward the next quarter-second tick; reset to zero rather than reduced,
        /// so any surplus past 0.25 is dropped.
        /// </summary>
        private float _refreshTimeSec = 0.0f;
        /// <summary>
        /// Tick counters. Each is compared before it is incremented, so its action runs on the
        /// first tick and then once every N ticks.
        /// </summary>
        private int _refreshCountForOpenInfoTimeLeft = 0;
        private int _refreshCountForOpenInfoTitle = 0;
        private int _refreshCountForCloseInfoTimeLeft = 0;
        private int _refreshCounterForGetRank = 0;
        private const int GetRankRefreshSec = 10;
        public SelectStageDailyContest(logic.SelectStage selectStage, string inside)
        {
            _selectStage = selectStage;

            if (Contest == null)
            {
                Contest = GameObject.Find(inside + "/ChapterInfo/Contest");
            }

            if (ContestIcon == null)
            {
                ContestIcon = GameObject.Find(inside + "/ChapterInfo/Contest/Icon");
            }

            if (ContestInfoOpenBtn == null)
            {
                ContestInfoOpenBtn = GameObject.Find(inside + "/ChapterInfo/Contest/InfoOpen/Btn");
            }

            if (InfoOpen == null)
            {
                InfoOpen = GameObject.Find(inside + "/ChapterInfo/Contest/InfoOpen");
            }

            if (InfoOpenTitle == null)
            {
                // Title and Time are children of InfoOpen, so InfoOpen must already be found here;
                // the same holds for InfoClose and Count below.
                InfoOpenTitle = InfoOpen.transform.Find("Title").GetComponent<UnityEngine.UI.Text>();
            }

            if (InfoOpenTime == null)
            {
                InfoOpenTime = InfoOpen.transform.Find("Time").GetComponent<UnityEngine.UI.Text>();
            }

            if (InfoClose == null)
            {
                InfoClose = GameObject.Find(inside + "/ChapterInfo/Contest/InfoClose");
            }

            if (InfoCloseTime == null)
            {
                InfoCloseTime = InfoClose.transform.Find("Time").GetComponent<UnityEngine.UI.Text>();
            }

            if (Count == null)
            {
                Count = Contest.transform.Find("Count").GetComponent<UnityEngine.UI.Text>();
            }

            // The closed-contest panel starts hidden; checkNextContest decides whether to show it.
            InfoClose.SetActive(false);
            
            ViewHelper.setupButton(ContestInfoOpenBtn, showDailyContest);
            ViewHelper.setupButton(InfoOpen, showDailyContest);

            setupContestPoint();
            setupDailyContest();

            requestRank();
        }

        public void update(float dt)
        {
            _refreshTimeSec += dt;
            if (_refreshTimeSec >= 0.25f)
            {
                _refreshTimeSec = 0.0f;

                // Open or closed state and pending popups are re-checked on every quarter-second
                // tick.
                setupDailyContest();

                // 1 / 0.25f is 4, so with counter values 0, 4, 8 and so on the open countdown
                // refreshes once a second.
                if (_refreshCountForOpenInfoTimeLeft++ % (1 / 0.25f) == 0)
                {
                    refreshOpenInfoTimeLeft();
                }

                // 2 / 0.25f is 8 ticks, so the rank title refreshes every two seconds.
                if (_refreshCountForOpenInfoTitle++ % (2 / 0.25f) == 0)
                {
                    refreshMyRank();
                }

                if (_refreshCountForCloseInfoTimeLeft++ % (1 / 0.25f) == 0)
                {
                    refreshCloseInfoTimeLeft();
                }

                // GetRankRefreshSec / 0.25f is 40 quarter-second ticks: 10 seconds.
                if(_refreshCounterForGetRank++ % (GetRankRefreshSec / 0.25f) == 0)
                {
                    requestRank();
                }
            }
        }

        private void setupContestPoint()
        {
            int contestPoint = DailyContestCache.Instance().getContestPoint();
            // Keeps the count within three digits: a cached 1234 is shown as 999 and any negative
            // value as 0.
            contestPoint = Mathf.Clamp(contestPoint, 0, 999);

            Count.text = contestPoint.ToString();
        }

        private void setupDailyContest()
        {
            DailyContestCache dcache = DailyContestCache.Instance();
            DailyContestCache.ContestItem contest = dcache.getContest();
            bool needToShow = dcache.needToShowResult();

            // The contest counts as open only when one exists and no result is waiting to be
            // shown.
            bool isOpen = (contest != null) ? (!needToShow) : false;

            {
                Button button = ContestInfoOpenBtn.GetComponent<Button>();
                button.interactable = isOpen;
            }

            // When the open panel is about to appear, fill its time and rank text at once instead
            // of waiting for the next counter tick.
            if(false == InfoOpen.activeSelf && isOpen)
            {
                refreshOpenInfoTimeLeft();
                refreshMyRank();
            }

            InfoOpen.SetActive(isOpen);
            ContestIcon.SetActive(!isOpen);
            Count.color = isOpen ? OpenCountColor : ClosedCountColor;

            checkNextContest();

            // A pending result fires the popup incident with 1 and refreshes the point count.
            // Clearing reserveToShow stops an open-contest reserved popup from firing on a later
            // tick.
            if (needToShow)
            {
                setupContestPoint();
                _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.DAILYCONTEST, 1);
                PlayerData.setDailyContestInt("reserveToShow", 0);
            }
            else if(isOpen)
            {
                // A reserved popup fires the incident with 0 once and then clears the flag, so it
                // is not raised again every quarter second.
                if(1 == PlayerData.getDailyContestInt("reserveToShow"))
                {
                    _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.DAILYCONTEST, 0);
                    PlayerData.setDailyContestInt("reserveToShow", 0);
                }
            }
        }

        private void checkNextContest()
        {
            DailyContestCache dcache = DailyContestCache.Instance();
            DailyContestCache.ContestItem contest = dcache.getContest();
            long nextStart = dcache.getNextContestStartSec();

            long timeLeft = nextStart - Helper.GetUtcSec();
            // An open contest, or a next start of 0, leaves nothing to count down to, so the
            // closed panel stays hidden.
            if (contest != null || nextStart == 0)
            {
                InfoClose.SetActive(false);
                return;
            }

            // The next start time has passed, so the contest data is requested again while the
            // panel is hidden.
            if (timeLeft < 0)
            {
                //여기서 리퀘스트를 날려 reload
                InfoClose.SetActive(false);
                DailyContestCache.Instance().requestDailyContest();
                return;
            }

            // Only a hidden-to-visible change fills the countdown at once; later refreshes come
            // from update.
            if (false == InfoClose.activeSelf)
            {
                InfoClose.SetActive(true);
                refreshCloseInfoTimeLeft();
            }
        }

        private void refreshOpenInfoTimeLeft()
        {
            DailyContestCache dcache = DailyContestCache.Instance();
            long secLeft = dcache.secLeft();
            // Time past the end clamps to 0, which shows the confirm-result text.
            if (secLeft < 0) { secLeft = 0; }

            if (secLeft == 0)
            {
                InfoOpenTime.text = logic.Text.dailyContestIconInfoTimeLeftConfirmResult;
            }
            else if (secLeft < 60)
            {
                InfoOpenTime.text = string.Format(logic.Text.dailyContestIconInfoTimeLeftSec, secLeft);
            }
            else
            {
                // Whole minutes by integer division: 125 seconds displays as 2.
                InfoOpenTime.text = string.Format(logic.Text.dailyContestIconInfoTimeLeft, secLeft / 60);
            }
        }

        private void refreshCloseInfoTimeLeft()
        {
            DailyContestCache dcache = DailyContestCache.Instance();

            long nextStart = dcache.getNextContestStartSec();
            long timeLeft = nextStart - Helper.GetUtcSec();
            if (timeLeft < 0) { timeLeft = 0; }

            // Shown text steps from seconds to minutes to a date: 45 seconds shows seconds, 5999
            // seconds is 99 minutes, and 6000 seconds reaches minute 100 and shows the start date
            // instead.
            long minute = (timeLeft / 60);

            if (timeLeft < 60)
            {
                InfoCloseTime.text = string.Format(logic.Text.dailyContestIconInfoOpenTimeLeftSec, timeLeft);
            }
            else if (minute < 100)
            {
                InfoCloseTime.text = string.Format(logic.Text.dailyContestIconInfoOpenTimeLeft, minute);
            }
            else
            {
                InfoCloseTime.text = dcache.getNextContestStartDate();
            }
        }

        private void refreshMyRank()
        {
            DailyContestCache.ContestItem contest = DailyContestCache.Instance().getContest();
            if(null == contest || 0 == contest.timestamp)
            {
                return;
            }

            // The string "(null)" is taken as no stored grade key. Otherwise the text after its
            // first four characters must equal the current contest timestamp, or the stored rank
            // is ignored.
            string gradeTS = PlayerData.getDailyContest("gradeTS");
            string rankString;
            int rank = 0;
            if(gradeTS != "(null)")
            {
                string ts = gradeTS.Substring(4);
                if (contest.timestamp.ToString() == ts)
                {
                    rank = PlayerData.getDailyContestEachValue(gradeTS, "myRank");
                }
            }
            
            // Rank 0 means no rank for this contest, so the generic league text is shown.
            if(rank == 0)
            {
                rankString = logic.Text.dailyContestLeague;
            }
            else if(rank < 1000)
            {
                rankString = string.Format(logic.Text.dailyContestOrdinalRank, rank);
            }
            else
            {
                // From 1000 up the rank is shown as a percent of rank / 1000, clamped to 1..99:
                // rank 45000 gives 45 and rank 1500 gives 1.
                int percent = rank / 1000;
                percent = Mathf.Clamp(percent, 1, 99);
                rankString = string.Format(logic.Text.dailyContestPercentRank, percent);
            }

            InfoOpenTitle.text = rankString;
        }

        private void requestRank()
        {
            DailyContestCache.ContestItem contest = DailyContestCache.Instance().getContest();
            if (null == contest || 0 == contest.timestamp)
            {
                return;
            }

            // Same guards as refreshMyRank: a rank is requested only when a stored grade key
            // matches the current contest timestamp.
            string gradeTS = PlayerData.getDailyContest("gradeTS");
            if (gradeTS == "(null)") { return; }

            string ts = gradeTS.Substring(4);
            if (contest.timestamp.ToString() != ts)
            {
                return;
            }

            // GetRankRefreshSec is passed along with the grade key; update calls this method on
            // the same ten-second period.
            Networks.Instance().DCGetRank(gradeTS, GetRankRefreshSec);
        }

        /// <summary>
        /// Handler shared by the button and the open panel: plays the click sound and raises the
        /// contest popup incident with 0.
        /// </summary>
        private void showDailyContest()
        {
            SoundManager.Instance().play(SoundManager.Instance().soundClick);
            _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.DAILYCONTEST, 0);
        }
    }
}
