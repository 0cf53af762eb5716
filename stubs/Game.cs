// Stand-in for Valheim's game code: the members that the plug-in calls, and the setters a world is built with.
// None of the game runs here; each class only holds what the game would have loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public struct ZDOID
{
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }

    public override string ToString() => UserID + ":" + ID;
}

public static class ZDOVars
{
    /// <summary>
    /// These are small fixed numbers here, while the game derives each of these keys from a stable
    /// hash of its name.
    /// </summary>
    public static readonly int s_creator = 1, s_owner = 2, s_ownerName = 3, s_timeOfDeath = 4, s_items = 5, s_tag = 6, s_text = 7;
}

public class ZDO
{
    private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
    private Vector3 _position;
    private int _prefab;
    public ZDOID m_uid;

    // Bumped by every set, so a reader can tell that the data changed.
    public uint DataRevision { get; private set; }

    public int GetPrefab() => _prefab;
    public Vector3 GetPosition() => _position;
    public long GetLong(int hash, long defaultValue = 0) => Get(hash, defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);
    public byte[] GetByteArray(int hash) => Get<byte[]>(hash, null);

    public void SetPrefab(int prefab) { _prefab = prefab; DataRevision++; }
    public void SetPosition(Vector3 position) { _position = position; DataRevision++; }
    public void Set(int hash, long value) => SetValue(hash, value);
    public void Set(int hash, string value) => SetValue(hash, value);
    public void Set(int hash, byte[] value) => SetValue(hash, value);

    private T Get<T>(int hash, T defaultValue) => _values.TryGetValue(hash, out var v) && v is T t ? t : defaultValue;
    private void SetValue(int hash, object value) { _values[hash] = value; DataRevision++; }
}

public class ZDOMan
{
    public static ZDOMan instance;
    private static uint _nextId; // static, so ids stay unique across the worlds of one process
    public readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();

    public ZDO CreateNewZDO(Vector3 position, int prefab)
    {
        // Every id gets UserID 1 here, while the game uses its own session id.
        var zdo = new ZDO { m_uid = new ZDOID(1, ++_nextId) };
        zdo.SetPosition(position);
        zdo.SetPrefab(prefab);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out var zdo) ? zdo : null;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    // Prefab hashes only live within one process here.
    public static int Hash(string name) => name.GetHashCode();

    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out var prefab) ? prefab : null;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public readonly Dictionary<string, GameObject> m_items = new Dictionary<string, GameObject>();

    public GameObject GetItemPrefab(string name) => m_items.TryGetValue(name, out var prefab) ? prefab : null;
}

public class Container : MonoBehaviour
{
    public string m_name;
    public int m_width, m_height;
}

public class Sign : MonoBehaviour
{
}

public class TeleportWorld : MonoBehaviour
{
}

public class TombStone : MonoBehaviour
{
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1, m_quality = 1;
        public GameObject m_dropPrefab;
        public long m_crafterID;
        public string m_crafterName = "";

        public class SharedData
        {
            public string m_name;
            public int m_value;
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream _stream = new MemoryStream();
    private readonly BinaryWriter _writer;
    private readonly BinaryReader _reader;

    public ZPackage(byte[] data = null)
    {
        if (data != null) { _stream.Write(data, 0, data.Length); _stream.Position = 0; }
        _writer = new BinaryWriter(_stream);
        _reader = new BinaryReader(_stream);
    }

    public void Write(int value) => _writer.Write(value);
    public void Write(long value) => _writer.Write(value);
    public void Write(string value) => _writer.Write(value);
    public int ReadInt() => _reader.ReadInt32();
    public long ReadLong() => _reader.ReadInt64();
    public string ReadString() => _reader.ReadString();
    public byte[] GetArray() => _stream.ToArray();
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> _items = new List<ItemDrop.ItemData>();

    /// <summary>
    /// Ignores all its arguments, while the game's Inventory keeps its name, background, width and
    /// height.
    /// </summary>
    public Inventory(string name, Sprite bkg, int width, int height) { }

    public List<ItemDrop.ItemData> GetAllItems() => _items;
    public int NrOfItems() => _items.Count;

    /// <summary>
    /// Writes only the count, prefab name, stack, quality and crafter. The game's Save also writes
    /// a version and more fields, such as durability and grid position, so these bytes are not in
    /// the game's format.
    /// </summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(_items.Count);
        foreach (var item in _items)
        {
            pkg.Write(item.m_dropPrefab.name);
            pkg.Write(item.m_stack);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_crafterID);
            pkg.Write(item.m_crafterName ?? "");
        }
    }

    public void Load(ZPackage pkg)
    {
        _items.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--)
        {
            var prefab = ObjectDB.instance.GetItemPrefab(pkg.ReadString());
            var item = new ItemDrop.ItemData { m_dropPrefab = prefab, m_stack = pkg.ReadInt(), m_quality = pkg.ReadInt(), m_crafterID = pkg.ReadLong(), m_crafterName = pkg.ReadString() };
            // Items whose prefab is gone are dropped, as the game does.
            if (prefab == null) continue;
            item.m_shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            _items.Add(item);
        }
    }
}

public class LocalizationSettings
{
    public List<TextAsset> Localizations = new List<TextAsset>();
}

public class Localization
{
    public static Localization instance;
    public static LocalizationSettings m_localizationSettings;
    private Dictionary<string, string> _english;

    // Gives the English word for a $token, the text itself otherwise.
    public string Localize(string text)
    {
        if (_english == null)
        {
            _english = new Dictionary<string, string>();
            foreach (var rows in m_localizationSettings.Localizations.Select(t => DoQuoteLineSplit(new StringReader(t.text))))
            {
                int col = rows.Count > 0 ? rows[0].IndexOf("English") : -1;
                foreach (var row in rows.Skip(1).Where(r => col > 0 && r.Count > col)) _english[row[0]] = row[col];
            }
        }
        return text.StartsWith("$") && _english.TryGetValue(text.Substring(1), out var word) ? word : text;
    }

    // Splits CSV rows: a quoted field may hold commas, line breaks and doubled quotes.
    public List<List<string>> DoQuoteLineSplit(StringReader reader)
    {
        var rows = new List<List<string>>();
        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
        {
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i <= line.Length; i++)
            {
                if (i == line.Length)
                {
                    if (!quoted || reader.Peek() < 0) break;
                    field.Append('\n');
                    line = reader.ReadLine();
                    i = -1;
                }
                else if (line[i] == '"')
                {
                    if (quoted && i + 1 < line.Length && line[i + 1] == '"') field.Append(line[++i]);
                    else quoted = !quoted;
                }
                else if (line[i] == ',' && !quoted) { row.Add(field.ToString()); field.Clear(); }
                else field.Append(line[i]);
            }
            row.Add(field.ToString());
            rows.Add(row);
        }
        return rows;
    }
}

public class Heightmap
{
    /// <summary>
    /// Has three biomes numbered from 0, while the game's enum has more, as bit flags.
    /// </summary>
    public enum Biome { Meadows, BlackForest, Plains }
}

public class WorldGenerator
{
    public static WorldGenerator instance;

    // A plain rule in place of the game's noise: rings around the world's centre.
    public Heightmap.Biome GetBiome(Vector3 p)
    {
        double d = Math.Sqrt(p.x * p.x + p.z * p.z);
        return d < 2000 ? Heightmap.Biome.Meadows : d < 4000 ? Heightmap.Biome.BlackForest : Heightmap.Biome.Plains;
    }
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public const double DayLength = 1800; // world seconds a day lasts

    public int GetDay(double time) => (int)(time / DayLength);
}
