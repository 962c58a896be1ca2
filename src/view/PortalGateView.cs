/*
 * Shows the portal gate through one GameObject that all instances share. reset creates it once,
 * binds it and registers the gate's rect as a touch area. A tap plays the click sound and calls
 * goToStage on the portal. release only deactivates the shared object.
 */
using System;
using logic;
using misc;
using UnityEngine;

namespace view
{
    public class PortalGateView : EquipmentView
    {
        private static GameObject _portalGate = null;

        public PortalGateView()
        {
        }

        public override void reset(ViewParent viewParent, Equipment body, Platform platform)
        {
            base.reset(viewParent, body, platform);
            // An empty sprite path, because the prefab provides the visuals.
            _spriteFile = String.Empty;
            loadGameObject();

            base.reset(_portalGate, viewParent);
            setup();
        }

        public override void release()
        {
            _obj.SetActive(false);
        }

        private void setup()
        {
            // Input is registered only when the body really is a Portal.
            Portal portalGate = _body as Portal;

            if(portalGate == null)
            {
                return;
            }

            RectList rects = new RectList();
            rects.Add(_obj.GetComponent<RectTransform>());
            _platform.InputManager.addOtherInput(rects, portalGateTouchBegin);
        }

        private void portalGateTouchBegin()
        {
            // The type is checked again on each tap, since the handler stays registered with the
            // input manager.
            Portal portalGate = _body as Portal;
            if(portalGate == null)
            {
                return;
            }
            // The sound plays before goToStage, so it starts even if the stage change takes over.
            SoundManager.Instance().play(SoundManager.Instance().soundPortalGateClick);

            portalGate.goToStage();
        }

        private void loadGameObject()
        {
            // Later calls reuse the static object instead of creating it again.
            if(_portalGate != null)
            {
                return;
            }

            _portalGate = UnityEngine.Object.Instantiate(PrefabsHolder.GetPrefabs()["PortalGate"]);
            _portalGate.SetActive(false);
            _portalGate.transform.SetParent(GameObject.Find("/Entities").transform);
        }
    }
}
