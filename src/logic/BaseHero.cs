/*
 * Runs one hero's per-frame movement and action state machine on a lane-based platform, with
 * running rules on a Stage and walking and climbing rules on a Village. Jump and walk input goes
 * through two TwoWaysControllerAct instances whose callbacks call act(). act() holds most of the
 * transition rules, and it defers most requests made while airborne into _actNext until a landing.
 * update(seq) runs fixed steps in a set order: timers, action timeouts, lane tiles, gravity, boost
 * decay, long jump, movement and landing. Deadlines are stored as future sequence numbers and
 * compared against _lastSeq. Recording, scoring and life handling are empty virtual hooks for
 * subclasses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using misc;
using Math = System.Math;
using logic;

namespace logic {

public class BaseHero : Entity {
    /// <summary>
    /// Set once in the constructor from the platform's runtime type. NULL matches neither the stage
    /// nor the village branches, so proceedApplyVelocity moves nothing for it.
    /// </summary>
    private enum Where {NULL, VILLAGE, STAGE};
    public enum ActState {DONOTHING, START, RESPAWN, STOP, JUMP_UP, JUMP_DOWN, FALL_DOWN, RUN, DEAD, END, STAND, WALK_LEFT, WALK_RIGHT, CLIMB_HANG, CLIMB_LEFT, CLIMB_UP, CLIMB_DOWN, CLIMB_RIGHT, PUSHED_UP, HIT_BY, WIN, TALK, LAUGH, CRY};
    public enum HeroState {NORMAL, BURNING, INVINCIBLE};
    public enum HeroShout {START, RESTART, DOUBLEJUMP, FALLDOWN, SPEEDUP, SUCCESS, BANANA, DIE1, DIE2, COUNT};
    public enum HeroType {NONE, DT, SG, TK, PH, BC, BM, CN, MR, TD, KB, QT, RR, KJ, COUNT};
    /// <summary>
    /// FuncActed listeners run from act() only when an action really took effect, which is when
    /// _actCount grew.
    /// </summary>
    public delegate void FuncActed(ActState act);
    public delegate void FuncShout(HeroShout shout);
    public delegate void FuncChat(string text, float width);
    private Where _whereIam;
    protected Stage _stage;
    /// <summary>
    /// Sequence number of the previous update call, since update assigns it at the very end. Every
    /// deadline below is computed from it and compared against it.
    /// </summary>
    private uint _lastSeq;
    private float _lastHelpSignpostPosX;
    private Floor _lastHelpSignpostLane = Floor.NONE;
    private float _spawnPosX;
    private Floor _spawnLane = Floor.ONE;
    /// <summary>
    /// The deadlines start at uint.MaxValue, so a test such as `_lastSeq &gt;= _spawnSeq` stays
    /// false until the matching action sets a real value.
    /// </summary>
    private uint _spawnSeq = uint.MaxValue;
    private uint _runAfterSpawnSeq = uint.MaxValue;
    private uint _invincibleOverSeq = uint.MaxValue;
    private uint _deadAfterBurningSeq = uint.MaxValue;
    private uint _walkOverSeq = uint.MaxValue;
    /// <summary>
    /// Starts at 0, so the first speed-up shout is allowed at once. After that accX and addSpeed
    /// push it forward by heroSpeedUpShoutTermSec worth of sequences.
    /// </summary>
    private uint _speedUpShoutSeq;
    /// <summary>
    /// The jump controller maps up and down input to CLIMB_UP/CLIMB_DOWN or JUMP_UP/JUMP_DOWN. The
    /// walk controller maps left and right to climbing or walking moves.
    /// </summary>
    TwoWaysControllerAct _jumpCon = new TwoWaysControllerAct();
    TwoWaysControllerAct _walkCon = new TwoWaysControllerAct();
    private HeroType _heroType;
    private HeroState _heroState;
    private ActState _act;
    private ActState _actNext;
    private uint _actCount;
    private bool _isClimbingNow;
    /// <summary>
    /// _doubleJumped blocks a second air jump. _isDoubleJumpReserved keeps a too-early request so
    /// proceedLongJump can retry it. _doubleJumpMinSeqAmount is the minimum jump length in frames,
    /// raised to 24 after a strong push-up.
    /// </summary>
    private bool _doubleJumped;
    private bool _isDoubleJumpReserved;
    private int _doubleJumpMinSeqAmount;
    /// <summary>
    /// Effective speeds from the last stage movement step: base x velocity plus _addSpeedX, and raw
    /// y. CurrentSpeedX and getAnimationSpeedRate read them.
    /// </summary>
    private float _currentSpeedX;
    private float _currentSpeedY;
    /// <summary>
    /// _addSpeedXForOneFrame collects speed and slow tile bonuses and is cleared after one applied
    /// step. _addSpeedX is the lasting boost from accX, which addSpeed decays toward zero.
    /// </summary>
    private float _addSpeedXForOneFrame;
    private float _addSpeedX;
    private int _shieldCount;
    private bool _conditionClimbable;
    private FuncShout _funcShout;
    private FuncChat _funcChat;
    private List<FuncActed> _funcsActed = new List<FuncActed>();
    /// <summary>
    /// Position at the end of the previous update. checkLandingLane uses it with the current y to
    /// find a lane top crossed during this step.
    /// </summary>
    private Vector3 _prevPos;
    /// <summary>
    /// Seconds since the current airborne action began. It grows only while isJumpingState() is
    /// true and is read by the long jump, double jump and lane pass-through rules.
    /// </summary>
    private float _elapsedTimeForJumping;
    /// <summary>
    /// Filled by configurePhysics. Jump down and death reuse the up gravity, and _initialVelForDown
    /// is a small upward hop.
    /// </summary>
    private Vector3 _gravityForUp;
    private Vector3 _gravityForDown;
    private Vector3 _gravityForDead;
    private Vector3 _initialVelForUp;
    private Vector3 _initialVelForDown;
    /// <summary>
    /// Burning effect that follows the hero. It is detached before a replacement is made and when
    /// the burn ends.
    /// </summary>
    private Effect _burningEffect;
    public HeroType heroType {
        get {
            return _heroType;
        }
    }
    public HeroState CurrentHeroState {
        get {
            return _heroState;
        }
    }
    public ActState CurrentActState {
        get {
            return _act;
        }
    }
    /// <summary>
    /// Param of the last act() call that passed the guard checks, even when its case changed
    /// nothing.
    /// </summary>
    public float CurrentActParam {get; private set;}
    public uint ActCount {
        get {
            return _actCount;
        }
    }
    public uint InvincibleOverSeq {
        get {
            return _invincibleOverSeq;
        }
    }
    /// <summary>
    /// _stage stays null unless the platform is a Stage. Climbing and walking start inactive, and
    /// _doubleJumped starts true, so no air jump is possible until a ground jump or push-up clears
    /// it.
    /// </summary>
    public BaseHero(Platform platform, phys.BodyId id, HeroType heroType) {
        reset(platform, id, Common.heroRadius);
        _heroType = heroType;
        _stage = null;
        if (_platform is Stage) {
            _whereIam = Where.STAGE;
            _stage = _platform as Stage;
        } else if (_platform is Village) {
            _whereIam = Where.VILLAGE;
        } else {
            _whereIam = Where.NULL;
        }
        _heroState = HeroState.NORMAL;
        _act = ActState.DONOTHING;
        _actNext = ActState.DONOTHING;
        _isClimbingNow = false;
        _doubleJumped = true;
        _isDoubleJumpReserved = false;
        _doubleJumpMinSeqAmount = 0;
        _shieldCount = 0;
        // Chooses between climbing and jumping at the moment the controller fires.
        // _conditionClimbable is cleared at the end of every update, so it must be set again
        // during each frame that climbing should stay possible.
        _jumpCon.initialize(() => {
            if (_conditionClimbable) {
                act(ActState.CLIMB_UP);
            } else {
                act(ActState.JUMP_UP);
            }
        }, () => {
            if (_conditionClimbable) {
                act(ActState.CLIMB_DOWN);
            } else {
                act(ActState.JUMP_DOWN);
            }
        });
        // Horizontal input climbs sideways only while a climb is already in progress. Otherwise it
        // walks.
        _walkCon.initialize(() => {
            if (_isClimbingNow) {
                act(ActState.CLIMB_LEFT);
            } else {
                act(ActState.WALK_LEFT);
            }
        }, () => {
            if (_isClimbingNow) {
                act(ActState.CLIMB_RIGHT);
            } else {
                act(ActState.WALK_RIGHT);
            }
        });
        // Physics is derived from the shared lane spacing. Callers can call configurePhysics again
        // with a different spacing.
        configurePhysics(Common.lanesYDistance);
    }
    public override void release() {
    }
    public void setShieldCount(int count) {
        _shieldCount = count;
    }
    public void setConditionClimbable(bool con) {
        _conditionClimbable = con;
    }
    /// <summary>
    /// Records the input first, then passes it to the jump controller stamped with the previous
    /// update's sequence number.
    /// </summary>
    public void jump(TwoWaysControllerAct.State state, TwoWaysControllerAct.Dir dir) {
        recordInput(true, state, dir);
        _jumpCon.input(state, dir, _lastSeq);
    }
    public void walk(TwoWaysControllerAct.State state, TwoWaysControllerAct.Dir dir) {
        recordInput(false, state, dir);
        _walkCon.input(state, dir, _lastSeq);
    }
    /// <summary>
    /// Ends the jump input and clears the jump controller's reservation and all double-jump
    /// bookkeeping. Setting _doubleJumped to false allows one air jump again. The walk controller
    /// is not touched. needRecord is false when this is replayed from a recording.
    /// </summary>
    public void cancelAllInput(bool needRecord = false) {
        if (needRecord) {
            recordCancelInput();
        }
        _jumpCon.endInput();
        _jumpCon.resetReserved();
        _elapsedTimeForJumping = 0;
        _doubleJumped = false;
        _isDoubleJumpReserved = false;
        _doubleJumpMinSeqAmount = 0;
    }
    public void walkEnd() {
        _walkCon.endInput();
    }
    public void actStart() {
        act(ActState.START);
    }
    public void actRespawn() {
        act(ActState.RESPAWN);
    }
    /// <summary>
    /// Invincibility, burning, death, a respawn in progress, or a subclass reason from
    /// isInvincibleForAnyReason all make the hero immune to monster and obstacle hits and to
    /// burning.
    /// </summary>
    public bool isVulnerable() {
        if (_heroState == HeroState.INVINCIBLE ||
            _heroState == HeroState.BURNING ||
            _act == ActState.DEAD ||
            _act == ActState.RESPAWN ||
            isInvincibleForAnyReason()) {
            return false;
        }
        return true;
    }
    public bool isDead() {
        if (_act == ActState.DEAD) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Sets a knockback velocity based on the monster, then enters HIT_BY. Attribute 0 makes act()
    /// take a life or a shield, while Punch uses 3, which only plays a shout. With shields left,
    /// the hit effect and incident are skipped for Bat and the default case, but the knockback
    /// still applies. Example for Bat with _initialVelForUp.y = 10: velocity becomes (14, 4), a
    /// forward push, while the default case gives (-6, 8).
    /// </summary>
    public void hitByMonster(string monsterName) {
        if (!isVulnerable()) {
            return;
        }
        int attribute = 0;
        switch (monsterName) {
        case "Bat":
            if (_shieldCount <= 0) {
                addEffect(true, "BasicHitEffect", Vector3.zero);
                callIncident(Stage.Incident.PUSHBYMONSTER);
            }
            _velocity.y = _initialVelForUp.y * 0.4f;
            _velocity.x = _initialVelForUp.y * 1.4f;
            break;
        case "Punch":
            addEffect(true, "BasicHitEffect", Vector3.zero);
            callIncident(Stage.Incident.PUSHBYMONSTER);
            _velocity.y = _initialVelForUp.y * 0.95f;
            _velocity.x = 0;
            attribute = 3;
            break;
        default:
            if (_shieldCount <= 0) {
                addEffect(true, "BasicHitEffect", Vector3.zero);
                callIncident(Stage.Incident.PUSHBYMONSTER);
            }
            _velocity.y = _initialVelForUp.y * 0.8f;
            _velocity.x = -_initialVelForUp.y * 0.6f;
            break;
        }
        act(ActState.HIT_BY, attribute, true);
    }
    /// <summary>
    /// Unlike the hit methods, this only skips during RESPAWN. It ignores invincibility and
    /// burning. Banana peels use attribute 2, so act() plays the banana shout without taking a
    /// life. The forward speed is capped at running speed before scaling. An unknown name keeps the
    /// velocity and uses attribute 0. The method returns true even when act() then rejects HIT_BY,
    /// for example while DEAD.
    /// </summary>
    public bool pushedByObstacle(string obstacleName) {
        if (_act == ActState.RESPAWN) {
            return false;
        }
        int attribute = 0;
        switch (obstacleName) {
        case "BananaPeel":
            callIncident(Stage.Incident.HITBYOBSTACLE, 1);
            _velocity.y = _initialVelForUp.y * BananaPeel.basicBananaPeelCoef;
            _velocity.x = Mathf.Min(_velocity.x, Common.heroRunningSpeed) * BananaPeel.basicBananaSpeedRate;
            attribute = 2;
            break;
        case "BananaPeelBlue":
            callIncident(Stage.Incident.HITBYOBSTACLE, 1);
            _velocity.y = _initialVelForUp.y * BananaPeel.blueBananaPeelCoef;
            _velocity.x = Mathf.Min(_velocity.x, Common.heroRunningSpeed) * BananaPeel.blueBananaSpeedRate;
            attribute = 2;
            break;
        case "BananaPeelRed":
            callIncident(Stage.Incident.HITBYOBSTACLE, 1);
            _velocity.y = _initialVelForUp.y * BananaPeel.redBananaPeelCoef;
            _velocity.x = Mathf.Min(_velocity.x, Common.heroRunningSpeed) * BananaPeel.redBananaSpeedRate;
            attribute = 2;
            break;
        }
        act(ActState.HIT_BY, attribute, true);
        return true;
    }
    /// <summary>
    /// Each obstacle sets its own bounce. Fire, Trap and CircularSaw reverse the current x velocity
    /// with different strength. Bomb reverses it only when xDiff &gt; 0, so velocity.x = 5 with
    /// xDiff = 1 gives -6. Poop uses attribute 3, so no life is lost. An unknown name leaves
    /// velocity alone but still enters HIT_BY with attribute 0.
    /// </summary>
    public void hitByObstacle(string obstacleName, float xDiff = 0f) {
        if (!isVulnerable()) {
            return;
        }
        int attribute = 0;
        switch (obstacleName) {
        case "Fire":
            if (_shieldCount <= 0) {
                addEffect(true, "BasicHitEffect", Vector3.zero);
                callIncident(Stage.Incident.HITBYOBSTACLE);
            }
            _velocity.y = _initialVelForUp.y * 1.2f;
            _velocity.x = -_velocity.x * 0.2f;
            break;
        case "Trap":
        case "Trap2":
        case "TrapForest":
        case "TrapStatic":
        case "TrapMuted":
            if (_shieldCount <= 0) {
                addEffect(true, "TrapHitEffect", Vector3.zero);
                callIncident(Stage.Incident.HITBYOBSTACLE);
            }
            _velocity.y = _initialVelForUp.y * 0.8f;
            _velocity.x = -_velocity.x * 0.8f;
            break;
        case "CircularSaw":
            if (_shieldCount <= 0) {
                addEffect(true, "TrapHitEffect", Vector3.zero);
                callIncident(Stage.Incident.HITBYOBSTACLE);
            }
            _velocity.y = _initialVelForUp.y * 0.9f;
            _velocity.x = -_velocity.x * 1.2f;
            break;
        case "Bomb":
            if (_shieldCount <= 0) {
                addEffect(true, "TrapHitEffect", Vector3.zero);
                callIncident(Stage.Incident.HITBYOBSTACLE);
            }
            _velocity.y = _initialVelForUp.y * 1.2f;
            _velocity.x = _velocity.x * (xDiff > 0f ? -1.2f : 1.2f);
            break;
        case "Poop":
            callIncident(Stage.Incident.HITBYOBSTACLE, 2);
            _velocity.y = _initialVelForUp.y * 0.95f;
            _velocity.x = 0;
            attribute = 3;
            break;
        }
        act(ActState.HIT_BY, attribute, true);
    }
    /// <summary>
    /// Burning sets a death deadline in setState. While it lasts, actFromControl ignores input and
    /// updateVelocity slows the run. The old burning effect is detached before a new following one
    /// is created, so only the newest one tracks the hero.
    /// </summary>
    public void burn() {
        if (!isVulnerable()) {
            return;
        }
        setState(HeroState.BURNING);
        callIncident(Stage.Incident.BURN);
        if (_burningEffect != null) {
            _burningEffect.setFollowTarget(null);
        }
        _burningEffect = addEffect(true, "BurningEffect", Vector3.zero, 0f, true);
    }
    /// <summary>
    /// The shout fires only when the boost goes from zero to positive and the cooldown has passed.
    /// A positive sum is capped at min(2·|addSpeedX|, heroMaxAddSpeed) and never lowers an existing
    /// larger boost. A negative sum is floored at -heroRunningSpeed and never raises a lower one.
    /// Example: _addSpeedX = 3 and addSpeedX = 2 give combined 5, capped to 4, so the boost becomes
    /// 4, and repeating the call keeps it at 4. A sum of exactly 0, such as 3 + (-3), changes
    /// nothing.
    /// </summary>
    public void accX(float addSpeedX) {
        recordAccX(addSpeedX);
        if (_addSpeedX == 0f && addSpeedX > 0f && _lastSeq >= _speedUpShoutSeq) {
            shout(HeroShout.SPEEDUP);
            _speedUpShoutSeq = _lastSeq + (uint)(Common.heroSpeedUpShoutTermSec / Common.fixedDeltaTime);
        }
        float max = Mathf.Min(Mathf.Abs(addSpeedX) * 2f, Common.heroMaxAddSpeed);
        float combined = _addSpeedX + addSpeedX;
        if (combined > 0f) {
            combined = Mathf.Min(combined, max);
            _addSpeedX = Mathf.Max(_addSpeedX, combined);
        } else if (combined < 0f) {
            combined = Mathf.Max(combined, -Common.heroRunningSpeed);
            _addSpeedX = Mathf.Min(_addSpeedX, combined);
        }
    }
    /// <summary>
    /// A power of 2 is the strong push. It scales the launch by highJumperCoef and requires 24 jump
    /// frames before a double jump.
    /// </summary>
    public void pushUp(int power) {
        act(ActState.PUSHED_UP, power, true);
    }
    /// <summary>
    /// The STAND act is recorded before recording pauses, so a replay also ends standing.
    /// </summary>
    public void standAndPauseRecord() {
        act(ActState.STAND, 0, true);
        pauseRecord();
    }
    public void resumeRecordBeforeRun() {
        resumeRecord();
    }
    public void run() {
        act(ActState.RUN, 0, true);
    }
    public void end() {
        act(ActState.END);
    }
    /// <summary>
    /// Only WIN, LAUGH, CRY and TALK are accepted, and only while standing or at the end of the
    /// stage. Anything else is dropped silently.
    /// </summary>
    public void showFeeling(ActState feeling) {
        if (_act != ActState.STAND && _act != ActState.END) {
            return;
        }
        if (feeling != ActState.WIN && feeling != ActState.LAUGH && feeling != ActState.CRY && feeling != ActState.TALK) {
            return;
        }
        act(feeling);
    }
    public void shout(HeroShout heroShout) {
        if (_funcShout == null) {
            return;
        }
        _funcShout(heroShout);
    }
    public void chat(string text, float width = 0f) {
        if (_funcChat == null) {
            return;
        }
        _funcChat(text, width);
    }
    /// <summary>
    /// Kept only in tutorials. moveToSpawnPos later prefers this signpost over the last grounded
    /// position.
    /// </summary>
    public void setLastHelpSignpostPos(float posX, Floor floor) {
        if (_stage.Game.IsTutorial) {
            _lastHelpSignpostPosX = posX;
            _lastHelpSignpostLane = floor;
        }
    }
    /// <summary>
    /// Ignored once the platform is in GAMEOVER. Durations become deadlines: sequences = seconds /
    /// fixedDeltaTime, so 2 s at 0.02 s per step gives _lastSeq + 100. An invincibleSec of 0 uses
    /// the tutorial or normal default from _stage.Game. Switching to NORMAL leaves old deadlines in
    /// place; checkState only reads the one that matches the current state.
    /// </summary>
    private void setState(HeroState state, float invincibleSec = 0f) {
        if (_platform.StateController.CurrentState == Stage.State.GAMEOVER) {
            return;
        }
        switch (state) {
        case HeroState.NORMAL:
            break;
        case HeroState.BURNING:
            _deadAfterBurningSeq = _lastSeq + (uint)(Common.heroBurningSec / Common.fixedDeltaTime);
            break;
        case HeroState.INVINCIBLE:
            if (invincibleSec == 0f) {
                invincibleSec = _stage.Game.IsTutorial ? Common.heroInvincibleSecForTutorial : Common.heroInvincibleSec;
            }
            _invincibleOverSeq = _lastSeq + (uint)(invincibleSec / Common.fixedDeltaTime);
            break;
        }
        _heroState = state;
    }
    /// <summary>
    /// The guards first make DEAD accept only RESPAWN or START, RESPAWN accept only RUN or START,
    /// and END accept only the four feelings. Recording happens before the switch, so a request is
    /// recorded even if its case then defers or ignores it. Most cases store the request in
    /// _actNext while airborne, and checkLandingLane applies it on landing. Listeners run only if
    /// _actCount grew.
    /// </summary>
    private void act(ActState act, int param = 0, bool needRecord = false) {
        if (_platform.StateController.CurrentState == Stage.State.GAMEOVER) {
            return;
        }
        if (_act == ActState.DEAD && act != ActState.RESPAWN && act != ActState.START) { // dead after any action
            return;
        }
        if (_act == ActState.RESPAWN && act != ActState.RUN && act != ActState.START) { // runner ready after respawn
            return;
        }
        if (_act == ActState.END && act != ActState.WIN && act != ActState.LAUGH && act != ActState.CRY && act != ActState.TALK) {
            return;
        }
        if (needRecord) {
            recordAct(act, param, _velocity);
        }
        uint beforeActCount = _actCount;
        switch (act) {
        // A burning run keeps its current, decaying x speed and drops any vertical speed. A normal
        // run resets to exactly heroRunningSpeed.
        case ActState.RUN:
            if (isJumpingState()) {
                _actNext = act;
            } else {
                _actNext = ActState.DONOTHING;
                _act = act;
                _actCount++;
                if (_heroState == HeroState.BURNING) {
                    _velocity = new Vector3(_velocity.x, 0f, 0f);
                } else {
                    _velocity = new Vector3(Common.heroRunningSpeed, 0f, 0f);
                }
                petReady();
            }
            break;
        case ActState.STOP:
            if (isJumpingState()) {
                _actNext = act;
            } else {
                _actNext = ActState.DONOTHING;
                _act = act;
                _actCount++;
                _velocity = Vector3.zero;
                _addSpeedX = 0f;
            }
            break;
        // Ignored while airborne. The push adds to the current velocity instead of replacing it,
        // and resets the jump timer and double-jump state as a ground jump does.
        case ActState.PUSHED_UP:
            if (isJumpingState()) {
                break;
            }
            if (_whereIam == Where.STAGE) {
                _actNext = ActState.RUN;
            } else {
                _actNext = ActState.STAND;
            }
            _act = act;
            _actCount++;
            float vCoef = (param == 2) ? Common.highJumperCoef : 1f;
            _velocity += _initialVelForUp * vCoef;
            _elapsedTimeForJumping = 0;
            _doubleJumped = false;
            _isDoubleJumpReserved = false;
            _doubleJumpMinSeqAmount = (param == 2) ? 24 : 0;
            break;
        // Stage only. HIT_BY counts as airborne in isJumpingState, so gravity pulls the hero down
        // and landing resumes RUN. With attribute 0 and hearts enabled, a life is taken. Without a
        // shield, the state becomes DEAD directly, which skips the DEAD case and its second
        // subLife. With a shield, the shield is used, the knockback is replaced by a fixed bounce,
        // and a short invincibility starts for Hero instances.
        case ActState.HIT_BY:
            if (_whereIam != Where.STAGE) {
                break;
            }
            _actCount++;
            _elapsedTimeForJumping = 0f;
            petHold();
            if (!Settings.infiniteHearts && param == 0) {
                if (G.random.Next(0, 2) == 0) {
                    shout(HeroShout.DIE1);
                } else {
                    shout(HeroShout.DIE2);
                }
                subLife(1);
                if (_shieldCount <= 0) {
                    _actNext = ActState.DONOTHING;
                    _act = ActState.DEAD;
                    _spawnSeq = _lastSeq + (uint)(Common.heroRespawnIntervalSec / Common.fixedDeltaTime);
                } else {
                    _shieldCount--;
                    if (this is Hero) {
                        if (_shieldCount <= 0) {
                            // Turns the shield boost off once the last shield is used.
                            _stage.Game.boosts.turnOff(Boosts.Type.SHIELD);
                        }
                        _velocity.y = _initialVelForUp.y * 0.8f;
                        _velocity.x = -_initialVelForUp.y * 0.3f;
                        setState(HeroState.INVINCIBLE, Common.heroInvincibleSecAfterShield);
                        _actNext = ActState.RUN;
                        _act = act;
                    }
                }
            } else {
                if (param == 2) {
                    shout(HeroShout.BANANA);
                } else if (param == 3) {
                    shout(HeroShout.DIE2);
                }
                _actNext = ActState.RUN;
                _act = act;
            }
            break;
        case ActState.JUMP_UP:
            // Jumps are ignored in the last 16 lane units of a stage, which keeps the hero on its
            // lane at the finish.
            if (_whereIam == Where.STAGE && (uint)CurrentUnitPos > _stage.Game.StageLength - 16) {
                break;
            }
            // While airborne, only JUMP_UP, JUMP_DOWN, FALL_DOWN and PUSHED_UP can double jump;
            // HIT_BY cannot. After the one air jump is used, further requests are dropped and not
            // reserved. If the fall phase has not started or the minimum length is not reached,
            // the request is reserved, and proceedLongJump retries it each frame.
            if (isJumpingState()) {
                if (_act == ActState.JUMP_UP ||
                    _act == ActState.JUMP_DOWN ||
                    _act == ActState.FALL_DOWN ||
                    _act == ActState.PUSHED_UP) { // double jumping
                    if (!_doubleJumped) {
                        // Jump length in frames, clamped to 17..32 to index doubleJumpCoefs.
                        // Example at 0.02 s per step: 0.5 s gives 25, so coefs[25] is used, and
                        // 0.1 s gives 5, which is raised to 17.
                        int jumpingSeq = (int)(_elapsedTimeForJumping / Common.fixedDeltaTime);
                        const int tMin = 17;
                        const int tMax = 32;
                        jumpingSeq = Math.Max(Math.Min(jumpingSeq, tMax), tMin);
                        if (isLongJumpState() && jumpingSeq >= _doubleJumpMinSeqAmount) {
                            if (_whereIam == Where.STAGE) {
                                _actNext = ActState.RUN;
                            } else {
                                _actNext = ActState.STAND;
                            }
                            shout(HeroShout.DOUBLEJUMP);
                            addEffect(false, "DoubleJumpEffect", Vector3.zero, 0.25f, true);
                            _act = act;
                            _actCount++;
                            if (!Settings.unlimitedDoubleJump) {
                                _doubleJumped = true;
                            }
                            _isDoubleJumpReserved = false;
                            _doubleJumpMinSeqAmount = 0;
                            float coef = Common.doubleJumpCoefs[jumpingSeq];
                            // Downward speed is removed first, so the boost does not depend on how
                            // fast the hero was falling.
                            if (_velocity.y < 0f) {
                                _velocity.y = 0f;
                            }
                            _velocity.y += _initialVelForUp.y * coef;
                        } else {
                            _isDoubleJumpReserved = true;
                        }
                    }
                }
            } else {
                // No ground jump is allowed from a jumper tile.
                if ((uint)getCurrentLaneDatum(_floor) == (uint)LaneType.jumper) {
                    break;
                }
                if (_whereIam == Where.STAGE) {
                    _actNext = ActState.RUN;
                } else {
                    _actNext = ActState.STAND;
                }
                _act = act;
                _actCount++;
                _velocity += _initialVelForUp;
                _elapsedTimeForJumping = 0;
                _doubleJumped = false;
                _isDoubleJumpReserved = false;
                _doubleJumpMinSeqAmount = 0;
                showJumpMarkEffect(true);
            }
            break;
        case ActState.JUMP_DOWN:
            if (_whereIam == Where.STAGE && (uint)CurrentUnitPos > _stage.Game.StageLength - 16) {
                break;
            }
            // Ignored while airborne. A jump down cannot be reserved.
            if (isJumpingState()) {
                // do nothing
            } else {
                // Jumper tiles and the ends of slow or speed strips block jumping down. On an end
                // tile, the hero hops up by jumpDownEndCoef and any reserved jump input is
                // cleared. Elsewhere, the hero hops up to initialHeightForJumpDown and then falls
                // through the lane, because checkLandingLane holds off landing until
                // timeToPassThroughLane has passed.
                LaneDatum currentLaneData = getCurrentLaneDatum(_floor);
                if ((uint)currentLaneData == (uint)LaneType.jumper || (uint)currentLaneData == (uint)LaneType.slow_end || (uint)currentLaneData == (uint)LaneType.speed_end) {
                    break;
                }
                if (_whereIam == Where.STAGE) {
                    _actNext = ActState.RUN;
                } else {
                    _actNext = ActState.STAND;
                }
                _act = act;
                _actCount++;
                if ((uint)currentLaneData == (uint)LaneType.end) {
                    _jumpCon.resetReserved();
                    _velocity += _initialVelForUp * Common.jumpDownEndCoef;
                } else {
                    _velocity += _initialVelForDown;
                }                _elapsedTimeForJumping = 0;
                _doubleJumped = false;
                _isDoubleJumpReserved = false;
                _doubleJumpMinSeqAmount = 0;
                showJumpMarkEffect(false);
            }
            break;
        // Velocity is left unchanged here; updateVelocity's down gravity performs the fall.
        case ActState.FALL_DOWN:
            if (isJumpingState()) {
                _actNext = act;
            } else {
                if (_whereIam == Where.STAGE) {
                    _actNext = ActState.RUN;
                } else {
                    _actNext = ActState.STAND;
                }
                _act = act;
                _actCount++;
                _elapsedTimeForJumping = 0;
                _doubleJumped = false;
                _isDoubleJumpReserved = false;
                _doubleJumpMinSeqAmount = 0;
            }
            break;
        // START places the hero and clears speed. On a stage it uses the game's spawn lane. In the
        // village it uses floor ONE and snaps the camera to its target. checkAct turns START into
        // RUN or STAND on the next update.
        case ActState.START:
            _actNext = ActState.DONOTHING;
            _act = act;
            _actCount++;
            _velocity = Vector3.zero;
            _addSpeedX = 0;
            petHold();
            if (_whereIam == Where.STAGE) {
                setPos(new Vector3(Common.heroInitialPosX, 0, ZOrder.hero));
                moveToLane(_stage.Game.SpawnLane);
            } else {
                setPos(new Vector3(Common.heroInitialPosXForVillage, 0, ZOrder.hero));
                Village village = _platform as Village;
                moveToLane(Floor.ONE);
                village.Camera.resetPosToTarget();
            }
            break;
        // Stage only. With no lives left, the stage goes to GAMEOVER and the hero is left idle
        // with no speed. Otherwise the absolute-transform toggle is set for this frame before the
        // jump in position, then a usable spawn lane is found and the hero is moved there. This
        // must happen before moveToSpawnPos, which reads _spawnLane. Invincibility and a rest
        // deadline follow, after which checkAct switches to RUN.
        case ActState.RESPAWN:
            if (_whereIam != Where.STAGE) {
                break;
            }
            if (isLifeZero()) {
                transitStageState(Stage.State.GAMEOVER);
                _actNext = _act = ActState.DONOTHING;
                _velocity = Vector3.zero;
                _addSpeedX = 0;
                break;
            }
            _actNext = ActState.DONOTHING;
            _act = act;
            _actCount++;
            _velocity = Vector3.zero;
            _addSpeedX = 0;
            BodyState.toggleOnAbsoluteTransformForThisFrame();
            checkAndResetSpawnLane();
            moveToSpawnPos();
            petReset();
            setState(HeroState.INVINCIBLE);
            _runAfterSpawnSeq = _lastSeq + (uint)(_stage.Game.getRespawnRestSec() / Common.fixedDeltaTime);
            break;
        // Used for falling off, burning out and direct calls. HIT_BY without a shield reaches DEAD
        // without this case. Death gravity and drag continue in updateVelocity until checkAct sees
        // the respawn deadline.
        case ActState.DEAD:
            if (_whereIam != Where.STAGE) {
                break;
            }
            _actNext = ActState.DONOTHING;
            _act = act;
            _actCount++;
            if (!Settings.infiniteHearts) {
                subLife(1);
            }
            _elapsedTimeForJumping = 0f;
            _spawnSeq = _lastSeq + (uint)(Common.heroRespawnIntervalSec / Common.fixedDeltaTime);
            petHold();
            break;
        // Deferred until landing. Completing the stage happens here. updateVelocity zeroes x every
        // frame while in END, so the running speed set here is overwritten on the next update.
        case ActState.END:
            if (_whereIam != Where.STAGE) {
                break;
            }
            if (isJumpingState()) {
                _actNext = act;
            } else {
                _actNext = ActState.DONOTHING;
                _act = act;
                transitStageState(Stage.State.COMPLETE);
                _actCount++;
                _velocity = new Vector3(Common.heroRunningSpeed, 0, 0);
                _elapsedTimeForJumping = 0;
                petHold();
            }
            break;
        case ActState.STAND:
        case ActState.CLIMB_HANG:
        case ActState.WIN:
        case ActState.TALK:
        case ActState.LAUGH:
        case ActState.CRY:
            // While airborne, these stop all motion at once, so the hero drops straight down under
            // gravity, and the request waits in _actNext for the landing.
            if (isJumpingState()) {
                _velocity = Vector3.zero;
                _addSpeedX = 0;
                _actNext = act;
            } else {
                _actNext = ActState.DONOTHING;
                _act = act;
                _actCount++;
                _velocity = Vector3.zero;
                _addSpeedX = 0;
                _elapsedTimeForJumping = 0;
            }
            break;
        // A walk step lasts heroWalkOverSeqCount sequences, a count of steps and not seconds.
        // checkAct then applies _actNext, which is a hang if climbing and a stand otherwise, and
        // polls the walk controller to continue a held direction.
        case ActState.WALK_LEFT:
        case ActState.CLIMB_LEFT:
            if (isJumpingState()) {
                _actNext = act;
            } else {
                _actNext = _isClimbingNow ? ActState.CLIMB_HANG : ActState.STAND;
                _act = act;
                _actCount++;
                _velocity = new Vector3(-Common.heroWalkingSpeed, 0, 0);
                _addSpeedX = 0;
                _elapsedTimeForJumping = 0;
                _walkOverSeq = _lastSeq + Common.heroWalkOverSeqCount;
            }
            break;
        case ActState.WALK_RIGHT:
        case ActState.CLIMB_RIGHT:
            if (isJumpingState()) {
                _actNext = act;
            } else {
                _actNext = _isClimbingNow ? ActState.CLIMB_HANG : ActState.STAND;
                _act = act;
                _actCount++;
                _velocity = new Vector3(Common.heroWalkingSpeed, 0, 0);
                _addSpeedX = 0;
                _elapsedTimeForJumping = 0;
                _walkOverSeq = _lastSeq + Common.heroWalkOverSeqCount;
            }
            break;
        // Starts or continues climbing. Vertical speed equals walking speed, and checkAct updates
        // _floor when the hero crosses a lane height during the step.
        case ActState.CLIMB_UP:
            if (isJumpingState()) {
                _actNext = act;
            } else {
                _actNext = ActState.CLIMB_HANG;
                _act = act;
                _actCount++;
                _velocity = new Vector3(0f, Common.heroWalkingSpeed, 0);
                _addSpeedX = 0;
                _elapsedTimeForJumping = 0;
                _walkOverSeq = _lastSeq + Common.heroWalkOverSeqCount;
                _isClimbingNow = true;
            }
            break;
        case ActState.CLIMB_DOWN:
            if (isJumpingState()) {
                _actNext = act;
            } else {
                _actNext = ActState.CLIMB_HANG;
                _act = act;
                _actCount++;
                _velocity = new Vector3(0f, -Common.heroWalkingSpeed, 0);
                _addSpeedX = 0;
                _elapsedTimeForJumping = 0;
                _walkOverSeq = _lastSeq + Common.heroWalkOverSeqCount;
                _isClimbingNow = true;
            }
            break;
        case ActState.DONOTHING:
            break;
        }
        // Set for every call that passed the guards, including deferred or ignored ones.
        CurrentActParam = param;
        if (_actCount > beforeActCount) {
            runFuncActed(act);
        }
    }
    /// <summary>
    /// Polls both controllers after a landing, so input that is still held acts again. A burning
    /// hero takes no input.
    /// </summary>
    private void actFromControl() {
        if (_heroState == HeroState.BURNING) {
            return;
        }
        _jumpCon.actFromInput(_lastSeq);
        _walkCon.actFromInput(_lastSeq);
    }
    /// <summary>
    /// An invincible hero never falls through floor ONE, so a fresh respawn over a gap on the
    /// bottom lane keeps its footing.
    /// </summary>
    private bool checkHeroFallDown(Floor floor) {
        return checkFallDown(floor) &&
            !(floor == Floor.ONE && _heroState == HeroState.INVINCIBLE);
    }
    /// <summary>
    /// Grounded states only. On a stage, the hero falls only while running and more than 12 units
    /// before the end. Speed and slow tiles add a one-frame bonus that proceedApplyVelocity
    /// consumes in the same update. In the village, standing or walking over a gap starts a fall.
    /// </summary>
    private void checkLane() {
        if (isJumpingState()) {
            return;
        }
        if (_whereIam == Where.STAGE) {
            if (CurrentActState == ActState.RUN &&
                (uint)CurrentUnitPos < _stage.Game.StageLength - 12 &&
                checkHeroFallDown(_floor)) {
                act(ActState.FALL_DOWN);
            }
            LaneDatum currentLaneData = getCurrentLaneDatum(_floor);
            if ((uint)currentLaneData == (uint)LaneType.speed || (uint)currentLaneData == (uint)LaneType.speed_end) {
                _addSpeedXForOneFrame += Common.speedTileSpeed;
            } else if ((uint)currentLaneData == (uint)LaneType.slow || (uint)currentLaneData == (uint)LaneType.slow_end) {
                _addSpeedXForOneFrame += Common.slowTileSpeed;
            }
        } else {
            if ((CurrentActState == ActState.STAND ||
                CurrentActState == ActState.WALK_LEFT ||
                CurrentActState == ActState.WALK_RIGHT)) {
                if (checkHeroFallDown(_floor)) {
                    act(ActState.FALL_DOWN);
                }
            }
        }
    }
    /// <summary>
    /// Picks the gravity for the current action and adds it for one fixed step. DEAD also slows x
    /// in proportion to speed, three times harder when moving forward: vx = 10 at dt 0.02 loses
    /// 0.6. A burning runner loses heroRunningSpeed over heroBurningSec in a straight line.
    /// </summary>
    private void updateVelocity() {
        float dt = Common.fixedDeltaTime;
        Vector3 accVel = new Vector3();
        if (_act == ActState.JUMP_UP) {
            accVel = _gravityForUp * dt;
        } else if (_act == ActState.HIT_BY) {
            accVel = _gravityForUp * dt;
        } else if (_act == ActState.PUSHED_UP) {
            accVel = _gravityForUp * dt;
        } else if (_act == ActState.JUMP_DOWN) {
            accVel = _gravityForDown * dt;
        } else if (_act == ActState.FALL_DOWN) {
            accVel = _gravityForDown * dt;
        } else if (_act == ActState.DEAD) {
            accVel = _gravityForDead * dt;
            accVel.x = _velocity.x * dt * (_velocity.x > 0f ? -3f : -1f);
        } else if (_act == ActState.END) {
            _velocity.x = 0;
        }
        if (_heroState == HeroState.BURNING && isRunningState()) {
            accVel.x = -Common.heroRunningSpeed / Common.heroBurningSec * dt;
        }
        _velocity += accVel;
        // Above the normal launch speed, for example after push-ups stacked on a jump, gravity is
        // applied an extra airFrictionCoef times to cut the rise.
        if (_velocity.y > _initialVelForUp.y) {
            _velocity.y += accVel.y * Common.airFrictionCoef;
        }
    }
    /// <summary>
    /// Only while running or airborne on a stage, the boost moves toward zero by
    /// heroRestorationAccX per second. Example: a boost of 3 at rate 6 and dt 0.02 drops 0.12 per
    /// frame and reaches 0 after 25 frames. When it reaches zero, the shout cooldown restarts, so
    /// the next speed-up shout is delayed.
    /// </summary>
    private void addSpeed() {
        if (_whereIam != Where.STAGE) { 
            return;
        }
        if (!isRunningState()) {
            return;
        }
        bool needShout = false;
        float dt = Common.fixedDeltaTime;
        if (_addSpeedX > 0f) {
            _addSpeedX -= Common.heroRestorationAccX * dt;
            if (_addSpeedX <= 0f) {
                _addSpeedX = 0;
                needShout = true;
            }
        } else if (_addSpeedX < 0f) {
            _addSpeedX += Common.heroRestorationAccX * dt;
            if (_addSpeedX >= 0f) {
                _addSpeedX = 0;
                needShout = true;
            }
        }
        if (needShout) {
            _speedUpShoutSeq = _lastSeq + (uint)(Common.heroSpeedUpShoutTermSec / Common.fixedDeltaTime);
        }
    }
    /// <summary>
    /// After the rising phase, part of gravity is cancelled each step, which slows the fall. A
    /// reserved double jump is retried here each frame.
    /// </summary>
    private void proceedLongJump() {
        if (!isLongJumpState()) {
            return;
        }
        float dt = Common.fixedDeltaTime;
        _velocity -= _gravityForDown * Common.longJumpCoef * dt;
        if (_isDoubleJumpReserved) {
            act(ActState.JUMP_UP);
        }
    }
    /// <summary>
    /// A long jump starts once the hero is no longer rising and timeUnitDelta has passed. The
    /// half-step tolerance absorbs float error in the summed _elapsedTimeForJumping.
    /// </summary>
    private bool isLongJumpState() {
        if (_elapsedTimeForJumping < Common.timeUnitDelta + Common.fixedDeltaTime / 2f) {
            return false;
        }
        if (_velocity.y > 0f) {
            return false;
        }
        return true;
    }
    /// <summary>
    /// The set of airborne actions. Deferral in act(), landing checks, the jump timer and lane fall
    /// checks all depend on it.
    /// </summary>
    private bool isJumpingState() {
        if (_act == ActState.JUMP_DOWN || _act == ActState.JUMP_UP || _act == ActState.PUSHED_UP || _act == ActState.HIT_BY || _act == ActState.FALL_DOWN) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// On a stage, the hero moves only while above y = -4.8. For one step the velocity is swapped
    /// for the effective one, base plus boost plus tile bonus, and then the base is restored, so
    /// boosts never build up inside _velocity. The first time the hero drops to the limit outside a
    /// tutorial, the bottom-margin incident fires. In the village, x is clamped at both margins,
    /// and sinking below the floor is stopped by snapping back to floor ONE.
    /// </summary>
    private void proceedApplyVelocity() {
        if (_whereIam == Where.STAGE) {
            float limitY = -4.8f;
            if (Transform.position.y > limitY) {
                Vector3 velLeftover = _velocity;
                _currentSpeedX = _velocity.x + _addSpeedX;
                _currentSpeedY = _velocity.y;
                _velocity = new Vector3(_currentSpeedX + _addSpeedXForOneFrame, _velocity.y, _velocity.z);
                _addSpeedXForOneFrame = 0f;
                applyVelocity();
                _velocity = velLeftover;
                if (Transform.position.y <= limitY && !_stage.Game.IsTutorial) {
                    callIncident(Stage.Incident.OVERTHEBOTTOMMARGIN);
                }
            }
        } else if (_whereIam == Where.VILLAGE) {
            UnitPos unitPos = CurrentUnitPos;
            if (unitPos <= Village.LeftMargin) {
                _velocity.x = Mathf.Max(_velocity.x, 0f);
            }
            if (unitPos >= Village.RightMargin) {
                _velocity.x = Mathf.Min(_velocity.x, 0f);
            }
            if (Transform.position.y - _radius <= Common.lanesInitialHeight) {
                _velocity.y = Mathf.Max(_velocity.y, 0f);
                moveToLane(Floor.ONE);
            }
            applyVelocity();
        }
    }
    /// <summary>
    /// Runs only while airborne and not rising. For jumps and push-ups over normal tiles, landing
    /// is held off until timeToPassThroughLane so the hero first leaves its own lane; this is how
    /// jumping down passes through it.
    /// </summary>
    private void checkLandingLane() {
        if (!isJumpingState()) {
            return;
        }
        if (_velocity.y > 0) {
            return;
        }
        if (_whereIam == Where.STAGE) {
            if ((uint)getCurrentLaneDatum(_floor) != (uint)LaneType.end && (uint)getCurrentLaneDatum(_floor) != (uint)LaneType.jumper &&
                (_act == ActState.PUSHED_UP || _act == ActState.JUMP_DOWN || _act == ActState.JUMP_UP)) { // stick
                if (_elapsedTimeForJumping < Common.timeToPassThroughLane) {
                    return;
                }
            }
        } else {
            if (!(_floor == Floor.ONE) &&
                (_act == ActState.PUSHED_UP || _act == ActState.JUMP_DOWN || _act == ActState.JUMP_UP)) { // stick
                if (_elapsedTimeForJumping < Common.timeToPassThroughLane) {
                    return;
                }
            }
        }
        // A landing happens when a lane top (lane y + radius) lies between the previous and
        // current y, widened on both sides by extraSpace of 1.1 grid cells, for example 0.011 when
        // discreteRatio is 100. Lanes are scanned from the bottom, and the first lane crossed
        // wins.
        float currentY = Transform.position.y;
        float beforeY = _prevPos.y;
        float extraSpace = 1f / Common.discreteRatio + 0.1f / Common.discreteRatio;
        for (Floor i = Floor.ONE; (int)i <= _platform.LanesCount; i++) { // from down to up
            Lane lane = _platform.getLane(i);
            float laneY = lane.Transform.position.y + _radius;
            if (beforeY + extraSpace > laneY &&
                laneY > currentY - extraSpace) { // landing
                // A gap at the crossed lane ends the scan without a landing, so lanes above it are
                // not tested this frame.
                if (checkHeroFallDown(i)) {
                    break;
                }
                moveToLane(i);
                callIncident(Stage.Incident.HEROLAND);
                addEffect(false, "LandSmokeEffect", new Vector3(0, -_radius), 0.25f);
                _elapsedTimeForJumping = 0;
                _isDoubleJumpReserved = false;
                _doubleJumpMinSeqAmount = 0;
                // _act is cleared directly first so act(_actNext) is not seen as airborne and
                // deferred again, and held input then acts at once.
                _act = ActState.DONOTHING;
                act(_actNext);
                actFromControl();
                break;
            } else {
                // The hero was already below the bottom lane top at the previous step without
                // landing, so this counts as falling out of the level.
                if (i == Floor.ONE && laneY > beforeY) {
                    act(ActState.DEAD); // if the hero fall downs
                }
            }
        }
    }
    /// <summary>
    /// Invincibility ends at its deadline. A burn kills at its deadline, and the deadline is reset
    /// to uint.MaxValue so DEAD is requested only once per burn.
    /// </summary>
    private void checkState() {
        if (_heroState == HeroState.INVINCIBLE) {
            if (_lastSeq >= _invincibleOverSeq) {
                setState(HeroState.NORMAL);
            }
        } else if (_heroState == HeroState.BURNING) {
            if (_lastSeq >= _deadAfterBurningSeq) {
                _deadAfterBurningSeq = uint.MaxValue;
                if (_burningEffect != null) {
                    _burningEffect.setFollowTarget(null);
                }
                _burningEffect = null;
                act(ActState.DEAD);
            }
        }
    }
    /// <summary>
    /// Handles timed actions. START moves on the next frame, DEAD waits for _spawnSeq, RESPAWN
    /// waits for the rest and can add the maximum boost, and walk steps end at _walkOverSeq.
    /// </summary>
    private void checkAct() {
        if (_act == ActState.START) {
            if (_whereIam == Where.STAGE) {
                act(ActState.RUN);
            } else {
                act(ActState.STAND);
            }
        } else if (_act == ActState.DEAD) {
            if (_lastSeq >= _spawnSeq) {
                doAfterDead();
            }
        } else if (_act == ActState.RESPAWN) {
            if (_lastSeq >= _runAfterSpawnSeq) {
                act(ActState.RUN);
                if (_stage.Game.needRespawnSpeedUp()) {
                    accX(Common.heroMaxAddSpeed);
                }
            }
        } else if (_act == ActState.WALK_LEFT || _act == ActState.WALK_RIGHT) {
            if (_lastSeq >= _walkOverSeq) {
                act(_actNext);
                _walkCon.actFromInput(_lastSeq);
            }
        } else if (_act == ActState.CLIMB_UP || _act == ActState.CLIMB_DOWN || _act == ActState.CLIMB_LEFT || _act == ActState.CLIMB_RIGHT) {
            // During a climb step, the lane index follows y. Going below the current lane top
            // moves down one floor, but never below floor 1. Going more than
            // lanesYDistanceForVillage above it moves up one floor.
            if (_lastSeq < _walkOverSeq) { // Change Lane
                float currentLaneY = _platform.getLane(CurrentLane).Transform.position.y + _radius;
                float y = Transform.position.y;
                if (y < currentLaneY && (int)CurrentLane > 1) { // jump down
                    _floor = (Floor)((int)CurrentLane - 1);
                } else if (y > currentLaneY + Common.lanesYDistanceForVillage) { // jump up
                    _floor = (Floor)((int)CurrentLane + 1);
                }
            } else { // previous step is over
                // When the step ends, climbing continues only if climbing was allowed this frame.
                // Then the controller on the same axis is polled to chain the next step, and
                // otherwise the hero falls.
                if (_conditionClimbable) { // keep to wait
                    ActState stepAct = _act;
                    act(_actNext);
                    if (stepAct == ActState.CLIMB_UP || stepAct == ActState.CLIMB_DOWN) {
                        _jumpCon.actFromInput(_lastSeq);
                    } else if (stepAct == ActState.CLIMB_LEFT || stepAct == ActState.CLIMB_RIGHT) {
                        _walkCon.actFromInput(_lastSeq);
                    }
                } else {
                    _isClimbingNow = false;
                    act(ActState.FALL_DOWN);
                }
            }
        } else {
            // Grounded, non-timed states remember the current x and lane as the next respawn
            // point.
            if (!isJumpingState()) {
                _spawnPosX = Transform.position.x;
                _spawnLane = _floor;
            }
            checkGameProcess();
        }
    }
    private void resetConditions() {
        _conditionClimbable = false;
    }
    /// <summary>
    /// Looks downward from the remembered lane for a non-empty tile, then upward from the lane
    /// above it. If every lane is empty, the original lane is kept. Example: lane 3 and lane 2
    /// empty, lane 1 solid gives lane 1.
    /// </summary>
    private void checkAndResetSpawnLane() {
        int originalLane = (int)_spawnLane;
        while (_spawnLane >= Floor.ONE) {
            if ((uint)getCurrentLaneDatum(_spawnLane) != (uint)LaneType.empty) {
                return;
            }
            _spawnLane--;
        }
        _spawnLane = (Floor)(originalLane + 1);
        while (_spawnLane <= (Floor)_platform.LanesCount) {
            if ((uint)getCurrentLaneDatum(_spawnLane) != (uint)LaneType.empty) {
                return;
            }
            _spawnLane++;
        }
        _spawnLane = (Floor)originalLane;
    }
    /// <summary>
    /// Respawns one lane unit behind the remembered x. In tutorials, if the hero died less than 12
    /// units past a help signpost, it respawns 8 units before the signpost on the signpost's lane
    /// instead. Example: signpost at 100 units and spawn x at 105 gives 92. A signpost x of 0
    /// counts as unset.
    /// </summary>
    private void moveToSpawnPos() {
        float posX = _spawnPosX - Common.laneUnitWidth * 1f;
        Floor floor = _spawnLane;
        if (_lastHelpSignpostPosX != 0f &&
            _lastHelpSignpostLane != Floor.NONE &&
            _lastHelpSignpostPosX + Common.laneUnitWidth * 12f >
            _spawnPosX) {
            posX = _lastHelpSignpostPosX - Common.laneUnitWidth * 8f;
            floor = _lastHelpSignpostLane;
        }
        moveToLane(floor);
        setPosX(posX);
    }
    /// <summary>
    /// Recording and playback hooks do nothing here. Subclasses override them to store inputs,
    /// acts, effects and boosts.
    /// </summary>
    protected virtual void pauseRecord() {
    }
    protected virtual void resumeRecord() {
    }
    protected virtual void recordCancelInput() {
    }
    protected virtual void recordInput(bool isJump, TwoWaysControllerAct.State state, TwoWaysControllerAct.Dir dir) {
    }
    protected virtual void recordAct(ActState act, int param, Vector3 velocity) {
    }
    protected virtual void recordEffect(string name, Vector3 diff, float lifetime, bool follow) {
    }
    protected virtual void recordAccX(float addSpeedX) {
    }
    public virtual void pauseRecordedPlay() {
    }
    public virtual void resumeRecordedPlay() {
    }
    public virtual void recordPoint(int currentPoints) {
    }
    /// <summary>
    /// The replay entry points below apply recorded data without calling the record hooks again,
    /// except accXFromRecorded, which goes through accX and so still calls recordAccX.
    /// </summary>
    protected void cancelInputFromRecorded() {
        cancelAllInput(false);
    }
    protected void inputFromRecorded(bool isJump, TwoWaysControllerAct.State state, TwoWaysControllerAct.Dir dir) {
        if (isJump) {
            _jumpCon.input(state, dir, _lastSeq);
        } else {
            _walkCon.input(state, dir, _lastSeq);
        }
    }
    /// <summary>
    /// Restores the recorded velocity before calling act(), so the action starts from the same
    /// motion as when it was recorded.
    /// </summary>
    protected void actFromRecorded(ActState act, int param, Vector3 velocity) {
        _velocity = velocity;
        this.act(act, param);
    }
    protected void addEffectFromRecorded(string name, Vector3 diff, float lifetime, bool follow) {
        addEffect(false, name, diff, lifetime, follow);
    }
    protected void accXFromRecorded(float addSpeedX) {
        accX(addSpeedX);
    }
    public bool isRunningState() {
        if (_act == ActState.RUN || isJumpingState()) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Compares y exactly with the lane top truncated to the discrete grid, so it holds only when
    /// the position is also on that grid value.
    /// </summary>
    public bool isOnCurrentLane() {
        Lane lane = _platform.getLane(_floor);
        float laneY = lane.Transform.position.y + _radius;
        float laneYOnGrid = (long)(laneY * Common.discreteRatio) / Common.discreteRatio;
        if (Transform.position.y == laneYOnGrid) {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Outside RUN, at exactly running speed or when not moving forward, the rate is 1. Otherwise
    /// it is the speed ratio capped at 2: 7.5 against 5 gives 1.5, and 12 against 5 gives 2.
    /// </summary>
    public float getAnimationSpeedRate() {
        if (_act != ActState.RUN) {
            return 1f;
        }
        if (_currentSpeedX == Common.heroRunningSpeed) {
            return 1f;
        }
        if (_currentSpeedX <= 0f) {
            return 1f;
        }
        return Mathf.Min(_currentSpeedX / Common.heroRunningSpeed, 2f);
    }
    public float CurrentSpeedX { // CurrentSpeed = CurrentVelocity.x + AddSpeed.x
        get {
            return _currentSpeedX;
        }
    }
    public float CurrentSpeedY {
        get {
            return _currentSpeedY;
        }
    }
    /// <summary>
    /// Listeners are appended, never removed, and are called in order of registration.
    /// </summary>
    public void pushFuncActed(FuncActed func) {
        _funcsActed.Add(func);
    }
    protected void runFuncActed(ActState act) {
        foreach (FuncActed func in _funcsActed) {
            func(act);
        }
    }
    public void setFuncShout(FuncShout func) {
        _funcShout = func;
    }
    public void setFuncChat(FuncChat func) {
        _funcChat = func;
    }
    /// <summary>
    /// The order matters. Timers run before actions. Tile bonuses are gathered before movement uses
    /// them. The jump timer grows after the move and before the landing check. _prevPos is saved
    /// after the landing for the next crossing test. _lastSeq is updated near the end, so deadlines
    /// set during this update count from the previous sequence. Conditions are cleared last so
    /// climbing must be reasserted every frame.
    /// </summary>
    public override void update(uint seq) {
        if (_platform.StateController.CurrentState == Stage.State.GAMEOVER) {
            return;
        }
        checkState();
        checkAct();
        checkLane();
        updateVelocity();
        addSpeed();
        proceedLongJump();
        proceedApplyVelocity();
        if (isJumpingState()) {
            _elapsedTimeForJumping += Common.fixedDeltaTime;
        }
        checkLandingLane();
        _prevPos = Transform.position;
        _lastSeq = seq;
        resetConditions();
    }
    protected virtual void transitStageState(int stageState) {
    }
    protected virtual void callIncident(int incident, int attribute = 0) {
    }
    public virtual int getPoints() {
        return 0;
    }
    protected virtual void subLife(int i) {
    }
    protected virtual bool isLifeZero() {
        return false;
    }
    protected virtual bool isInvincibleForAnyReason() {
        return false;
    }
    protected virtual void petReady() {
    }
    protected virtual void petHold() {
    }
    protected virtual void petReset() {
    }
    protected virtual void doAfterDead() {
    }
    protected virtual void checkGameProcess() {
    }
    /// <summary>
    /// Uses constant-gravity kinematics. To rise a height d = lane spacing + extra in time t: g =
    /// -2d/t², and launch speed v = sqrt(2|g|d) = 2d/t. Example: d = 2 and t = 0.5 give g = -16 and
    /// v = 8. The jump-down hop uses the same gravity for initialHeightForJumpDown. The results are
    /// also written to Common statics for other code.
    /// </summary>
    public void configurePhysics(float lanesYDistance) {
        float extraD = lanesYDistance + Common.extraHeightForJumpUp;
        _gravityForUp = new Vector3(0f, -2f * extraD / (Common.timeToReachLane * Common.timeToReachLane), 0f);
        _initialVelForUp = new Vector3(0f, (float)(Math.Pow(-2f * _gravityForUp.y * extraD, 0.5f)), 0f);
        _gravityForDown = _gravityForUp;
        _initialVelForDown = new Vector3(0f, (float)(Math.Pow(-2f * _gravityForDown.y * Common.initialHeightForJumpDown, 0.5f)), 0f);
        _gravityForDead = _gravityForUp;
        Common.gravity = _gravityForUp;
        Common.initialVelForOneLaneJump = _initialVelForUp;
    }
    /// <summary>
    /// Records the effect when asked, then spawns it at position + diff. A lifetime of 0 keeps the
    /// effect's own default. follow attaches it to the hero. The effect is returned so callers such
    /// as burn can detach it later.
    /// </summary>
    protected virtual Effect addEffect(bool needRecord, string name, Vector3 diff, float lifetime = 0f, bool follow = false) {
        if (needRecord) {
            recordEffect(name, diff, lifetime, follow);
        }
        Effect effect = _platform.EffectManager.addEffect(name, Transform.position + diff);
        if (lifetime != 0f) {
            effect.setLifeTime(lifetime);
        }
        if (follow) {
            effect.setFollowTarget(this);
        }
        return effect;
    }
    /// <summary>
    /// Marks the centre of the current tile: index·width + width/2, so tile 7 with width 1 gives x
    /// = 7.5 at the lane's y. Nothing is shown over an empty tile. Smoke is added only for jumps
    /// up.
    /// </summary>
    protected virtual void showJumpMarkEffect(bool needSmoke) {
        Lane lane = _platform.getLane(CurrentLane);
        int laneIndex = (int)CurrentUnitPos;
        LaneDatum currentLaneData = lane.getDatum(CurrentUnitPos);
        if ((uint)currentLaneData == (uint)LaneType.empty) {
            return;
        }
        float y = lane.Transform.position.y;
        float x = laneIndex * Common.laneUnitWidth + 0.5f * Common.laneUnitWidth;
        Effect effect = _platform.EffectManager.addEffect("JumpMarkEffect", new Vector2(x, y));
        effect.setLifeTime(1.5f);
        if (!needSmoke) {
            return;
        }
        effect = _platform.EffectManager.addEffect("JumpSmokeEffect", new Vector2(x, y));
        effect.setLifeTime(0.7f);
    }
}

}
