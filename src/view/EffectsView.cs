/*
 * Shows pooled effect objects for bodies of the effect group. The pools are static, built by the
 * first constructor and keyed by effect name. makeObject takes one object per body and plays its
 * particle system or Animator, removeObject gives it back through the object's name, and pause and
 * resume touch only particle systems. preload plays one object from each pool, and
 * releasePreloaded returns them.
 */
using System.Collections.Generic;
using UnityEngine;
using misc;
using phys;

namespace view {
    // エフェクトを演出するビュー
    public class EffectsView : GroupView {
        /// <summary>
        /// 0 marks the hash as not yet computed.
        /// </summary>
        static int hashNameOneShot = 0;
        
        class GOCache {
            public GameObject gameObject;
			public Animator animator;
			public ParticleSystem ps;
			public SpriteRenderer renderer;
		}
		
        /// <summary>
        /// Shared by all instances; a pool is found from the GameObject's name, which must equal
        /// its key.
        /// </summary>
        static  Dictionary<string, ObjectPool<GOCache>> _gameObjectPools;        
		/// <summary>
		/// Maps each body id to the pooled object given to it, so removeObject can return it.
		/// </summary>
		Dictionary<uint, GOCache> _idtoGoc = new Dictionary<uint, GOCache>();    
        
        List<GOCache> _preloadedGameObjects = new List<GOCache>();

		public EffectsView(ViewParent parent, object logic) : base(parent, logic, global::logic.GID.effect)
		{
			if (hashNameOneShot == 0) {
				hashNameOneShot = Animator.StringToHash("OneShot");
			}
			//早急にエフェクトの軽量化を図るため、エフェクトの果子はbodyでは持つが、gameobjectのプールはビューだけが知っている
			if (_gameObjectPools == null) {
				_gameObjectPools = new Dictionary<string, ObjectPool<GOCache>>();
				Tuple<string, int>[] effectsWithPoolCount = new Tuple<string, int>[] {
					Tuple.New("PickupEffect", 5),
					Tuple.New("PickupSmallEffect", 5),
					Tuple.New("BasicHitEffect", 1),
					Tuple.New("BurningEffect", 1),
					Tuple.New("TrapHitEffect", 1),
					Tuple.New("MonsterHitEffect", 3),
					Tuple.New("MonsterDeadFollowEffect", 3),
					Tuple.New("MonsterCollideWallEffect", 3),
					Tuple.New("SwordHitEffect", 3),
					Tuple.New("OpenBoxEffect", 3),
					Tuple.New("StoneCollideEffect", 3),
					Tuple.New("TargetItemEffect", 25),
					Tuple.New("NumGold1Effect", 5),
					Tuple.New("NumGold2Effect", 5),
					Tuple.New("NumGold3Effect", 5),
					Tuple.New("NumGold5Effect", 5),
					Tuple.New("NumGold10Effect", 5),
					Tuple.New("NumGold15Effect", 5),
					Tuple.New("NumGold20Effect", 5),
					Tuple.New("NumGold30Effect", 5),
					Tuple.New("SpeedUpEffect", 10),
					Tuple.New("TrailGhostEffect", 20),
					Tuple.New("TrailGhostShortEffect", 10),
					Tuple.New("TrailGhostWeakEffect", 20),
					Tuple.New("JumpSmokeEffect", 3),
					Tuple.New("LandSmokeEffect", 3),
					Tuple.New("DoubleJumpEffect", 3),
					Tuple.New("JumpMarkEffect", 5),
				};
				foreach (var nameToCount in effectsWithPoolCount) {
					// The factory lambda captures this loop-local copy, so each pool instantiates
					// its own prefab.
					string copyEffectName = nameToCount.First.Clone() as string;
					ObjectPool<GOCache> pool = new ObjectPool<GOCache>(() => {
						GameObject gameObject = GameObject.Instantiate(PrefabsHolder.GetPrefabs()[copyEffectName]);
						// The name is set to the pool key, because removeObject and
						// releasePreloaded look the pool up by it.
						gameObject.name = copyEffectName;
						gameObject.SetActive(false);
						gameObject.transform.SetParent(GameObject.Find("/Effects").transform);
						GOCache goc = new GOCache();
						goc.gameObject = gameObject;
						goc.animator = gameObject.GetComponent<Animator>();
						goc.ps = getParticleSystem(gameObject);
						goc.renderer = gameObject.GetComponent<SpriteRenderer>();
						return goc;
					});
					// Asks each pool to reserve the count listed beside its name.
					pool.reserve(nameToCount.Second);
					_gameObjectPools.Add(nameToCount.First, pool);
				}
			}
		}

		public override void releaseGameObjects()
		{
            // 子のリリース
            base.releaseGameObjects();
		}

		public override void viewUpdate(float dt)
		{
            // 子のアップデート
            base.viewUpdate(dt);
		}

        public override void pause()
        {
			foreach (var kvp in _aliveGameObjects) {
				var obj = kvp.Value.obj;
				// Only active objects whose particle system is playing are paused; resume plays
				// only those that report being paused.
				if (!obj.activeSelf) {
					continue;
				}
				var ps = getParticleSystem(obj);
				if (ps == null) {
					continue;
				}
				if (!ps.isPlaying) {
					continue;
				}
				ps.Pause();
			}
		}

        public override void resume()
        {
			foreach (var kvp in _aliveGameObjects) {
				var obj = kvp.Value.obj;
				if (!obj.activeSelf) {
					continue;
				}
				var ps = getParticleSystem(obj);
				if (ps == null) {
					continue;
				}
				if (!ps.isPaused) {
					continue;
				}
				ps.Play();
			}
		}

		public void preload()
		{
			foreach (var kvp in _gameObjectPools) {
				var pool = kvp.Value;
				//プールを増やしておく
				var goc = pool.getObject();
				var gameObject = goc.gameObject;
				{
					var position = gameObject.transform.position;
					position.x = 3;
					position.y = 3;
					gameObject.transform.position = position;
				}
				playEffectGameObject(goc);
				_preloadedGameObjects.Add(goc);
			}
		}

		public void releasePreloaded()
		{
			foreach (var goc in _preloadedGameObjects) {
				goc.gameObject.SetActive(false);
				_gameObjectPools[goc.gameObject.name].releaseObject(goc);
			}
		}

		// ------  BodyView -----
		protected override void removeObject(BodyId id, GameObject obj)
		{
			obj.SetActive(false);
			string name = obj.name;
			GOCache goc; 
			// Objects without an id entry are only deactivated, not returned to a pool.
			if (_idtoGoc.TryGetValue((uint)id, out goc)) {
				_gameObjectPools[name].releaseObject(goc);
				_idtoGoc.Remove((uint)id);
			}
		}

		// ------  GroupView -----
		protected override GroupItemView makeObject(Body body, bool forPreload)
		{
			var effect = ((logic.Effect)body);
			string name = effect.Name; 
			// Effect.Name must be one of the pool keys, or the dictionary lookup throws
			// KeyNotFoundException.
			var goc = _gameObjectPools[name].getObject();
			_idtoGoc[(uint)body.BodyId] = goc;
			var gameObject = goc.gameObject;

			// Copies the pooled object's z to the body, then marks its state absolute for this
			// frame. State.updateFromStates copies such bodies instead of blending them, so the
			// effect takes its new transform in full.
			effect.setPosZ(gameObject.transform.position.z);
			// push時はやく再生開始されてしまうようなので、後で演出不調になったらここ
			effect.BodyState.toggleOnAbsoluteTransformForThisFrame();
            
			setSprite(goc, effect.Sprite, effect.SpriteColor);
			playEffectGameObject(goc);
            
            GroupItemView item = new GroupItemView();
            item.reset(gameObject);
            return item;
		}

		private void setSprite(GOCache goc, Sprite sprite, Color spriteColor)
		{
			// A null sprite leaves the renderer as it was.
			if (sprite == null) {
				return;
			}
			var renderer = goc.renderer;
			renderer.sprite = sprite;
			renderer.color = spriteColor;
		}

		void playEffectGameObject(GOCache goc)
		{
			var obj = goc.gameObject;
			obj.SetActive(true);
			var ps = goc.ps;
			// The particle system takes priority; the Animator's OneShot state plays only when
			// there is no particle system.
			if (ps != null) {
				ps.Play();
			}

			if (ps == null) {
				var anim = goc.animator;
				if (anim != null) {
					anim.Play(hashNameOneShot);
				}
			}
		}

		private ParticleSystem getParticleSystem(GameObject obj)
		{
			ParticleSystem ps = obj.GetComponent<ParticleSystem>();
			// Looks at the root and then only at the first child.
			if (ps == null && obj.transform.childCount > 0) {
				ps = obj.transform.GetChild(0).GetComponent<ParticleSystem>();
			}
			return ps;
		}
    }
}
