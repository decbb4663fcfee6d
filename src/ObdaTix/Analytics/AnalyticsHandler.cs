/*
 * Formats each analytics event as one log line: the event name, then each parameter as a
 * space-separated name=value pair. The two shorter overloads wrap their arguments in a Param array
 * for the third.
 */
using System.Linq;
using UnityEngine;

namespace ObdaTix.Analytics
{
    /// <summary>
    /// Writes each event with its parameters to the log.
    /// </summary>
    public class AnalyticsHandler
    {
        public struct Param
        {
            public string name;
            public string value;

            public Param(string name, string value)
            {
                this.name = name;
                this.value = value;
            }
        }

        public void SendEvent(string name)
        {
            SendEvent(name, new Param[0]);
        }

        public void SendEvent(string name, string paramName, string paramValue)
        {
            SendEvent(name, new Param[] { new Param(paramName, paramValue) });
        }

        public void SendEvent(string name, Param[] parameters)
        {
            // For example, SendEvent("ad", "type", "reward") logs "Analytics: ad type=reward", and
            // an empty array logs only the name.
            Debug.Log("Analytics: " + name + string.Concat(parameters.Select(p => " " + p.name + "=" + p.value)));
        }
    }
}
