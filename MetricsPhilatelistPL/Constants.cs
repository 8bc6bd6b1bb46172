/*
 * Holds the plugin's name as one compile-time string constant.
 */
namespace MetricsPhilatelistPL
{
    class Constants
    {
        public const string PLUGIN_NAME = "MetricsPhilatelist";
    }
}
