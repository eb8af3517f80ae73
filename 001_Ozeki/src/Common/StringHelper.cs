using System.Text;
using System.Globalization;

namespace Ozeki.Common
{
	public class StringHelper
	{
		/// <summary>
		/// Removes accents from Unicode-encoded character
		/// </summary>
		/// <param name="source">String what has to be changed</param>
		/// <returns>String without accents</returns>
		public static string ReplaceAccentedCharacters(string source)
		{
			if(string.IsNullOrEmpty(source))
			{
				return source;
			}
			
			try
			{
				string normalized = source.Normalize(NormalizationForm.FormD);
				StringBuilder stringBuilder = new StringBuilder();
				foreach (char c in normalized)
				{
					if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
						stringBuilder.Append(c);
				}
				return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
			}
			catch
			{
				return source;
			}
		}
	}
}
