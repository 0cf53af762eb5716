/*
 * Builds one JSON row per tombstone from the world index, optionally keeping only owners whose
 * name contains the query, ignoring case. Each owner's id and name are recorded in PlayerNames as
 * rows are built, and the names are saved once at the end. Each row gives position, biome, day of
 * death, stack count and up to five item labels ranked by value. Rows sort newest death first, and
 * tombs with no stored death time come last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValheimRcon.Commands;

namespace Ratatoskr.Commands
{
    /// <summary>
    /// Player tombstones with position, biome, in-game day of death and the most
    /// valuable items inside (who lost gear where, without opening the map).
    /// </summary>
    internal class Tombs : PagedCommand
    {
        public override string Command => "rtTombs";
        public override string Description => "Player tombstones with position, biome, in-game day of death and most valuable items. Usage: rtTombs [player] [-offset n]";

        protected override Result Produce(Args args)
        {
            var filter = args.Text;
            var rows = new List<(DateTime? Died, string Json)>();
            foreach (var zdo in WorldIndex.Tombs())
            {
                var owner = zdo.GetString(ZDOVars.s_ownerName, "");
                if (filter.Length > 0 && owner.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0) continue;
                PlayerNames.Learn(zdo.GetLong(ZDOVars.s_owner), owner);
                long tod = zdo.GetLong(ZDOVars.s_timeOfDeath);
                // The stored value is read as DateTime ticks, and 0 or less means no death time.
                DateTime? died = tod > 0 ? new DateTime(tod) : (DateTime?)null;
                var pos = zdo.GetPosition();
                var j = new Json().Obj().Prop("id", zdo.m_uid.ToString()).Prop("owner", owner)
                    .Key("pos").Pos(pos).Prop("biome", World.Biome(pos)).Key("diedDay");
                // Ticks since DateTime.MinValue become seconds, which GetDay turns into an in-game
                // day. The day is written as null when there is no death time or no EnvMan.
                if (died != null && EnvMan.instance != null) j.Val(EnvMan.instance.GetDay((died.Value - DateTime.MinValue).TotalSeconds)); else j.Null();
                var inv = World.LoadTombInventory(zdo);
                j.Prop("stacks", inv.NrOfItems()).Key("top").Arr();
                // Score is value × stack + quality, so value 10 stacked 3 at quality 1 scores 31
                // and beats a single value-20 item at quality 2 (22).
                foreach (var item in inv.GetAllItems().OrderByDescending(i => i.m_shared.m_value * i.m_stack + i.m_quality).Take(5))
                    j.Val(World.ItemLabel(item) + (item.m_stack > 1 ? " x" + item.m_stack : ""));
                rows.Add((died, j.EndArr().EndObj().ToString()));
            }
            PlayerNames.Save();
            return new Result { Items = rows.OrderByDescending(t => t.Died ?? DateTime.MinValue).Select(t => t.Json).ToList() };
        }
    }
}
