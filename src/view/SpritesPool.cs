using UnityEngine;

namespace view
{
    /// <summary>
    /// Sprite lookup by SpritesHolder key, e.g. "stagedata/entities/Fire".
    /// </summary>
    public static class SpritesPool
    {
        /// <summary>
        /// Null when the key is absent, or null (a notice without an icon); callers fall back on
        /// null.
        /// </summary>
        public static Sprite loadSprite(string path)
        {
            if (path == null)
            {
                return null;
            }

            Sprite sprite;
            SpritesHolder.GetSprites().TryGetValue(path, out sprite);
            return sprite;
        }
    }
}
