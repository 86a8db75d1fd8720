// Replacement for the Settings plugin (Plugin.Settings), which no registry here serves: only the
// members the app calls. Values are kept in one XML file under the user's local application data
// folder, so they last from one start of the app to the next.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        bool AddOrUpdateValue(string key, string value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static readonly object Gate = new object();

        static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "DorteLor", "settings.xml");

        static XDocument Load() =>
            File.Exists(FilePath) ? XDocument.Load(FilePath) : new XDocument(new XElement("settings"));

        static XElement Find(XDocument doc, string key) =>
            doc.Root.Elements("value").FirstOrDefault(e => (string)e.Attribute("key") == key);

        public string GetValueOrDefault(string key, string defaultValue)
        {
            lock (Gate)
                return Find(Load(), key)?.Value ?? defaultValue;
        }

        public bool AddOrUpdateValue(string key, string value)
        {
            lock (Gate)
            {
                var doc = Load();
                Find(doc, key)?.Remove();
                if (value != null)
                    doc.Root.Add(new XElement("value", new XAttribute("key", key), value));
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                doc.Save(FilePath);
                return true;
            }
        }
    }
}
