using logic;

namespace view
{
    /// <summary>
    /// The intro pages (IntroPopup), opened at once.
    /// </summary>
    public class IntroViewParent : ViewParent
    {
        public void initialize(Intro intro)
        {
            playBGM("AnotherTerrestrial");
            addUpDownBtns(intro);
            addPopup(new IntroPopup(this, intro));

            intro.PopupController.callIncidentFuncs(Platform.PopupIncident.INTRO, 0);
        }
    }
}
