// Stands in for Unity UI Extensions' soft mask (UnityEngine.UI.Extensions.SoftMaskScript): a
// component holding the graphics it masks (target); there is no rendering here.
using System.Collections.Generic;

namespace UnityEngine.UI.Extensions
{
    public class SoftMaskScript : MonoBehaviour
    {
        public List<Graphic> target;
    }
}
