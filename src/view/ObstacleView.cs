/*
 * Renders obstacles with pooled "BasicEntity" objects, each wrapped in a GOCache that holds its
 * animator and shadow components. reset creates the static pool on first use with 30 objects
 * reserved, resolves the sprite path through a per-name cache and takes an object from the pool.
 * setShadow places the shadow below the obstacle according to its radius. setAnimation picks an
 * animator controller by obstacle name and hooks the body's event callbacks to animator triggers
 * and sounds. release deactivates the object and gives its GOCache back to the pool.
 */
using System;
using System.Collections.Generic;
using logic;
using misc;
using UnityEngine;
using Common = logic.Common;

namespace view
{
    public class ObstacleView : EntityView
    {
        private Obstacle _body;
        private GOCache _goc;

        private static ObjectPool<GOCache> _gameObjectPool = null;

        /// <summary>
        /// Maps an obstacle name to its sprite path so the string is built only once per name. It
        /// is shared by all instances.
        /// </summary>
        private static Dictionary<String, String> _spriteFiles = new Dictionary<string, string>();

        /// <summary>
        /// Holds the components looked up when a pooled object is created, so reuse avoids
        /// GetComponent calls.
        /// </summary>
        private class GOCache
        {
            public GameObject gameObject;
            public Animator animator;
            public Transform shadowTransform;
            public SpriteRenderer shadowRenderer;
        }

        public ObstacleView()
        {
        }

        public virtual void reset(ViewParent viewParent, Obstacle body)
        {
            if(_gameObjectPool == null)
            {
                _gameObjectPool = new ObjectPool<GOCache>(
                    () =>
                    {
                        GameObject obj = UnityEngine.Object.Instantiate(PrefabsHolder.GetPrefabs()["BasicEntity"]);
                        obj.name = "Obstacle";
                        obj.SetActive(false);
                        obj.transform.SetParent(GameObject.Find("/Entities").transform);

                        GOCache goc = new GOCache();
                        goc.gameObject = obj;
                        goc.animator = obj.GetComponent<Animator>();
                        // The shadow is expected to be the prefab's second child, at index 1.
                        goc.shadowTransform = obj.transform.GetChild(1);
                        goc.shadowRenderer = goc.shadowTransform.gameObject.GetComponent<SpriteRenderer>();

                        return goc;
                    });

                _gameObjectPool.reserve(30);
            }

            _body = body;

            // On the first "Bomb" this stores "stagedata/entities/Bomb"; later Bombs read that
            // string from the dictionary.
            if(!_spriteFiles.TryGetValue(body.Name, out _spriteFile))
            {
                _spriteFile = "stagedata/entities/" + body.Name;
                _spriteFiles.Add(body.Name, _spriteFile);
            }

            _goc = _gameObjectPool.getObject();

            base.reset(_goc.gameObject, viewParent);
        }

        /// <summary>
        /// Obstacles do no work per frame here; their changes arrive through the callbacks set in
        /// setAnimation.
        /// </summary>
        public override void viewUpdate(float dt)
        {
        }

        public override void release()
        {
            _obj.SetActive(false);
            _gameObjectPool.releaseObject(_goc);
        }

        protected override void setShadow()
        {
            // The shadow sits at the obstacle's base, Radius below its centre, with a small z
            // offset. It is shown only when the body's Shadow flag is set.
            _goc.shadowTransform.localPosition = new Vector3(0, -_body.Radius, +.1f);
            _goc.shadowRenderer.sprite = SpritesPool.loadSprite("stagedata/entities/shadow-ETC");
            _goc.shadowRenderer.enabled = _body.Shadow;
        }

        protected override void setAnimation()
        {
            // The animator is captured by the callback lambdas below, so each trap or bomb
            // triggers the object it was drawn with.
            Animator anim = _goc.animator;
            string runtimeKey = string.Empty;

            if(_body.Name == "Fire")
            {
                runtimeKey = "Fire";
            }
            else if(_body.Name == "TrapStatic")
            {
                // TrapStatic keeps an empty key, which later clears the controller and disables
                // the animator.
                runtimeKey = string.Empty;
            }
            else if(_body.Name == "TrapMuted")
            {
                // Uses the same iron trap controller as Trap, but its protrude plays no sound.
                runtimeKey = "TrapIron";

                // The direct cast throws if a body with this name is not a Trap; the other casted
                // branches work the same way.
                Trap trap = (Trap) _body;
                trap.setFuncActProtrude(() =>
                {
                    anim.SetTrigger("protrude");
                });
            }
            else if(_body.Name == "Trap" || _body.Name == "Trap2")
            {
                runtimeKey = "TrapIron";

                Trap trap = (Trap) _body;
                trap.setFuncActProtrude(() =>
                {
                    anim.SetTrigger("protrude");
                    SoundManager.Instance().play(SoundManager.Instance().soundTrap);
                });
            }
            else if(_body.Name == "TrapForest")
            {
                runtimeKey = "TrapForestMid";

                Trap trap = (Trap) _body;
                trap.setFuncActProtrude(() =>
                {
                    anim.SetTrigger("protrude");
                    SoundManager.Instance().play(SoundManager.Instance().soundTrap);
                });
            }
            else if(_body.Name == "CircularSaw")
            {
                runtimeKey = _body.Name;

                Trap trap = (Trap) _body;
                trap.setFuncActProtrude(() =>
                {
                    anim.SetTrigger("protrude");
                    SoundManager.Instance().play(SoundManager.Instance().soundCircularSaw);
                });
            }
            else if(_body.Name == "Bomb")
            {
                runtimeKey = _body.Name;

                Bomb bomb = (Bomb) _body;
                // Each state change sets the "state" integer and then fires "act", so the animator
                // sees the new value when the transition happens.
                bomb.setFuncChangeState((state) =>
                {
                    anim.SetInteger("state", state);
                    anim.SetTrigger("act");
                });
            }
            else if(_body.Name.StartsWith("BananaPeel"))
            {
                runtimeKey = _body.Name;

                BananaPeel bp = (BananaPeel) _body;
                bp.setFuncActPeel(() => { anim.SetTrigger("peel"); });
            }
            else if(_body.Name == "Poop")
            {
                runtimeKey = _body.Name;

                Poop poop = (Poop) _body;
                poop.setFuncSurprise(() =>
                {
                    anim.SetTrigger("surprise");
                    SoundManager.Instance().play(SoundManager.Instance().soundPoopSurprise);
                });
            }
            else if(_body.Name == "Jumper")
            {
                runtimeKey = _body.Name;
            }
            else if(_body.Name == "Jumper2")
            {
                runtimeKey = _body.Name;
            }
            else if(_body.Name == "SpeedTile")
            {
                runtimeKey = _body.Name;
            }
            else if(_body.Name == "SlowTile")
            {
                runtimeKey = _body.Name;
            }

            // Names that match no branch also end with an empty key and no controller.
            if(runtimeKey != String.Empty)
            {
                anim.runtimeAnimatorController = AnimatorsHolder.GetRuntimeAnimatorControllers()[runtimeKey];
            }
            else
            {
                anim.runtimeAnimatorController = null;
            }

            // The animator runs at normal speed only when a controller is set and the view is not
            // paused; otherwise it stays disabled.
            if(anim.runtimeAnimatorController != null && !_viewParent.IsPaused)
            {
                anim.enabled = true;
                anim.speed = 1.0f;
            }
            else
            {
                anim.enabled = false;
            }
        }
    }
}
