// The start's stand-in for the game's one engine scene: the root objects with the game's
// MonoBehaviours as the scene holds them. What the scripts find besides these is made blank by
// GameObject.Find.
using UnityEngine;

namespace Example
{
    public static class Scene
    {
        /// <summary>
        /// The holders come first, so that their Start (which indexes their lists) runs before the
        /// manager's in the first frame.
        /// </summary>
        public static void build()
        {
            GameObject holders = new GameObject("Holders");
            holders.AddComponent<PrefabsHolder>().Prefabs.AddRange(Assets.prefabs());
            Assets.fill(holders.AddComponent<SpritesHolder>());
            holders.AddComponent<MaterialsHolder>();
            holders.AddComponent<AnimatorsHolder>().Controllers.AddRange(Assets.controllers());

            new GameObject("BGM").AddComponent<BGMScript>();
            new GameObject("ManagerScript").AddComponent<ManagerScript>();
        }
    }
}
