/*
 * Exposes an item count and a Clear operation for a call container.
 */
namespace Ozeki.Common
{
  public interface ICallContainerChecker
  {
    int Count { get; }

    void Clear();
  }
}
