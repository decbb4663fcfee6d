/*
 * A popup whose Init only logs the given text key.
 */
using UnityEngine;

namespace DradaVia.UI
{
    public class PopUpInfo : PopUpBase
    {
        public void Init(string textKey)
        {
            Debug.Log("PopUpInfo: " + textKey);
        }
    }
}
