/*
 * Base class that holds a local call until Close sets the reference to null.
 */
namespace Ozeki.VoIP
{
	public abstract class BaseLocalCallManager
	{
		protected IInternalLocalCall Call { get; private set; }

		protected BaseLocalCallManager(IInternalLocalCall call)
		{
			Call = call;
		}

		public virtual void Close()
		{
			Call = null;
		}
	}
}
