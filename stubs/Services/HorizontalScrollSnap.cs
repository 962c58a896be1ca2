// Stand-in for the UI scroll-snap component (UnityEngine.UI.Extensions.HorizontalScrollSnap):
// only the members the game's scripts call. There is no layout or input in the stand-in, so
// these members do nothing visible.
namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : UnityEngine.MonoBehaviour
    {
        /// <summary>Would re-measure the pages; nothing to do without a layout engine.</summary>
        public void refresh()
        {
        }

        /// <summary>Would update the page bullets; nothing to do without a layout engine.</summary>
        public void updateBulletsInfo()
        {
        }
    }
}
