/*
 * Resolves a service of type T, which the class constraint limits to reference types.
 */
namespace Ozeki.Common
{
  internal interface IOsDependentDependencyResolver
  {
    T Resolve<T>() where T : class;
  }
}
