using System;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The application kernel: runs every loader of the program, then starts and stops the
    /// features they added.
    /// </summary>
    public class OzKernel
    {
        static readonly OzLogSource LogSource = OzLogSource.Create("Kernel");

        /// <summary>
        /// Every loader of the program, found by type in the kernel's assembly, in name order.
        /// </summary>
        static OzLoader[] FindLoaders()
        {
            return typeof(OzLoader).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(OzLoader)) && !t.IsAbstract)
                .OrderBy(t => t.Name, StringComparer.Ordinal)
                .Select(t => (OzLoader)Activator.CreateInstance(t))
                .ToArray();
        }

        /// <summary>
        /// All loaders create their types first, then their features, then their apps, so that a
        /// feature can rely on any type that another loader installs.
        /// </summary>
        internal void Start()
        {
            var context = OzFeatureManager.Instance.ExecutionContext;
            var loaders = FindLoaders();
            foreach (var loader in loaders)
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Loader " + loader.GetType().Name + ": creating types");
                loader.CreateTypes(context);
            }
            foreach (var loader in loaders)
            {
                OzLogger.Log(LogSource, LogLevel.Info, "Loader " + loader.GetType().Name + ": creating features");
                loader.CreateFeatures(context);
            }
            foreach (var loader in loaders)
                loader.CreateApps(context);

            OzConnectionManager.Instance.Load();
            OzFeatureManager.Instance.StartAll();

            // The connections whose settings say so connect once every feature has started.
            foreach (var connection in OzConnectionManager.Instance.GetItems())
            {
                if (connection.Config.ConnectOnStartup)
                    connection.Connect();
            }

            var gui = OzWebserverGui.Instance;
            OzLogger.Log(LogSource, LogLevel.Info, "Web GUI: " + gui.GetBrowserRemoteURL() + ", admin user: " + OzUserAdmin.Instance.Name);
        }

        internal void Stop()
        {
            OzFeatureManager.Instance.StopAll();
        }
    }
}
