using System.Linq;
using ValheimRcon.Commands;

namespace Ratatoskr.Commands
{
    /// <summary>
    /// Portals grouped by tag (sorted by tag for stable paging); flags portals whose
    /// tag has no partner (a portal with no counter-part teleports nowhere.)
    /// </summary>
    internal class Portals : PagedCommand
    {
        public override string Command => "rtPortals";
        public override string Description => "Portals grouped by tag; flags unpaired ones. Usage: rtPortals [-offset n]";

        protected override Result Produce(Args args)
        {
            var list = WorldIndex.Portals().Select(z => (Zdo: z, Info: World.Info(z), Tag: z.GetString(ZDOVars.s_tag, ""))).ToList();
            // Counts include the empty tag. Every tag in list is a key, so the lookups below
            // cannot miss.
            var byTag = list.GroupBy(p => p.Tag).ToDictionary(g => g.Key, g => g.Count());
            return new Result
            {
                Items = list.OrderBy(p => p.Tag).Select(p =>
                {
                    var pos = p.Zdo.GetPosition();
                    return new Json().Obj().Prop("tag", p.Tag).Prop("prefab", p.Info.Name)
                        .Key("pos").Pos(pos).Prop("biome", World.Biome(pos))
                        .Prop("paired", byTag[p.Tag] == 2).Prop("sameTag", byTag[p.Tag])
                        .EndObj().ToString();
                }).ToList()
            };
        }
    }
}
