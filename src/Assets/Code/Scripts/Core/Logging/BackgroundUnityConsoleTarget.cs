/*
 * Sends NLog events to the Unity console, picking the console call by level: info, debug and trace
 * go to Debug.Log as the rendered layout, while warnings and everything else go to
 * Debug.LogException wrapped in Warning or Error exceptions built from the event. The Disabled
 * flag mutes the target. Assert-level events can also pause the editor and throw, if the
 * NLogManager singleton allows it.
 */
using System.ComponentModel;
using AiUnity.Common.Attributes;
using AiUnity.Common.Extensions;
using AiUnity.Common.Log;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Common;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Internal;
using AiUnity.NLog.Core.Layouts;
using AiUnity.NLog.Core.Targets;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Scripting;

namespace PeldaRia.Logging
{
    [Target("BackgroundUnityConsole")]
    [UsedImplicitly]
    public class BackgroundUnityConsoleTarget : TargetWithLayout, IUsesStackTrace
    {
        [RequiredParameter]
        [DefaultValue(LayoutDefault)]
        [Display("Layout", "Specifies the layout and content of log message.  The + icon will present a list of variables that can be added.  For the Unity Console all excepted xml formating can be used (http://docs.unity3d.com/Manual/StyledText.html)", false, -100)]
        [Preserve]
        public override Layout Layout { get; set; } = LayoutDefault;

        /// <summary>
        /// Uses Unity rich-text color tags: level and callsite on the first line, then the message,
        /// then the exception.
        /// </summary>
        private const string LayoutDefault = "<color=olive>[${level}] ${callsite}</color>${newline}<color=black>${message}</color>${newline}<color=red>${exception}</color>";
        
        /// <summary>
        /// When true, Write returns before the layout is rendered, so muted events cost no
        /// formatting.
        /// </summary>
        public bool Disabled { get; set; }

        protected override void Write(LogEventInfo logEvent)
        {
            if (Disabled)
            {
                return;
            }
            
            string logMessage = Layout.Render(logEvent);

            // Only these three levels use the rendered layout; the Error branch takes the event's
            // formatted message instead.
            if (logEvent.Level.Has(LogLevels.Info) || logEvent.Level.Has(LogLevels.Debug) || logEvent.Level.Has(LogLevels.Trace))
            {
                Debug.Log(logMessage);
            }
            else if (logEvent.Level.Has(LogLevels.Warn))
            {
                Debug.LogException(new Warning(logEvent));
            }
            else
            {
                Debug.LogException(new Error(logEvent));
                
                // Error is logged first, then Debug.Break pauses the editor before AssertException
                // is thrown out of Write.
                if (logEvent.Level.Has(LogLevels.Assert) && Singleton<NLogManager>.Instance.AssertException)
                {
                    Debug.Break();
                    throw new AssertException(logMessage, logEvent.Exception);
                }                
            }
        }

        /// <summary>
        /// Asks for stack traces with source info, so callsite rendering, here and in Error, can
        /// include file names.
        /// </summary>
        public StackTraceUsage StackTraceUsage => StackTraceUsage.WithSource;
    }
}
