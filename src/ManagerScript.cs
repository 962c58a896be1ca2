/*
 * Drives the whole app from one MonoBehaviour by moving through a fixed chain of scenes: logo,
 * opening, intro (first pass only), hero shop or stage select, and game. Start runs setup and
 * enters the logo. Each frame, Update dispatches on _scene to that scene's update method, which
 * advances the view and input and then polls the scene logic's state. When a state asks to leave,
 * the update sets _scene to NULL and starts a coroutine. The coroutine fades the cover in, waits
 * 0.7 seconds, releases the old logic/view pair and starts the next scene, and that start fades
 * the cover out. Pause, resume, restart and exit calls from outside go to whichever pair matches
 * _scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using logic;
using view;
using scene;
using TapjoyUnity;

public class ManagerScript : MonoBehaviour {
    MainMenu _mainMenu = null;

    /// <summary>
    /// Being static, this flag is set only once per process. So only the first finished opening
    /// leads to the intro; later openings, including the one reached from goBackToOpening, go
    /// straight on through goToNextFromOpening(false).
    /// </summary>
    static bool isTheFirstTime = true; // プレイヤー全員が2回目以降もジングルありで始める場合はfalse

    OpeningViewParent _openingViewParent = null;
    Opening _opening = null;

    IntroViewParent _introViewParent = null;
    Intro _intro = null;

	HeroShopViewParent _heroShopViewParent = null;
	HeroShop _heroShop = null;

    SelectStageViewParent _selectStageViewParent = null;
    SelectStage _selectStage = null;

    StageViewParent _stageViewParent = null;
    Stage _stage = null;
    Game _game = null;

    /// <summary>
    /// Assigned at the top of Start, so it stays null until this component's Start has run.
    /// </summary>
    public static ManagerScript This = null;

    /// <summary>
    /// Holds the part of a fixed step that gameUpdate has not yet simulated. It is reset to 0 on
    /// the frame the stage's preload finishes.
    /// </summary>
    float _remainder = 0f; // 前回の残り時間

    /// <summary>
    /// NULL is set while a transition coroutine runs, so Update dispatches to no scene during the
    /// swap. LOGO has no logic or view object.
    /// </summary>
    public enum Scene { NULL = 0, LOGO, OPENING, INTRO, HEROSHOP, SELECTSTAGE, GAME }
    Scene _scene = ManagerScript.Scene.NULL;
    public ManagerScript.Scene CurrentScene { get { return _scene; } }
    public SelectStage CurrentSelectStageLogic { get { return _selectStage; } }
    HeroShop CurrentHeroShopLogic { get { return _heroShop; } }
    Stage CurrentStageLogic { get { return _stage; } }
    Intro CurrentIntroLogic { get { return _intro; } }
    Opening CurrentOpeningLogic { get { return _opening; } }
    /// <summary>
    /// Returns the current scene's logic as a Platform. It is null in LOGO and NULL, so callers get
    /// null during the logo and during every transition.
    /// </summary>
    public Platform CurrentPlatform { get {
            Platform platform = null;
            if (this.CurrentScene == ManagerScript.Scene.SELECTSTAGE)
            {
                platform = this.CurrentSelectStageLogic;
            }
            else if (this.CurrentScene == ManagerScript.Scene.HEROSHOP)
            {
                platform = this.CurrentHeroShopLogic;
            }
            else if (this.CurrentScene == ManagerScript.Scene.INTRO)
            {
                platform = this.CurrentIntroLogic;
            }
            else if (this.CurrentScene == ManagerScript.Scene.OPENING)
            {
                platform = this.CurrentOpeningLogic;
            }
            else if (this.CurrentScene == ManagerScript.Scene.GAME)
            {
                platform = this.CurrentStageLogic;
            }

            return platform;
        } }

    /// <summary>
    /// Caps the frame rate at 60 and runs setup before the logo starts. This is assigned before
    /// initialize, so anything reached during setup already sees the manager.
    /// </summary>
    void Start() {
        This = this;
        
        Application.targetFrameRate = 60;
        initialize();

        logoStart();
    }

    void initialize() {
        // 1秒あたりの拍数を決める
        Common.resetBPM(240);

        // アプリバージョンの再取得
        Common.version.resetFromSystem();

        // 起動ログカウントを増やす
        PlayerData.addTotalLaunchCount();

        // Tapjoy
        if (!Tapjoy.IsConnected) {
            // The success handler is attached before Connect so it is in place when the connection
            // completes. The IsConnected guard skips both steps when a connection already exists.
            Tapjoy.OnConnectSuccess += onTJConnectSuccess;
            Tapjoy.Connect("YOUR_TAPJOY_SDK_KEY");
        }

        // GAMP等
        AnalyticsManager.init();

        AnalyticsData.launchApp();

        // エラー対策
        UIController.Instance().checkEventSystem();

        // UI関係のリセット
        UI.resetScreen();

        // 課金系のスタート（コインボックス表示するなら、この位置に調整してね）
        StoreManager.Instance().initialize();

        // 広告とか
        AdNetworks.Instance().initialize();

        // サウンド
        SoundManager.Instance().loadAll();

        // Commonを含めたlogicクラスの初期化はここで行おう
        Common.reserveLogicObjects();

        // 通信
        Networks.Instance().login();

        Networks.Instance().getUserInfo();
    }

    /// <summary>
    /// Once the SDK connects, it tags the SDK user with the player's id from PlayerData.
    /// </summary>
    static void onTJConnectSuccess() {
        Tapjoy.SetUserID(PlayerData.getSRID());
    }

    /// <summary>
    /// Only the scenes listed here get an update, so in NULL, the state used during transitions,
    /// only the sound update runs. The sound update runs every frame whatever the scene.
    /// </summary>
    void Update() {
        switch(_scene){
            case ManagerScript.Scene.LOGO:
                logoUpdate();
                break;
            case ManagerScript.Scene.OPENING:
                openingUpdate();
                break;
            case ManagerScript.Scene.INTRO:
                introUpdate();
                break;
			case ManagerScript.Scene.HEROSHOP:
				heroShopUpdate ();
				break;
            case ManagerScript.Scene.SELECTSTAGE:
                selectStageUpdate();
                break;
            case ManagerScript.Scene.GAME:
                gameUpdate();
                break;
        }

        // サウンド
        SoundManager.Instance().update();
    }

    /// <summary>
    /// Resetting the opposite trigger stops an earlier, unconsumed FadeOut from firing after this
    /// FadeIn. coverOff mirrors this.
    /// </summary>
    void coverOn() {
        Animator coverAnimator = GameObject.Find("Scenes/Cover").GetComponent<Animator>();
        coverAnimator.ResetTrigger("FadeOut");
        coverAnimator.SetTrigger("FadeIn");
    }

    void coverOff() {
        Animator coverAnimator = GameObject.Find("Scenes/Cover").GetComponent<Animator>();
        coverAnimator.ResetTrigger("FadeIn");
        coverAnimator.SetTrigger("FadeOut");
    }

    /// <summary>
    /// Pauses the logic before its view. In LOGO or NULL nothing matches, so a pause that arrives
    /// during a transition is dropped.
    /// </summary>
    public void pauseGame() {
        if(_scene == ManagerScript.Scene.GAME)
        {
            _stage.pause();
            _stageViewParent.pause();
        }
        else if (_scene == ManagerScript.Scene.OPENING)
        {
            _opening.pause();
            _openingViewParent.pause();
        }
        else if (_scene == ManagerScript.Scene.INTRO)
        {
            _intro.pause();
            _introViewParent.pause();
        }
        else if (_scene == ManagerScript.Scene.HEROSHOP)
        {
            _heroShop.pause();
            _heroShopViewParent.pause();
        }
        else if (_scene == ManagerScript.Scene.SELECTSTAGE)
        {
            _selectStage.pause();
            _selectStageViewParent.pause();
        }
    }

    /// <summary>
    /// True from resumeGame until resumeGameSlowly finishes, so other code can tell that a resume
    /// is still pending.
    /// </summary>
    bool _isResumingNow = false;

    public void resumeGame() {
        _isResumingNow = true;
        StartCoroutine(resumeGameSlowly());
    }

    public bool isResumingNow() {
        return _isResumingNow;
    }

    /// <summary>
    /// The scene is read only after the 0.5-second wait. If it changed in between, the pair current
    /// at that moment is resumed; in NULL none is, but the flag is still cleared.
    /// </summary>
    IEnumerator resumeGameSlowly() {
        yield return new WaitForSeconds(0.5f);

        if (_scene == ManagerScript.Scene.GAME)
        {
            _stage.resume();
            _stageViewParent.resume();
        }
        else if (_scene == ManagerScript.Scene.OPENING)
        {
            _opening.resume();
            _openingViewParent.resume();
        }
        else if (_scene == ManagerScript.Scene.INTRO)
        {
            _intro.resume();
            _introViewParent.resume();
        }
        else if (_scene == ManagerScript.Scene.HEROSHOP)
        {
            _heroShop.resume();
            _heroShopViewParent.resume();
        }
        else if (_scene == ManagerScript.Scene.SELECTSTAGE)
        {
            _selectStage.resume();
            _selectStageViewParent.resume();
        }

        _isResumingNow = false;
    }

    /// <summary>
    /// Returns true whenever the scene is GAME, even when _stage is null. Moving the stage to
    /// RESTART makes the next gameUpdate start goToGameAgain, which builds a new Game.
    /// </summary>
    public bool restartGame() {
        bool result = false;
        if (_scene == ManagerScript.Scene.GAME) // もしゲーム中なら
        {

            if (_stage != null){
                _stage.StateController.transit(Stage.State.RESTART);
                _stage.Game.restartByUser();
            }
            result = true;
        }

		return result;
    }

    /// <summary>
    /// Same pattern as restartGame, but with END, which the next gameUpdate turns into
    /// goBackToSelectStage.
    /// </summary>
    public bool exitGame() {
        bool result = false;
        if (_scene == ManagerScript.Scene.GAME) // もしゲーム中なら
        {
            
            if (_stage != null) {
                _stage.StateController.transit(Stage.State.END);
                _stage.Game.endByUser();
            }
            
            result = true;
        }

        return result;
    }

    // ロゴシーン開始
    void logoStart(){
        _scene = ManagerScript.Scene.LOGO;
        GameObject logoObject = GameObject.Find("Scenes/Logo");
        // Places the logo at the shared scene position and fades the cover out to reveal it.
        // goToOpening then covers it again.
        logoObject.transform.localPosition = UI.sceneLocalPosition;

        coverOff();
        StartCoroutine(goToOpening());
    }

    void logoUpdate() {

    }

    // ロゴシーンからオープニングへ！
    IEnumerator goToOpening() {
        // The logo shows once the cover has faded out, before it is covered again.
        yield return new WaitForSeconds(1.5f);
        coverOn();

        yield return new WaitForSeconds(0.7f);

        GameObject logoObject = GameObject.Find("Scenes/Logo");
        // This runs while the cover is fully in, so the logo leaves UI.sceneLocalPosition unseen
        // before the opening appears.
        logoObject.transform.localPosition = new Vector3(0, -20f, 1);

        openingStart();
    }

    // オープニングの開始
    void openingStart() {
        // Every scene start follows this order: a fresh logic object, then its view, initialized
        // with that logic. The cover fades out last, once both exist.
        _scene = ManagerScript.Scene.OPENING;

        _opening = new Opening();
        _openingViewParent = new OpeningViewParent();

        _opening.initialize();
        _openingViewParent.initialize(_opening);

        coverOff();
    }
    // オープニング中
    void openingUpdate() {
        // The view advances by the frame's deltaTime before input is processed. The state check
        // comes after both.
        _openingViewParent.updateChildren(Time.deltaTime);

        _opening.InputManager.update(0u);
        _opening.InputManager.setNeedToCheckInput();

        // Setting _scene to NULL first matters. The logic stays in GOTONEXT, and without this each
        // later frame would start another transition coroutine.
        if (_opening.StateController.CurrentState == Opening.State.GOTONEXT) {
            _scene = ManagerScript.Scene.NULL;

            if (isTheFirstTime) {
                isTheFirstTime = false;
                StartCoroutine(goToIntro());
            }
            else
            {
                // Only the track named "AnotherTerrestrial" is stopped here; any other track keeps
                // playing into the next scene.
                BGMScript bgm = GameObject.Find("BGM").GetComponent<BGMScript>();
                if (bgm.getName() == "AnotherTerrestrial")
                {
                    bgm.off();
                }
                StartCoroutine(goToNextFromOpening(false));
            }
        }
    }

    // オープニングの終了
    void endOpening() {
        // Releases the view's GameObjects before the logic, clears both fields, then forces a
        // collection. It is only called after the 0.7-second wait, while the cover hides the
        // screen.
        _openingViewParent.releaseGameObjects();
        _openingViewParent = null;

        _opening.release();
        _opening = null;

        System.GC.Collect();
    }

    // オープニングからイントロへ！
    IEnumerator goToIntro() {
        // Unlike goToNextFromOpening, this path plays no lane sound.
        coverOn();

        yield return new WaitForSeconds(0.7f);

        endOpening();
        introStart();
    }

    // イントロの開始
    void introStart() {
        _scene = ManagerScript.Scene.INTRO;

        _intro = new Intro();
        _introViewParent = new IntroViewParent();

        _intro.initialize();
        _introViewParent.initialize(_intro);

        coverOff();
    }
    // イントロ中
    void introUpdate() {
        _introViewParent.updateChildren(Time.deltaTime);

        _intro.InputManager.update(0u);
        _intro.InputManager.setNeedToCheckInput();

        // Leaving the intro passes true, so goToNextFromOpening releases the intro instead of the
        // opening.
        if (_intro.StateController.CurrentState == Intro.State.GOTONEXT) {
            _scene = ManagerScript.Scene.NULL;


            BGMScript bgm = GameObject.Find("BGM").GetComponent<BGMScript>();
            if (bgm.getName() == "AnotherTerrestrial")
            {
                bgm.off();
            }
                StartCoroutine(goToNextFromOpening(true));
        }
    }

    // イントロの終了
    void endIntro() {
        _introViewParent.releaseGameObjects();
        _introViewParent = null;

        _intro.release();
        _intro = null;

        System.GC.Collect();
    }

    /// <summary>
    /// Reached when stage select enters GOTOHEROSHOP. It releases stage select before building a
    /// new hero shop.
    /// </summary>
    IEnumerator goToHeroShopFromSelectStage()
    {
        coverOn();

        yield return new WaitForSeconds(0.7f);

        endSelectStage();
        heroShopStart();
    }

    // ヒーローショップの開始
    void heroShopStart()
    {
        _scene = ManagerScript.Scene.HEROSHOP;

        _heroShop = new HeroShop();
        _heroShopViewParent = new HeroShopViewParent();

        _heroShop.initialize();
        _heroShopViewParent.initialize(_heroShop);

        coverOff();
    }
    // ヒーローショップ中
    void heroShopUpdate()
    {
        _heroShopViewParent.updateChildren(Time.deltaTime);

        _heroShop.InputManager.update(0u);
        _heroShop.InputManager.setNeedToCheckInput();

        // The two exit states differ only in the checkTutorial flag passed on to selectStageStart.
        if (_heroShop.StateController.CurrentState == HeroShop.State.GOTOSELECTSTAGE)
        {
            _scene = ManagerScript.Scene.NULL;
            StartCoroutine(goToSelectStageFromHeroShop(false));
        }
        else if (_heroShop.StateController.CurrentState == HeroShop.State.GOTOSELECTSTAGE_CHECKTUTORIAL)
        {
            _scene = ManagerScript.Scene.NULL;
            StartCoroutine(goToSelectStageFromHeroShop(true));
        }
    }

    // ヒーローショップの終了
    void endHeroShop()
    {
        _heroShopViewParent.releaseGameObjects();
        _heroShopViewParent = null;

        _heroShop.release();
        _heroShop = null;

        System.GC.Collect();
    }

    // ヒーローショップからステージ選択画面へ
    IEnumerator goToSelectStageFromHeroShop(bool checkTutorial)
    {
        // The sound starts together with the fade-in, before the wait.
        SoundManager.Instance().play(SoundManager.Instance().soundLaneAppear);
        coverOn();

        yield return new WaitForSeconds(0.7f);

        endHeroShop();
        selectStageStart(checkTutorial);
    }

    /// <summary>
    /// Releases whichever of intro or opening is live, then picks the next scene from
    /// PlayerData.getHero(). When it returns 0 the hero shop starts; otherwise stage select starts
    /// with checkTutorial set.
    /// </summary>
    IEnumerator goToNextFromOpening(bool isFromIntro)
    {
        SoundManager.Instance().play(SoundManager.Instance().soundLaneAppear);
        coverOn();

        yield return new WaitForSeconds(0.7f);

        if(isFromIntro == true)
        {
            endIntro();
        }
        else
        {
            endOpening();
        }

        if(PlayerData.getHero() == 0)
        {
            heroShopStart();
        }
        else
        {
            selectStageStart(true);
        }
    }

    // ステージ選択シーン開始
    void selectStageStart(bool checkTutorial = false){
        _scene = ManagerScript.Scene.SELECTSTAGE;

        _selectStage = new SelectStage();
        _selectStageViewParent = new SelectStageViewParent();

        _selectStage.initialize();
        _selectStageViewParent.initialize(_selectStage);

        // 表示順を決める
        _selectStage.PopupController.callIncidentFuncs(Platform.PopupIncident.SELECT_STAGE, checkTutorial ? -1 : 0);

        coverOff();
    }

    // ステージ選択中
    void selectStageUpdate(){
        _selectStageViewParent.updateChildren(Time.deltaTime);

        _selectStage.InputManager.update(0u);
        _selectStage.InputManager.setNeedToCheckInput();

        // STARTGAME stops the track only when it is named "FunnyStory". Every branch clears _scene
        // first, so each exit starts exactly one coroutine.
        if(_selectStage.StateController.CurrentState == SelectStage.State.STARTGAME) {
            _scene = ManagerScript.Scene.NULL;

            BGMScript bgm = GameObject.Find("BGM").GetComponent<BGMScript>();
            if(bgm.getName() == "FunnyStory") {
                bgm.off();
            }
            StartCoroutine(goToGameFromSelectStage());
        }
        else if(_selectStage.StateController.CurrentState == SelectStage.State.RELOAD) {
            _scene = ManagerScript.Scene.NULL;
            StartCoroutine(reloadSelectStage());
        }
        else if(_selectStage.StateController.CurrentState == SelectStage.State.GOTOHEROSHOP) {
            _scene = ManagerScript.Scene.NULL;
            StartCoroutine(goToHeroShopFromSelectStage());
        }
        else if(_selectStage.StateController.CurrentState == SelectStage.State.END) {
            _scene = ManagerScript.Scene.NULL;
            StartCoroutine(goBackToOpening());
        }
    }

    /// <summary>
    /// Rebuilds stage select from scratch without the tutorial check.
    /// </summary>
    IEnumerator reloadSelectStage(){
        coverOn();

        yield return new WaitForSeconds(0.7f);

        endSelectStage();
        selectStageStart(false);
    }

    // ステージ選択の終了
    void endSelectStage(){
        _selectStageViewParent.releaseGameObjects();
        _selectStageViewParent = null;

        _selectStage.release();
        _selectStage = null;

        System.GC.Collect();
    }

    // ステージから開幕へ
    IEnumerator goBackToOpening(){
        coverOn();
        yield return new WaitForSeconds(0.7f);

        endSelectStage();
        openingStart();
    }

    // ステージ選択からゲーム画面へ
    IEnumerator goToGameFromSelectStage(){
        coverOn();
        yield return new WaitForSeconds(0.7f);

        endSelectStage();
        gameStart();
    }

    /// <summary>
    /// When isFollowingStage is false, a new Game is made and a play is counted. Restarts call with
    /// (false, true), so they also get a new Game and count a play. When it is true, the previous
    /// _game is reused, because endGame does not clear it.
    /// </summary>
    void gameStart(bool isFollowingStage = false, bool isRestartedGame = false) {
        if (isFollowingStage == false) // もし「次のステージへ」のゲームでなかったら
        {
           _game = new Game();
            PlayerData.addTotalPlayCount();
        }
        else {

        }

        // Returns before _scene is set, so the caller's NULL stays in place and the cover stays
        // in.
        if (_game == null) {
            return;// 何故かnullだったら返る
        }

        string stageFile = PortalToGame.CurrentStage.stageFile;
        AssetBundle assetBundle = PortalToGame.CurrentStage.assetBundle;

        _scene = ManagerScript.Scene.GAME;
        _stage = new Stage();
        _stageViewParent = new StageViewParent();

        // レベルファイルをロード
        logic.level.LevelSerializer loader = new logic.level.LevelSerializer();
        // Order matters here. The loader reads the level first, the stage is initialized with the
        // loader's random value, the level is applied to the logic and custom entities are placed.
        // Only then is the view built from the finished stage.
        loader.loadStage(stageFile, assetBundle);

        _stage.initialize(loader.getRandom(), isFollowingStage, isRestartedGame, _game);
        loader.applyAllToStageLogic(_stage);
        _stage.locateCustomEntities(); // 歌詞だけでなく他のEntityのセットも呼び出せる

        _stageViewParent.initialize(_stage);
        loader.applyAllToStageView(_stageViewParent);

        // プリロード処理
        _stageViewParent.preload();

        //＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝
        // AdNetworks
        if (isFollowingStage)
        {
			// Only follow-on stages show an interstitial. First plays and restarts do not.
			AdNetworks.Instance ().showInterstitial ();
        }
    }

    void gameUpdate() {

        // On the frame the preload reports done, this releases it, lifts the cover, zeroes the
        // remainder and returns without stepping. Time spent loading is therefore never fed into
        // the simulation.
        if (_stageViewParent.isPreloaded()) {
            _stageViewParent.releasePreloaded();

            coverOff(); // ここでカバーを解除しなければならない

            // プリロード後の処理
            _remainder = 0f;

            return; // ここで強制的に返る
        }

        // 残り時間を足す
        _remainder += Time.deltaTime;
        // 繰り返し使っても性能に影響がないように、
        // 使う変数は外部で宣言する
        while (_remainder >= Common.fixedDeltaTime) {
            _stage.fixedUpdate();
            _remainder -= Common.fixedDeltaTime;
        }
        // 残り時間をカメラ処理に渡す
        _stage.updateCameraState((_remainder / Common.fixedDeltaTime));
        _stageViewParent.updateChildren(Time.deltaTime);

        _stage.InputManager.update(0u);
        _stage.InputManager.setNeedToCheckInput();

        // Each exit state clears _scene before starting its coroutine. This stops a second
        // coroutine from starting while the stage sits in that state.
        if (_stage.StateController.CurrentState == Stage.State.GOTONEXTSTAGE) {
            _scene = ManagerScript.Scene.NULL;

            StartCoroutine(goToNextStage());
        }
        else if (_stage.StateController.CurrentState == Stage.State.END) {
            _scene = ManagerScript.Scene.NULL;

            StartCoroutine(goBackToSelectStage());
        }
        else if (_stage.StateController.CurrentState == Stage.State.RESTART) {
            _scene = ManagerScript.Scene.NULL;

            StartCoroutine(goToGameAgain());
        }
    }

    /// <summary>
    /// Only the stage and its view are released. _game survives, which is what lets goToNextStage
    /// carry it into gameStart(true).
    /// </summary>
    void endGame() {
        _stageViewParent.releaseGameObjects();
        _stageViewParent = null;

        _stage.release();
        _stage = null;

        System.GC.Collect();
    }

    /// <summary>
    /// Stage analytics are sent after the stage is released and before stage select starts.
    /// </summary>
    IEnumerator goBackToSelectStage() {
        coverOn();
        yield return new WaitForSeconds(0.7f);

        endGame();

        // アナリティクス
        AnalyticsData.sendAndResetStage();

        selectStageStart(false);
    }

    IEnumerator goToGameAgain() {
        coverOn();
        yield return new WaitForSeconds(0.7f);

        endGame();
        gameStart(false, true);
    }

    IEnumerator goToNextStage(){
        coverOn();

        yield return new WaitForSeconds(0.7f);

        endGame();
        gameStart(true);
    }

    /// <summary>
    /// Forwards pause and resume to the ad SDK. On returning to the foreground, it raises the
    /// stage's PAUSE popup incident, but only if the game scene's stage is in RUN.
    /// </summary>
    void OnApplicationPause(bool pauseStatus){
        if (pauseStatus)
        {
            Vungle.onPause ();
        }
        else
        {
            Vungle.onResume ();

            if(_scene == ManagerScript.Scene.GAME
                && _stage != null
                && _stage.StateController.CurrentState == Stage.State.RUN) {

                _stage.PopupController.callIncidentFuncs(Platform.PopupIncident.PAUSE, -1);
            }
        }
    }

    /// <summary>
    /// Gaining focus starts focus tracking and restarts stage tracking. Losing focus ends the focus
    /// span and sends it.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            AnalyticsData.startFocus();
            AnalyticsData.refocusStage();
        }
        else
        {
            AnalyticsData.endFocus();
            AnalyticsData.sendAndResetFocus();
        }
    }

    /// <summary>
    /// Mirrors the focus-loss branch so the last focus span is sent when the app quits.
    /// </summary>
    void OnApplicationQuit()
    {
        AnalyticsData.endFocus();
        AnalyticsData.sendAndResetFocus();
    }
}
