/*
 * Inspects a shared dependency container for leftover state. SetContainer stores the container and
 * a logger in static fields, CheckCalls empties any non-empty call containers, and Check logs
 * every cached checker that reports it is not cleared. CheckCalls uses _container without a null
 * check, so SetContainer must run before it; Check simply returns until then.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class ContainerChecker
    {
        private static DependencyContainer _container;
        private static Ozeki.Common.ILog _logger;

        public static void SetContainer(DependencyContainer container)
        {
            _container = container;
            _logger = Ozeki.Common.LogManager.GetLogger("");
        }

        public static bool CheckCalls()
        {
            bool success = false;
            foreach (Ozeki.Common.ICallContainerChecker checker in _container.ResolveAll<Ozeki.Common.ICallContainerChecker>())
            {
                if (checker.Count > 0)
                {
                    success = true;
                    checker.Clear();
                }
            }

            // True only when every resolved call checker was already empty; for example, one
            // checker with Count 2 is cleared and the result is false.
            return !success;
        }

        public static void Check()
        {
            if (_container == null)
            {
                return;
            }

            foreach (object obj in _container.GetObjectCache())
            {
                Ozeki.Common.IContainerChecker checker = obj as Ozeki.Common.IContainerChecker;
                if (checker != null)
                {
                    if (checker.IsCleared() == false)
                    {
                        Ozeki.Common.LogManager.LogWithCode(_logger, Ozeki.Common.Code.NotDefined, $"Container is not empty: {checker.GetType()}");
                    }
                }
            }
        }
    }
}
