// Stand-in for Novapoint's Novapoint.Environment.Wrapper.NpEnviro: the host application's
// registry key, under which its value packs keep their settings.
namespace Novapoint.Environment.Wrapper {
    public static class NpEnviro {
        public static string GetRegistryKey() {
            return "Software\\Cyvovo\\Novapoint";
        }
    }
}
