/*
 * Sorts SIP status codes into classes by their hundreds digit, each range including its lower
 * bound and excluding its upper bound.
 */
namespace Ozeki.VoIP
{
	public static class ResponseCodeHelper
	{
		public static bool IsProvisional(int statusCode)
		{
			return statusCode >= 100 && statusCode < 200;
		}

		public static bool IsSuccessful(int statusCode)
		{
			return statusCode >= 200 && statusCode < 300;
		}

		public static bool IsRedirection(int statusCode)
		{
			return statusCode >= 300 && statusCode < 400;
		}

		public static bool IsRequestFailure(int statusCode)
		{
			return statusCode >= 400 && statusCode < 500;
		}

		public static bool IsServerFailure(int statusCode)
		{
			return statusCode >= 500 && statusCode < 600;
		}

		public static bool IsGlobalFailure(int statusCode)
		{
			return statusCode >= 600 && statusCode < 700;
		}

		/// <summary>
		/// Covers every code from 400 up, including values above 699.
		/// </summary>
		public static bool IsFailure(int statusCode)
		{
			return statusCode >= 400;
		}

		public static bool IsMidDialogTerminateResponse(int statusCode)
		{
			// 408, 481 and every code of 500 or more count; other 4xx codes, such as 404, return
			// false.
			if (statusCode >= 500) return true;
			if (statusCode == 481) return true;
			if (statusCode == 408) return true;
			return false;
		}
	}
}
