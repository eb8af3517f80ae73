/*
 * Returns the elements two sequences share, in list1's order. A value that appears twice in list2
 * is added twice. list2 is enumerated once for each element of list1.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
    public class VideoTypeHelper
    {
        public static List<VideoType> GetCommonVideoTypes(IEnumerable<VideoType> list1, IEnumerable<VideoType> list2)
        {
            var resultList = new List<VideoType>();
            foreach (var videoType1 in list1)
            {
                foreach (var videoType2 in list2)
                {
                    if (videoType1 == videoType2)
                    {
                        resultList.Add(videoType2);
                    }
                }
            }
            return resultList;
        }
    }
}
