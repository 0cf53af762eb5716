// Stand-in for a Valheim dedicated server running BepInEx and ValheimRcon: it loads a world file, starts the
// plug-in as BepInEx does, then answers the RCON command lines typed on standard input, one a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using BepInEx.Bootstrap;
using ValheimRcon.Commands;

GameData.Load();
var keys = new Dictionary<string, int>
{
    ["creator"] = ZDOVars.s_creator, ["owner"] = ZDOVars.s_owner, ["ownerName"] = ZDOVars.s_ownerName, ["text"] = ZDOVars.s_text, ["tag"] = ZDOVars.s_tag,
};
foreach (var o in JsonDocument.Parse(File.ReadAllText(args[0])).RootElement.EnumerateArray())
{
    var p = o.GetProperty("pos");
    var zdo = GameData.Spawn(o.GetProperty("prefab").GetString(), p[0].GetSingle(), p[1].GetSingle(), p[2].GetSingle());
    foreach (var f in o.EnumerateObject())
    {
        if (f.Name == "items") zdo.Set(ZDOVars.s_items, GameData.Items(f.Value.EnumerateArray().Select(Item).ToArray()));
        // World seconds, stored as DateTime ticks as the game stores them.
        else if (f.Name == "timeOfDeath") zdo.Set(ZDOVars.s_timeOfDeath, TimeSpan.FromSeconds(f.Value.GetDouble()).Ticks);
        else if (keys.TryGetValue(f.Name, out int key))
        {
            if (f.Value.ValueKind == JsonValueKind.Number) zdo.Set(key, f.Value.GetInt64());
            else zdo.Set(key, f.Value.GetString());
        }
    }
}
Chainloader.Start(typeof(Ratatoskr.Plugin).Assembly);
for (var line = Console.ReadLine(); line != null; line = Console.ReadLine()) Console.WriteLine(RconCommandsUtil.Execute(line));

static ItemDrop.ItemData Item(JsonElement i) => GameData.Item(i.GetProperty("prefab").GetString(), i.GetProperty("stack").GetInt32(),
    i.TryGetProperty("quality", out var q) ? q.GetInt32() : 1, i.TryGetProperty("crafterId", out var c) ? c.GetInt64() : 0,
    i.TryGetProperty("crafterName", out var n) ? n.GetString() : "");
