/*
 * Provides a process-wide factory for text-to-speech license handlers. The instance is either set
 * explicitly or found lazily by reflection as the first derived type across the loaded assemblies.
 * It stays null when no such type exists or its creation fails, and a null result is searched for
 * again on the next access.
 */
using System;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public abstract class TTSCallHandlerFactory
    {
        static readonly object _sync = new object();
        static TTSCallHandlerFactory _instance;

        /// <summary>
        /// Replaces the instance without taking the lock; passing null makes the next access search
        /// again.
        /// </summary>
        public static void SetInstance(TTSCallHandlerFactory instance)
        {
            _instance = instance;
        }

        public static TTSCallHandlerFactory Instance
        {
            get
            {
                // Double-checked locking lets only one thread at a time run the reflection search.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = FindCorrectType();
                        }
                    }
                }
                return _instance;
            }
        }

        static TTSCallHandlerFactory FindCorrectType()
        {
            Type[] typesInAllAssemblies = OzReflection.FindDerivedTypesInAllAssemblies(typeof(TTSCallHandlerFactory), true);
            if (typesInAllAssemblies.Length > 0)
            {
                try
                {
                    // Only the first type found is tried; Activator needs a public parameterless
                    // constructor, and any exception is swallowed so null is returned.
                    return Activator.CreateInstance(typesInAllAssemblies[0]) as TTSCallHandlerFactory;
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Implementations return a handler that speaks the given text on the given call, or may
        /// return null.
        /// </summary>
        public abstract ILicenseCallHandler GetTTSHandler(ICall pbxCall, string text);
    }
}
