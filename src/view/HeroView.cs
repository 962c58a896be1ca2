/*
 * Draws one hero, either the local player's or another hero, as a sprite GameObject and keeps it
 * matched to the logic hero each frame. Position comes from the camera's render state. The hero's
 * state drives dissolving and blinking, and the view also fades the alpha in, fades tints back to
 * white, spawns trail ghosts, places a shadow on the lane below and shows a points badge. The
 * constructor sets per-category flags, builds the GameObject and registers callbacks on the hero
 * for acts, shouts and chat. Only the local hero also gets incident and boost callbacks, which
 * play sounds and drive animators. Once the hero's body is missing from the render state, the
 * GameObject is destroyed and every per-frame method returns early.
 */
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using phys;
using logic;
using System;
using System.Collections.Generic;

namespace view
{
    public class HeroView : View
    {
        /// <summary>
        /// Shader property id looked up once. The burning effect writes it through _material.
        /// </summary>
        private static readonly int dissolveAmountID = Shader.PropertyToID("_DissolveAmount");

        private bool _isMyHero;
        private BaseHero _baseHero;
        private GameObject _hero;
        private SpriteRenderer _sprRndr;
        /// <summary>
        /// Only the RGB of this field is used. Alpha is tracked separately in _currentHeroAlpha,
        /// and the sprite colour is always rebuilt from both.
        /// </summary>
        private Color _currentHeroColor;
        private float _currentHeroAlpha;
        /// <summary>
        /// The alpha the fade-in stops at: 1 by default and 0.5 for the "recorded" category.
        /// </summary>
        private float _normalStatusAlpha;
        private UnityEngine.Transform _heroTransform;
        private UnityEngine.Transform _shadowTransform;
        private logic.Platform _platform;
        /// <summary>
        /// Burn progress in units of Common.heroBurningSec. It is reset to 0 whenever the hero
        /// state changes.
        /// </summary>
        private float _burningAmount;
        private BaseHero.HeroState _prevHeroState;
        /// <summary>
        /// Seconds since the last trail ghost. It is reset only when a ghost is actually spawned.
        /// </summary>
        private float _secAccumedGhost;
        private HeroBehaviour _heroBehaviour;
        private Material _material;
        private Animator _animator;
        private bool _isPaused;
        private bool _needShadow;
        private bool _needPoints;
        private Animator _boostAnimator;
        /// <summary>
        /// Render sequence that must be passed before another shout plays.
        /// </summary>
        private uint _availableSeqForShout;
        private Animator _shoutAnimator;
        /// <summary>
        /// Indexed by the HeroShout value; each inner list holds the sprites for that shout.
        /// </summary>
        private List<List<Sprite>> _shoutSprites;
        private SpriteRenderer _shoutSpriteRenderer;
        private Animator _pointsAnimator;
        private Text _pointsCount;
        private Image _pointsTarget;
        private bool _pointsOn;
        private int _currentPoints;
        private Animator _chatAnimator;
        private Text _chatText;
        private RectTransform _chatBubble;

        private static readonly float secIntervalGhost = 0.02f;
        private static readonly float secSpeedUpGhostLifeTime = 0.25f;
        private static readonly Color colorSpeedUpGhost = Color.white;
        private static readonly float secJumperGhostLifeTime = 0.1f;
        private static readonly Color colorJumperGhost = new Color(0x32 / 255f, 0xa0 / 255f, 0xb4 / 255f);
        private static readonly Color colorJumper = new Color(0xbe / 255f, 0xff / 255f, 0xff / 255f);
        private static readonly float secHighJumperGhostLifeTime = 0.15f;
        private static readonly Color colorHighJumperGhost = new Color(255 / 255f, 0xbf / 255f, 0xbf / 255f);
        private static readonly Color colorHighJumper = new Color(255 / 255f, 0xd8 / 255f, 0xd8 / 255f);
        /// <summary>
        /// Both rates are per second. For example, fading alpha from 0 to 1 takes 1 / 0.75, about
        /// 1.33 s.
        /// </summary>
        private static readonly float colorRestorationSpeed = 0.75f;
        private static readonly float alphaRestorationSpeed = 0.75f;

		/// <summary>
		/// A null otherHero marks this view as the local player's hero. setupHero must run before
		/// loadGameObject because loading reads _needShadow and _needPoints.
		/// </summary>
		public HeroView (ViewParent parent, object logic, OtherHero otherHero = null) : base (parent, logic)
        {
            _platform = (logic.Platform)logic;
			_isMyHero = (otherHero == null);
            if (_isMyHero)
            {
                _baseHero = _platform.Hero;
            }
            else
            {
                _baseHero = otherHero;
            }
            setupHero ();
            loadGameObject ();
			_baseHero.pushFuncActed (heroActed);
            _baseHero.setFuncShout (shout);
			_baseHero.setFuncChat (chat);
            // Incident sounds are registered only for the local hero. HEROLAND is registered for
            // both Village and Stage incidents.
            if (_isMyHero)
            {
			    _platform.IncidentController.pushFuncIncident (typeof(Village.Incident), Village.Incident.HEROLAND, onHeroLanded);
			    _platform.IncidentController.pushFuncIncident (typeof(Stage.Incident), Stage.Incident.HEROLAND, onHeroLanded);
                _platform.IncidentController.pushFuncIncident(typeof(Stage.Incident), Stage.Incident.PUSHBYMONSTER, onPushByMonster);
                _platform.IncidentController.pushFuncIncident(typeof(Stage.Incident), Stage.Incident.HITBYOBSTACLE, onHitByObstacle);
				_platform.IncidentController.pushFuncIncident (typeof(Stage.Incident), Stage.Incident.BURN, onBurn);
				_platform.IncidentController.pushFuncIncident (typeof(Stage.Incident), Stage.Incident.OVERTHEBOTTOMMARGIN, onOverTheBottomMargin);
				// Boost callbacks exist only on a Stage platform; on any other platform the
				// constructor stops here.
				Stage stage = _platform as Stage;
				if (stage == null)
					return;
				stage.Game.boosts.BoostChange.push (boostChanged);
				stage.Game.boosts.BoostOverAlert.push (boostOverAlert);
            }
		}
        public override void releaseGameObjects()
        {
            UnityEngine.Object.Destroy (_hero);
        }
        public override void viewUpdate (float dt)
        {
            if (_hero == null)
			{
                return;
            }
            logic.Camera cam = _platform.Camera;
			State stateForRender = cam.StateForRender;
            if (stateForRender.Sequence == 0)
            {
		        return;
	        }
            // The hero is looked up in the basic group by its BodyId. If it is missing, the
            // GameObject is destroyed and _hero is nulled, so this and the pause and resume
            // methods do nothing from then on.
            BodyState state = stateForRender.getBodyStateById (GID.basic, _baseHero.BodyId);
		    if (state == null)
			{
                Debug.Log ("release hero");
			    releaseGameObjects ();
                _hero = null;
			    return;
		    }
		    phys.Transform trans = state.transform;

            _heroTransform.position = trans.position;
            _heroTransform.rotation = trans.rotation;

            // On any state change the dissolve and blinking are cleared, so no leftover effect
            // carries over into the new state.
            if (_prevHeroState != _baseHero.CurrentHeroState)
            {
                _prevHeroState = _baseHero.CurrentHeroState;
                _burningAmount = 0;
                _material.SetFloat(dissolveAmountID, _burningAmount);
                _heroBehaviour.StopBlink();
            }
            if (_baseHero.CurrentHeroState == BaseHero.HeroState.INVINCIBLE)
            {
                // Remaining sequences times the fixed step gives the seconds left, with one blink
                // (0.05 s on, 0.05 s off) per 0.1 s. For example, 1.5 s left gives 15 blinks.
                uint remainSequence = _baseHero.InvincibleOverSeq - stateForRender.Sequence;
                float remainTime = remainSequence * Common.fixedDeltaTime;
                int blinkTimes = (int)(remainTime / 0.1f);
                _heroBehaviour.Blink(blinkTimes, 0.05f, 0.05f);
            }
            else if (_baseHero.CurrentHeroState == BaseHero.HeroState.BURNING)
            {
                if (!_isPaused)
                {
                    // Burning advances only while not paused. The +0.2 offset shows some dissolve
                    // at once and reaches full dissolve when progress hits 0.8, that is after 80%
                    // of heroBurningSec.
                    _burningAmount += dt / Common.heroBurningSec;
                }
                _material.SetFloat(dissolveAmountID, Mathf.Clamp01(_burningAmount + 0.2f));
            }

            // Only the run clip follows the hero's speed rate; every other clip plays at normal
            // speed.
            if (_animator.GetCurrentAnimatorStateInfo(0).IsName("run"))
            {
                _animator.speed = _baseHero.getAnimationSpeedRate();
            }
            else
            {
                _animator.speed = 1;
            }

            // Alpha is updated first because updateShadow and updatePoints read _currentHeroAlpha
            // for this frame.
            updateAlpha(dt);
            updateColor(dt);
            updateGhost(dt);
            updateShadow();
            updatePoints();

        }
        /// <summary>
        /// _pointsAnimator exists only when points are needed, which is why it alone is
        /// null-checked.
        /// </summary>
        public override void pause ()
        {
            if (_hero == null)
			{
                return;
            }
            _isPaused = true;
            _animator.enabled = false;
            _boostAnimator.enabled = false;
            _shoutAnimator.enabled = false;
            if (_pointsAnimator != null)
            {
                _pointsAnimator.enabled = false;
            }
            _chatAnimator.enabled = false;
        }
        public override void resume ()
        {
            if (_hero == null)
			{
                return;
            }
            _isPaused = false;
            _animator.enabled = true;
            _boostAnimator.enabled = true;
            _shoutAnimator.enabled = true;
            if (_pointsAnimator != null)
            {
                _pointsAnimator.enabled = true;
            }
            _chatAnimator.enabled = true;
        }
        /// <summary>
        /// Only RGB is compared. An unchanged tint skips the renderer write, and the current alpha
        /// is always kept.
        /// </summary>
        public void setColor(Color color)
        {
            if (_currentHeroColor.r == color.r && _currentHeroColor.g == color.g && _currentHeroColor.b == color.b)
			{
                return;
            }
            _currentHeroColor = color;
            _sprRndr.color = new Color (_currentHeroColor.r, _currentHeroColor.g, _currentHeroColor.b, _currentHeroAlpha);
        }
		/// <summary>
		/// Alpha starts at 0 so the hero fades in through updateAlpha. The local hero counts as
		/// "myself". "recorded" is half transparent and has no shadow, while "monster" and "item"
		/// show the points badge. Any other category keeps full alpha and the shadow, and shows no
		/// points.
		/// </summary>
		private void setupHero()
        {
            _currentHeroAlpha = 0;
            string category = "myself";
			OtherHero otherHero = _baseHero as OtherHero;
            if (otherHero != null)
            {
                category = otherHero.Category;
            }
            _normalStatusAlpha = 1;
            _needShadow = true;
            _needPoints = false;
            switch (category)
            {
                case "myself":
                    break;
                case "recorded":
                    _normalStatusAlpha = 0.5f;
                    _needShadow = false;
                    break;
                case "time":
                    break;
                case "coin":
                    _needPoints = false;
                    break;
                case "monster":
                    _needPoints = true;
                    break;
                case "item":
                    _needPoints = true;
                    break;
            }
        }
        private void resetAlpha()
        {
            _sprRndr.color = new Color(_currentHeroColor.r, _currentHeroColor.g, _currentHeroColor.b, _currentHeroAlpha);
        }
        /// <summary>
        /// The fade waits until the hero's unit position reaches OtherHero.replayHeroShowPos. At dt
        /// 0.02 alpha rises 0.015 per frame, clamped to _normalStatusAlpha.
        /// </summary>
        private void updateAlpha(float dt)
        {
            if (_currentHeroAlpha >= _normalStatusAlpha)
			{
                return;
            }
            uint unitPos = (uint)_baseHero.CurrentUnitPos;
            if (unitPos < OtherHero.replayHeroShowPos)
            {
                return;
            }
            float alpha = dt * alphaRestorationSpeed;
            float newAlpha = _currentHeroAlpha + alpha;
            if (newAlpha > _normalStatusAlpha)
            {
                newAlpha = _normalStatusAlpha;
            }
            _currentHeroAlpha = newAlpha;
            resetAlpha();
        }
        /// <summary>
        /// Each channel moves toward 1 by dt times 0.75. For example, colorJumper's red of
        /// 0xbe/255, about 0.745, reaches white in roughly 0.34 s.
        /// </summary>
        private void updateColor(float dt)
        {
            if (_currentHeroColor.r == 1 && _currentHeroColor.g == 1 && _currentHeroColor.b == 1)
			{
                return;
            }
            float d = dt * colorRestorationSpeed;
            setColor(new Color(Mathf.Min(_currentHeroColor.r + d, 1), Mathf.Min(_currentHeroColor.g + d, 1), Mathf.Min(_currentHeroColor.b + d, 1)));
        }
        /// <summary>
        /// At most one ghost spawns per call. Because of short-circuiting, the speed-up ghost wins
        /// and the jump checks run only when not speeding. Once the interval has passed, the next
        /// frame that qualifies spawns at once.
        /// </summary>
        private void updateGhost(float dt)
        {
            _secAccumedGhost += dt;
            if (_secAccumedGhost < secIntervalGhost)
			{
                return;
            }
            if (addSpeedUpGhost() || addJumperGhost() || addHighJumperGhost())
            {
                _secAccumedGhost = 0;
            }
        }
        private bool addSpeedUpGhost()
        {
            if (_baseHero.CurrentSpeedX <= Common.heroRunningSpeed)
			{
                return false;
            }
            addTrailGhostEffect(colorSpeedUpGhost, secSpeedUpGhostLifeTime, false);
            return true;
        }
        private bool addJumperGhost()
        {
            if (_baseHero.CurrentActState == BaseHero.ActState.PUSHED_UP)
            {
                // CurrentActParam 1 and 2 separate the two jumper kinds. A ghost appears only
                // while the hero still rises faster than a quarter of the one-lane jump velocity,
                // or half of it for the high jumper.
                if (_baseHero.CurrentActParam == 1)
                {
                    if (_baseHero.CurrentSpeedY >= Common.initialVelForOneLaneJump.y * 0.25f)
                    {
                        // The tint set here is faded back to white by updateColor.
                        setColor(colorJumper);
                        addTrailGhostEffect(colorJumperGhost, secJumperGhostLifeTime, true);
                        return true;
                    }
                }
            }
            return false;
        }
        private bool addHighJumperGhost()
        {
            if (_baseHero.CurrentActState == BaseHero.ActState.PUSHED_UP)
            {
                if (_baseHero.CurrentActParam == 2)
                {
                    if (_baseHero.CurrentSpeedY >= Common.initialVelForOneLaneJump.y * 0.5f)
                    {
                        setColor(colorHighJumper);
                        addTrailGhostEffect(colorHighJumperGhost, secHighJumperGhostLifeTime, true);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// isShort always picks the short effect. Otherwise the weak variant is used when the
        /// hero's normal alpha is below 1.
        /// </summary>
        private void addTrailGhostEffect(Color color, float secLifeTime, bool isShort)
        {
            // The ghost is placed at the logic hero's transform, not at the render-state position
            // used for the sprite.
            Vector3 pos = _baseHero.Transform.position;
            string effectName;
            if (_normalStatusAlpha == 1)
			{
                effectName = "TrailGhostEffect";
            }
			else
			{
                effectName = "TrailGhostWeakEffect";
            }
            Effect effect = _platform.EffectManager.addEffect (isShort ? "TrailGhostShortEffect" : effectName, pos);
            effect.Sprite = _sprRndr.sprite;
            effect.SpriteColor = color;
            effect.setLifeTime(secLifeTime);
        }
        /// <summary>
        /// The shadow is hidden while the hero is fading or burning. Otherwise it goes on the lane
        /// below the hero: the current lane if the hero is at or above its surface (within 0.001),
        /// or else the lane one floor down if the hero is above that one. No lower lane is tried
        /// when the floor index is 1 or less.
        /// </summary>
        private void updateShadow()
        {
            if (!_needShadow)
            {
                return;
            }
            Vector3 heroPos = _baseHero.Transform.position;
            Vector3 shadowPos = _heroTransform.position;
            if (_currentHeroAlpha != 1 || _baseHero.CurrentHeroState == BaseHero.HeroState.BURNING)
            {
                _shadowTransform.gameObject.GetComponent<Renderer>().enabled = false;
                return;
            }
            logic.UnitPos unitPos = _baseHero.CurrentUnitPos;
            logic.Lane lane = _platform.getLane(_baseHero.CurrentLane);
            float heroY = heroPos.y;

            
            float deltaY = heroY - (lane.Transform.position.y + _baseHero.Radius);
            if (deltaY < 0 && deltaY >= -0.001f)
            {
                deltaY = 0;
            }
            else if (deltaY < -0.001f)
            {
                if ((int)(_baseHero.CurrentLane) <= 1)
                {
                    lane = null;
                }
                else
                {
                    lane = _platform.getLane((Floor)((int)(_baseHero.CurrentLane) - 1));
                    deltaY = heroY - (lane.Transform.position.y + _baseHero.Radius);
                    if (deltaY < 0)
                    {
                        lane = null;
                    }
                }
            }


            // With no lane found, or an empty cell at the hero's unit position, there is nothing
            // to cast onto.
            if (lane == null || (uint)lane.getDatum(unitPos) == (uint)logic.LaneType.empty)
            {
                _shadowTransform.gameObject.GetComponent<Renderer>().enabled = false;
            }
            else
            {
                // The shadow's y comes from the lane body's render transform (ID.baseLane plus the
                // floor), and its x and z from the hero's rendered position.
                phys.Transform laneTransform = _platform.Camera.StateForRender.getTransformById(GID.basic, (BodyId)((uint)ID.baseLane + (uint)lane.Floor));
                _shadowTransform.gameObject.GetComponent<Renderer>().enabled = true;
                // The shadow shrinks with height. For example, half a lane distance above gives
                // scale 0.5, and a full distance or more gives 0.
                float scale = 1 - Math.Min(deltaY / Common.lanesYDistance, 1);
                _shadowTransform.localScale = new Vector3(scale, scale, scale);
                _shadowTransform.position = new Vector3(shadowPos.x, laneTransform.position.y, shadowPos.z);
            }
        }
        private void updatePoints()
        {
            if (!_needPoints)
            {
                return;
            }
            // The badge shows only when the hero is fully opaque and has points. _pointsOn tracks
            // its visibility so the components are toggled only on a change.
            if (_currentHeroAlpha != 1 || _baseHero.getPoints() == 0)
			{
                if (_pointsOn)
                {
                    _pointsTarget.enabled = false;
                    _pointsCount.enabled = false;
                    _pointsOn = false;
                }
                return;
            }
            if (!_pointsOn)
			{
                _pointsTarget.enabled = true;
                _pointsCount.enabled = true;
                _pointsOn = true;
            }
            // The text and the "update" animation trigger fire only when the count changes, for
            // example "x3" after reaching 3 points.
            if (_baseHero.getPoints() != _currentPoints)
			{
                _currentPoints = _baseHero.getPoints();
                _pointsCount.text = "x" + _currentPoints.ToString();
                _pointsAnimator.SetTrigger("update");
            }
        }

        private void loadGameObject()
        {
            // The hero is parented under /Entities and sits at a fixed start position until the
            // first viewUpdate moves it.
            _hero = GameObject.Instantiate(PrefabsHolder.GetPrefabs()["HeroEntity"]);
            _hero.transform.SetParent(GameObject.Find("/Entities").transform);
            _sprRndr = _hero.GetComponent<SpriteRenderer>();
            // The default colour is all zero, so this white always applies. With alpha 0 from
            // setupHero the sprite starts invisible.
            setColor(Color.white);
            _heroTransform = _hero.transform;
            _heroTransform.position = new Vector3(-10, 0, ZOrder.hero);
            _shadowTransform = _heroTransform.FindChild("shadow");
            _shadowTransform.gameObject.GetComponent<Renderer>().enabled = _needShadow;
            _heroBehaviour = _hero.GetComponent<HeroBehaviour>();
            _burningAmount = 0;
            // Renderer.material returns this renderer's own instance, so the dissolve value
            // affects only this hero.
            _material = _hero.GetComponent<Renderer>().material;
            _animator = _hero.GetComponent<Animator>();
            resetAnimator();
            resetBoost();
            resetShout();
            resetPoints ();
            resetChatBubble();

            // The debug helpers are optional children, sized to diameters (2r) of the touch radius
            // and the pet's attack reach.
            UnityEngine.Transform tf = _heroTransform.Find("DebugTouchSphere");
            if (tf != null)
            {
                tf.localScale = new Vector3(Common.heroTouchRadius * 2, Common.heroTouchRadius * 2, 1);
            }

            tf = _heroTransform.Find("DebugAttackSphere");
            if (tf != null)
			{
                tf.localPosition = Common.swordLocalPos;
                float r = _platform.Pet.getAttackReach();
                tf.localScale = new Vector3(r * 2, r * 2, 1);
            }

            tf = _heroTransform.Find("DebugAttackQuad");
            if (tf != null)
            {
                tf.localPosition = Common.swordLocalPos;
                float r = _platform.Pet.getAttackReach();
                tf.localScale = new Vector3(r * 2, 1, 1);
            }

        }
        private void resetAnimator()
        {
            // The controller is picked by the name "Hero-" plus the hero type's name.
            string controllerName = "Hero-" + misc.Helper.GetHeroName(_baseHero.heroType);
            _animator.runtimeAnimatorController = AnimatorsHolder.GetRuntimeAnimatorControllers()[controllerName];
        }
        private void resetBoost()
        {
            UnityEngine.Transform boostTransform = _heroTransform.Find("Boost");
            _boostAnimator = boostTransform.GetComponent<Animator>();
        }

        private void resetShout()
        {
            UnityEngine.Transform shoutTransform = _heroTransform.Find("Shout");
            _shoutAnimator = shoutTransform.GetComponent<Animator>();
            _shoutAnimator.ResetTrigger("shout");
            _shoutAnimator.ResetTrigger("shoutWS");
            _shoutSpriteRenderer = shoutTransform.Find("Sprite").GetComponent<SpriteRenderer>();
            // Sequence 0 lets the first shout play immediately.
            _availableSeqForShout = 0;
			_shoutSprites = new List<List<Sprite>> ();
            // A list is created for every HeroShout index below COUNT, so any shout value under
            // COUNT can be looked up safely.
            for (int i = 0; i < (int)BaseHero.HeroShout.COUNT; ++i)
            {
                _shoutSprites.Add(new List<Sprite>());
            }
            _shoutSprites[(int)BaseHero.HeroShout.START].Add(SpritesPool.loadSprite("stagedata/ddotty-start1"));
            _shoutSprites[(int)BaseHero.HeroShout.RESTART].Add(SpritesPool.loadSprite("stagedata/ddotty-restart1"));
            _shoutSprites[(int)BaseHero.HeroShout.DOUBLEJUMP].Add(SpritesPool.loadSprite("stagedata/ddotty-doublejump1"));
            _shoutSprites[(int)BaseHero.HeroShout.FALLDOWN].Add(SpritesPool.loadSprite("stagedata/ddotty-falldie1"));
            _shoutSprites[(int)BaseHero.HeroShout.SPEEDUP].Add(SpritesPool.loadSprite("stagedata/ddotty-speed1"));
            _shoutSprites[(int)BaseHero.HeroShout.SUCCESS].Add(SpritesPool.loadSprite("stagedata/ddotty-success1"));
            _shoutSprites[(int)BaseHero.HeroShout.BANANA].Add(SpritesPool.loadSprite("stagedata/ddotty-banana1"));
            _shoutSprites[(int)BaseHero.HeroShout.DIE1].Add(SpritesPool.loadSprite("stagedata/ddotty-die1"));
            _shoutSprites[(int)BaseHero.HeroShout.DIE2].Add(SpritesPool.loadSprite("stagedata/ddotty-die2"));
        }
		private void resetPoints()
		{
            UnityEngine.Transform tf = _heroTransform.Find ("Points");
            // When points are not needed, the child is deactivated and the points fields stay
            // null.
            tf.gameObject.SetActive(_needPoints);
            if (!_needPoints)
			{
                return;
            }
            _pointsAnimator = tf.GetComponent<Animator> ();
            _pointsCount = tf.Find ("Canvas/Count").GetComponent<Text> ();
            _pointsTarget = tf.Find ("Canvas/Target/Item").GetComponent<Image> ();
            _pointsTarget.enabled = true;
            _pointsCount.enabled = true;
            _pointsOn = true;
            _currentPoints = 0;
            PortalToGame.Stage stageData = PortalToGame.CurrentStage;
            Sprite sprite = misc.ViewHelper.getEntityIcon(stageData.type, stageData.targetName, true);
            _pointsTarget.sprite = sprite;
            if (sprite != null)
			{
                // The icon is shown at 1.5 times the sprite's pixel size.
                _pointsTarget.GetComponent<RectTransform>().sizeDelta = sprite.rect.size * 1.5f;
            }
		}
        private void resetChatBubble()
        {
            UnityEngine.Transform tf = _heroTransform.Find("Chat");
            _chatAnimator = tf.GetComponent<Animator>();
            _chatBubble = tf.Find("Canvas/Bubble").GetComponent<RectTransform>();
            _chatText = _chatBubble.Find("Text").GetComponent<Text>();
        }
		/// <summary>
		/// Sounds play only if the hero is on screen, but the animator always receives the act.
		/// PUSHED_UP animates as RUN and END as STAND. Landing on a lane cell of type end uses the
		/// short jump-down sound, and falling is silent while burning.
		/// </summary>
		private void heroActed(BaseHero.ActState act)
        {
			bool isHeroOnScreen = this.isHeroOnScreen ();
            switch (act)
            {
			    case BaseHero.ActState.JUMP_UP:
                    if (isHeroOnScreen)
                        SoundManager.Instance().play(SoundManager.Instance().soundJumpUp);
				    break;
			    case BaseHero.ActState.JUMP_DOWN:
                    if ((uint)_baseHero.getCurrentLaneDatum(_baseHero.CurrentLane) == (uint)logic.LaneType.end) // 최종 지점이면
                    {
                        if (isHeroOnScreen)
                            SoundManager.Instance().play(SoundManager.Instance().soundJumpDownShort);
                    }
                    else
                    {
                        if (isHeroOnScreen)
                            SoundManager.Instance().play(SoundManager.Instance().soundJumpDown);
                    }
				    break;
			    case BaseHero.ActState.FALL_DOWN:
                    if (_baseHero.CurrentHeroState != BaseHero.HeroState.BURNING && isHeroOnScreen)
                        SoundManager.Instance().play(SoundManager.Instance().soundFallDown);
				    break;
			    case BaseHero.ActState.PUSHED_UP:
                    if (isHeroOnScreen)
                        SoundManager.Instance().play(SoundManager.Instance().soundJumper);
				    act = BaseHero.ActState.RUN;
				    break;
			    case BaseHero.ActState.END:
				    act = BaseHero.ActState.STAND;
				    break;
            }
            _animator.SetInteger ("state", (int)act);
            _animator.SetTrigger ("acted");
        }
        private void boostChanged(int boost)
        {
            Stage stage = _platform as Stage;
            if (stage == null)
            {
                return;
            }
            string boostName = string.Empty;
            // Only four boost types map to animator bools; any other value returns without
            // touching the animator.
            if (boost == (int)Boosts.Type.DOUBLECOINS)
            {
                boostName = "boostDoubleCoins";
            }
            else if (boost == (int)Boosts.Type.INVINCIBILITY)
            {
                boostName = "boostInvincibility";
            }
            else if (boost == (int)Boosts.Type.MAGNET)
            {
                boostName = "boostMagnet";
            }
            else if (boost == (int)Boosts.Type.SHIELD)
            {
                boostName = "boostShield";
            }
            if (boostName == string.Empty)
            {
                return;
            }
            if (stage.Game.boosts.isOn((Boosts.Type)boost))
            {
                // When a boost turns on, a pending finish-alert trigger is cleared so it cannot
                // fire on the fresh boost.
                _boostAnimator.ResetTrigger("boostFinishAlert");
                _boostAnimator.SetBool(boostName, true);
            }
            else
            {
                _boostAnimator.SetBool(boostName, false);
            }
        }
        private void shout(BaseHero.HeroShout heroShout)
		{
            if (!isHeroOnScreen())
            {
                return;
            }
			logic.Camera cam = _platform.Camera;
			State stateForRender = cam.StateForRender;
			uint seq = stateForRender.Sequence;
			// After a shout plays, later shouts are ignored for 0.4 s worth of sequences (0.4
			// divided by the fixed step, truncated). Shouts outside the sound or sprite lists
			// return before the cooldown is set.
			if (seq > _availableSeqForShout) {
				List<List<SoundManager.SoundType>> totalSoundList = SoundManager.Instance ().soundHeroShout [(int)(_baseHero.heroType)];
                if ((int)heroShout >= totalSoundList.Count)
                {
                    return;
                }
                if ((int)heroShout >= _shoutSprites.Count)
                {
                    return;
                }
				List<SoundManager.SoundType> soundList = totalSoundList [(int)heroShout];
                List<Sprite> spriteList = _shoutSprites[(int)heroShout];
                // A random sound is chosen from this hero type's list for the shout. The sprite
                // index follows the sound index but is clamped to the last sprite, so with one
                // sprite it is always 0, and with no sound it is 0.
                int soundIdx = soundList.Count == 0 ? -1 : misc.G.random.Next() % soundList.Count;
                int spriteIdx = soundIdx < 0 ? 0 : Math.Min(soundIdx, spriteList.Count - 1);

                _availableSeqForShout = seq + (uint)(0.4f / Common.fixedDeltaTime);
                _shoutSpriteRenderer.sprite = spriteList[spriteIdx];
                if (soundIdx >= 0) {
					SoundManager.Instance ().play (soundList [soundIdx]);
					_shoutAnimator.SetTrigger ("shout");
				} else if (heroShout == BaseHero.HeroShout.DIE1 || heroShout == BaseHero.HeroShout.DIE2) {
					_shoutAnimator.SetTrigger ("shout");
				} else {
					_shoutAnimator.SetTrigger ("shoutWS");
				}
			}
        }
        private void chat(string text, float width)
        {
            // Empty or null text hides the bubble. Each request resets the opposite trigger so
            // that only the latest one fires.
            if (string.IsNullOrEmpty(text))
            {
                _chatAnimator.ResetTrigger("show");
                _chatAnimator.SetTrigger("off");
                return;
            }

            string[] lines = text.Split('\n');
            int lineCount = lines.Length - 1;
            // Height is 72 plus 32 per line, so two lines give 136.
            float height = 72f + 32f * (lineCount + 1);

            if (width == 0)
            {
                int maxCountInLine = 0;
                for (int i = 0; i < lines.Length; ++i)
                {
                    maxCountInLine = Mathf.Max(maxCountInLine, lines[i].Length);
                }
                if (maxCountInLine == 0)
                {
                    return;
                }
                // A width of 0 means auto-size: 60 plus 32 per character of the longest line, with
                // a minimum of 104. For example, 3 characters give 156 and 1 character gives 104.
                // Text made only of empty lines returns and leaves the bubble unchanged.
                width = Mathf.Max(104, 60 + 32 * maxCountInLine);
            }

            _chatBubble.sizeDelta = new Vector2(width, height);
            _chatText.text = text;
            _chatAnimator.ResetTrigger("off");
            _chatAnimator.SetTrigger("show");
        }
        private void boostOverAlert(int boost)
        {
            // The alert ignores which boost is ending.
            _boostAnimator.SetTrigger("boostFinishAlert");
        }
        private void onHeroLanded(int attribute)
        {
        }
		private void onGetItem(int attribute)
		{
		}
        private void onHitByObstacle(int attribute)
        {
            // Attribute 0 plays the trap sound and 1 the banana sound; any other value is silent.
            switch (attribute)
            {
            case 0:
                SoundManager.Instance().play(SoundManager.Instance().soundHitByTrap);
                break;
            case 1:
                SoundManager.Instance().play(SoundManager.Instance().soundHitByBanana);
                break;
            case 2:
                break;
            }
        }
        private void onBurn(int attribute)
        {
            SoundManager.Instance().play(SoundManager.Instance().soundBurning);
        }
        private void onPushByMonster(int attribute)
        {
            SoundManager.Instance().play(SoundManager.Instance().soundPushByMonster);
        }
        private void onOverTheBottomMargin(int attribute)
        {
            SoundManager.Instance().play(SoundManager.Instance().soundOverTheBottomMargin);
        }
        /// <summary>
        /// The local hero always counts as on screen. Another hero counts only after reaching
        /// replayHeroShowPos and only while it is within 6 units behind to 14 ahead of the local
        /// hero. For example, with the local hero at 100, the other hero must be between 94 and
        /// 114.
        /// </summary>
        private bool isHeroOnScreen()
        {
            if (_isMyHero)
            {
                return true;
            }
            uint myHeroPos = (uint)_platform.Hero.CurrentUnitPos;
            uint otherHeroPos = (uint)_baseHero.CurrentUnitPos;
            if ((uint)_baseHero.CurrentUnitPos < OtherHero.replayHeroShowPos)
            {
                return false;
            }
            if ((otherHeroPos + 6) < myHeroPos || otherHeroPos > (myHeroPos + 14))
            {
                return false;
            }
            return true;
        }
    }
}
