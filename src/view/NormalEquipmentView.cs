/*
 * Shows generic equipment by using pooled "BasicEntity" objects. reset sets the sprite path from
 * the equipment's name and takes an object from a static pool that all instances share. The pool
 * is created on first use with 10 objects reserved, and release deactivates the object before
 * returning it.
 */
using System;
using logic;
using misc;
using UnityEngine;

namespace view
{
    public class NormalEquipmentView : EquipmentView
    {
        protected static ObjectPool<GameObject> _gameObjectPool = null;

        public NormalEquipmentView()
        {
        }

        public override void reset(ViewParent viewParent, Equipment body, Platform platform)
        {
            base.reset(viewParent, body, platform);
            // For example, a body named "Fence" gives "stagedata/equipments/Fence".
            _spriteFile = "stagedata/equipments/" + body.Name;
            loadGameObjects();

            GameObject gameObject = _gameObjectPool.getObject();
            base.reset(gameObject, viewParent);
        }

        public override void release()
        {
            _obj.SetActive(false);
            _gameObjectPool.releaseObject(obj);
        }

        protected void loadGameObjects()
        {
            // The pool is static and built only once, so later calls return at once.
            if(_gameObjectPool != null)
            {
                return;
            }

            _gameObjectPool = new ObjectPool<GameObject>(
                () =>
                {
                    GameObject obj = UnityEngine.Object.Instantiate(PrefabsHolder.GetPrefabs()["BasicEntity"]);
                    obj.name = "Equipment";
                    obj.SetActive(false);
                    obj.transform.SetParent(GameObject.Find("/Entities").transform);

                    return obj;
                });
            _gameObjectPool.reserve(10);
        }
    }
}
