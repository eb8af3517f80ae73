/*
 * Registers OzHttpSSLBindingManager_Android as the shared SSL binding manager instance.
 */
namespace Ozeki
{
	public class OzHttpSSLBindingManagerFactory_Android : OzHttpSSLBindingManager
	{
		public static new void TakeOver()
		{
			SetInstance(new OzHttpSSLBindingManager_Android());
		}
    }
}
