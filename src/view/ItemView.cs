using logic;
using misc;
using UnityEngine;

namespace view
{
    /// <summary>
    /// An item drawn by its sprite on a pooled "BasicEntity" object.
    /// </summary>
    public class ItemView : EntityView
    {
        private static ObjectPool<GameObject> _gameObjectPool = null;

        public ItemView()
        {
        }

        public void reset(ViewParent viewParent, Item body)
        {
            _spriteFile = "stagedata/items/" + body.getItemType().name;
            // Items drawn with frames have only numbered sprites, as ViewHelper.getEntityIcon
            // also assumes.
            if(SpritesPool.loadSprite(_spriteFile) == null)
            {
                _spriteFile += "_0";
            }
            loadGameObjects();

            base.reset(_gameObjectPool.getObject(), viewParent);
        }

        public override void release()
        {
            _obj.SetActive(false);
            _gameObjectPool.releaseObject(_obj);
        }

        private void loadGameObjects()
        {
            if(_gameObjectPool != null)
            {
                return;
            }

            _gameObjectPool = new ObjectPool<GameObject>(
                () =>
                {
                    GameObject obj = UnityEngine.Object.Instantiate(PrefabsHolder.GetPrefabs()["BasicEntity"]);
                    obj.name = "Item";
                    obj.SetActive(false);
                    obj.transform.SetParent(GameObject.Find("/Entities").transform);

                    return obj;
                });
            _gameObjectPool.reserve(30);
        }
    }
}
