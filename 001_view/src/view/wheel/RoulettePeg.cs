/*
 * Declares a MonoBehaviour with no members, usable only as an attachable component type.
 */
using UnityEngine;

namespace view.wheel
{
    public class RoulettePeg : MonoBehaviour
    {
    }
}
