using UnityEngine;

namespace DradaVia.Utils
{
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour, new()
    {
        private static T s_instance;

        /// <summary>
        /// Creates a GameObject with a T the first time, and again once that one is destroyed.
        /// </summary>
        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_instance;
            }
        }
    }
}
