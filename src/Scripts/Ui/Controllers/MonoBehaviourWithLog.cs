/*
 * A MonoBehaviour base that creates its logger on first use of log and caches it.
 */
using UnityEngine;
using PeldaRia.Logging;
using AiUnity.NLog.Core;

namespace PeldaRia.UI.Controller
{
    public class MonoBehaviourWithLog: MonoBehaviour
    {
        NLogger _log;
        protected NLogger log { get { return _log ?? (_log = SydenorLogger.GetLogger(this)); } }
    }
}
