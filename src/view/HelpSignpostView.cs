/*
 * Shows a help signpost. Each reset creates a fresh instance, and release destroys it, unlike the
 * views that share or pool their objects. Setup plays the animation named after the help type and
 * sizes the message bubble to the description's line count.
 */
using System;
using logic;
using misc;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace view
{
    public class HelpSignpostView : EquipmentView
    {
        private Animator _anim;

        public HelpSignpostView()
        {
        }

        public override void reset(ViewParent viewParent, Equipment body, Platform platform)
        {
            base.reset(viewParent, body, platform);
            _spriteFile = String.Empty;

            // loadGameObject also fills _anim, which setup needs, so it has to run first.
            base.reset(loadGameObject());
            _viewParent = viewParent;
            _obj.SetActive(true);

            setup();
        }

        public override void release()
        {
            UnityEngine.Object.Destroy(_obj);
        }

        private void setup()
        {
            HelpSignpost helpSignpost = _body as HelpSignpost;

            if(helpSignpost == null)
            {
                return;
            }

            RectTransform messageBubble =
                _obj.transform.Find("Back/Inside/Message").GetComponent<RectTransform>();

            // The state name is "helpSignpost" followed by the help type, for example
            // "helpSignpost" + 2.
            String animationName = "helpSignpost" + helpSignpost.HelpType;
            _anim.Play(animationName);

            float width = helpSignpost.Width;

            // A zero width or an empty description hides the bubble completely.
            if(width == 0 || String.IsNullOrEmpty(helpSignpost.Desc))
            {
                messageBubble.gameObject.SetActive(false);
                return;
            }

            // Height grows by 40 per line on top of a 40 base; "a\nb" splits into 2 parts, so
            // enterCount is 1 and the height is 40 + 40 * 2 = 120.
            int enterCount = helpSignpost.Desc.Split('\n').Length - 1;
            float bubbleHeight = 40 + 40 * (enterCount + 1);

            Text desc =
                messageBubble.transform.Find("Text").GetComponent<Text>();

            messageBubble.sizeDelta = new Vector2(width, bubbleHeight);
            desc.text = helpSignpost.Desc;
        }

        private GameObject loadGameObject()
        {
            GameObject obj = UnityEngine.Object.Instantiate(PrefabsHolder.GetPrefabs()["HelpSignpost"]);
            obj.transform.SetParent(GameObject.Find("/Entities").transform);

            _anim = obj.GetComponent<Animator>();

            return obj;
        }
    }
}
