/*
 * Holds every game sound as a SoundType, which pairs a clip with a volume, inside one lazily
 * created singleton, and plays those sounds through a pool of AudioSource components that all sit
 * on a single scene object rather than on gameplay objects. Instance() builds the manager, and
 * loadAll() then fills each SoundType by resolving file names through load, including the per-hero
 * voice lists built by loadHeroShouts. play() takes a pooled source, configures it and records it
 * in _playingSources. update() must then run repeatedly so that finished sources return to the
 * pool and the flag set by setMute reaches sources that are already playing. Until loadAll runs,
 * each sound field has a null clip, and play returns null for it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using misc;

/// <summary>
/// Store sound used in game.
/// This class was created because, originally these sounds were bind to game object, which cause race condition when
/// objects are created/destroyed during collision by Unity's game engine, we wish to avoid this.
/// </summary>
class SoundManager{

    #region add_audio_here
    /// <summary>
    /// Default volume for each new SoundType and each pooled AudioSource. loadAll passes other
    /// values for some sounds, such as 0.9 for soundGainTarget and 0.25 for soundSelectBoost.
    /// </summary>
    private const float soundDefaultVolume = 0.6f;
	/// <summary>
	/// loadAll sets this sound's clip to null, so play returns null for it until other code calls
	/// set on it with a real clip.
	/// </summary>
	public SoundType soundStart = new SoundType();
	public SoundType soundGameOver = new SoundType();
	public SoundType soundJumpUp = new SoundType();
	public SoundType soundJumpDown = new SoundType();
    public SoundType soundJumpDownShort = new SoundType();
    public SoundType soundFallDown = new SoundType();    
    public SoundType soundGetItemCoin = new SoundType();
    public SoundType soundGetItemDefault = new SoundType();
    public SoundType soundGainTarget = new SoundType();
    public SoundType soundHitByTrap = new SoundType();
    public SoundType soundHitByBanana = new SoundType();
    public SoundType soundPushByMonster = new SoundType();
    public SoundType soundBurning = new SoundType();
    public SoundType soundOverTheBottomMargin = new SoundType();
    
    /// <summary>
    /// Each array holds variants of one effect. Its length has to match the indices that loadAll
    /// fills (two whooshes and three hits here), because any element loadAll skips keeps a null
    /// clip and plays nothing.
    /// </summary>
    public SoundType[] soundSwordWhooshes = {new SoundType(), new SoundType()};
    public SoundType[] soundSwordHits = {new SoundType(), new SoundType(), new SoundType()};
    public SoundType soundCollideWall = new SoundType();
    public SoundType soundOpenBox = new SoundType();

    public SoundType soundLaneAppear = new SoundType();
    public SoundType soundBeeAppearing = new SoundType();
    public SoundType soundSlimeAppearing = new SoundType();
    public SoundType soundFireAppearing = new SoundType();
    public SoundType soundPortalGateClick = new SoundType();
    public SoundType soundHeartTreeClick = new SoundType();
    public SoundType soundVillageChestClick = new SoundType();
    public SoundType soundObtainHeart = new SoundType();
    public SoundType soundHeartAppear = new SoundType();
    public SoundType soundTrap = new SoundType();
    public SoundType soundCircularSaw = new SoundType();

    public SoundType soundPoopSurprise = new SoundType();

    public SoundType soundClick = new SoundType();
    public SoundType soundBuyBoost = new SoundType();
    public SoundType soundBuyCoins = new SoundType();
    public SoundType soundClickBoost = new SoundType();
    public SoundType soundClickDiamond = new SoundType();
    public SoundType soundClickFreeDiamond = new SoundType();
    public SoundType soundBuyDiamond = new SoundType();
    public SoundType soundError = new SoundType();

    public SoundType soundSelectBoost = new SoundType();
    public SoundType soundDeselectBoost = new SoundType();

    public SoundType soundNoticeAlert = new SoundType();
    public SoundType soundNoticeSlideIn = new SoundType();
    public SoundType soundNoticeSlideOut = new SoundType();

    public SoundType soundSkull = new SoundType();
    public SoundType soundJumper = new SoundType();
    public SoundType soundStoneImpact = new SoundType();
    public SoundType soundStoneImpactSmall = new SoundType();
    public SoundType soundStoneImpactSmallest = new SoundType();
    public SoundType soundAlert = new SoundType();
    public SoundType soundAlertInit = new SoundType();
    public SoundType soundWhooshAir = new SoundType();

    public SoundType soundUITurnPage = new SoundType();
    public SoundType soundUISkipPage = new SoundType();
    public SoundType soundUIReady = new SoundType();
    public SoundType soundUIStart = new SoundType();
    public SoundType soundUIComplete = new SoundType();
    public SoundType soundUICompleteStar = new SoundType();
    public SoundType soundUIContinueCount = new SoundType();
    public SoundType soundUIContinueOver = new SoundType();
    /// <summary>
    /// Two point sounds, filled at indices 0 and 1 by loadAll.
    /// </summary>
    public SoundType[] soundUIPoints = { new SoundType(), new SoundType() };

    public SoundType[] soundDrawBow = { new SoundType(), new SoundType() };
    public SoundType[] soundShootArrow = { new SoundType(), new SoundType() };

    public SoundType soundBatWait = new SoundType();
    public SoundType soundBatSqueal = new SoundType();

    /// <summary>
    /// Two explosion variants. soundBombFuse below is a separate single sound.
    /// </summary>
    public SoundType[] soundBombExpl = { new SoundType(), new SoundType() };
    public SoundType soundBombFuse = new SoundType();

    public SoundType soundBubbleShieldAppear = new SoundType();
    public SoundType soundBubbleShieldBurst = new SoundType();

    public SoundType soundShoutAppear = new SoundType();
    public SoundType soundShoutDisappear = new SoundType();

    /// <summary>
    /// Greeting sounds keyed by two-letter codes. loadAll sets each one through the indexer, so its
    /// code must match a key listed here, or the lookup throws KeyNotFoundException.
    /// </summary>
    public Dictionary<string, SoundType> soundHello = new Dictionary<string, SoundType>() {
        { "DT", new SoundType() },
        { "SG", new SoundType() },
        { "BC", new SoundType() },
        { "BM", new SoundType() },
        { "CN", new SoundType() },
        { "MR", new SoundType() },
        { "TD", new SoundType() },
        { "KB", new SoundType() },
        { "QT", new SoundType() },
        { "RR", new SoundType() },
        { "KJ", new SoundType() }
    };
    /// <summary>
    /// Uses the same eleven keys as soundHello. loadAll sets some of its volumes differently from
    /// the hello sounds; for example, "KB" gets 0.5 here and 0.7 there.
    /// </summary>
    public Dictionary<string, SoundType> soundChosen = new Dictionary<string, SoundType>() {
        { "DT", new SoundType() },
        { "SG", new SoundType() },
        { "BC", new SoundType() },
        { "BM", new SoundType() },
        { "CN", new SoundType() },
        { "MR", new SoundType() },
        { "TD", new SoundType() },
        { "KB", new SoundType() },
        { "QT", new SoundType() },
        { "RR", new SoundType() },
        { "KJ", new SoundType() }
    };
    /// <summary>
    /// Six explosion and three crackle variants. loadAll sets every one of them to volume 0.4.
    /// </summary>
    public SoundType[] soundFireworkExp = { new SoundType(), new SoundType(), new SoundType(), new SoundType(), new SoundType(), new SoundType() };
    public SoundType[] soundFireworkCrackle = { new SoundType(), new SoundType(), new SoundType() };
    /// <summary>
    /// Stays null until loadHeroShouts runs. It is indexed as [heroType][shout slot][variant], and
    /// each variant is one clip.
    /// </summary>
    public List<List<List<SoundType>>> soundHeroShout;
    #endregion

    // Private singleton.
    private static SoundManager instance = null;

    /// <summary>
    /// The set of sources handed out by play that have not yet been seen as finished. update
    /// rebuilds it into _playingSourcesBackup and then swaps the two sets, so it never allocates a
    /// new set and never changes the set it is iterating.
    /// </summary>
    private HashSet<AudioSource> _playingSources;
    private HashSet<AudioSource> _playingSourcesBackup;

    /// <summary>
    /// Reuses AudioSource components across play calls. The factory delegate in the constructor
    /// creates a new one when needed, and update hands finished ones back through releaseObject.
    /// </summary>
    private ObjectPool<AudioSource> _audioSourcePool;
    private GameObject _audioSourcePoolObject;
    /// <summary>
    /// play copies this flag to each new source, and update copies it to each source that is still
    /// playing.
    /// </summary>
    private bool _muted = false;

    /// <summary>
    /// A clip and its volume. The clip is null until set is called, and play treats a null clip as
    /// a request that does nothing.
    /// </summary>
    public class SoundType {
        private AudioClip _audioClip;
        /// <summary>
        /// Volume is an AudioSource volume in the range 0 to 1. The default is
        /// soundDefaultVolume.
        /// </summary>
        private float _volume = soundDefaultVolume;
        public SoundType() {
        }
        /// <summary>
        /// Returns null before set has been called, or after set was called with no clip.
        /// </summary>
        public AudioClip get() {
            return _audioClip;
        }
        public float getVolume() {
            return _volume;
        }
        /// <summary>
        /// Calling set with no arguments clears the clip and restores the default volume. loadAll
        /// always passes both arguments.
        /// </summary>
        public void set(AudioClip audioClip = null, float volume = soundDefaultVolume) {
            _audioClip = audioClip;
            _volume = volume;
        }
    }

    // Doesn't use Unity's MonoBehaviour for app to start playing sound.
    private SoundManager() {
        // Both sets are created before the pool, and neither is ever replaced, only swapped in
        // update.
        _playingSources = new HashSet<AudioSource>();
        _playingSourcesBackup = new HashSet<AudioSource>();
        // A GameObject with this name must be in the scene when Instance() is first called,
        // because the pool factory below adds every source to it as a component.
        _audioSourcePoolObject = GameObject.Find("AudioSourcePool");

        // Factory the pool calls to get a new source. Each source is added as another component on
        // the shared pool object.
        _audioSourcePool = new ObjectPool<AudioSource>(
            delegate() {
                AudioSource newAudioSource = _audioSourcePoolObject.AddComponent<AudioSource>();
                newAudioSource.volume = soundDefaultVolume;
                // The three bypass flags route the source's output around effects, listener
                // effects and reverb zones.
                newAudioSource.bypassEffects = true;
                newAudioSource.bypassListenerEffects = true;
                newAudioSource.bypassReverbZones = true;
                newAudioSource.dopplerLevel = 0.0f; // No spatial sound effect.
                // Keeps a newly added source silent until play calls Play on it.
                newAudioSource.playOnAwake = false;
                return newAudioSource;
            }
        );
        // One might try to preload expected amount of sources, but each instance require more than 200KB memory.
        // Instance count will be increased at runtime if needed.
        _audioSourcePool.reserve(10);
    }

    /// <summary>
    /// Strips the directory and extension and uses the rest as the key for AudioClips.get. For
    /// example, "Fireworks - Pow001-2.wav" becomes the key "Fireworks - Pow001-2".
    /// </summary>
    public AudioClip load(string name) {
        return AudioClips.get(Path.GetFileNameWithoutExtension(name));
    }

    /// <summary>
    /// Sets every sound field, then rebuilds soundHeroShout from scratch. A second call replaces
    /// the clips and volumes rather than adding to them.
    /// </summary>
    public void loadAll()
    {
        soundStart.set(null, soundDefaultVolume); //populated at different entry

		// Instance() resolves to this same object when loadAll is called on the singleton.
		soundGameOver.set(Instance().load("gameover.wav"), soundDefaultVolume);
		soundJumpUp.set(Instance().load("Jump1_short.wav"), soundDefaultVolume);
		soundJumpDown.set(Instance().load("Jump1_short_down.wav"), soundDefaultVolume);
        soundFallDown.set(Instance().load("Jump1_falldown.wav"), soundDefaultVolume);
        soundJumpDownShort.set(Instance().load("Land.wav"), soundDefaultVolume);
        soundGetItemCoin.set(Instance().load("item_coin.wav"), soundDefaultVolume);
        soundGetItemDefault.set(Instance().load("item_default.wav"), soundDefaultVolume);
        soundGainTarget.set(Instance().load("gain_target.wav"), 0.9f);
        soundHitByTrap.set(Instance().load("hitbyobs1.wav"), soundDefaultVolume);
        soundHitByBanana.set(Instance().load("hitbybanana.wav"), soundDefaultVolume);
        soundPushByMonster.set(Instance().load("pushbymon2.wav"), soundDefaultVolume);
        soundBurning.set(Instance().load("Burning_mono.wav"), soundDefaultVolume);
        soundOverTheBottomMargin.set(Instance().load("UI_Error_Orchestral_Brass_stereo.wav"), soundDefaultVolume);

        soundSwordWhooshes[0].set(Instance().load("Sword_Whoosh_1.wav"), soundDefaultVolume);
        soundSwordWhooshes[1].set(Instance().load("Sword_Whoosh_2.wav"), soundDefaultVolume);
        soundSwordHits[0].set(Instance().load("Sword_Hit_1.wav"), soundDefaultVolume);
        soundSwordHits[1].set(Instance().load("Sword_Hit_2.wav"), soundDefaultVolume);
        soundSwordHits[2].set(Instance().load("Sword_Hit_3.wav"), soundDefaultVolume);
        soundCollideWall.set(Instance().load("Collide_Wall2.wav"), soundDefaultVolume);
        soundOpenBox.set(Instance().load("openbox.wav"), soundDefaultVolume);

        soundLaneAppear.set(Instance().load("laneAppear.wav"), 0.9f);
        soundBeeAppearing.set(Instance().load("Bee_Buzzing.wav"), soundDefaultVolume);
        soundSlimeAppearing.set(Instance().load("Slime_Walk.wav"), soundDefaultVolume);
        soundFireAppearing.set(Instance().load("Fire_Burn_Appear.wav"), 0.3f);
        soundPortalGateClick.set(Instance().load("PortalGateClick.wav"), 0.8f);
        soundHeartTreeClick.set(Instance().load("HeartTreeClick.wav"), soundDefaultVolume);
        soundVillageChestClick.set(Instance().load("VillageChestClick.wav"), soundDefaultVolume);
        soundObtainHeart.set(Instance().load("ObtainHeart.wav"), soundDefaultVolume);
        soundHeartAppear.set(Instance().load("HeartAppear.wav"), soundDefaultVolume);
        soundTrap.set(Instance().load("Trap.wav"), soundDefaultVolume);
        soundCircularSaw.set(Instance().load("CircularSaw.wav"), soundDefaultVolume);

        soundPoopSurprise.set(Instance().load("poopSurprise.wav"), 0.4f);

        soundClick.set(Instance().load("click.wav"), soundDefaultVolume);
        soundBuyBoost.set(Instance().load("buyBoost.wav"), soundDefaultVolume);
        soundBuyCoins.set(Instance().load("buyCoins.wav"), soundDefaultVolume);
        soundClickBoost.set(Instance().load("clickBoost.wav"), soundDefaultVolume);
        soundClickDiamond.set(Instance().load("clickDiamond.wav"), soundDefaultVolume);
        soundClickFreeDiamond.set(Instance().load("clickFreeDiamond.wav"), 0.8f);
        soundBuyDiamond.set(Instance().load("buyDiamond.wav"), soundDefaultVolume);
        soundError.set(Instance().load("error.wav"), soundDefaultVolume);

        soundSelectBoost.set(Instance().load("selectBoost.wav"), 0.25f);
        soundDeselectBoost.set(Instance().load("deselectBoost.wav"), 0.25f);

        soundNoticeAlert.set(Instance().load("noticeAlert.wav"), soundDefaultVolume);
        soundNoticeSlideIn.set(Instance().load("noticeSlideIn.wav"), 0.3f);
        soundNoticeSlideOut.set(Instance().load("noticeSlideOut.wav"), 0.4f);

        soundSkull.set(Instance().load("skull.wav"), soundDefaultVolume);
        soundJumper.set(Instance().load("jumper.wav"), 0.7f);
        soundStoneImpact.set(Instance().load("stoneImpact.wav"), soundDefaultVolume);
        soundStoneImpactSmall.set(Instance().load("stoneImpactSmall.wav"), soundDefaultVolume);
        soundStoneImpactSmallest.set(Instance().load("stoneImpactSmallest.wav"), soundDefaultVolume);
        soundAlert.set(Instance().load("alert.wav"), soundDefaultVolume);
        soundAlertInit.set(Instance().load("alertInit.wav"), soundDefaultVolume);
        soundWhooshAir.set(Instance().load("whooshAir.wav"), soundDefaultVolume);

        soundUITurnPage.set(Instance().load("turn_page.wav"), 0.2f);
        soundUISkipPage.set(Instance().load("skip_page.wav"), soundDefaultVolume);
        soundUIComplete.set(Instance().load("complete.wav"), soundDefaultVolume);
        soundUIReady.set(Instance().load("ready.wav"), soundDefaultVolume);
        soundUIStart.set(Instance().load("startAfterReady.wav"), soundDefaultVolume);
        soundUICompleteStar.set(Instance().load("completeStar.wav"), soundDefaultVolume);
        soundUIContinueCount.set(Instance().load("continue_count.wav"), 0.5f);
        soundUIContinueOver.set(Instance().load("continue_over.wav"), soundDefaultVolume);
        soundUIPoints[0].set(Instance().load("ui_point_1.wav"), soundDefaultVolume);
        soundUIPoints[1].set(Instance().load("ui_point_2.wav"), soundDefaultVolume);

        soundDrawBow[0].set(Instance().load("drawBow1.wav"), soundDefaultVolume);
        soundDrawBow[1].set(Instance().load("drawBow2.wav"), soundDefaultVolume);
        soundShootArrow[0].set(Instance().load("shootArrow1.wav"), soundDefaultVolume);
        soundShootArrow[1].set(Instance().load("shootArrow2.wav"), soundDefaultVolume);

        soundBatWait.set(Instance().load("batWait.wav"), soundDefaultVolume);
        soundBatSqueal.set(Instance().load("batSqueal.wav"), soundDefaultVolume);

        soundBombExpl[0].set(Instance().load("bombExpl1.wav"), soundDefaultVolume);
        soundBombExpl[1].set(Instance().load("bombExpl2.wav"), soundDefaultVolume);
        soundBombFuse.set(Instance().load("bombFuse.wav"), soundDefaultVolume);

        soundBubbleShieldAppear.set(Instance().load("bubbleShieldAppear.wav"), soundDefaultVolume);
        soundBubbleShieldBurst.set(Instance().load("bubbleShieldBurst.wav"), 0.8f);

        soundShoutAppear.set(Instance().load("shout_appear.wav"), 0.5f);
        soundShoutDisappear.set(Instance().load("shout_disappear.wav"), soundDefaultVolume);

        // Play sound when hero is at the EndlessMenu.
        soundHello["DT"].set(Instance().load("dt-hello1.wav"), 0.5f);
        // As with "DT", this sets volume 0.5. The remaining entries use the default or 0.7.
        soundHello["SG"].set(Instance().load("sg-hello1.wav"), 0.5f);
        soundHello["BC"].set(Instance().load("bc-hello1.wav"), soundDefaultVolume);
        soundHello["BM"].set(Instance().load("bm-hello1.wav"), soundDefaultVolume);
        soundHello["CN"].set(Instance().load("cn-hello1.wav"), 0.7f);
        soundHello["MR"].set(Instance().load("mr-hello1.wav"), 0.7f);
        soundHello["TD"].set(Instance().load("td-hello1.wav"), 0.7f);
        soundHello["KB"].set(Instance().load("kb-hello1.wav"), 0.7f);
        soundHello["QT"].set(Instance().load("qt-hello1.wav"), 0.7f);
        soundHello["RR"].set(Instance().load("rr-hello1.wav"), 0.7f);
        soundHello["KJ"].set(Instance().load("kj-hello1.wav"), 0.7f);
        soundChosen["DT"].set(Instance().load("dt-chosen1.wav"), 0.5f);
        soundChosen["SG"].set(Instance().load("sg-chosen1.wav"), 0.5f);
        soundChosen["BC"].set(Instance().load("bc-chosen1.wav"), soundDefaultVolume);
        soundChosen["BM"].set(Instance().load("bm-chosen1.wav"), soundDefaultVolume);
        soundChosen["CN"].set(Instance().load("cn-chosen1.wav"), 0.7f);
        soundChosen["MR"].set(Instance().load("mr-chosen1.wav"), 0.7f);
        soundChosen["TD"].set(Instance().load("td-chosen1.wav"), 0.7f);
        soundChosen["KB"].set(Instance().load("kb-chosen1.wav"), 0.5f);
        soundChosen["QT"].set(Instance().load("qt-chosen1.wav"), 0.7f);
        soundChosen["RR"].set(Instance().load("rr-chosen1.wav"), 0.7f);
        soundChosen["KJ"].set(Instance().load("kj-chosen1.wav"), 0.7f);

        soundFireworkExp[0].set(Instance().load("Fireworks - Pow001.wav"), 0.4f);
        soundFireworkExp[1].set(Instance().load("Fireworks - Pow001-2.wav"), 0.4f);
        soundFireworkExp[2].set(Instance().load("Fireworks - Pow002.wav"), 0.4f);
        soundFireworkExp[3].set(Instance().load("Fireworks - Pow002-2.wav"), 0.4f);
        soundFireworkExp[4].set(Instance().load("Fireworks - Pow003.wav"), 0.4f);
        soundFireworkExp[5].set(Instance().load("Fireworks - Pow004.wav"), 0.4f);
        soundFireworkCrackle[0].set(Instance().load("Fireworks - Crackle001.wav"), 0.4f);
        soundFireworkCrackle[1].set(Instance().load("Fireworks - Crackle002.wav"), 0.4f);
        soundFireworkCrackle[2].set(Instance().load("Fireworks - Crackle003.wav"), 0.4f);

        // Runs last, after all fixed fields are set. It replaces soundHeroShout with a new list.
        loadHeroShouts();
    }
    /// <summary>
    /// Builds the outer list with a null placeholder at index 0 followed by 13 empty lists, giving
    /// 14 entries. heroType values 1 to 13 therefore index their lists directly, and index 0 has no
    /// shouts.
    /// </summary>
    private void loadHeroShouts() {
        // First column is dummy.
        soundHeroShout = new List<List<List<SoundType>>>() { null };
        for (int i = 0; i < 13; ++i) {
            soundHeroShout.Add(new List<List<SoundType>>());
        }
        // The nine sizes are clip counts for the slots start, restart, doublejump, falldie, speed,
        // clear, banana, die1 and die2, in that order. For "dt", the start slot loads
        // "dt-start1.wav" through "dt-start5.wav".
        loadEachHeroShout(1, "dt", new int[]{ 5, 4, 5, 1, 6, 3, 6, 3, 8 }, 0.4f);
        loadEachHeroShout(2, "sg", new int[]{ 5, 4, 4, 1, 6, 4, 6, 3, 3 }, 0.4f);
        // With all sizes at zero, heroType 3 and heroType 4 get nine empty shout lists and no
        // clips.
        loadEachHeroShout(3, "default", new int[]{ 0, 0, 0, 0, 0, 0, 0, 0, 0 });
        loadEachHeroShout(4, "default", new int[]{ 0, 0, 0, 0, 0, 0, 0, 0, 0 });
        loadEachHeroShout(5, "bc", new int[]{ 2, 6, 2, 0, 5, 4, 5, 2, 5 }, 0.35f);
        loadEachHeroShout(6, "bm", new int[]{ 3, 5, 1, 0, 6, 5, 5, 2, 6 }, 0.4f);
        // No volume is passed here, so every "cn" voice uses the 0.6 default. The same holds for
        // "mr" and "td".
        loadEachHeroShout(7, "cn", new int[]{ 3, 5, 3, 0, 5, 5, 7, 2, 5 });
        loadEachHeroShout(8, "mr", new int[]{ 1, 3, 2, 0, 2, 4, 2, 2, 2 });
        loadEachHeroShout(9, "td", new int[]{ 3, 4, 3, 0, 5, 3, 6, 2, 2 });
        loadEachHeroShout(10, "kb", new int[]{ 3, 3, 3, 0, 4, 3, 6, 2, 1 }, 0.4f);
        loadEachHeroShout(11, "qt", new int[]{ 3, 3, 3, 0, 5, 3, 5, 1, 2 }, 0.4f);
        loadEachHeroShout(12, "rr", new int[]{ 3, 3, 3, 0, 5, 2, 5, 2, 2 }, 0.5f);
        loadEachHeroShout(13, "kj", new int[]{ 3, 3, 3, 0, 5, 2, 5, 2, 2 }, 0.5f);
    }
    /// <summary>
    /// Adds logic.BaseHero.HeroShout.COUNT empty lists, then fills slots 0 to 8 by fixed index.
    /// COUNT must therefore be at least 9, and sizes must have at least nine entries.
    /// soundHeroShout[heroType] must already exist, which loadHeroShouts guarantees.
    /// </summary>
    private void loadEachHeroShout(int heroType, string prefix, int[] sizes, float volume = soundDefaultVolume) {
        for (int i = 0; i < (int)logic.BaseHero.HeroShout.COUNT; ++i) {
            // Every slot gets a list even if it stays empty, so indexing a valid slot never fails.
            soundHeroShout[heroType].Add(new List<SoundType>());
        }
        // Slot index and file suffix are paired by hand here, so the order of these nine calls
        // defines which shout each slot holds.
        addHeroVoice(soundHeroShout[heroType][0], prefix + "-start", sizes[0], volume);
        addHeroVoice(soundHeroShout[heroType][1], prefix + "-restart", sizes[1], volume);
        addHeroVoice(soundHeroShout[heroType][2], prefix + "-doublejump", sizes[2], volume);
        addHeroVoice(soundHeroShout[heroType][3], prefix + "-falldie", sizes[3], volume);
        addHeroVoice(soundHeroShout[heroType][4], prefix + "-speed", sizes[4], volume);
        addHeroVoice(soundHeroShout[heroType][5], prefix + "-clear", sizes[5], volume);
        addHeroVoice(soundHeroShout[heroType][6], prefix + "-banana", sizes[6], volume);
        addHeroVoice(soundHeroShout[heroType][7], prefix + "-die1", sizes[7], volume);
        addHeroVoice(soundHeroShout[heroType][8], prefix + "-die2", sizes[8], volume);
    }
    /// <summary>
    /// Appends size new SoundTypes, numbered from 1. For example, file "bc-start" with size 2 loads
    /// "bc-start1.wav" and "bc-start2.wav". A size of 0 adds nothing and leaves the list empty.
    /// </summary>
    private void addHeroVoice(List<SoundType> voices, string file, int size, float volume) {
        for (int i = 1; i <= size; ++i) {
            SoundType voice = new SoundType();
            voice.set(Instance().load(file + i + ".wav"), volume);
            voices.Add(voice);
        }
    }

    /// <summary>
    /// Returns null without touching the pool when the sound or its clip is null. Otherwise it
    /// returns the source that is now playing.
    /// </summary>
    public AudioSource play(SoundType sound) {
        if (sound == null) return null;
        AudioClip clip = sound.get();
        if (clip == null) return null;

        // The source is recorded as playing before it is configured, so update will release it
        // once it stops.
        AudioSource aSource = _audioSourcePool.getObject();
        _playingSources.Add(aSource);

        aSource.volume = sound.getVolume();
        aSource.clip = clip;
        // Applies the current mute flag now, because a later setMute only reaches this source
        // through update.
        aSource.mute = _muted;

        // Cannot interrupt currently playing sound, we play in the _audioSourcePool.
        aSource.Play();

        // The caller may adjust the returned source. It stays in _playingSources until an update
        // call finds isPlaying false, and then it goes back to the pool and may be reused by a
        // later play.
        return aSource;
    }

    /// <summary>
    /// Must be called regularly, such as once per frame. Without it, sources are never returned to
    /// the pool, and setMute never reaches sounds already playing.
    /// </summary>
    public void update() {
        _playingSourcesBackup.Clear();
        foreach (AudioSource aSource in _playingSources) {
            // Any source that is no longer playing is released here, whether its clip ended or
            // something else stopped it.
            if(aSource.isPlaying) {
                // Reapplies the flag each call, so a setMute change reaches every sound still
                // playing within one update.
                aSource.mute = _muted;
                _playingSourcesBackup.Add(aSource); 
            } else {
                _audioSourcePool.releaseObject(aSource);
                // AudioClip can be cached, no need to unload.
            }
        }

        // Swaps the sets instead of copying, so that the rebuilt set becomes current and the old
        // one is cleared and reused on the next call.
        HashSet<AudioSource> tmp = _playingSources;
        _playingSources = _playingSourcesBackup;
        _playingSourcesBackup = tmp;
    }

    public void unload(AudioClip clip) {
    }

    /// <summary>
    /// Only records the flag. New sources take it in play, and playing sources take it on the next
    /// update.
    /// </summary>
    public void setMute(bool mute) {
        this._muted = mute;
    }

    // Get instance
    public static SoundManager Instance()
    {
        // Creates the manager on first use. That first call runs the constructor, which looks up
        // the pool object and calls reserve on the pool with 10.
        if( instance == null )
        {
            instance = new SoundManager();
        }
        return instance;
    }

    /// <summary>
    /// Builds a source with the same settings as the pool's factory delegate in the constructor,
    /// added to the same pool object.
    /// </summary>
    private AudioSource create() {
        AudioSource newAudioSource = _audioSourcePoolObject.AddComponent<AudioSource>();
        newAudioSource.volume = soundDefaultVolume;
        newAudioSource.bypassEffects = true;
        newAudioSource.bypassListenerEffects = true;
        newAudioSource.bypassReverbZones = true;
        newAudioSource.dopplerLevel = 0.0f; // No spatial sound effect.
        newAudioSource.playOnAwake = false;
        return newAudioSource;
    }
}
