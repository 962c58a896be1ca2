/*
 * Shows a ready panel through one "Signpost" object that all instances share through static
 * fields. reset creates it once, attaches it, activates it and sets the target icon from the
 * panel's target type and name.
 */
using System;
using logic;
using misc;
using UnityEngine;
using UnityEngine.UI;

namespace view
{
    public class PanelReadyView : EquipmentView
    {
        private static GameObject _panelReady = null;

        /// <summary>
        /// Static, like _panelReady, and set only when the object is first created.
        /// </summary>
        private static RectTransform _messageBubble;
        private static SpriteRenderer _targetSprite;

        public PanelReadyView()
        {
        }

        public override void reset(ViewParent viewParent, Equipment body, Platform platform)
        {
            base.reset(viewParent, body, platform);
            _spriteFile = String.Empty;

            loadGameObject();

            // This overload takes only the object, so the view parent is assigned directly on the
            // next line.
            base.reset(_panelReady);
            _viewParent = viewParent;
            _obj.SetActive(true);

            setup();
        }

        /// <summary>
        /// The shared object is only deactivated, so later resets use it again.
        /// </summary>
        public override void release()
        {
            _obj.SetActive(false);
        }

        private void setup()
        {
            PanelReady panelReady = _body as PanelReady;

            if(panelReady == null)
            {
                return;
            }

            // The final true is passed through to ViewHelper.getEntityIcon together with the
            // target type and name.
            _targetSprite.sprite = ViewHelper.getEntityIcon(panelReady.TargetType, panelReady.TargetName, true);
        }

        private void loadGameObject()
        {
            if(_panelReady != null)
            {
                return;
            }

            _panelReady = UnityEngine.Object.Instantiate(PrefabsHolder.GetPrefabs()["Signpost"]);
            // The Target renderer is found once while the object is being built, so setup can
            // change the sprite without another lookup.
            _targetSprite = _panelReady.transform.Find("Back/Target").GetComponent<SpriteRenderer>();
            _panelReady.SetActive(false);
            _panelReady.transform.SetParent(GameObject.Find("/Entities").transform);
        }
    }
}
