/*
 * Holds one PluginService, shared process-wide and created when the class first initializes.
 */
namespace GALDALIA.Main.Startup
{
    public static class GlobalService
    {
        public static PluginService HostService = new PluginService();
    }
}
