// Stand-in for the Android side that Unity reaches through AndroidJavaClass, AndroidJavaObject and
// AndroidJavaProxy: one activity for the whole run, with the ad network behind it.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private static readonly AndroidJavaObject s_currentActivity = new AndroidJavaObject();
        private static AndroidJavaProxy s_listener;

        /// <summary>
        /// Whether the activity has ads to show.
        /// </summary>
        public static bool hasAds = true;

        public T GetStatic<T>(string fieldName)
        {
            return (T)(object)s_currentActivity;
        }

        /// <summary>
        /// "unitySetListener" keeps the proxy; "unityCallJava" answers a request through the proxy's
        /// call method, invoked by name as Java calls a proxy.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            if (methodName == "unitySetListener")
            {
                s_listener = (AndroidJavaProxy)args[0];
                return;
            }
            string request = (string)args[0];
            Console.WriteLine("Android: " + methodName + " " + request);
            string answer = null;
            if (request == "int")
            {
                answer = hasAds ? "inthide" : "intFailed";
            }
            else if (request == "showvideo")
            {
                answer = hasAds ? "rewardedvideo" : "rewardedvideoFailed";
            }
            if (answer != null && s_listener != null)
            {
                s_listener.GetType().GetMethod("call").Invoke(s_listener, new object[] { answer });
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface)
        {
        }
    }
}
