// Stand-in for what the game sets up at start (its prefabs, items and localization tables, from prefabs.csv and
// localization.csv, and an empty world) and for its spawning of saved objects into the world.
using System.IO;
using System.Linq;
using UnityEngine;

public static class GameData
{
    public static void Load()
    {
        ZNetScene.instance = new ZNetScene();
        ObjectDB.instance = new ObjectDB();
        foreach (var f in Read("prefabs.csv").Split('\n').Skip(1).Where(l => l.Length > 0).Select(l => l.Split(',')))
        {
            var prefab = new GameObject(f[0]);
            switch (f[1])
            {
                case "ship": // the hold is a child object
                    var hold = new GameObject(f[0]);
                    prefab.Children.Add(hold);
                    AddContainer(hold, f);
                    break;
                case "tombstone":
                    prefab.AddComponent<TombStone>();
                    AddContainer(prefab, f);
                    break;
                case "container": AddContainer(prefab, f); break;
                case "sign": prefab.AddComponent<Sign>(); break;
                case "portal": prefab.AddComponent<TeleportWorld>(); break;
                case "item":
                    var shared = prefab.AddComponent<ItemDrop>().m_itemData.m_shared;
                    shared.m_name = f[2];
                    shared.m_value = int.Parse(f[3]);
                    ObjectDB.instance.m_items[f[0]] = prefab;
                    break;
            }
            ZNetScene.instance.m_namedPrefabs[ZNetScene.Hash(f[0])] = prefab;
        }
        Localization.instance = new Localization();
        Localization.m_localizationSettings = new LocalizationSettings { Localizations = { new TextAsset { text = Read("localization.csv") } } };
        ZDOMan.instance = new ZDOMan();
        ZNet.instance = new ZNet();
        WorldGenerator.instance = new WorldGenerator();
        EnvMan.instance = new EnvMan();
    }

    public static ZDO Spawn(string prefab, float x, float y, float z) => ZDOMan.instance.CreateNewZDO(new Vector3(x, y, z), ZNetScene.Hash(prefab));

    // An inventory as the game saves it into a ZDO.
    public static byte[] Items(params ItemDrop.ItemData[] items)
    {
        var inventory = new Inventory("", null, 8, 8);
        inventory.GetAllItems().AddRange(items);
        var pkg = new ZPackage();
        inventory.Save(pkg);
        return pkg.GetArray();
    }

    public static ItemDrop.ItemData Item(string prefab, int stack, int quality = 1, long crafterId = 0, string crafterName = "")
        => new ItemDrop.ItemData { m_dropPrefab = ObjectDB.instance.GetItemPrefab(prefab), m_stack = stack, m_quality = quality, m_crafterID = crafterId, m_crafterName = crafterName };

    private static void AddContainer(GameObject holder, string[] f)
    {
        var c = holder.AddComponent<Container>();
        c.m_name = f[2];
        c.m_width = int.Parse(f[3]);
        c.m_height = int.Parse(f[4]);
    }

    private static string Read(string name)
    {
        using (var reader = new StreamReader(typeof(GameData).Assembly.GetManifestResourceStream(name))) return reader.ReadToEnd();
    }
}
