using System;
using UnityEngine;

namespace onboarding
{
    /// <summary>
    /// Tells about any click or tap on the screen
    /// </summary>
    public class GlobalClickListener : MonoBehaviour
    {
        private static GlobalClickListener instance;

        public Action OnClick;

        public static GlobalClickListener Instance
        {
            get
            {
                if (instance == null)
                {
                    var listener = new GameObject("GlobalClickListener");
                    DontDestroyOnLoad(listener);
                    instance = listener.AddComponent<GlobalClickListener>();
                }
                return instance;
            }
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && OnClick != null)
            {
                OnClick();
            }
        }
    }
}
