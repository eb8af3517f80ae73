/*
 * Returns the video types found in both lists, in list1 order, by comparing every pair. Duplicates
 * multiply: list1 [A, A] with list2 [A] gives [A, A].
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
    public class VideoTypeHelper
    {
        public static System.Collections.Generic.List<VideoType> GetCommonVideoTypes(IEnumerable<VideoType> list1, IEnumerable<VideoType> list2)
        {
            var result = new List<VideoType>();
            foreach (var lst in list1)
            {
                foreach (var type in list2)
                {
                    if (lst == type)
                    {
                        result.Add(type);
                    }
                }
            }
            return result;
        }
    }
}
