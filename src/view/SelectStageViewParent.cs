/*
 * Sets up the stage select: starts its music and the up and down buttons, then registers each
 * popup this screen can raise, each bound to this parent and the SelectStage.
 */
using logic;

namespace view
{
    /// <summary>
    /// The stage select (SelectStagePopup, opened by ManagerScript) and the popups it and its
    /// parts raise.
    /// </summary>
    public class SelectStageViewParent : ViewParent
    {
        public void initialize(SelectStage selectStage)
        {
            // The hero shop plays the same track, so going between these two screens keeps one
            // tune.
            playBGM("FunnyStory");
            addUpDownBtns(selectStage);

            addPopup(new SelectStagePopup(this, selectStage));
            addPopup(new NewFeatureNoticePopup(this, selectStage));
            addPopup(new OptionPopup(this, selectStage));
            addPopup(new AttendanceBookPopup(this, selectStage));
            addPopup(new DailyContestPopup(this, selectStage));
            addPopup(new DailyContestRankPopup(this, selectStage));
            // The purchase and confirm popups from here on are the same set the hero shop also
            // registers.
            addPopup(new BuyCoinsPopup(this, selectStage));
            addPopup(new LackOfDiamondsConfirmPopup(this, selectStage));
            addPopup(new BuyDiamondsPopup(this, selectStage));
            addPopup(new ConfirmPopup(this, selectStage));
            addPopup(new ResourceConfirmPopup(this, selectStage));
            addPopup(new YesNoPopup(this, selectStage));
        }
    }
}
