namespace DradaVia.Utils
{
    /// <summary>
    /// Runs coroutines for classes that have no MonoBehaviour of their own to run them on.
    /// </summary>
    public class CoroutineHelper : MonoSingleton<CoroutineHelper>
    {
    }
}
