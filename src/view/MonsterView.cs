using logic;
using misc;
using UnityEngine;

namespace view
{
    /// <summary>
    /// A monster drawn by its sprite ("stagedata/entities/NAME") on a pooled "BasicEntity" object.
    /// </summary>
    public class MonsterView : EntityView
    {
        private static ObjectPool<GameObject> _gameObjectPool = null;

        public MonsterView()
        {
        }

        public void reset(ViewParent viewParent, Monster body)
        {
            _spriteFile = "stagedata/entities/" + body.Name;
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
                    obj.name = "Monster";
                    obj.SetActive(false);
                    obj.transform.SetParent(GameObject.Find("/Entities").transform);

                    return obj;
                });
            _gameObjectPool.reserve(10);
        }
    }
}
