using System;
using System.Linq;
using ValheimRcon.Commands;

namespace Ratatoskr.Commands
{
    /// <summary>
    /// Player storage: chests (all or only player-created), carts, ships -
    /// anything with a Container that isn't a tombstone. Labeled by nearest sign
    /// (the "this box belongs to X" names players write on signs).
    /// </summary>
    internal class Containers : PagedCommand
    {
        public override string Command => "rtContainers";
        public override string Description => "Player storage (chests, carts, ships) with label from the nearest sign. Usage: rtContainers [-near x z r] [-all] [-offset n]";

        protected override Result Produce(Args args) => new Result
        {
            Items = Stored.Scan(args).OrderBy(s => s.Label == null).ThenBy(s => s.Label ?? "")
                .Select(s => s.Head(new Json().Obj()).Prop("slots", s.Contents.Slots)
                    .Prop("capacity", s.Info.Container.m_width * s.Info.Container.m_height).EndObj().ToString()).ToList()
        };
    }

    /// <summary>Inventory of one container, aggregated by item (sorted by biggest).</summary>
    internal class ContainerContents : PagedCommand
    {
        public override string Command => "rtContainer";
        public override string Description => "Contents of one container, aggregated by item. Usage: rtContainer <id|sign text> [-offset n]";

        protected override Result Produce(Args args)
        {
            string key = args.Text;
            if (key.Length == 0) throw new ArgumentException("usage: rtContainer <id|sign text>");
            // Always scans every container, world-generated ones included, ignoring the caller's
            // -near and -all.
            var all = Stored.Scan(new Args(new[] { "-all" }));
            // An exact id match wins over a label match. Among label substring matches the first
            // in index order is taken.
            var match = all.FirstOrDefault(x => x.Zdo.m_uid.ToString() == key)
                     ?? all.FirstOrDefault(x => Stored.Has(x.Label, key))
                     ?? throw new ArgumentException("no container matching " + key);
            return new Result
            {
                Extra = "\"container\":" + match.Head(new Json().Obj()).EndObj().ToString(),
                Items = match.Contents.Items.OrderByDescending(kv => kv.Value.Count)
                    .Select(kv => new Json().Obj().Prop("item", kv.Key).Prop("name", kv.Value.Name).Prop("count", kv.Value.Count).EndObj().ToString()).ToList()
            };
        }
    }
}
