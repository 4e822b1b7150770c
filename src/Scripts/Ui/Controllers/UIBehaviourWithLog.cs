/*
 * A UIBehaviour base that lazily creates and caches a logger for this component on first use of
 * log.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using AiUnity.NLog.Core;
using PeldaRia.Logging;

namespace PeldaRia.UI.Controller
{
    public class UIBehaviourWithLog : UIBehaviour
    {
        NLogger _log;
        protected NLogger log { get { return _log ?? (_log = SydenorLogger.GetLogger(this)); } }
    }
}
