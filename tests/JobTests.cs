using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Ratatoskr.Commands;
using ValheimRcon.Commands;
using Xunit;
using static Ratatoskr.Tests.Host;

namespace Ratatoskr.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Reads one field from every entry of the reply's items array as text, so numbers and
        /// booleans compare as strings such as "15" and "True".
        /// </summary>
        private static string[] Strings(JsonElement reply, string field)
            => reply.GetProperty("items").EnumerateArray().Select(i => i.GetProperty(field).ToString()).ToArray();

        [Fact]
        public void StartRegistersEveryCommandAndWritesTheLanguageSetting()
        {
            Start();
            foreach (var command in new[] { "rtContainers", "rtContainer x", "rtTombs", "rtPortals", "rtBuilds" })
                Assert.StartsWith("{", Raw(command));
            // With no language given, Start leaves Language = English in ratatoskr.cfg.
            Assert.Contains("Language = English", File.ReadAllText(Path.Combine(BepInEx.Paths.ConfigPath, "ratatoskr.cfg")));
        }

        [Fact]
        public void ContainersListsPlayerStorageWithSignLabels()
        {
            Start();
            Put("piece_chest_wood", 0, 0, creator: 1).Set(ZDOVars.s_items, GameData.Items(GameData.Item("Wood", 5)));
            // Markup is stripped and the ends are trimmed, while the tab, quote and backslash must
            // survive JSON escaping.
            Put("sign", 2.9f, 0).Set(ZDOVars.s_text, " <b>Ore</b>\t\"A\\ ");
            Put("Cart", 100, 0, creator: 1);
            // This sign is 3 from the Cart, while the Ore sign is 2.9 from its chest, so a sign's
            // label reach ends between those two distances.
            Put("sign", 103, 0).Set(ZDOVars.s_text, "too far");
            // Karve's container sits on a child object of its prefab, because GameData builds
            // ships that way.
            Put("Karve", 200, 0, creator: 1);
            Put("TreasureChest_meadows", 300, 0);
            Put("Player_tombstone", 400, 0, creator: 1);

            var reply = Send("rtContainers");
            Assert.Equal(new[] { "piece_chest_wood", "Cart", "Karve" }, Strings(reply, "prefab"));
            Assert.Equal(new[] { "Ore\t\"A\\", "", "" }, Strings(reply, "label"));
            Assert.Equal(new[] { "1", "0", "0" }, Strings(reply, "slots"));
            Assert.Equal(new[] { "10", "18", "4" }, Strings(reply, "capacity"));
            // World-generated chests only with -all; tombstones never.
            Assert.Equal(4, Send("rtContainers -all").GetProperty("total").GetInt32());
            Assert.Equal(new[] { "Cart" }, Strings(Send("rtContainers -near 100 1 5"), "prefab"));
        }

        [Fact]
        public void ContainerSumsItemsBiggestFirst()
        {
            Start();
            var chest = Put("piece_chest", 10, 20, creator: 1);
            // The two Wood stacks merge into 15, which ranks Wood ahead of Stone's 3.
            chest.Set(ZDOVars.s_items, GameData.Items(GameData.Item("Stone", 3), GameData.Item("Wood", 10), GameData.Item("Wood", 5)));
            Put("sign", 10, 21).Set(ZDOVars.s_text, "Rocks and logs");

            // Finds the chest by part of the nearby sign's text; the next query finds it by its id
            // string.
            var reply = Send("rtContainer logs");
            Assert.Equal(chest.m_uid.ToString(), reply.GetProperty("container").GetProperty("id").GetString());
            Assert.Equal(new[] { "Wood", "Stone" }, Strings(reply, "item"));
            Assert.Equal(new[] { "15", "3" }, Strings(reply, "count"));
            Assert.Equal(2, Send("rtContainer " + chest.m_uid).GetProperty("total").GetInt32());
            Assert.Equal("usage: rtContainer <id|sign text>", Send("rtContainer").GetProperty("error").GetString());
            Assert.Equal("no container matching gold", Send("rtContainer gold").GetProperty("error").GetString());
        }

        private static void Tomb(long owner, string name, double diedAt, float x, params ItemDrop.ItemData[] items)
        {
            var tomb = Put("Player_tombstone", x, 0);
            tomb.Set(ZDOVars.s_owner, owner);
            tomb.Set(ZDOVars.s_ownerName, name);
            tomb.Set(ZDOVars.s_timeOfDeath, TimeSpan.FromSeconds(diedAt).Ticks);
            tomb.Set(ZDOVars.s_items, GameData.Items(items));
        }

        [Fact]
        public void TombsListNewestFirstWithTheMostValuableItems()
        {
            Start();
            Tomb(7, "Alice", 4000, 100, GameData.Item("Wood", 50), GameData.Item("Stone", 2), GameData.Item("Coins", 30),
                GameData.Item("Amber", 1), GameData.Item("Ruby", 2), GameData.Item("SwordIron", 1, quality: 3));
            Tomb(8, "Bob", 9000, 3000);

            var reply = Send("rtTombs");
            Assert.Equal(new[] { "Bob", "Alice" }, Strings(reply, "owner"));
            // Days are whole 1800-second days: Bob's 9000 / 1800 = 5, and Alice's 4000 / 1800 =
            // 2.2, cut to 2. The ticks that Tomb stored must be read back as seconds for this to
            // hold.
            Assert.Equal(new[] { "5", "2" }, Strings(reply, "diedDay"));
            Assert.Equal(new[] { "BlackForest", "Meadows" }, Strings(reply, "biome"));
            // ALI matching Alice shows that the owner search ignores case.
            var alice = Send("rtTombs ALI").GetProperty("items").EnumerateArray().Single();
            Assert.Equal(6, alice.GetProperty("stacks").GetInt32());
            // There are six stacks but only five are shown, with Stone left out, and a single item
            // shows no count.
            Assert.Equal(new[] { "Sword, iron", "Wood x50", "Ruby x2", "Coins x30", "Amber" }, alice.GetProperty("top").EnumerateArray().Select(e => e.GetString()));
        }

        [Fact]
        public void PortalsFlagUnpairedTags()
        {
            Start();
            Put("portal_wood", 0, 0).Set(ZDOVars.s_tag, "home");
            Put("portal", 50, 0).Set(ZDOVars.s_tag, "home");
            Put("portal_wood", 90, 0).Set(ZDOVars.s_tag, "mine");

            var reply = Send("rtPortals");
            Assert.Equal(new[] { "home", "home", "mine" }, Strings(reply, "tag"));
            Assert.Equal(new[] { "True", "True", "False" }, Strings(reply, "paired"));
            // The two portals tagged home pair up even though their prefabs differ, while mine
            // stands alone.
            Assert.Equal(new[] { "2", "2", "1" }, Strings(reply, "sameTag"));
        }

        [Fact]
        public void BuildsCountPiecesPerCreator()
        {
            Start();
            Put("woodwall", 0, 0, creator: 1);
            Put("stone_wall_1x1", 1, 0, creator: 2);
            Put("woodwall", 2, 0, creator: 2);
            Put("woodwall", 500, 0, creator: 2);
            // This piece has no creator, so it belongs to no player and is never counted.
            Put("woodwall", 3, 0);

            Assert.Equal(new[] { "2", "1" }, Strings(Send("rtBuilds"), "playerId"));
            // Within 10 of the origin, player 2 keeps two pieces, because the wall at 500 drops
            // out.
            Assert.Equal(new[] { "2", "1" }, Strings(Send("rtBuilds -near 0 0 10"), "pieces"));
        }

        [Fact]
        public void PagesFitOnePacketAndWalkOneSnapshot()
        {
            Start();
            // Each tag holds its index padded to three digits, so a page's first tag shows where
            // the page starts.
            for (int i = 0; i < 100; i++) Put("portal", i, 0).Set(ZDOVars.s_tag, "portal number " + i.ToString("000"));

            var first = Raw("rtPortals");
            Assert.InRange(first.Length, 3800, Pager.MaxReply);
            // next is the offset of the first portal not yet sent.
            int next = JsonDocument.Parse(first).RootElement.GetProperty("next").GetInt32();
            Put("portal", 0, 0).Set(ZDOVars.s_tag, "aaa");
            // A later page still walks the snapshot taken at offset 0, without the new portal.
            var page = Send("rtPortals -offset " + next);
            Assert.Equal(100, page.GetProperty("total").GetInt32());
            Assert.Equal("portal number " + next.ToString("000"), Strings(page, "tag")[0]);
            // Without -offset a new snapshot is taken, and it sees the added portal.
            Assert.Equal(101, Send("rtPortals").GetProperty("total").GetInt32());
            // An offset past the end gives no items and a null next.
            var end = Send("rtPortals -offset 101");
            Assert.Empty(Strings(end, "tag"));
            Assert.Equal(JsonValueKind.Null, end.GetProperty("next").ValueKind);
        }

        [Fact]
        public void ItemNamesFollowTheLanguageSettingWithEnglishFallback()
        {
            Start("German");
            var chest = Put("piece_chest", 0, 0, creator: 1);
            chest.Set(ZDOVars.s_items, GameData.Items(GameData.Item("Wood", 2), GameData.Item("Ruby", 1), GameData.Item("SwordIron", 1)));

            // Wood has a German name. Ruby has none, so it keeps its English name. The sword's
            // German name holds a comma and quotes, so its CSV field must be quoted with doubled
            // quotes.
            Assert.Equal(new[] { "Holz", "Ruby", "Schwert, \"Eisen\"" }, Strings(Send("rtContainer " + chest.m_uid), "name"));
        }

        [Fact]
        public void PlayerNamesSurviveARestart()
        {
            Start();
            Tomb(7, "Alice", 10, 0);
            Put("piece_chest", 5, 0, creator: 1).Set(ZDOVars.s_items, GameData.Items(GameData.Item("SwordIron", 1, crafterId: 9, crafterName: "Carl")));
            Send("rtTombs");
            Send("rtContainers");

            // Starts again with the first run's config folder, so the names seen on the tombstone
            // (7, Alice) and as crafter (9, Carl) can only come from what the two queries above
            // stored there.
            Start(config: BepInEx.Paths.ConfigPath);
            Put("woodwall", 0, 0, creator: 7);
            Put("woodwall", 0, 0, creator: 9);
            Put("woodwall", 0, 0, creator: 9);
            // Player 9 has two pieces and player 7 has one, hence Carl comes before Alice.
            Assert.Equal(new[] { "Carl", "Alice" }, Strings(Send("rtBuilds"), "name"));
        }

        [Fact]
        public void ErrorsAreJson()
        {
            Start();
            Assert.Equal("usage: -offset n (n >= 0)", Send("rtPortals -offset -1").GetProperty("error").GetString());
            Assert.Equal("usage: -near x z r", Send("rtBuilds -near 1 2").GetProperty("error").GetString());
            // With no ZDOMan the command still answers in JSON, which is checked here as exact
            // text.
            ZDOMan.instance = null;
            Assert.Equal("{\"error\":\"world not loaded\"}", RconCommandsUtil.Execute("rtTombs"));
        }
    }
}
