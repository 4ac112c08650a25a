/*
 * Exposes one serialized color field, and the component also runs in edit mode.
 */
using UnityEngine;

namespace view.player

{
    [ExecuteInEditMode]
    public class SpineColor : MonoBehaviour
    {
        public Color color;
    }
}
