/*
 * Holds the plugin's name, id and version; the id also names the Harmony instance.
 */
namespace ellero.ValheimMods.PlayerEnhancement
{
    internal static class PluginInfo
    {
        public const string PLUGIN_NAME = "Player Enhancement";
        public const string PLUGIN_ID = "ellero.ValheimMods.PlayerEnhancement";
        public const string PLUGIN_VERSION = "1.0.3";
    }
}
