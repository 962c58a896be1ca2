using System.Collections.Generic;
using UnityEngine;

namespace misc
{
    /// <summary>
    /// The on-screen rects that make up one touch area.
    /// </summary>
    public class RectList : List<RectTransform>
    {
    }
}
