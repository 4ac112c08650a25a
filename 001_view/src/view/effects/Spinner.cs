/*
 * Turns its object about z by speed degrees each frame, so spin rate follows frame rate.
 */
using UnityEngine;

namespace view.effects
{
    public class Spinner : MonoBehaviour
    {
        public float speed = -20;
        void Update()
        {
            var a = transform.rotation.eulerAngles;
            a.z += speed;
            transform.rotation = Quaternion.Euler(a);
        }
    }
}
