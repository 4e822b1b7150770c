// Stand-in for AiUnity.NLog.Core.NLogManager (AiUnity NLog asset): hands loggers and configuration on to NLog's global LogFactory.
using System.Collections.Concurrent;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core.Config;
using AiUnity.NLog.Core.Internal;

namespace AiUnity.NLog.Core
{
    public class NLogManager : Singleton<NLogManager>
    {
        private readonly ConcurrentDictionary<string, NLogger> loggers = new ConcurrentDictionary<string, NLogger>();
        private readonly object sync = new object();
        private LoggingConfiguration configuration;

        protected NLogManager()
        {
            NLogAdapterRegistry.RegisterLoadedAssemblies();
        }

        internal global::NLog.LogFactory Factory => global::NLog.LogManager.LogFactory;

        // Whether an Assert-level event makes the targets that honour it throw an AssertException.
        public bool AssertException { get; set; }

        public LoggingConfiguration Configuration
        {
            get
            {
                lock (sync)
                {
                    global::NLog.Config.LoggingConfiguration current = Factory.Configuration;
                    if (current == null)
                    {
                        current = new global::NLog.Config.LoggingConfiguration(Factory);
                        Factory.Configuration = current;
                    }
                    if (configuration == null || configuration.NLogConfiguration != current)
                    {
                        configuration = new LoggingConfiguration(current);
                    }
                    return configuration;
                }
            }
            set
            {
                lock (sync)
                {
                    configuration = value;
                    Factory.Configuration = value?.NLogConfiguration;
                }
            }
        }

        public NLogger GetLogger(string name)
        {
            return loggers.GetOrAdd(name, n => new NLogger(Factory.GetLogger(n)));
        }

        public void ReconfigExistingLoggers()
        {
            Factory.ReconfigExistingLoggers();
        }
    }
}
