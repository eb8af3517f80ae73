/*
 * Generic add, remove and find contract, where Find takes an item and returns a T.
 */
namespace Ozeki.Common
{
  public interface IContainer<T>
  {
    void AddItem(T item);

    void RemoveItem(T item);

    T Find(T item);
  }
}
