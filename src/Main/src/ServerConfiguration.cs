using BepInEx;
using BepInEx.Configuration;

namespace soldavex.ModSdk
{
    public class ServerConfiguration
    {
        public static ServerConfiguration Instance { get; } = new ServerConfiguration();

        // Nothing in RequipMe reads a server's values: the settings stay those of the local config file.
        public void Setup(ConfigFile config, BaseUnityPlugin plugin)
        {
        }
    }
}
