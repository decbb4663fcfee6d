/*
 * Loads a popup prefab from Resources, instantiates it, finds or adds the popup component, and
 * stores a close callback that Close runs once before destroying the object.
 */
using System;
using UnityEngine;

namespace DradaVia.UI
{
    public class PopUpBase : MonoBehaviour
    {
        private Action m_onClosed;

        public static T ShowPopup<T>(string prefabPath, Action onClosed) where T : PopUpBase, new()
        {
            GameObject popupObject = Instantiate(Resources.Load<GameObject>(prefabPath));
            T popup = popupObject.GetComponent<T>();
            if (popup == null)
            {
                popup = popupObject.AddComponent<T>();
            }
            popup.m_onClosed = onClosed;
            return popup;
        }

        /// <summary>
        /// Runs onClosed once and destroys the popup.
        /// </summary>
        public void Close()
        {
            // The field is cleared before the callback is invoked, so a second Close, even one
            // made from inside the callback, does not run it again.
            Action onClosed = m_onClosed;
            m_onClosed = null;
            if (onClosed != null)
            {
                onClosed();
            }
            Destroy(gameObject);
        }
    }
}
