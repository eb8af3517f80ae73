using System;
using System.IO;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The kernel's connections. Each is saved in the data folder's Connections folder when it is
    /// added and when its settings change, and the saved ones are loaded at start.
    /// </summary>
    public class OzConnectionManager : OzItemManager<OzC>
    {
        public static OzConnectionManager Instance { get; } = new OzConnectionManager();

        static string ConnectionDir
        {
            get { return Path.Combine(OzFileManager.DataDir, "Connections"); }
        }

        protected override void Added(OzC item, OzCreateAction createAction)
        {
            if (createAction == OzCreateAction.Created)
                save(item);
        }

        /// <summary>
        /// The connection gets its changed settings, then it is saved.
        /// </summary>
        protected override void Updated(OzC item)
        {
            (item as OzC_Chat)?.CallConfigUpdated();
            save(item);
        }

        void save(OzC item)
        {
            try
            {
                var dir = ConnectionDir;
                OzFileManager.CreateDirIfNe(dir);
                OzSerialize.Save(item, Path.Combine(dir, item.ID + ".json"));
            }
            catch (Exception ex)
            {
                OzLogger.Log(LogSource, LogLevel.Error, "Cannot save connection " + item + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the saved connections in the order they were first saved; one that cannot be read is
        /// logged and left out.
        /// </summary>
        internal void Load()
        {
            var dir = ConnectionDir;
            if (!Directory.Exists(dir))
                return;
            foreach (var file in Directory.GetFiles(dir, "*.json").OrderBy(File.GetCreationTimeUtc))
            {
                try
                {
                    AddLoaded((OzC)OzSerialize.Load(file));
                }
                catch (Exception ex)
                {
                    OzLogger.Log(LogSource, LogLevel.Error, "Cannot load connection " + Path.GetFileName(file) + ": " + ex.Message);
                }
            }
        }
    }
}
