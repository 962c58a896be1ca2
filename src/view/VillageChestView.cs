/*
 * Shows the village chest through one GameObject that all instances share. reset creates it once,
 * binds it and registers the chest's rect as a touch area. A tap plays the chest's click animation
 * and sound, then raises the BUYDIAMONDS popup incident. release only deactivates the shared
 * object.
 */
using System;
using logic;
using misc;
using UnityEngine;

namespace view
{
    public class VillageChestView : EquipmentView
    {
        private static GameObject _villageChest = null;

        public VillageChestView()
        {

        }

        public override void reset(ViewParent viewParent, Equipment body, Platform platform)
        {
            base.reset(viewParent, body, platform);
            // An empty sprite path, because the prefab supplies its own visuals.
            _spriteFile = String.Empty;
            loadGameObject();

            base.reset(_villageChest, viewParent);
            setup();
        }

        public override void release()
        {
            _obj.SetActive(false);
        }

        private void setup()
        {
            // Input is registered only when the body is a Chest.
            Chest villageChest = _body as Chest;

            if(villageChest == null)
            {
                return;
            }

            RectList rects = new RectList();
            rects.Add(_obj.GetComponent<RectTransform>());
            _platform.InputManager.addOtherInput(rects, villageChestTouchBegin);
        }

        /// <summary>
        /// Checks the body's type again on every tap, because the handler stays registered.
        /// </summary>
        private void villageChestTouchBegin()
        {
            Chest villageChest = _body as Chest;
            if(villageChest == null)
            {
                return;
            }

            // The Animator is looked up on each tap instead of being cached.
            Animator chestAnimator = _obj.GetComponent<Animator>();
            chestAnimator.SetTrigger("click");

            SoundManager.Instance().play(SoundManager.Instance().soundVillageChestClick);
            // Raises the BUYDIAMONDS incident with 0 and two null arguments.
            _platform.PopupController.callIncidentFuncs(Platform.PopupIncident.BUYDIAMONDS, 0, null, null);
        }

        private void loadGameObject()
        {
            // Later calls reuse the static object instead of creating it again.
            if(_villageChest != null)
            {
                return;
            }

            _villageChest = UnityEngine.Object.Instantiate(PrefabsHolder.GetPrefabs()["VillageChest"]);
            _villageChest.SetActive(false);
            _villageChest.transform.SetParent(GameObject.Find("/Entities").transform);
        }
    }
}
