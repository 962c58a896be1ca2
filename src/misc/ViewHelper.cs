/*
 * Static UI helpers: icon lookup by entity type through view.SpritesPool, button wiring, a
 * hero-type-to-pet-name table, and a parallax layer that scrolls a transform. The helpers do not
 * depend on each other, and only ParallaxBGLayer instances keep state.
 */
using UnityEngine;
using logic;
using UnityEngine.UI;
using UnityEngine.Events;

namespace misc
{
    public static class ViewHelper
    {
        /// <summary>
        /// Unknown types return null. Monsters try the plain name, then name+"Icon"; items try the
        /// name, then name+"_0". flatCoin matters only for coins. For example, item "bomb" tries
        /// stagedata/items/bomb, then stagedata/items/bomb_0.
        /// </summary>
        public static Sprite getEntityIcon(string type, string name, bool flatCoin)
        {
            Sprite s = null;
            string path;

            if (type == "monster")
            {
                path = "stagedata/entities/" + name;
                s = view.SpritesPool.loadSprite(path);

                if (s == null)
                {
                    s = view.SpritesPool.loadSprite(path + "Icon");
                }
            }
            else if (type == "item")
            {
                path = "stagedata/items/" + name;
                s = view.SpritesPool.loadSprite(path);

                if (s == null)
                {
                    s = view.SpritesPool.loadSprite(path + "_0");
                }

            }
            else if (type == "coin")
            {
                path = flatCoin ? "interfacedata/coinicon_flat" : "interfacedata/coinicon";
                s = view.SpritesPool.loadSprite(path);
            }
            else if (type == "time")
            {
                s = view.SpritesPool.loadSprite("interfacedata/clock");
            }

            return s;
        }

        public static GameObject setupButton(string name, UnityAction call)
        {
            // GameObject.Find only finds active objects, so an inactive or missing button returns
            // null and is left unwired.
            GameObject obj = GameObject.Find(name);
            if (obj == null)
            {
                return null;
            }

            setupButton(obj, call);
            return obj;
        }

        public static void setupButton(GameObject obj, UnityAction call)
        {
            // obj must carry a Button component.
            Button button = obj.GetComponent<Button>();
            // Clearing first stops repeated setup from stacking handlers, but it also removes any
            // listeners added elsewhere.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(call);
        }

        /// <summary>
        /// Any hero type not listed below falls back to Pet-Chick.
        /// </summary>
        public static string getPetACName(BaseHero.HeroType type)
        {
            string acName;
            switch (type)
            {
                case BaseHero.HeroType.SG:
                    acName = "Pet-GrayCat";
                    break;
                case BaseHero.HeroType.DT:
                    acName = "Pet-DiaSword";
                    break;
                case BaseHero.HeroType.TK:
                    acName = "Pet-FatChicken";
                    break;
                case BaseHero.HeroType.PH:
                    acName = "Pet-FlowerPot";
                    break;
                case BaseHero.HeroType.BC:
                    acName = "Pet-Coke";
                    break;
                case BaseHero.HeroType.BM:
                    acName = "Pet-CuteCat";
                    break;
                case BaseHero.HeroType.CN:
                    acName = "Pet-SoccerBall";
                    break;
                case BaseHero.HeroType.MR:
                    acName = "Pet-Kkiya";
                    break;
                case BaseHero.HeroType.TD:
                    acName = "Pet-Alyac";
                    break;
                case BaseHero.HeroType.KB:
                    acName = "Pet-Galchi";
                    break;
                case BaseHero.HeroType.QT:
                    acName = "Pet-Queentori";
                    break;
                case BaseHero.HeroType.RR:
                    acName = "Pet-Lamb";
                    break;
                case BaseHero.HeroType.KJ:
                    acName = "Pet-KJPet";
                    break;
                default:
                    acName = "Pet-Chick";
                    break;
            }
            return acName;
        }
        /// <summary>
        /// reset must run before update, because update moves the stored transform.
        /// </summary>
        public class ParallaxBGLayer
        {
            float width;
            float x;
            float speedX;
            Transform tr;

            public void reset(Transform tr, float width, float x, float speedX)
            {
                this.tr = tr;
                this.width = width;
                this.x = x;
                this.speedX = speedX;
            }

            public void update(float dt)
            {
                x += dt * speedX;
                // Repeat wraps x into the range from 0 up to width. With width 10 and x 13, the
                // offset is -3 and the layer sits at 5 - 3 = 2. At x 20 it is back at 5, so the
                // scroll loops every width units.
                float offsetX = -Mathf.Repeat(x, width);
                tr.position = new Vector3(width / 2f + offsetX, tr.position.y, tr.position.z);
            }
        }
    }
}
