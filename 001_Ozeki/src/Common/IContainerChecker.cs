/*
 * A single bool query that reports whether a container is cleared.
 */
namespace Ozeki.Common
{
  public interface IContainerChecker
  {
    bool IsCleared();
  }
}
