using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ValheimRcon.Commands;

namespace Ratatoskr.Commands
{
    internal sealed class Result
    {
        public List<string> Items = new List<string>();
        public string Extra; // raw JSON fragment (without comma), e.g. "\"container\":{...}"
    }

    /// <summary>
    /// Ratatoskr-side paging. The result set is snapshotted server-side on
    /// offset 0 (kept for 60s); the client walks -offset n through it.
    /// </summary>
    internal abstract class PagedCommand : RtCommand
    {
        private static readonly Dictionary<string, (float At, Result Data)> Snapshots = new Dictionary<string, (float, Result)>();

        protected override string Handle(Args args, string raw)
        {
            // The key omits the offset so all pages of one query share a snapshot. Differently
            // spelled arguments get separate snapshots.
            string key = Command + " " + Args.WithoutOffset(raw);
            Result all;
            // Offset 0 always recomputes. A later page with no snapshot, or one older than 60s,
            // also recomputes and pages fresh data.
            if (args.Offset == 0 || !Snapshots.TryGetValue(key, out var snap) || Time.time - snap.At > 60f)
            {
                all = Produce(args);
                // Stale entries are only pruned when producing, so the dictionary holds at most
                // the queries seen in the last 60s plus this one.
                foreach (var stale in Snapshots.Where(kv => Time.time - kv.Value.At > 60f).Select(kv => kv.Key).ToList())
                    Snapshots.Remove(stale);
                Snapshots[key] = (Time.time, all);
            }
            else all = snap.Data;
            return Pager.Page(all.Items, args.Offset, all.Extra);
        }

        protected abstract Result Produce(Args args);
    }
}
