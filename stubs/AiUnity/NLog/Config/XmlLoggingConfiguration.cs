// Stand-in for AiUnity.NLog.Core.Config.XmlLoggingConfiguration (AiUnity NLog asset): an NLog XML configuration, read by
// NLog's own XmlLoggingConfiguration after the AiUnity targets and layout renderers have been registered with NLog.
using System;
using System.IO;
using AiUnity.NLog.Core.Internal;
using NLogConfig = NLog.Config;

namespace AiUnity.NLog.Core.Config
{
    public class XmlLoggingConfiguration : LoggingConfiguration
    {
        // Reads the configuration file; with ignoreErrors a file NLog cannot read gives an empty configuration.
        public XmlLoggingConfiguration(string fileName, bool ignoreErrors)
            : base(Load(() => new NLogConfig.XmlLoggingConfiguration(fileName, Factory), fileName, ignoreErrors))
        {
        }

        // Reads the configuration from XML text; fileName (may be null) only names it and anchors relative paths.
        public XmlLoggingConfiguration(string xmlText, string fileName)
            : base(Load(() => new NLogConfig.XmlLoggingConfiguration(System.Xml.XmlReader.Create(new StringReader(xmlText)), fileName, Factory), fileName, false))
        {
        }

        private static global::NLog.LogFactory Factory => global::NLog.LogManager.LogFactory;

        private static NLogConfig.LoggingConfiguration Load(Func<NLogConfig.LoggingConfiguration> load, string fileName, bool ignoreErrors)
        {
            NLogAdapterRegistry.RegisterLoadedAssemblies();
            try
            {
                return load();
            }
            catch (Exception ex) when (ignoreErrors)
            {
                global::NLog.Common.InternalLogger.Error(ex, "Failed to load NLog configuration {0}", fileName);
                return new NLogConfig.LoggingConfiguration(Factory);
            }
        }
    }
}
