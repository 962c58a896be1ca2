/*
 * Drives the hero shop screen: a paged grid of six hero slots, a detail panel for the picked hero,
 * and buttons to buy, claim free, or set a hero as the one in use. setup wires the page arrows and
 * back handling, then builds the slots of the current page into _heroes and fills the panel
 * through resetSelected. Selection lives in _currentHeroName and _currentDecidedHeroName, which
 * refreshAllHeroes and resetSelected read to light slot markers and pick the panel's status
 * button. Purchases go through logic.HeroShop, which calls succeedToBuy back on success. Panel
 * widgets are looked up when first needed and kept in static fields shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace view
{
	public class HeroShopPopup : PopupDialog
	{
		/// <summary>
		/// Page to open on the next setup outside initial-select mode; decideInitialSlotPage uses a
		/// nonzero value once and then resets it to 0.
		/// </summary>
		public static int InitialSlotPage;

		// static query
		static Text SelectedName;
		static Text SelectedText;
		static Animator SelectedHero;
		static GameObject SelectedYoutubeLink;
		static GameObject SelectedStatus;
		static GameObject SelectedStatusDecide;
		static GameObject SelectedStatusBuy;
		static GameObject SelectedStatusBuyFree;
		static GameObject SelectedStatusDecided;
		/// <summary>
		/// Page arrows and back button are found on the first setup and reused by later instances,
		/// since the fields are static.
		/// </summary>
		static GameObject Prev;
		static GameObject Next;
		static GameObject BackBtn;
		/// <summary>
		/// Same object as _platform, cast with as to the hero shop logic in the constructor.
		/// </summary>
		logic.HeroShop _heroShop;
		/// <summary>
		/// Hero whose slot shows the Selecting marker; when empty, refreshAllHeroes falls back to
		/// the decided hero, or to "None" if there is none.
		/// </summary>
		string _currentHeroName;
		/// <summary>
		/// Name of the stored hero in use, or empty when the stored index is 0; rebuilt from
		/// PlayerData by refreshDecidedHero.
		/// </summary>
		string _currentDecidedHeroName;

		/// <summary>
		/// Child objects of one slot, found once by setupEach so later refreshes avoid repeated
		/// lookups.
		/// </summary>
		private class HeroSlot
		{
			public GameObject itself;
			public Image image;
			public Animator animator;
			public GameObject selecting;
			public GameObject decided;
			public GameObject newHero;
		}

		/// <summary>
		/// Maps hero name to slot for the current page only; empty slots and heroes on other pages
		/// are absent, so selection and refresh loops touch only visible heroes.
		/// </summary>
		Dictionary<string, HeroSlot> _heroes;
		AudioSource _currentPlayingVoice;
		int _currentSlotsPage;
		/// <summary>
		/// Set by setupAllHeroes so viewUpdate plays the panel's info animation on the next frame
		/// update and then clears it.
		/// </summary>
		bool _needToPlayInfoAtFirst;
		static int slotCount = 6;
		static float slotsPosY = 304;
		static float selectedHeroPosY = 108;
		static float selectedHeroPosYForQuestion = 36;

		public HeroShopPopup(ViewParent viewParent, logic.Platform platform) :
		base(viewParent, platform, "/Game/HeroShop", logic.Platform.PopupIncident.HERO_SHOP)
		{
			_heroShop = _platform as logic.HeroShop;
			_needToPlayInfoAtFirst = false;
			// Registers succeedToBuy so a completed purchase in the logic updates this view.
			_heroShop.setSucceedToBuyFunc(succeedToBuy);
		}

		public override void viewUpdate(float dt)
		{
			if (_needToPlayInfoAtFirst && SelectedHero != null) {
				SelectedHero.Play("info");
				_needToPlayInfoAtFirst = false;
			}
		}

		/// <summary>
		/// Order matters: decideInitialSlotPage fixes the page before setupPage, and
		/// refreshDecidedHero runs first so setupPage's refreshAllHeroes can mark the decided slot.
		/// </summary>
		protected override bool setup(int arg)
		{
			if (Prev == null) {
				Prev = GameObject.Find(_inside + "/Prev");
			}
			if (Next == null) {
				Next = GameObject.Find(_inside + "/Next");
			}
			misc.ViewHelper.setupButton(Prev, prevPage);
			misc.ViewHelper.setupButton(Next, nextPage);
			decideInitialSlotPage();

			_currentPlayingVoice = null;
			refreshDecidedHero();
			setupPage();
			setupAllHeroes();
			if (BackBtn == null) {
				BackBtn = GameObject.Find(_inside + "/BackBtn");
			}
			// In initial-select mode the back button is hidden and the back handler asks to quit
			// the app; otherwise both leave for stage select. goToSelectStage pops the handler
			// pushed here.
			if (_heroShop.initialSelectMode) {
				BackBtn.SetActive(false);
				_platform.InputManager.pushAndroidBackFunc(askQuit);
			}
			else {
				BackBtn.SetActive(true);
				misc.ViewHelper.setupButton(BackBtn, goToSelectStage);
				_platform.InputManager.pushAndroidBackFunc(goToSelectStage);
			}
			return true;
		}

		/// <summary>
		/// Page rule in order: initial-select mode starts at page 0, then a pending
		/// InitialSlotPage, then the page holding the decided hero, else page 0.
		/// </summary>
		private void decideInitialSlotPage()
		{
			_currentSlotsPage = 0;
			if (_heroShop.initialSelectMode) {
				return;
			}
			if (InitialSlotPage != 0) {
				_currentSlotsPage = InitialSlotPage;
				InitialSlotPage = 0;
				return;
			}
			int decidedHero = logic.PlayerData.getHero();
			if (decidedHero == 0) {
				return;
			}
			// Heroes start at index 1, so hero n sits on page (n-1)/6: hero 7 gives 6/6 = 1, hero
			// 6 gives 5/6 = 0.
			_currentSlotsPage = (decidedHero - 1) / slotCount;
		}

		private void setupPage()
		{
			// Last page index: heroes 1..COUNT-1, six a page. Example: if COUNT is 14, (14-2)/6
			// gives 2, so pages 0..2.
			int pageMax = ((int)logic.BaseHero.HeroType.COUNT - 2) / slotCount;

			// Each arrow shows only when a page exists on that side.
			Prev.SetActive(_currentSlotsPage > 0);
			Next.SetActive(_currentSlotsPage < pageMax);

			//Slots translation
			RectTransform slots = GameObject.Find(_inside + "/Slots").GetComponent<RectTransform>();
			slots.anchoredPosition = new Vector2(
				slots.anchoredPosition.x,
				slotsPosY
			);

			// Replaced on every page change, so slots of the previous page stop receiving updates.
			_heroes = new Dictionary<string, HeroSlot>();
			// The loop skips 0, so slot i of page p holds index p*6+i for i from 1 to 6; page 1,
			// slot 3 holds 9. Positions at or past COUNT become NONE and draw as empty.
			for (int i = 0; i <= slotCount; ++i) {
				if (i == 0) {
					continue;
				}
				int heroPos = _currentSlotsPage * slotCount + i;
				logic.BaseHero.HeroType heroType = logic.BaseHero.HeroType.NONE;
				if (heroPos < (int)logic.BaseHero.HeroType.COUNT) {
					heroType = (logic.BaseHero.HeroType)heroPos;
				}
				setupEach(heroType, "/Slots/Slot" + i);
			}
			refreshAllHeroes();
		}

		private void prevPage()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			// The click sounds even on the first page; the guard only keeps the index from going
			// below 0.
			if (_currentSlotsPage <= 0) {
				return;
			}
			_currentSlotsPage--;
			setupPage();
		}

		private void nextPage()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			int pageMax = ((int)logic.BaseHero.HeroType.COUNT - 2) / slotCount;
			if (_currentSlotsPage >= pageMax) {
				return;
			}
			_currentSlotsPage++;
			setupPage();
		}

		private void askQuit()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundError);
			// Opens the yes/no popup with quit as the yes action; 8 is passed through as the
			// popup's argument.
			_platform.PopupController.callIncidentFuncs(logic.Platform.PopupIncident.YESNO, 8, quit, null);
		}

		private void quit()
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			Application.Quit();
		}

		protected override void release()
		{
		}

		/// <summary>
		/// Missing slot objects are skipped. Empty slots are drawn as "None" with every marker off
		/// and not added to _heroes; their button sends "None" to selectHero, which ignores it.
		/// </summary>
		void setupEach(logic.BaseHero.HeroType heroType, string path)
		{
			GameObject heroSlotObject = GameObject.Find(_inside + path);
			if (heroSlotObject == null) {
				return;
			}

			HeroSlot heroSlot = new HeroSlot();
			heroSlot.itself = heroSlotObject;
			heroSlot.itself.gameObject.SetActive(true);
			heroSlot.image = heroSlot.itself.GetComponent<Image>();
			heroSlot.animator = heroSlotObject.transform.Find("Hero").GetComponent<Animator>();
			heroSlot.selecting = heroSlotObject.transform.Find("Selecting").gameObject;
			heroSlot.decided = heroSlotObject.transform.Find("Decided").gameObject;
			heroSlot.newHero = heroSlotObject.transform.Find("New").gameObject;

			if (heroType == logic.BaseHero.HeroType.NONE) {
				setSlot(heroSlot, "None", false, false, false, false, false, "HeroShopNone");
				return;
			}
			// Dictionary.Add throws on a repeated key, so each hero type on a page must map to a
			// distinct name.
			_heroes.Add(misc.Helper.GetHeroName(heroType), heroSlot);
		}

		private void setupAllHeroes()
		{
			refreshDecidedHero();
			refreshAllHeroes();
			resetSelected(_currentDecidedHeroName);
			_needToPlayInfoAtFirst = true;
		}

		private void refreshDecidedHero()
		{
			_currentDecidedHeroName = string.Empty;
			int decidedHero = logic.PlayerData.getHero();
			if (decidedHero != 0) {
				_currentDecidedHeroName = misc.Helper.GetHeroName((logic.BaseHero.HeroType)decidedHero);
			}
		}

		/// <summary>
		/// _currentHeroName survives page changes, so the Selecting marker reappears when its page
		/// is shown again. heroData must hold every name in _heroes, or its indexer throws.
		/// </summary>
		private void refreshAllHeroes()
		{
			if (string.IsNullOrEmpty(_currentHeroName)) {
				if (string.IsNullOrEmpty(_currentDecidedHeroName)) {
					_currentHeroName = "None";
				}
				else {
					_currentHeroName = _currentDecidedHeroName;
				}
			}
			Dictionary<string, logic.HeroShop.HeroDatum> heroData = _heroShop.getHeroData();
			foreach (KeyValuePair<string,HeroSlot> item in _heroes) {
				string name = item.Key;
				logic.HeroShop.HeroDatum datum = heroData[name];
				setSlot(item.Value, name, datum.owned, datum.hasVoice, name == _currentHeroName, name == _currentDecidedHeroName, datum.newHero, "HeroShop" + name);
			}
		}

		void setSlot(HeroSlot slot, string name, bool isOwned, bool hasVoice, bool isSelected, bool isDecided, bool isNew, string animatorName)
		{
			if (slot == null) {
				return;
			}
			if (slot.itself == null) {
				return;
			}
			GameObject mikeVoice = slot.itself.transform.Find("Mike").gameObject;
			GameObject button = slot.itself.GetComponent<Button>().gameObject;

			// Owned heroes get the yellow runner background, others the plain one.
			slot.image.sprite = isOwned ? SpritesPool.loadSprite("interfacedata/runner_yellow") : SpritesPool.loadSprite("interfacedata/runner_in");

			mikeVoice.SetActive(hasVoice);
			slot.selecting.SetActive(isSelected);
			slot.decided.SetActive(isDecided);
			// The New badge shows only for a hero flagged new that is not yet owned.
			slot.newHero.SetActive(isNew && !isOwned);

			slot.animator.runtimeAnimatorController = AnimatorsHolder.GetRuntimeAnimatorControllers()[animatorName];

			// The lambda captures name, so each slot button selects its own hero.
			misc.ViewHelper.setupButton(button, () => {
				SoundManager.Instance().play(SoundManager.Instance().soundClick);
				selectHero(name);
			});
		}

		private void selectHero(string selectedName)
		{
			if (selectedName == "None") {
				return;
			}
			_currentHeroName = selectedName;
			foreach (KeyValuePair<string, HeroSlot> item in _heroes) {
				string name = item.Key;
				Animator heroAnimator = item.Value.animator;
				GameObject selecting = item.Value.selecting;
				if (name == selectedName) {
					var heroData = _heroShop.getHeroData();
					var datum = heroData[selectedName];
					// Voice and talk animation play only when this slot was not already selected,
					// so tapping the selected hero again just refreshes the panel.
					if (!selecting.activeSelf) {
						if (datum.hasVoice) {
							heroAnimator.Play("talk");
						}
						playHello(selectedName);
					}
					selecting.SetActive(true);
				}
				else {
					// Every other visible hero returns to idle and loses its marker.
					heroAnimator.Play("idle");
					selecting.SetActive(false);
				}
			}
			resetSelected(selectedName);
		}

		/// <summary>
		/// Plays decide on the chosen slot and idle on the rest, records the choice through the
		/// logic, then re-reads the stored hero so resetSelected compares against it when choosing
		/// the status button.
		/// </summary>
		private void decideToUse(string decidedName)
		{
			if (decidedName == "None") {
				return;
			}
			foreach (KeyValuePair<string, HeroSlot> item in _heroes) {
				string name = item.Key;
				Animator heroAnimator = item.Value.animator;
				GameObject decided = item.Value.decided;
				if (name == decidedName) {
					heroAnimator.Play("decide");
					decided.SetActive(true);
					playChosen(decidedName);
				}
				else {
					heroAnimator.Play("idle");
					decided.SetActive(false);
				}
			}
			_heroShop.decideToUse(decidedName);
			refreshDecidedHero();
			resetSelected(decidedName);
		}

		private void resetSelected(string selectedName)
		{
			if (SelectedName == null) {
				SelectedName = GameObject.Find(_inside + "/Selected/Name").GetComponent<Text>();
			}
			if (SelectedText == null) {
				SelectedText = GameObject.Find(_inside + "/Selected/Text").GetComponent<Text>();
			}
			if (SelectedHero == null) {
				SelectedHero = GameObject.Find(_inside + "/Selected/Hero").GetComponent<Animator>();
			}
			if (SelectedYoutubeLink == null) {
				SelectedYoutubeLink = GameObject.Find(_inside + "/Selected/Youtube");
			}
			if (SelectedStatus == null) {
				SelectedStatus = GameObject.Find(_inside + "/Selected/Status");
			}
			if (SelectedStatusDecided == null) {
				SelectedStatusDecided = GameObject.Find(_inside + "/Selected/Status/Decided");
			}
			if (SelectedStatusDecide == null) {
				SelectedStatusDecide = GameObject.Find(_inside + "/Selected/Status/Decide");
			}
			if (SelectedStatusBuyFree == null) {
				SelectedStatusBuyFree = GameObject.Find(_inside + "/Selected/Status/BuyFree");
			}
			if (SelectedStatusBuy == null) {
				SelectedStatusBuy = GameObject.Find(_inside + "/Selected/Status/Buy");
			}

			// Empty or "None" shows the placeholder title and text, hides link and status, and
			// drops the hero image to selectedHeroPosYForQuestion instead of selectedHeroPosY.
			RectTransform rt = GameObject.Find(_inside + "/Selected/Hero").GetComponent<RectTransform>();
			if (string.IsNullOrEmpty(selectedName) || selectedName == "None") {
				SelectedYoutubeLink.SetActive(false);
				SelectedStatus.SetActive(false);
				SelectedHero.runtimeAnimatorController = AnimatorsHolder.GetRuntimeAnimatorControllers()["HeroShopNone"];
				SelectedName.text = logic.Text.initialHeroShopSelectedTitle;
				SelectedText.text = logic.Text.initialHeroShopSelectedText;
				rt.anchoredPosition = new Vector2(
					rt.anchoredPosition.x,
					selectedHeroPosYForQuestion
				);
				return;
			}

			rt.anchoredPosition = new Vector2(
				rt.anchoredPosition.x,
				selectedHeroPosY
			);

			SelectedYoutubeLink.SetActive(true);
			SelectedStatus.SetActive(true);
			Dictionary<string, logic.HeroShop.HeroDatum> heroData = _heroShop.getHeroData();
			logic.HeroShop.HeroDatum datum = heroData[selectedName];
			misc.ViewHelper.setupButton(SelectedYoutubeLink, ()=>{openURL(datum.youtube);});
			SelectedName.text = datum.name;
			SelectedText.text = datum.desc;
			SelectedHero.runtimeAnimatorController = AnimatorsHolder.GetRuntimeAnimatorControllers()["HeroShop" + selectedName];
			SelectedHero.Play("info");
			SelectedHero.speed = 0.9583333f;
			long now = misc.Helper.GetUtcSec();
			// End of the free-claim window in UTC seconds, stored under "Free" plus the hero name
			// and compared with now.
			long freeAvailableTime = logic.PlayerData.getTime("Free" + selectedName);
			bool hasBeenDecided = false;
			bool hasBeenBought = false;
			bool shouldShowBuyFree = false;
			bool shouldShowBuy = false;
			// Exactly one status applies, checked in order: decided, owned or priced at zero
			// coins, inside the free window, else buy. An unowned hero with priceCoins 0 lands on
			// Decide; one whose free time is still ahead of now lands on BuyFree.
			if (!string.IsNullOrEmpty(_currentDecidedHeroName) && _currentDecidedHeroName == selectedName) {
				hasBeenDecided = true;
			}
			else if (datum.owned || datum.priceCoins <= 0) {
				hasBeenBought = true;
			} else if (now < freeAvailableTime) {
				shouldShowBuyFree = true;
			} else {
				shouldShowBuy = true;
			}

			SelectedStatusDecided.SetActive(hasBeenDecided);
			SelectedStatusDecide.SetActive(hasBeenBought);
			SelectedStatusBuy.SetActive(shouldShowBuy);
			SelectedStatusBuyFree.SetActive(shouldShowBuyFree);
			// Prices use N0 grouping, so 12000 shows as 12,000 under a culture with comma
			// separators; the coin button passes true and the diamond button false to tryToBuy.
			if (shouldShowBuy) {
				Transform buyByCoins = SelectedStatusBuy.transform.Find("BuyByCoins");
				Transform buyByDias = SelectedStatusBuy.transform.Find("BuyByDias");
				Text textCoins = buyByCoins.Find("Count").GetComponent<Text>();
				Text textDias = buyByDias.Find("Count").GetComponent<Text>();
				textCoins.text = datum.priceCoins.ToString("N0");
				textDias.text = datum.priceDias.ToString("N0");
				misc.ViewHelper.setupButton(buyByCoins.gameObject, () => {
					tryToBuy(selectedName, true, null);
				});
				misc.ViewHelper.setupButton(buyByDias.gameObject, () => {
					tryToBuy(selectedName, false, null);
				});
			}
			else if (shouldShowBuyFree) {
				string freeText = logic.PlayerData.getString("FreeText" + selectedName);
				Text textFree = SelectedStatusBuyFree.transform.Find("Text").GetComponent<Text>();
				textFree.text = freeText;
				// The free button's label is the text stored under "FreeText" plus the hero name.
				misc.ViewHelper.setupButton(SelectedStatusBuyFree, () => {
					_heroShop.buyFree(selectedName);
				});
			}
			else if (hasBeenBought) {
				// Coin-priced heroes go straight to decideToUse; zero-price heroes go through
				// tryToSelectStartHero in the logic. A decided hero gets no button wired.
				if (datum.priceCoins > 0) {
					misc.ViewHelper.setupButton(SelectedStatusDecide, () => {
						SoundManager.Instance().play(SoundManager.Instance().soundClick);
						decideToUse(selectedName);
					});
				}
				else {
					misc.ViewHelper.setupButton(SelectedStatusDecide, () => {
						SoundManager.Instance().play(SoundManager.Instance().soundClick);
						_heroShop.tryToSelectStartHero(selectedName);
					});
				}
			}
		}

		private void tryToBuy(string name, bool byCoins, logic.VoidFunc actAfterRefill)
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			_heroShop.tryToBuy(name, byCoins, actAfterRefill);
		}

		/// <summary>
		/// Called back from logic.HeroShop after a purchase: makes the hero the one in use, redraws
		/// its slot as owned if it is on the current page, then leaves for stage select when quit
		/// is set or shows a confirmation naming the hero.
		/// </summary>
		void succeedToBuy(string name, bool quit)
		{
			decideToUse(name);
			HeroSlot slot;
			if (_heroes.TryGetValue(name, out slot)) {
				slot.image.sprite = SpritesPool.loadSprite("interfacedata/runner_yellow");
				slot.newHero.SetActive(false);
			}
			if (quit) {
				goToSelectStage();
			}
			else {
				Dictionary<string, logic.HeroShop.HeroDatum> heroData = _heroShop.getHeroData();
				logic.HeroShop.HeroDatum datum = heroData[name];
				string str = string.Format(logic.Text.successToBuyHero, datum.name);
				_heroShop.PopupController.callIncidentFuncs(logic.Platform.PopupIncident.CONFIRM, (int)ConfirmPopup.Type.GOOD, null, str);
			}
		}

		/// <summary>
		/// Stops the previous voice so voices never overlap; a hero without a hello clip gets the
		/// generic shout, and _currentPlayingVoice keeps the source just stopped.
		/// </summary>
		void playHello(string name)
		{
			if (_currentPlayingVoice != null) {
				_currentPlayingVoice.Stop();
			}
			SoundManager.SoundType st;
			if (!SoundManager.Instance().soundHello.TryGetValue(name, out st)) {
				SoundManager.Instance().play(SoundManager.Instance().soundShoutAppear);
				return;
			}
			_currentPlayingVoice = SoundManager.Instance().play(st);
		}

		/// <summary>
		/// Same pattern as playHello, using the per-hero chosen clip.
		/// </summary>
		void playChosen(string name)
		{
			if (_currentPlayingVoice != null) {
				_currentPlayingVoice.Stop();
			}
			SoundManager.SoundType st;
			if (!SoundManager.Instance().soundChosen.TryGetValue(name, out st)) {
				SoundManager.Instance().play(SoundManager.Instance().soundShoutAppear);
				return;
			}
			_currentPlayingVoice = SoundManager.Instance().play(st);
		}

		void openURL(string url)
		{
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			Application.OpenURL(url);
		}

		/// <summary>
		/// Pops the back handler pushed in setup before leaving; initial-select mode goes to the
		/// state that checks the tutorial.
		/// </summary>
		private void goToSelectStage()
		{
			_platform.InputManager.popAndroidBackFunc();
			SoundManager.Instance().play(SoundManager.Instance().soundClick);
			if(_heroShop.initialSelectMode){
				_heroShop.StateController.transit(logic.HeroShop.State.GOTOSELECTSTAGE_CHECKTUTORIAL);
			}else{
				_heroShop.StateController.transit(logic.HeroShop.State.GOTOSELECTSTAGE);
			}
		}
	}
}
