/*
 * Holds a type key so its GameObject can return itself through PrefabManager.ReleasePrefab, and
 * raises got when Get is called.
 */
using UnityEngine;

namespace utils
{
    public class PrefabManagerObject : MonoBehaviour
    {
        public object type;

        public event System.Action got;

        public void Release()
        {
            PrefabManager.ReleasePrefab(type, this.gameObject);
        }

        public void Get()
        {
            if (got != null)
            {
                got();
            }
        }
    }

}
