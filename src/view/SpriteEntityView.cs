using misc;
using UnityEngine;

namespace view
{
    /// <summary>
    /// An item or a monster, drawn by its sprite on a pooled "BasicEntity" object.
    /// </summary>
    public class SpriteEntityView : EntityView
    {
        private static ObjectPool<GameObject> _gameObjectPool = null;

        public void reset(ViewParent viewParent, string spriteFile)
        {
            _spriteFile = spriteFile;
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
                    obj.name = "Entity";
                    obj.SetActive(false);
                    obj.transform.SetParent(GameObject.Find("/Entities").transform);

                    return obj;
                });
            _gameObjectPool.reserve(40);
        }
    }
}
