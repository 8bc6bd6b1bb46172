/*
 * Holds the plugin's name as a compile-time constant string.
 */
namespace MetricsControllerPL
{
    class Constants
    {
        public const string PLUGIN_NAME = "MetricsController";
    }

}
