using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// The items of a manager, one a row, with the columns their [OzA_List] properties give; the
    /// rows are read when the page is drawn.
    /// </summary>
    public class OzGPC_ItemTable : OzGPC
    {
        internal Func<IEnumerable<object>> Rows { get; }

        public OzGPC_ItemTable(Func<IEnumerable<object>> rows)
        {
            Rows = rows;
        }
    }
}
