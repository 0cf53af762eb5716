using System;
using System.Collections.Generic;
using ValheimRcon.Commands;

namespace Ratatoskr.Commands
{
    /// <summary>
    /// Shared command plumbing: world guard, JSON error replies.
    /// </summary>
    internal abstract class RtCommand : RconCommand
    {
        protected override string OnHandle(CommandArgs args)
        {
            // Every command dereferences these instances, so a world that is not loaded gets a
            // JSON error instead.
            if (ZDOMan.instance == null || ZNet.instance == null)
                return new Json().Obj().Prop("error", "world not loaded").EndObj().ToString();
            // The joined raw arguments become part of PagedCommand's snapshot key.
            try { return Handle(new Args(args.Arguments), string.Join(" ", args.Arguments)); }
            catch (Exception e) { return new Json().Obj().Prop("error", e.Message).EndObj().ToString(); }
        }

        protected abstract string Handle(Args args, string raw);
    }

    internal sealed class Stored
    {
        public ZDO Zdo;
        public World.PrefabInfo Info;
        public string Label;
        public Contents Contents;

        public static List<Stored> Scan(Args args)
        {
            var signs = WorldIndex.Signs();
            var list = new List<Stored>();
            foreach (var z in WorldIndex.Containers())
            {
                var info = World.Info(z);
                if (!World.IsStorage(z, info, args.All)) continue;
                var pos = z.GetPosition();
                if (!args.InRange(pos)) continue;
                // The label is the nearest sign text within 3m, or null.
                list.Add(new Stored { Zdo = z, Info = info, Label = World.LabelFor(pos, signs), Contents = InventoryCache.Get(z, info.Container) });
            }
            PlayerNames.Save(); // no-op unless we learned something new
            return list;
        }

        /// <summary>
        /// Searches the id and the item's name and English name. The count is not searched.
        /// </summary>
        public static bool Matches(string id, (string Name, string English, int Count) item, string query)
            => Has(id, query) || Has(item.Name, query) || Has(item.English, query);

        /// <summary>
        /// A null s never matches. An empty q matches any non-null s.
        /// </summary>
        public static bool Has(string s, string q) => s != null && s.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;

        // Callers append their own extra fields (slots, stacks, matched…) then EndObj.
        public Json Head(Json j) => j.Prop("id", Zdo.m_uid.ToString()).Prop("prefab", Info.Name)
                                     .Prop("label", Label).Key("pos").Pos(Zdo.GetPosition());
    }
}
