/*
 * Tests that drive the game with a script of click, wait, show, type and back commands passed to
 * Play, then check the screen dumps picked out by Screen and After and the stored values read by
 * Saved. Several tests play twice: a first run builds the save, Store edits it, and a second
 * script starts from Restart so the edited values take effect. The path strings shared by the
 * tests each start with a newline, so they can be joined onto any script.
 */
using System;
using System.IO;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The hero shop (job 3), the options (job 10) and the currency shops (job 11).
    /// </summary>
    public class ShopTests : PlayTest
    {
        /// <summary>
        /// Clicks the hero shop button on stage select. The verbatim string opens with a newline,
        /// so it can follow another script directly.
        /// </summary>
        const string ToHeroShop = @"
click /Game/SelectStage/Inside/Bottom/HeroShopBtn
wait 2";

        /// <summary>
        /// A first run, then back to stage select with the day's popups closed: 1,500 coins
        /// (attendance) and 15 diamonds.
        /// </summary>
        const string ToStageSelect = FirstRun + BackToStageSelect;
        /// <summary>
        /// A restart of a player who has a hero but has not cleared the first stage.
        /// </summary>
        const string Restart = Launch + BackToStageSelect;
        /// <summary>
        /// In the hero shop, SG (second slot of the first page) to buy for coins or diamonds.
        /// </summary>
        const string ToBuySGByCoins = ToHeroShop + "\nclick /Game/HeroShop/Inside/Slots/Slot2\nwait 1\nclick /Game/HeroShop/Inside/Selected/Status/Buy/BuyByCoins\nwait 1";
        /// <summary>
        /// Same route as ToBuySGByCoins, but it ends on the diamond price.
        /// </summary>
        const string ToBuySGByDias = ToHeroShop + "\nclick /Game/HeroShop/Inside/Slots/Slot2\nwait 1\nclick /Game/HeroShop/Inside/Selected/Status/Buy/BuyByDias\nwait 1";

        /// <summary>
        /// Opens the diamond store from stage select. The store's items (ItemOffer, ItemCoupon,
        /// ItemFree and Item1) are reached under Content.
        /// </summary>
        const string ToDiamondStore = @"
click /Game/SelectStage/Inside/Bottom/ShopBtn
wait 2";

        const string Content = "/Game/BuyDiamonds/Inside/Scroll/Viewport/Content";

        [Fact]
        public void HeroShopPagesSellsAHeroForCoinsAfterTheConfirmAndUsesTheHeroDecided()
        {
            // The first run builds a save, and Store then sets the coins to exactly SG's price.
            // The asserts show that price as 20,000, so the purchase leaves 0.
            Play(ToStageSelect);
            Store(("1.3/Player/VillageCoins", 20000));
            // Page 2, slot 1 shows heroNames[7]. Prev returns to page 1, where slot 2 is SG
            // (heroNames[2]). Deciding page 1, slot 1 then saves Hero as 1.
            string output = Play(Restart + ToHeroShop + @"
click /Game/HeroShop/Inside/Next
wait 1
click /Game/HeroShop/Inside/Slots/Slot1
wait 1
show /Game/HeroShop/Inside/Selected/Name
click /Game/HeroShop/Inside/Prev
wait 1
click /Game/HeroShop/Inside/Slots/Slot2
wait 1
click /Game/HeroShop/Inside/Selected/Status/Buy/BuyByCoins
wait 1
show /Game/BuyHeroConfirm/Inside/Buy
click /Game/BuyHeroConfirm/Inside/Buy/BuyByCoins
wait 1
show /Game/Confirm/Inside/Desc
click /Game/Confirm/Inside/Ok
wait 1
click /Game/HeroShop/Inside/Slots/Slot1
wait 1
click /Game/HeroShop/Inside/Selected/Status/Decide
wait 1
show /Game/HeroShop/Inside/Selected/Status
click /Game/HeroShop/Inside/BackBtn
wait 3");
            Assert.Contains(Shown(logic.Text.heroNames[7]), Screen(output, "/Game/HeroShop/Inside/Selected/Name"));
            Assert.Contains("Count \"20,000\"", Screen(output, "/Game/BuyHeroConfirm/Inside/Buy"));
            Assert.Contains(Shown(string.Format(logic.Text.successToBuyHero, logic.Text.heroNames[2])), Screen(output, "/Game/Confirm/Inside/Desc"));
            Assert.Contains("Decided", Screen(output, "/Game/HeroShop/Inside/Selected/Status"));
            // Back from the hero shop has to reload the stage select scene.
            Assert.Contains("[scene] SELECTSTAGE", After(output, "click /Game/HeroShop/Inside/BackBtn"));
            Assert.Equal("1", Saved("1.3/Player/OwnedHero/SG"));
            Assert.Equal("0", Saved("1.3/Player/VillageCoins"));
            Assert.Equal("1", Saved("1.3/Player/Hero"));
        }

        [Fact]
        public void ShortOfCoinsOpensBuyCoinsForTheShortfallAndTheCoinsBoughtWithDiamondsReopenTheConfirm()
        {
            // With the first run's 1,500 coins, SG falls 18,500 short. BuyCoins prices that at 185
            // diamonds, which is 100 coins per diamond. The player has only 15 diamonds, so its
            // Buy opens the lack-of-diamonds popup instead.
            string output = Play(ToStageSelect + ToBuySGByCoins + @"
show /Game/BuyCoins
click /Game/BuyCoins/Inside/Buy
wait 1
show /Game/LackOfDiamondsConfirm");
            Assert.Contains(Shown(string.Format(logic.Text.buyCoinsDesc, "18,500")), Screen(output, "/Game/BuyCoins"));
            Assert.Contains("Cnt \"185\"", Screen(output, "/Game/BuyCoins"));
            Assert.Contains("Shop", Screen(output, "/Game/LackOfDiamondsConfirm"));
            // Nothing was bought, so the coins stay at the first run's 1,500.
            Assert.Equal("1500", Saved("1.3/Player/VillageCoins"));

            // At 19,050 coins the shortfall is 950, and BuyCoins asks 10 diamonds for it. The
            // diamonds drop from 15 to 5 and the coins rise by 1,000 to 20,050. The hero then
            // costs 20,000, leaving 50.
            Store(("1.3/Player/VillageCoins", 19050));
            output = Play(Restart + ToBuySGByCoins + @"
show /Game/BuyCoins
click /Game/BuyCoins/Inside/Buy
wait 1
show /Game/BuyHeroConfirm/Inside/Buy
click /Game/BuyHeroConfirm/Inside/Buy/BuyByCoins
wait 1");
            Assert.Contains("Cnt \"10\"", Screen(output, "/Game/BuyCoins"));
            Assert.Contains("BuyByCoins", Screen(output, "/Game/BuyHeroConfirm/Inside/Buy"));
            Assert.Equal("5", Saved("1.3/Player/Diamonds"));
            Assert.Equal("50", Saved("1.3/Player/VillageCoins"));
            Assert.Equal("2", Saved("1.3/Player/Hero"));
        }

        [Fact]
        public void ShortOfDiamondsOpensTheLackOfDiamondsPopupWhoseShopLeavesOutTheCoupon()
        {
            // The 15 diamonds do not cover SG, so the lack-of-diamonds popup opens instead of the
            // buy confirm.
            string output = Play(ToStageSelect + ToBuySGByDias + @"
show /Game/BuyHeroConfirm
click /Game/LackOfDiamondsConfirm/Inside/Shop
wait 1
show /Game/BuyDiamonds");
            // The confirm's dump holds no Inside node, which means it never opened.
            Assert.DoesNotContain("Inside", Screen(output, "/Game/BuyHeroConfirm"));
            string store = Screen(output, "/Game/BuyDiamonds");
            Assert.Contains("ItemFree", store);
            Assert.DoesNotContain("ItemCoupon", store);

            // The restart adds no diamonds, so 180 diamonds bought with BuyByDias leave 0. That
            // makes SG's diamond price 180.
            Store(("1.3/Player/Diamonds", 180));
            Play(Restart + ToBuySGByDias + @"
click /Game/BuyHeroConfirm/Inside/Buy/BuyByDias
wait 1");
            Assert.Equal("0", Saved("1.3/Player/Diamonds"));
            Assert.Equal("1", Saved("1.3/Player/OwnedHero/SG"));
        }

        [Fact]
        public void AFreeHeroIsClaimedWithoutPayingWhileItsFreeTimeLasts()
        {
            // Page 2, slot 5 is the free hero QT. Claiming it saves Hero as 11 and leaves the
            // 1,500 coins untouched.
            string output = Play(ToStageSelect + ToHeroShop + @"
click /Game/HeroShop/Inside/Next
wait 1
click /Game/HeroShop/Inside/Slots/Slot5
wait 1
show /Game/HeroShop/Inside/Selected/Status
click /Game/HeroShop/Inside/Selected/Status/BuyFree
wait 1");
            string status = Screen(output, "/Game/HeroShop/Inside/Selected/Status");
            Assert.Contains("BuyFree", status);
            Assert.DoesNotContain("BuyByCoins", status);
            Assert.Equal("1", Saved("1.3/Player/OwnedHero/QT"));
            Assert.Equal("11", Saved("1.3/Player/Hero"));
            Assert.Equal("1500", Saved("1.3/Player/VillageCoins"));
        }

        [Fact]
        public void BackInTheFirstPickAsksWhetherToQuitTheGame()
        {
            // Yes quits: the game reads no more commands. (The popup and No: SelectStageTests.)
            string output = Play(ToFirstPick + "back\nwait 1\nclick /Game/YesNo/Inside/Yes\nwait 1\nshow /Game/HeroShop");
            // The output echoes each command it reads as "> command". When the show line is
            // missing, the game stopped reading after Yes.
            Assert.DoesNotContain("> show /Game/HeroShop\n", output);
        }

        [Fact]
        public void OptionsSaveTheSoundMusicAndLeftHandTogglesAndSignInAndOut()
        {
            // The GPGLoginBtn click signs the player in as "Player". In the options, each tapped
            // On or Off switches its setting to the other state, as the later dump shows.
            string output = Play(ToStageSelect + @"
click /Game/SelectStage/Inside/Bottom/GPGLoginBtn
wait 1
show /Game/SelectStage/Inside/Bottom/UserName
click /Game/SelectStage/Inside/ChapterInfo/OptionBtn
wait 1
click /Game/Option/Inside/Sound/On
click /Game/Option/Inside/Music/On
click /Game/Option/Inside/Left/Off
click /Game/Option/Inside/Google/On
wait 1
show /Game/Option
click /Game/Option/Inside/Google/Off
click /Game/Option/Inside/Close
wait 1
show /Game/SelectStage/Inside/Bottom", true);
            Assert.Contains("UserName \"Player\"", Screen(output, "/Game/SelectStage/Inside/Bottom/UserName"));
            Assert.Equal("Player", Saved("1.3/Player/GoogleUserName"));
            string options = Screen(output, "/Game/Option");
            // The dump puts a child on the next line, indented under its parent, so these strings
            // pair each toggle with its current state.
            Assert.Contains("Sound\n      Off", options);
            Assert.Contains("Music\n      Off", options);
            Assert.Contains("Left\n      On", options);
            Assert.Contains("Google\n      Off", options);
            // Signed out, Google/Off has no handler: the tap is logged and the game goes on.
            Assert.StartsWith("click: /Game/Option/Inside/Google/Off: its handler threw NullReferenceException", After(output, "click /Game/Option/Inside/Google/Off"));
            // Signing out puts the login button back on the stage select bottom bar.
            Assert.Contains("GPGLoginBtn", Screen(output, "/Game/SelectStage/Inside/Bottom"));
            Assert.Equal("0", Saved("1.3/Option/Sound"));
            Assert.Equal("0", Saved("1.3/Option/Music"));
            Assert.Equal("1", Saved("1.3/Option/LeftHand"));
        }

        [Fact]
        public void DiamondStoreOpensTheOfferWallAndRedeemsACoupon()
        {
            // The coupon WELCOME adds 50 diamonds to the first run's 15, giving the 65 asserted
            // below. The ResourceConfirm popup is closed by clicking its Inside.
            string output = Play(ToStageSelect + ToDiamondStore + @"
show " + Content + @"/ItemOffer
click " + Content + @"/ItemOffer/OfferWall
wait 1
type " + Content + @"/ItemCoupon/Back/InputField WELCOME
click " + Content + @"/ItemCoupon/Use
wait 1
show /Game/ResourceConfirm
click /Game/ResourceConfirm/Inside
wait 1
click /Game/BuyDiamonds/Inside/Close
wait 1
show /Game/SelectStage/Inside/Bottom/Currency");
            Assert.Contains("Text \"" + logic.Text.offerWallReady + "\"", Screen(output, Content + "/ItemOffer"));
            // Opening the offer wall only logs the ShowContent call that follows the click.
            Assert.Contains("ShowContent(DiamondOfferWall)", After(output, "click " + Content + "/ItemOffer/OfferWall"));
            Assert.Contains(Shown(string.Format(logic.Text.successToGetRedeem, string.Format(logic.Text.diamond, 50))), Screen(output, "/Game/ResourceConfirm"));
            Assert.Contains("Diamonds \"65\"", Screen(output, "/Game/SelectStage/Inside/Bottom/Currency"));
            Assert.Equal("65", Saved("1.3/Player/Diamonds"));
        }

        [Fact]
        public void PaidPacksFailUnpaidAndTheStoreSaysItCannotSell()
        {
            // Item1's cash purchase fails because billing is unavailable for the product
            // diamond_12. The store shows confirmPopup[5], and the diamonds stay at 15.
            string output = Play(ToStageSelect + ToDiamondStore + @"
click " + Content + @"/Item1/BuyByCash
wait 1
show /Game/Confirm
click /Game/Confirm/Inside/Ok
wait 1
show /Game/BuyDiamonds/Inside/Desc");
            Assert.Contains(Shown(logic.Text.confirmPopup[5]), Screen(output, "/Game/Confirm"));
            Assert.Contains("Purchase failed : diamond_12 billing is not available\n", output);
            Assert.Equal("15", Saved("1.3/Player/Diamonds"));
        }

        [Fact]
        public void CouponRefusalsSayWhyAndACoinCouponPaysCoins()
        {
            // {0} is the code and {1} the popup that answers it. The script clicks both Ok and
            // Inside, so it closes either a Confirm or a ResourceConfirm.
            const string Redeem = @"
type " + Content + @"/ItemCoupon/Back/InputField {0}
click " + Content + @"/ItemCoupon/Use
wait 1
show /Game/{1}
click /Game/{1}/Inside/Ok
click /Game/{1}/Inside
wait 1";
            // Another player uses up FIRSTONLY.
            Play(ToStageSelect + ToDiamondStore + string.Format(Redeem, "FIRSTONLY", "Confirm"));
            // Wiping SaveDir makes the second run a new player. FIRSTONLY is still refused, so its
            // use count is kept outside SaveDir.
            Directory.Delete(SaveDir, true);
            string output = Play(ToStageSelect + ToDiamondStore
                + string.Format(Redeem, "NOSUCHCODE", "Confirm")
                + string.Format(Redeem, "FIRSTONLY", "Confirm")
                + string.Format(Redeem, "COINS5000", "ResourceConfirm")
                + string.Format(Redeem, "COINS5000", "Confirm"));
            // Element 0 is the text before the first show, so elements 1 to 4 are the four popups
            // in script order.
            string[] shown = output.Split("> show ");
            Assert.Contains(Shown(logic.Text.failToGetRedeem_no), shown[1]);
            Assert.Contains(Shown(logic.Text.failToGetRedeem_limit), shown[2]);
            Assert.Contains(Shown(string.Format(logic.Text.successToGetRedeem, string.Format(logic.Text.coin, "5,000"))), shown[3]);
            Assert.Contains(Shown(logic.Text.failToGetRedeem_already), shown[4]);
            // Only the first COINS5000 pays: 1,500 + 5,000 = 6,500. The repeat is refused as
            // already used, and no code changes the 15 diamonds.
            Assert.Equal("6500", Saved("1.3/Player/VillageCoins"));
            Assert.Equal("15", Saved("1.3/Player/Diamonds"));
        }

        [Fact]
        public void FreeDiamondsWaitOutTheCoolDownAfterAnAd()
        {
            const string TryFree = ToDiamondStore + @"
show " + Content + @"/ItemFree/Timer
click " + Content + @"/ItemFree/GetFree
wait 1";
            // The ad, watched to the end, gives the settings' 2 diamonds and starts the cool-down.
            string output = Play(ToStageSelect + ToDiamondStore + @"
click " + Content + @"/ItemFree/GetFree
wait 1
click /Game/Confirm/Inside/Ok
wait 1
show " + Content + @"/ItemFree/Timer
click " + Content + @"/ItemFree/GetFree
wait 1");
            Assert.Equal("17", Saved("1.3/Player/Diamonds"));
            // The two stamps are seconds, and the cool-down ends 3,600 seconds after the watch.
            Assert.Equal(3600, long.Parse(Saved("1.3/System/Time/AFDcoolEnd")) - long.Parse(Saved("1.3/System/Time/AFDlastWatched")));
            Assert.Matches("Text \"[0-9]+분 [0-9]+초\"", Screen(output, Content + "/ItemFree/Timer"));
            Assert.Contains("GetFree is not interactable", output);

            // The stamps are counted in seconds from DateTime ticks, the same unit as the 3,600
            // checked above. The cool-down end set here is still in the future, so GetFree stays
            // disabled after the restart.
            long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond;
            Store(("1.3/System/Time/AFDlastWatched", (now - 700).ToString()));
            Store(("1.3/System/Time/AFDcoolEnd", (now + 3 * 3600 + 1800).ToString()));
            output = Play(Restart + TryFree);
            Assert.Matches("Text \"1시간 [0-9]+분\"", Screen(output, Content + "/ItemFree/Timer"));
            Assert.Contains("GetFree is not interactable", output);
        }
    }
}
