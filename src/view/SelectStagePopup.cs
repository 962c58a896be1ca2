/*
 * Builds and runs the stage-selection screen: the currency counters, hero and pet animation, a
 * paged chapter picker, a paged stage list for the selected chapter, chapter info, and the bottom
 * buttons. The constructor subscribes to currency changes. setup() builds everything in a fixed
 * order and ends by firing any pending chapter-clear, reward and attendance popups. Chapter and
 * stage pages are laid out with one shared running X position (_currentPosX), which is reset at
 * the start of each page. Choosing a chapter closes the chapter panel, pops the Android back
 * handler and calls setup(0) again, so the whole screen is rebuilt for the new chapter.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using logic;
using misc;
using UnityEngine.UI.Extensions;
using Text = UnityEngine.UI.Text;

namespace view
{
    /// <summary>
    /// Popup view with the incident SELECT_STAGE. Many UI references are static, so they are looked
    /// up once and reused by every later instance and every setup() call.
    /// </summary>
    public class SelectStagePopup : PopupDialog
    {
        public SelectStagePopup(ViewParent viewParent, Platform platform)
            : base(viewParent, platform, "/Game/SelectStage", Platform.PopupIncident.SELECT_STAGE)
        {
            // `as` yields null when the passed objects are not the SelectStage types, and most of
            // the later code dereferences these fields without a check.
            _selectStageViewParent = viewParent as SelectStageViewParent;
            _selectStage = _platform as SelectStage;

            // Currency labels refresh whenever the platform pushes a new value, not only during
            // setup().
            _platform.VillageCoinsChange.push(setVillageCoins);
            _platform.DiamondsChange.push(setDiamonds);
        }

        /// <summary>
        /// A nonzero arg asks for the first-stage check. selectChapter passes 0 so that a rebuild
        /// never jumps into a stage. Returns false, with nothing built, when the check has already
        /// started a stage.
        /// </summary>
        protected override bool setup(int arg)
        {
            if (arg != 0)
            {
                // When chapter 0's first stage is not fully completed, the game starts it at once
                // and this screen is not built.
                if (checkAndGoToTheFirstStage())
                {
                    return false;
                }
            }

            // Order matters here. _selectChapterAnimator and _isSelectChapterOn are set after the
            // chapter list is built. setupBasic wires the buttons that depend on them. The popups
            // are fired last, once the screen content exists.
            setVillageCoins(_platform.getVillageCoins());
            setDiamonds(_platform.getDiamonds());
            setupNewFeatureNotice();
            setupHero();
            setupSelectChapter();
            setupSelectStage();
            _selectChapterAnimator = GameObject.Find(_inside + "/SelectChapter").GetComponent<Animator>();
            _isSelectChapterOn = false;

            setupBasic();
            showChapterClearPopup();

            setupAttendanceBook();

            return true;
        }

        /// <summary>
        /// Fires the new-feature notice at most once per run of the program, because alreadyShown
        /// is static. Across runs it fires at most three times, since the counter read back from
        /// PlayerData must be 0, 1 or 2 to pass.
        /// </summary>
        void setupNewFeatureNotice()
        {
            string key = "NFN201705Free";

            // The flag is set before any of the checks below, so a notice skipped for expiry or
            // ownership is not checked again in this run.
            if (alreadyShown == true)
            {
                return;
            }

            alreadyShown = true;

            // check expire
            long currTime = Helper.GetUtcSec();
            long freeTime = PlayerData.getTime("FreeQT");

            // Once the stored free-period time has passed, the notice is never shown.
            if (currTime > freeTime)
            {
                return;
            }

            // check owned
            if (PlayerData.getOwnedHero("QT") &&
                PlayerData.getOwnedHero("RR") &&
                PlayerData.getOwnedHero("KJ"))
            {
                return;
            }

            // Example: a stored count of 2 passes, is saved as 3 and shows the notice. The next
            // check sees 3 > 2 and returns.
            int count = PlayerData.getNoticeValue(key, "shown");
            if (count > 2)
            {
                return;
            }

            // The count is incremented before the popup is fired, so it counts attempts to show
            // the notice.
            PlayerData.setNoticeValue(key, "shown", count + 1);

            _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.NEWFEATURENOTICE, 0);
        }

        /// <summary>
        /// Shows the attendance popup only from fresh cached data. With no info, or info cached
        /// more than 3600 seconds ago, it requests new data and returns without a popup. Example:
        /// cached at 1000, now 4601; 1000 + 3600 = 4600 &lt; 4601, so it refreshes.
        /// </summary>
        void setupAttendanceBook()
        {
            var info = AttendanceBookCache.Instance().getInfo();
            long timeCache = AttendanceBookCache.Instance().getLastSetTime();
            long limitTime = 3600;

            if (info == null ||
                timeCache + limitTime < Helper.GetUtcSec())
            {
                // get
                Networks.Instance().attend(null);

                return;
            }

            // Nothing is shown when the entry is already processed or carries no reward.
            if (info.processed == true)
            {
                return;
            }

            if (info.reward == false)
            {
                return;
            }

            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundUIComplete);

            _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.ATTENDANCEBOOK, 0);
        }

        /// <summary>
        /// Button handler, unlike setupAttendanceBook. It opens the book from any cached info, with
        /// no age check. With no info it requests data and shows a failure confirm instead.
        /// </summary>
        void showAttendanceBook()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            var info = AttendanceBookCache.Instance().getInfo();
            if (info == null)
            {
                Networks.Instance().attend(null);
                _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, 0, null, logic.Text.failToShowAttendanceBook);

                return;
            }

            _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.ATTENDANCEBOOK, 0);
        }

        /// <summary>
        /// Applies the current hero's animator controller and its pet's controller, both looked up
        /// by string key in AnimatorsHolder's dictionary. A missing key makes the dictionary
        /// indexer throw.
        /// </summary>
        void setupHero()
        {
            var heroType = (BaseHero.HeroType)PlayerData.getHero();
            string heroACName = "Hero-" + Helper.GetHeroName(heroType);
            string petACName = ViewHelper.getPetACName(heroType);

            Animator heroAnimator = GameObject.Find(_inside + "/BackScreen/Lanes/Entities/Hero").GetComponent<Animator>();
            Animator petAnimator = GameObject.Find(_inside + "/BackScreen/Lanes/Entities/Pet").GetComponent<Animator>();

            heroAnimator.runtimeAnimatorController = AnimatorsHolder.GetRuntimeAnimatorControllers()[heroACName];
            heroAnimator.speed = 23f / 24f;
            petAnimator.runtimeAnimatorController = AnimatorsHolder.GetRuntimeAnimatorControllers()[petACName];
            petAnimator.speed = 0.6388889f;
        }

        /// <summary>
        /// Rebuilds the chapter picker. It makes up to 5 pages of stageCountPerPage chapters each,
        /// and stops at the first missing chapter index. It records the page of the current chapter
        /// so the scroll can open on it, and then rebuilds the page bullets.
        /// </summary>
        void setupSelectChapter()
        {
            var scroller = GameObject.Find(_inside + "/SelectChapter/Back/Scroll");
            var scrollSnap = scroller.GetComponent<HorizontalScrollSnap>();

            var scrollRT = scroller.GetComponent<RectTransform>();
            float pageWidth = scrollRT.sizeDelta.x;
            float pageHeight = scrollRT.sizeDelta.y;

            int currentChapterIndex = _selectStage.PortalToGame.getCurrentChapterIndex();
            int perPage = stageCountPerPage;

            RectTransform content = GameObject.Find(_inside + "/SelectChapter/Back/Scroll/Viewport/Content").GetComponent<RectTransform>();

            // Children are copied to a list first, because destroying them while enumerating the
            // Transform would change the hierarchy mid-loop. DestroyImmediate removes them at
            // once, so the new pages do not mix with the old ones.
            List<Transform> cList = new List<Transform>();
            foreach (Transform child in content)
            {
                cList.Add(child);
            }

            foreach (var child in cList)
            {
                Object.DestroyImmediate(child.gameObject);
            }

            float posXForInitialScroll = 0;
            int j;
            for (j = 0; j < 5; ++j)
            {
                // Item positions are relative to their page, so each page starts its layout at X
                // 0.
                _currentPosX = 0;

                var page = setupPage("ChapterPage", j, content, pageWidth, pageHeight);

                bool ended = false;

                for (int i = 0; i < perPage; ++i)
                {
                    int index = i + (j * perPage);
                    var chapter = _selectStage.PortalToGame.getChapter(index);
                    // Past the last chapter, one empty placeholder fills the slot and building
                    // stops.
                    if (chapter == null)
                    {
                        GameObject chapterItemEmpty = GameObject.Instantiate(PrefabsHolder.GetPrefabs()["ChapterItemEmpty"]);
                        var chapterItemEmptyRT = chapterItemEmpty.GetComponent<RectTransform>();

                        resizeItem(page, chapterItemEmptyRT);
                        ended = true;
                        break;
                    }

                    GameObject chapterItem = GameObject.Instantiate(PrefabsHolder.GetPrefabs()["ChapterItem"]);
                    var chapterItemRT = chapterItem.GetComponent<RectTransform>();

                    resizeItem(page, chapterItemRT);

                    var button = chapterItem.GetComponent<Button>();
                    var numberText = chapterItem.transform.Find("Number").GetComponent<Text>();
                    var titleText = chapterItem.transform.Find("Title").GetComponent<Text>();
                    var topperObject = chapterItem.transform.Find("Topper").gameObject;
                    var bg = chapterItem.transform.Find("BG");

                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() =>
                        {
                            selectChapter(index);
                        });

                    titleText.text = chapter.desc;
                    numberText.text = chapter.title;
                    button.interactable = !chapter.hided;
                    topperObject.SetActive(chapter.hided);
                    titleText.color = (chapter.hided == true) ? Color.gray : Color.white;
                    numberText.color = (chapter.hided == true) ? Color.gray : Color.white;
                    setupBG(bg, chapter);

                    // The content moves left by the page's offset so that the current chapter's
                    // page is visible first. Example: 800-wide pages, current chapter index 5, 4
                    // per page → page 1 at x 800 → content x -800.
                    if (index == currentChapterIndex)
                    {
                        posXForInitialScroll = -page.anchoredPosition.x;
                    }

                    // This look-ahead stops the outer loop when the last chapter exactly fills a
                    // page. With 8 chapters, index 7 sets ended, so no third page with only a
                    // placeholder is made. With 6 chapters, index 6 still gets the placeholder on
                    // the next pass and breaks.
                    var nextChapter = _selectStage.PortalToGame.getChapter(index + 1);
                    if (nextChapter == null)
                    {
                        ended = true;
                    }
                }

                if (ended == true)
                {
                    break;
                }
            }

            RectTransform bullets = GameObject.Find(_inside + "/SelectChapter/Back/Scroll/Bullets").GetComponent<RectTransform>();
            // j is the index of the page where building stopped, so j + 1 bullets are made. If all
            // 5 pages fill without ending, the loop leaves j at 5, which still gives 5 bullets.
            setupBullets(bullets, Mathf.Min(j + 1, 5));

            // The initial content offset is applied after refresh and before the bullet info is
            // updated.
            scrollSnap.refresh();
            content.anchoredPosition = new Vector2(posXForInitialScroll, content.anchoredPosition.y);
            scrollSnap.updateBulletsInfo();
        }

        /// <summary>
        /// Rebuilds the stage list for the selected chapter in the same paged way as the chapter
        /// picker. After the last stage it appends a go-to-next-chapter tile.
        /// </summary>
        void setupSelectStage()
        {
            var scroller = GameObject.Find(_inside + "/Scroll");
            var scrollSnap = scroller.GetComponent<HorizontalScrollSnap>();

            var scrollRT = scroller.GetComponent<RectTransform>();
            float pageWidth = scrollRT.sizeDelta.x;
            float pageHeight = scrollRT.sizeDelta.y;

            // A locked chapter always opens on the first page, because its last-played index is
            // ignored.
            int lastPlayedStageIndex = 0;
            if (_selectStage.PortalToGame.getSelectedChapter().isUnlocked == true)
            {
                lastPlayedStageIndex = _selectStage.PortalToGame.getLastPlayedStageIndex();
            }

            RectTransform content = GameObject.Find(_inside + "/Scroll/Viewport/Content").GetComponent<RectTransform>();

            List<Transform> cList = new List<Transform>();
            foreach (Transform child in content)
            {
                cList.Add(child);
            }

            foreach (var child in cList)
            {
                Object.DestroyImmediate(child.gameObject);
            }

            float posXForInitialScroll = 0;
            int j;
            for (j = 0; j < 5; ++j)
            {
                // Stage pages start their layout at X 34, not 0 as the chapter pages do.
                _currentPosX = 34;

                var page = setupPage("StagePage", j, content, pageWidth, pageHeight);

                bool ended = false;

                for (int i = 0; i < stageCountPerPage; ++i)
                {
                    int index = i + (j * stageCountPerPage);
                    var stage = _selectStage.PortalToGame.getStage(index);
                    if (stage == null)
                    {
                        // setupGoToChapter adds nothing when this is the final chapter. Then the
                        // page ends after the last stage.
                        setupGoToChapter(page);
                        ended = true;
                        break;
                    }

                    setupStage(page, stage);

                    if (index == lastPlayedStageIndex)
                    {
                        posXForInitialScroll = -page.anchoredPosition.x;
                    }
                }

                if (ended == true)
                {
                    break;
                }
            }

            RectTransform bullets = GameObject.Find(_inside + "/Scroll/Bullets").GetComponent<RectTransform>();
            // Unlike the chapter picker, there is no look-ahead. With 8 stages, a third page is
            // made just to hold the go-to-chapter tile, and 3 bullets appear.
            setupBullets(bullets, Mathf.Min(j + 1, 5));

            scrollSnap.refresh();
            content.anchoredPosition = new Vector2(posXForInitialScroll, content.anchoredPosition.y);
            scrollSnap.updateBulletsInfo();
        }

        /// <summary>
        /// Looks up the chapter-info and bottom-bar objects only while their static fields are
        /// still null, then fills them in from the selected chapter. On every call it rewires all
        /// button handlers and creates new notice, ad-diamond and daily-contest helpers.
        /// </summary>
        void setupBasic()
        {
            if (ChapterTitle == null)
            {
                ChapterTitle = GameObject.Find(_inside + "/ChapterInfo/ChapterTitle").GetComponent<Text>();
            }

            if (ChapterDesc == null)
            {
                ChapterDesc = GameObject.Find(_inside + "/ChapterInfo/ChapterDesc").GetComponent<Text>();
            }

            if (UserName == null)
            {
                UserName = GameObject.Find(_inside + "/Bottom/UserName").GetComponent<Text>();
            }

            if (BG == null)
            {
                BG = GameObject.Find(_inside + "/BackScreen/BG").transform;
            }

            if (StarCount == null)
            {
                StarCount = GameObject.Find(_inside + "/ChapterInfo/StarStatus/StarCount").GetComponent<Text>();
            }

            var chapter = _selectStage.PortalToGame.getSelectedChapter();

            ChapterTitle.text = chapter.title;
            ChapterDesc.text = chapter.desc;
            setupSpriteBG(BG, chapter);
            // Shown as current/required stars, e.g. "12/30".
            StarCount.text = string.Format("{0}/{1}", chapter.currentStarCount, chapter.starCountForClear);

            setupBuyUnlockBtn();

            if (OptionBtn == null)
            {
                OptionBtn = GameObject.Find(_inside + "/ChapterInfo/OptionBtn");
            }

            if (AttendBtn == null)
            {
                AttendBtn = GameObject.Find(_inside + "/ChapterInfo/AttendBtn");
            }

            if (HeroShopBtn == null)
            {
                HeroShopBtn = GameObject.Find(_inside + "/Bottom/HeroShopBtn");
            }

            if (BackBtn == null)
            {
                BackBtn = GameObject.Find(_inside + "/SelectChapter/Back/BackBtn");
            }

            if (SelectChapterBtn == null)
            {
                SelectChapterBtn = GameObject.Find(_inside + "/BackBtn");
            }

            if (ShopBtn == null)
            {
                ShopBtn = GameObject.Find(_inside + "/Bottom/ShopBtn");
            }

            if (CafeBtn == null)
            {
                CafeBtn = GameObject.Find(_inside + "/Bottom/CafeBtn");
            }

            if (EveryplayBtn == null)
            {
                EveryplayBtn = GameObject.Find(_inside + "/Bottom/EveryplayBtn");
            }

            if (AchievementBtn == null)
            {
                AchievementBtn = GameObject.Find(_inside + "/Bottom/AchievementBtn");
            }

            if (GPGLoginBtn == null)
            {
                GPGLoginBtn = GameObject.Find(_inside + "/Bottom/GPGLoginBtn");
            }

            ViewHelper.setupButton(HeroShopBtn, goToHeroShop);
            ViewHelper.setupButton(BackBtn, back);
            ViewHelper.setupButton(SelectChapterBtn, openChapter);
            ViewHelper.setupButton(ShopBtn, showShop);
            ViewHelper.setupButton(OptionBtn, showOption);
            ViewHelper.setupButton(AttendBtn, showAttendanceBook);
            ViewHelper.setupButton(CafeBtn, showCafe);
            ViewHelper.setupButton(EveryplayBtn, showEveryplay);
            ViewHelper.setupButton(AchievementBtn, showAchievementsUI);
            ViewHelper.setupButton(GPGLoginBtn, showGPGLoginUI);
            // Pushed on every setup. selectChapter pops it before calling setup(0), so the stack
            // holds one openChapter entry per live screen.
            _platform.InputManager.pushAndroidBackFunc(openChapter);

            setupGPGS();

            _noticeUI = new NoticeUI(_selectStage, _inside);

            _adDiamond = new SelectStageAdDiamond(_selectStage, _inside);
            _dailyContest = new SelectStageDailyContest(_selectStage, _inside);
        }

        void goToHeroShop()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);
            // Two sounds are played together for this button.
            soundManager.play(soundManager.soundClickFreeDiamond);

            _selectStage.StateController.transit(SelectStage.State.GOTOHEROSHOP);
        }

        void showCafe()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            PlatformManager.showCafe();
        }

        void showEveryplay()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            EveryplayManager.show();
        }

        void showAchievementsUI()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            // The result flag is ignored. setupGPGS is rerun in all cases so the buttons and name
            // follow the actual sign-in state.
            PlatformManager.showAchievement((bool success) =>
            {
                setupGPGS();
            });
        }

        void showGPGLoginUI()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            PlatformManager.login((bool success) =>
            {
                setupGPGS();
            }, false);
        }

        /// <summary>
        /// Syncs the screen with the Google Play Games sign-in state. The login button shows only
        /// when signed out, and the achievement button only when signed in. When signed in, it
        /// stores the social name and ID and requests a server auth code.
        /// </summary>
        void setupGPGS()
        {
            bool show = true;
            bool authenticated = PlatformManager.isAuthenticated();

            if (GPGLoginBtn != null)
            {
                GPGLoginBtn.SetActive(!authenticated);
            }

            if (AchievementBtn != null)
            {
                // With show fixed at true, this equals `authenticated`.
                AchievementBtn.SetActive(authenticated == show);
            }

            if (authenticated != true)
            {
                return;
            }

            string name = PlatformManager.getSocialUserName();

            if (UserName != null)
            {
                UserName.text = name;

                // The name is stored and sent to the server only when it differs from the stored
                // one, and sent only when non-empty. An unchanged name causes no network call.
                if (PlayerData.getGoogleUserName() != name)
                {
                    PlayerData.setGoogleUserName(name);

                    if (string.IsNullOrEmpty(name) != true)
                    {
                        Networks.Instance().setGoogle(name);
                    }
                }
            }

            string id = PlatformManager.getID();
            if (id != null)
            {
                PlayerData.setGoogleID(id);
            }

            // The response goes to OnAuthCodeResponse, which takes no action on it.
            PlatformManager.getServerAuthCode((GooglePlayGames.BasicApi.CommonStatusCodes status, string code) =>
                {
                    OnAuthCodeResponse(status, code);
                });
        }

        void OnAuthCodeResponse(GooglePlayGames.BasicApi.CommonStatusCodes status, string code)
        {
        }

        /// <summary>
        /// Fills the six Image layers named "1" to "6" from the chapter's background list in
        /// reverse order, and disables layers with no entry. Example: BGs [a,b,c] → "1"=c, "2"=b,
        /// "3"=a, and 4 to 6 are off. With more than six entries, only the last six are used.
        /// </summary>
        void setupBG(Transform BG, PortalToGame.Chapter chapter)
        {
            for (int i = 0; i < 6; ++i)
            {
                var bg = BG.Find("" + (i + 1)).GetComponent<Image>();

                if (i >= chapter.BGs.Count)
                {
                    bg.enabled = false;
                    continue;
                }

                bg.enabled = true;

                int revIndex = chapter.BGs.Count - i - 1;
                bg.sprite = SpritesHolder.GetSprites()["backgrounddata/" + chapter.BGs[revIndex]];
            }
        }

        /// <summary>
        /// Same reversed layering as setupBG, but for SpriteRenderer layers, the scene background,
        /// not UI Images.
        /// </summary>
        void setupSpriteBG(Transform BG, PortalToGame.Chapter chapter)
        {
            for (int i = 0; i < 6; ++i)
            {
                var bg = BG.Find("" + (i + 1)).GetComponent<SpriteRenderer>();

                if (i >= chapter.BGs.Count)
                {
                    bg.enabled = false;
                    continue;
                }

                bg.enabled = true;

                int revIndex = chapter.BGs.Count - i - 1;
                bg.sprite = SpritesHolder.GetSprites()["backgrounddata/" + chapter.BGs[revIndex]];
            }
        }

        /// <summary>
        /// Shows the diamond unlock button and its star hint only when isItPossibleToBuyUnlock
        /// allows it. It sets the cost label, picks a button width by the cost's size and rewires
        /// the click handler.
        /// </summary>
        void setupBuyUnlockBtn()
        {
            if (UnlockDescObject == null)
            {
                UnlockDescObject = GameObject.Find(_inside + "/ChapterInfo/UnlockDesc");
            }

            if (buyUnlockBtnObject == null)
            {
                buyUnlockBtnObject = GameObject.Find(_inside + "/ChapterInfo/BuyUnlock");
            }

            bool possible = isItPossibleToBuyUnlock();
            buyUnlockBtnObject.SetActive(possible);
            UnlockDescObject.SetActive(possible);

            if (possible != true)
            {
                return;
            }

            var chapter = _selectStage.PortalToGame.getSelectedChapter();
            // Stars still missing. A positive value is shown in the hint. Zero or less hides the
            // hint but leaves the button visible.
            var needStarCount = chapter.starCountForClear - chapter.currentStarCount;

            if (needStarCount > 0)
            {
                var unlockDescText = UnlockDescObject.transform.Find("Text").GetComponent<Text>();
                unlockDescText.text = string.Format(logic.Text.worldUnlockDesc, needStarCount);
            }
            else
            {
                UnlockDescObject.SetActive(false);
            }

            var buyUnlockBtn = buyUnlockBtnObject.GetComponent<Button>();
            var costForUnlockNextChapter = chapter.costForUnlockNextChapter;

            buyUnlockBtn.interactable = possible;
            Color availableColor = possible ? Color.white : new Color(0.5f, 0.5f, 0.5f, 0.5f);
            buyUnlockBtn.transform.Find("Text").GetComponent<Text>().color = availableColor;
            buyUnlockBtn.transform.Find("Diamonds/Cnt").GetComponent<Text>().color = availableColor;
            buyUnlockBtn.transform.Find("Diamonds/DiamondUnit").GetComponent<Image>().color = availableColor;
            buyUnlockBtn.transform.Find("Diamonds/Cnt").GetComponent<Text>().text = "" + costForUnlockNextChapter;

            var rt = buyUnlockBtn.GetComponent<RectTransform>();
            // Costs of 100 or more get the wider button. For example 99 → 352, 150 → 380.
            if (costForUnlockNextChapter >= 100)
            {
                rt.sizeDelta = new Vector2(unlockBtnWidthBig, rt.sizeDelta.y);
            }
            else
            {
                rt.sizeDelta = new Vector2(unlockBtnWidthSmall, rt.sizeDelta.y);
            }

            // Clearing listeners first stops the handler from stacking, since this runs on every
            // setup.
            buyUnlockBtn.onClick.RemoveAllListeners();
            buyUnlockBtn.onClick.AddListener(onBuyUnlock);
        }

        /// <summary>
        /// True only when the selected chapter is unlocked and cleared, and the chapter after the
        /// current chapter index exists and is still locked.
        /// </summary>
        bool isItPossibleToBuyUnlock()
        {
            var chapter = _selectStage.PortalToGame.getSelectedChapter();
            if (chapter.isUnlocked == false)
            {
                // not unlocked
                return false;
            }

            if (chapter.isCleared != true)
            {
                return false;
            }

            var currentChapterIndex = _selectStage.PortalToGame.getCurrentChapterIndex();
            var nextChapter = _selectStage.PortalToGame.getChapter(currentChapterIndex + 1);
            if (nextChapter == null ||
                nextChapter.isUnlocked == true)
            {
                // chapter is not exist or unlocked
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parents an item to a page and places it at the running X, then advances X by the item's
        /// width plus the interval. The item's height is left unchanged.
        /// </summary>
        void resizeContentAndItem(RectTransform content, RectTransform item, float interval = 0)
        {
            item.SetParent(content);
            item.localScale = Vector2.one;
            item.anchoredPosition = new Vector2(_currentPosX, 0);
            _currentPosX += item.sizeDelta.x;
            _currentPosX += interval;
        }

        /// <summary>
        /// Same as resizeContentAndItem, but also stretches the item to the page's full height.
        /// </summary>
        void resizeItem(RectTransform content, RectTransform item, float interval = 0)
        {
            item.SetParent(content);
            item.localScale = Vector2.one;
            item.anchoredPosition = new Vector2(_currentPosX, 0);
            item.sizeDelta = new Vector2(item.sizeDelta.x, content.rect.height);
            _currentPosX += item.sizeDelta.x;
            _currentPosX += interval;
        }

        /// <summary>
        /// Creates page number currentPage (0-based), places it at currentPage * width, and widens
        /// the content to cover every page built so far. Example: width 800, currentPage 2 →
        /// content width 2400, page at x 1600, named "Page3".
        /// </summary>
        RectTransform setupPage(
            string prefabName, int currentPage, RectTransform contentRT,
            float eachPageWidth,
            float eachPageHeight)
        {
            int currentPageNumber = currentPage + 1;
            GameObject go = GameObject.Instantiate(PrefabsHolder.GetPrefabs()[prefabName]);
            go.name = "Page" + currentPageNumber;
            contentRT.sizeDelta = new Vector2(eachPageWidth * currentPageNumber, contentRT.sizeDelta.y);

            var pageRT = go.GetComponent<RectTransform>();
            pageRT.SetParent(contentRT);
            pageRT.localScale = Vector2.one;
            pageRT.sizeDelta = new Vector2(eachPageWidth, eachPageHeight);
            pageRT.anchoredPosition = new Vector2(eachPageWidth * currentPage, 0);

            return pageRT;
        }

        /// <summary>
        /// Replaces all bullets with count new ones, 40 apart starting at x 0, then shifts the
        /// parent left by half their span to center them. Example: count 3 → bullets at 0, 40, 80,
        /// parent x -40. A count of 1 gives parent x 0.
        /// </summary>
        void setupBullets(RectTransform parent, int count)
        {
            float interval = 40f;

            List<Transform> cList = new List<Transform>();
            foreach (Transform child in parent)
            {
                cList.Add(child);
            }

            foreach (var child in cList)
            {
                Object.DestroyImmediate(child.gameObject);
            }

            for (int i = 0; i < count; ++i)
            {
                GameObject bulletObject = GameObject.Instantiate(PrefabsHolder.GetPrefabs()["PageBullet"]);
                var bulletRT = bulletObject.GetComponent<RectTransform>();
                bulletRT.SetParent(parent);
                bulletRT.localScale = Vector2.one;
                float posX = (i * interval);

                bulletRT.anchoredPosition = new Vector2(posX, 0);
            }

            parent.anchoredPosition = new Vector2(-(interval * 0.5f) * (count - 1), parent.anchoredPosition.y);
        }

        /// <summary>
        /// Builds one stage tile with a 20-unit gap after it. It sets the 1-based number, click
        /// handler, background by type or difficulty, star grade or progress percentage, target
        /// icon and lock overlay.
        /// </summary>
        RectTransform setupStage(RectTransform content, PortalToGame.Stage stage)
        {
            GameObject stageItem = GameObject.Instantiate(PrefabsHolder.GetPrefabs()["StageItem"]);

            var stageItemRT = stageItem.GetComponent<RectTransform>();
            resizeContentAndItem(content, stageItemRT, 20);

            var numberText = stageItemRT.Find("StageNumber").Find("Number").GetComponent<Text>();
            // A local copy is captured, so each tile's click handler starts its own stage.
            int index = stage.index;
            numberText.text = "" + (index + 1);

            var backObject = stageItemRT.Find("Back");
            var backButton = backObject.GetComponent<Button>();

            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() =>
                {
                    SoundManager.Instance().play(SoundManager.Instance().soundClick);
                    startStage(index);
                });

            var background = backObject.GetComponent<Image>();

            string bgColorKey;
            switch (stage.type)
            {
                case "monster": bgColorKey = "stage_bt3"; break;
                case "item": bgColorKey = "stage_bt3"; break;
                case "coin": bgColorKey = "stage_bt2"; break;
                default: bgColorKey = "stage_bt1"; break;   // time
            }

            // Hard stages override the type-based background.
            if (stage.isHard == true) {
                bgColorKey = "stage_danger";
            }
            
            background.sprite = SpritesPool.loadSprite("interfacedata/"+ bgColorKey);

            var starsObject = stageItemRT.Find("Stars");
            var star0Image = starsObject.Find("Star0").GetComponent<Image>();
            var star1Image = starsObject.Find("Star1").GetComponent<Image>();
            var star2Image = starsObject.Find("Star2").GetComponent<Image>();
            var star3Image = starsObject.Find("Star3").GetComponent<Image>();
            var distText = starsObject.Find("Dist").GetComponent<Text>();

            // Every star and the percentage are hidden first, so exactly one of them is turned on
            // below.
            star0Image.enabled = false;
            star1Image.enabled = false;
            star2Image.enabled = false;
            star3Image.enabled = false;
            distText.enabled = false;
            // Grades are shown only for a fully completed, unlocked stage. A locked stage at full
            // distance shows "100%" instead. Grades outside 1 to 3 show Star0.
            if (stage.dist == Game.maxDistValue && stage.isUnlocked == true)
            {

                switch (stage.bestGrade)
                {
                    case 1: star1Image.enabled = true; break;
                    case 2: star2Image.enabled = true; break;
                    case 3: star3Image.enabled = true; break;
                    default: star0Image.enabled = true; break;
                }
            }
            else
            {
                distText.enabled = true;
                // Rounded down, so almost-complete shows 99%. Example: dist at half of
                // maxDistValue → "50%".
                int percent = Mathf.FloorToInt(100.0f * stage.dist / Game.maxDistValue);
                distText.text = percent + "%";
            }

            var targetItem = stageItemRT.Find("Target").Find("Item").GetComponent<Image>();
            Sprite targetSprite;
            if (stage.isHard == true)
            {
                targetSprite = SpritesPool.loadSprite("interfacedata/skull");
            }
            else
            {
                targetSprite = ViewHelper.getEntityIcon(stage.type, stage.targetName, true);
            }
            targetItem.sprite = targetSprite;
            if (targetSprite != null)
            {
                // The icon box is set to twice the sprite's pixel rect size.
                targetItem.GetComponent<RectTransform>().sizeDelta = targetSprite.rect.size * 2;
            }

            var lockedObject = stageItemRT.Find("Locked");
            lockedObject.gameObject.SetActive(stage.isUnlocked == false);

            return stageItemRT;
        }

        /// <summary>
        /// Appends the tile that leads to the next chapter and returns it, or returns null without
        /// adding anything when the selected chapter is the last one.
        /// </summary>
        RectTransform setupGoToChapter(RectTransform content)
        {
            var chapter = _selectStage.PortalToGame.getSelectedChapter();
            int totalChapterCount = _selectStage.PortalToGame.getTotalChaptersCount();

            if (chapter.index + 1 >= totalChapterCount)
            {
                return null;
            }

            GameObject stageItemGoToChapter = GameObject.Instantiate(PrefabsHolder.GetPrefabs()["StageItemGoToChapter"]);
            RectTransform stageItemGoToChapterRT = stageItemGoToChapter.GetComponent<RectTransform>();
            resizeContentAndItem(content, stageItemGoToChapterRT, 20);

            var numberText = stageItemGoToChapterRT.Find("GoToChapter").Find("Number").GetComponent<Text>();
            // index + 1 is the next chapter's 0-based index, and + 1 again gives its 1-based
            // display number. Example: chapter index 2 shows "4".
            int index = chapter.index + 2;
            numberText.text = "" + (index);

            var backObject = stageItemGoToChapterRT.Find("Back");
            var backButton = backObject.GetComponent<Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(goToNextChapter);

            bool isCleared = chapter.isCleared;
            bool isHaveTheStars = (chapter.currentStarCount >= chapter.starCountForClear);

            var lock1Image = stageItemGoToChapterRT.Find("Locked").Find("Lock1").GetComponent<Image>();
            var lock1Text = stageItemGoToChapterRT.Find("Locked").Find("Lock1Text").GetComponent<Text>();
            var lock1Bar = stageItemGoToChapterRT.Find("Locked").Find("Lock1Bar").GetComponent<Image>();

            // Each met condition, cleared or enough stars, is drawn in dimmed gray with its bar
            // on. An unmet one keeps lockColor.
            var lockColorResult = (isCleared == true) ? Color.gray * 0.75f : lockColor;
            lock1Text.color = lockColorResult;
            lock1Image.color = lockColorResult;
            lock1Bar.enabled = isCleared;

            var lock2Image = stageItemGoToChapterRT.Find("Locked").Find("Lock2").GetComponent<Image>();
            var lock2Icon = stageItemGoToChapterRT.Find("Locked").Find("Lock2Image").GetComponent<Image>();
            var lock2Text = stageItemGoToChapterRT.Find("Locked").Find("Lock2Text").GetComponent<Text>();
            var lock2Bar = stageItemGoToChapterRT.Find("Locked").Find("Lock2Bar").GetComponent<Image>();
            lock2Text.text = string.Format(logic.Text.needStars, chapter.starCountForClear);
            var lock2ColorResult = (isHaveTheStars == true) ? Color.gray * 0.75f : lockColor;
            lock2Text.color = lock2ColorResult;
            lock2Icon.color = lock2ColorResult;
            lock2Image.color = lock2ColorResult;
            lock2Bar.enabled = isHaveTheStars;

            bool show = true;

            // The lock panel hides only when both conditions are met. The click handler is wired
            // to goToNextChapter either way.
            if (isCleared == true && isHaveTheStars == true)
            {
                show = false;
            }

            var lockedObject = stageItemGoToChapterRT.Find("Locked");
            lockedObject.gameObject.SetActive(show);
            return stageItemGoToChapterRT;
        }

        /// <summary>
        /// Handles the flags left in PortalToGame after play. At most one popup is fired, in this
        /// priority: unlock plus reward, unlock alone, last-chapter clear, reward alone. Diamonds
        /// are added before their popup.
        /// </summary>
        void showChapterClearPopup()
        {
            var chapter = _selectStage.PortalToGame.getSelectedChapter();

            // After an unlock, the next chapter becomes the last-played one when it exists.
            if (PortalToGame.NeedToShowChapterUnlock == true)
            {
                // update lastplayed
                int nextChapterIndex = chapter.index + 1;
                if (nextChapterIndex < _selectStage.PortalToGame.getTotalChaptersCount())
                {
                    PlayerData.setLastPlayedChapterIndex(nextChapterIndex);
                }
            }

            if (PortalToGame.NeedToShowChapterUnlock == true &&
                PortalToGame.NeedToGiveReward > 0)
            {
                _selectStage.addDiamonds(PortalToGame.NeedToGiveReward, Platform.AddDiamondsChannel.BYCHAPTERREWARD, 0, chapter.id);
                _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, (int)ConfirmPopup.Type.CHAPTERUNLOCKED_N_DIAMONDREWARDED, goToNextChapter);
            }
            else if (PortalToGame.NeedToShowChapterUnlock == true)
            {
                _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, (int)ConfirmPopup.Type.CHAPTERUNLOCKED, goToNextChapter);
            }
            else if (PortalToGame.NeedToShowLastChapterClear == true)
            {
                _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, (int)ConfirmPopup.Type.ENDOFCHAPTER);
            }
            else if (PortalToGame.NeedToGiveReward > 0)
            {
                _selectStage.addDiamonds(PortalToGame.NeedToGiveReward, Platform.AddDiamondsChannel.BYCHAPTERREWARD, 0, chapter.id);
                _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.CONFIRM, (int)ConfirmPopup.Type.DIAMONDREWARDED);
            }

            // Flags are reset after use, so a later setup() does not repeat the popup or the
            // reward.
            PortalToGame.resetNeededActs();
        }

        void startStage(int index)
        {
            SoundManager.Instance().play(SoundManager.Instance().soundPortalGateClick);
            _selectStage.PortalToGame.goToStage(index);
        }

        /// <summary>
        /// Per-frame tick. It runs a pending Google Play Games sync once when another part of the
        /// program sets the static flag, then ticks the three helpers. The helpers stay null until
        /// setupBasic has run, for example when setup() returned early.
        /// </summary>
        public override void viewUpdate(float dt)
        {
            if (NeedGPGLoginCheck == true)
            {
                setupGPGS();
                NeedGPGLoginCheck = false;
            }

            if (_noticeUI != null)
            {
                _noticeUI.update(dt);
            }

            if (_adDiamond != null)
            {
                _adDiamond.update(dt);
            }

            if (_dailyContest != null)
            {
                _dailyContest.update(dt);
            }
        }

        /// <summary>
        /// Selects a chapter and rebuilds the whole screen. turnOff pops the handler pushed by
        /// turnOn if the panel was open. The next pop removes the openChapter entry that setup(0)
        /// then pushes again.
        /// </summary>
        void selectChapter(int index)
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            _selectStage.PortalToGame.selectChapter(index);
            turnOff();

            _platform.InputManager.popAndroidBackFunc();
            setup(0);
        }

        void goToNextChapter()
        {
            var chapter = _selectStage.PortalToGame.getSelectedChapter();
            selectChapter(chapter.index + 1);
        }

        /// <summary>
        /// Toggles the chapter panel. It is also the Android back action for the stage list.
        /// </summary>
        void openChapter()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            if (_isSelectChapterOn == true)
            {
                turnOff();
                return;
            }

            turnOn();
        }

        void onBuyUnlock()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            var chapter = _selectStage.PortalToGame.getSelectedChapter();

            // Equal cost and balance is enough to buy. Example: cost 150 with 40 diamonds →
            // shortfall popup with 110.
            if (chapter.costForUnlockNextChapter > _platform.getDiamonds())
            {
                // lack of diamonds
                int needDiamondCount = chapter.costForUnlockNextChapter - _platform.getDiamonds();
                _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.LACKOFDIAMONDS_CONFIRM, needDiamondCount);

                return;
            }

            _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.YESNO, 7, buyUnlock);
        }

        /// <summary>
        /// Confirm callback. The unlock rules are checked again at confirm time, and the screen
        /// reloads only when the shop reports a successful purchase.
        /// </summary>
        void buyUnlock()
        {
            if (isItPossibleToBuyUnlock() != true)
            {
                return;
            }

            // ok
            var currentChapterIndex = _selectStage.PortalToGame.getCurrentChapterIndex();
            var nextChapter = _selectStage.PortalToGame.getChapter(currentChapterIndex + 1);
            if (nextChapter == null)
            {
                return;
            }

            var chapter = _selectStage.PortalToGame.getSelectedChapter();

            if (_platform.Shop.buyUnlockChapter(chapter.costForUnlockNextChapter, nextChapter.id) == true)
            {
                _selectStage.StateController.transit(SelectStage.State.RELOAD);
            }
        }

        void back()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            _selectStage.StateController.transit(SelectStage.State.END);
        }

        /// <summary>
        /// Returns true after starting stage 0 of chapter 0 when that stage's distance is below
        /// maxDistValue. Returns false when that stage is fully completed.
        /// </summary>
        bool checkAndGoToTheFirstStage()
        {
            var stage = _selectStage.PortalToGame.getChapter(0).stages[0];
            if (stage.dist == Game.maxDistValue)
            {
                return false;
            }

            _selectStage.PortalToGame.selectChapter(0);
            startStage(0);
            return true;
        }

        void showShop()
        {
            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundVillageChestClick);

            _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.BUYDIAMONDS, 0);
        }

        void showOption()
        {
            // The option popup is ignored while the chapter panel is open.
            if (_isSelectChapterOn == true)
            {
                return;
            }

            var soundManager = SoundManager.Instance();
            soundManager.play(soundManager.soundClick);

            _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.OPTION, 0);
        }

        /// <summary>
        /// Does nothing if the panel is already closed, so each pop matches the push made in
        /// turnOn.
        /// </summary>
        void turnOff()
        {
            if (_isSelectChapterOn != true)
            {
                return;
            }

            _isSelectChapterOn = false;

            _selectChapterAnimator.SetBool("on", false);

            if (_noticeUI != null)
            {
                _noticeUI.resetDrawer();
            }

            _platform.InputManager.popAndroidBackFunc();
        }

        void turnOn()
        {
            if (_isSelectChapterOn == true)
            {
                return;
            }

            _isSelectChapterOn = true;
            _selectChapterAnimator.SetBool("on", true);

            // While the panel is open, Android back runs back(), which ends this state, instead of
            // openChapter.
            _platform.InputManager.pushAndroidBackFunc(back);
        }

        /// <summary>
        /// The label is looked up on each call and skipped if it is not present. "N0" gives whole
        /// numbers with group separators by the current culture, e.g. 12345 → "12,345".
        /// </summary>
        void setVillageCoins(int coins)
        {
            GameObject go = GameObject.Find(_inside + "/Bottom/Currency/Coin/Coins");
            if (go == null)
            {
                return;
            }

            var text = go.GetComponent<Text>();
            text.text = coins.ToString("N0");
        }

        void setDiamonds(int diamonds)
        {
            GameObject go = GameObject.Find(_inside + "/Bottom/Currency/Diamond/Diamonds");
            if (go == null)
            {
                return;
            }

            var text = go.GetComponent<Text>();
            text.text = diamonds.ToString("N0");
        }


        /// <summary>
        /// Color for unmet lock conditions on the go-to-chapter tile.
        /// </summary>
        static readonly Color lockColor = new Color(1, 0.89411765f, 0f);

        static readonly Color[] stageBackColor = new Color[]
        {
            new Color(0.95686275f, 0.80784315f, 0.20784314f),
            new Color(0.8156863f, 0.21960784f, 0.18431373f),
            new Color(0.28235295f, 0.74509805f, 0.84313726f)
        };

        static readonly Color stageBackColorForGoToChapter = new Color(0.28235295f, 0.33333334f, 0.3764706f);

        /// <summary>
        /// Items per page in both the chapter picker and the stage list.
        /// </summary>
        const int stageCountPerPage = 4;

        SelectStage _selectStage = null;

        SelectStageViewParent _selectStageViewParent;
        static readonly float unlockBtnWidthSmall = 352.0f;
        static readonly float unlockBtnWidthBig = 380.0f;

        /// <summary>
        /// Running X for the layout helpers. It is shared by all pages and reset at the start of
        /// each page.
        /// </summary>
        float _currentPosX = 0;

        bool _isSelectChapterOn = false;
        Animator _selectChapterAnimator = null;

        /// <summary>
        /// Static, so these references outlive the instance and are reused by each later
        /// SelectStagePopup.
        /// </summary>
        static Text ChapterTitle = null;
        static Text ChapterDesc = null;
        static Text UserName = null;
        static Transform BG = null;
        static Text StarCount = null;

        static GameObject HeroShopBtn = null;
        static GameObject BackBtn = null;
        static GameObject SelectChapterBtn = null;
        static GameObject ShopBtn = null;
        static GameObject OptionBtn = null;
        static GameObject AttendBtn = null;
        static GameObject CafeBtn = null;
        static GameObject EveryplayBtn = null;
        static GameObject AchievementBtn = null;
        static GameObject GPGLoginBtn = null;

        /// <summary>
        /// Set from outside this class to ask viewUpdate for a Google Play Games sync on the next
        /// frame.
        /// </summary>
        public static bool NeedGPGLoginCheck = false;
        static GameObject buyUnlockBtnObject = null;
        static GameObject UnlockDescObject = null;

        NoticeUI _noticeUI = null;
        SelectStageAdDiamond _adDiamond = null;
        SelectStageDailyContest _dailyContest = null;

        /// <summary>
        /// Static, so the new-feature notice is checked only once per run of the program.
        /// </summary>
        static bool alreadyShown = false;
    }
}
