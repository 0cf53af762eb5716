/*
 * Counts ZDOs per creator id across the world, optionally limited to the -near range, and returns
 * one JSON row per creator with the name from PlayerNames, most pieces first. Through
 * PagedCommand, the scan reruns only on offset 0 or when the snapshot is missing or older than
 * 60s.
 */
using System.Collections.Generic;
using System.Linq;
using ValheimRcon.Commands;

namespace Ratatoskr.Commands
{
    /// <summary>ZDO count per creator id, with the player name when known; -near scopes the scan.</summary>
    internal class Builds : PagedCommand
    {
        public override string Command => "rtBuilds";
        public override string Description => "Build pieces per creator (name when known). Usage: rtBuilds [-near x z r] [-offset n]";

        protected override Result Produce(Args args)
        {
            var counts = new Dictionary<long, int>();
            foreach (var zdo in World.All())
            {
                long creator = zdo.GetLong(ZDOVars.s_creator); // default 0
                // A creator of 0 means none is recorded, so those objects are left out.
                if (creator == 0) continue;
                if (!args.InRange(zdo.GetPosition())) continue;
                // TryGetValue leaves n at 0 for an unseen creator, so the first hit stores 1 and a
                // third hit stores 3.
                counts.TryGetValue(creator, out int n); counts[creator] = n + 1;
            }
            return new Result
            {
                Items = counts.OrderByDescending(kv => kv.Value).Select(kv =>
                    new Json().Obj().Prop("playerId", kv.Key).Prop("name", PlayerNames.Get(kv.Key)).Prop("pieces", kv.Value).EndObj().ToString()).ToList()
            };
        }
    }
}
