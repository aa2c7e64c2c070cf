// Stand-in for LocalizationManager, the library that Valheim plugins compile in to load their
// translations: it reads the calling plugin's embedded translations/English.yml into the game's
// Localization.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using YamlDotNet.Serialization;

namespace LocalizationManager
{
    public static class Localizer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Load()
        {
            Assembly plugin = Assembly.GetCallingAssembly();
            string resource = plugin.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("translations.English.yml"));
            if (resource == null)
                return;

            using StreamReader reader = new StreamReader(plugin.GetManifestResourceStream(resource));
            foreach (KeyValuePair<string, string> word in new Deserializer().Deserialize<Dictionary<string, string>>(reader))
                Localization.instance.AddWord(word.Key, word.Value);
        }
    }
}
