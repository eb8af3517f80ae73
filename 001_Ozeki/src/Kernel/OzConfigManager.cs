using System.Collections.Generic;
using System.IO;

namespace Ozeki
{
    /// <summary>
    /// Keeps the configurations by name. A configuration is read from its file under the data
    /// folder's Config folder when it was saved, else made new.
    /// </summary>
    public class OzConfigManager
    {
        static readonly OzLogSource LogSource = OzLogSource.Create("Config");

        public static OzConfigManager Instance { get; } = new OzConfigManager();

        readonly Dictionary<string, OzConf> _configs = new Dictionary<string, OzConf>();

        static string ConfigDir
        {
            get { return Path.Combine(OzFileManager.DataDir, "Config"); }
        }

        static string FileOf(string name)
        {
            return Path.Combine(ConfigDir, name + ".json");
        }

        /// <summary>
        /// The configuration of the given name; saved tells whether it was read from its file.
        /// </summary>
        public T Select<T>(string name, out bool saved) where T : OzConf, new()
        {
            lock (_configs)
            {
                saved = File.Exists(FileOf(name));
                if (_configs.TryGetValue(name, out var known) && known is T)
                    return (T)known;

                T conf = null;
                if (saved)
                {
                    try
                    {
                        conf = OzSerialize.Load(FileOf(name)) as T;
                    }
                    catch (System.Exception ex)
                    {
                        OzLogger.Log(LogSource, LogLevel.Error, "Cannot read config " + name + ": " + ex.Message);
                    }
                }
                if (conf == null)
                {
                    saved = false;
                    conf = new T();
                    conf.Name = name;
                }
                _configs[name] = conf;
                return conf;
            }
        }

        public void Save(OzConf conf)
        {
            lock (_configs)
            {
                OzFileManager.CreateDirIfNe(ConfigDir);
                OzSerialize.Save(conf, FileOf(conf.Name));
                _configs[conf.Name] = conf;
            }
        }
    }
}
