using System.Collections.Generic;
using System.Text;

namespace Ratatoskr.Commands
{
    internal static class Pager
    {
        /// <summary>One RCON packet: a reply never grows past this, but for a single item too big alone.</summary>
        public const int MaxReply = 4000;

        public static string Page(List<string> items, int offset, string extra)
        {
            var sb = new StringBuilder("{\"total\":").Append(items.Count).Append(",\"offset\":").Append(offset).Append(',');
            if (extra != null) sb.Append(extra).Append(',');
            sb.Append("\"items\":[");
            // Room for the tail, with next as long as it can get.
            int room = MaxReply - sb.Length - "],\"next\":null}".Length - items.Count.ToString().Length;
            int i = offset;
            for (; i < items.Count && (i == offset || items[i].Length + 1 <= room); i++)
            {
                if (i > offset) sb.Append(',');
                sb.Append(items[i]);
                room -= items[i].Length + 1;
            }
            return sb.Append("],\"next\":").Append(i < items.Count ? i.ToString() : "null").Append('}').ToString();
        }
    }
}
