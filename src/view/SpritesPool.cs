using System.Collections.Generic;
using UnityEngine;

namespace view
{
    /// <summary>
    /// Sprite lookup by SpritesHolder key, e.g. "stagedata/entities/Fire".
    /// </summary>
    public static class SpritesPool
    {
        /// <summary>
        /// Null when the key is absent (or null) or the holder has not started yet; callers fall
        /// back on null.
        /// </summary>
        public static Sprite loadSprite(string path)
        {
            Dictionary<string, Sprite> sprites = SpritesHolder.GetSprites();
            if (sprites == null || path == null)
            {
                return null;
            }

            Sprite sprite;
            sprites.TryGetValue(path, out sprite);
            return sprite;
        }
    }
}
