/*
 * Supplies an NLog layout renderer, registered as buildConfiguration, that writes a build
 * configuration name into each log line.
 */
using NLog;
using NLog.Config;
using NLog.LayoutRenderers;
using System.Linq;
using System.Text;

namespace VALNOTEC.Client
{
    [LayoutRenderer("buildConfiguration")]
    [ThreadAgnostic]
    public class BuildConfigLayoutRenderer : LayoutRenderer
    {
        string buildconfig = null;
        private string GetBuildConfig()
        {
            // The value is cached in the field after the first call. Every call yields Release.
            if (buildconfig != null)
                return buildconfig;

            buildconfig = "Release";
            return buildconfig;
        }

        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            builder.Append(GetBuildConfig());
        }
    }
}
