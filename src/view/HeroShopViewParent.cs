using logic;

namespace view
{
    /// <summary>
    /// The hero shop (HeroShopPopup, opened at once) and the popups its purchases raise.
    /// </summary>
    public class HeroShopViewParent : ViewParent
    {
        public void initialize(HeroShop heroShop)
        {
            // The stage select's track, which carries on between the two screens.
            playBGM("FunnyStory");
            addUpDownBtns(heroShop);

            addPopup(new HeroShopPopup(this, heroShop));
            addPopup(new BuyHeroConfirmPopup(this, heroShop));
            addPopup(new BuyCoinsPopup(this, heroShop));
            addPopup(new LackOfDiamondsConfirmPopup(this, heroShop));
            addPopup(new BuyDiamondsPopup(this, heroShop));
            addPopup(new ConfirmPopup(this, heroShop));
            addPopup(new ResourceConfirmPopup(this, heroShop));
            addPopup(new YesNoPopup(this, heroShop));

            heroShop.PopupController.callIncidentFuncs(Platform.PopupIncident.HERO_SHOP, 0);
        }
    }
}
