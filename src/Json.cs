using System.Globalization;
using System.Text;
using UnityEngine;

namespace Ratatoskr.Commands
{
    /// <summary>
    /// Fluent JSON writer. Commas go in by themselves; a null string is written as null.
    /// </summary>
    internal sealed class Json
    {
        private readonly StringBuilder _sb = new StringBuilder();
        private bool _comma; // a value stands before, so the next one needs a comma

        public Json Obj() => Raw("{", false);
        public Json EndObj() => Close('}');
        public Json Arr() => Raw("[", false);
        public Json EndArr() => Close(']');
        public Json Key(string name) => Val(name).Raw(":", false, false);
        public Json Val(string s) => s == null ? Null() : Raw(Quote(s));
        public Json Val(long n) => Raw(n.ToString(CultureInfo.InvariantCulture));
        public Json Null() => Raw("null");
        public Json Prop(string name, string v) => Key(name).Val(v);
        public Json Prop(string name, long v) => Key(name).Val(v);
        public Json Prop(string name, bool v) => Key(name).Raw(v ? "true" : "false");

        // One decimal is enough to find a spot in the world.
        public Json Pos(Vector3 p) => Obj().Key("x").Num(p.x).Key("y").Num(p.y).Key("z").Num(p.z).EndObj();

        public override string ToString() => _sb.ToString();

        private Json Num(float f) => Raw(f.ToString("0.0", CultureInfo.InvariantCulture));
        private Json Close(char c) { _sb.Append(c); _comma = true; return this; }

        private Json Raw(string s, bool isValue = true, bool separate = true)
        {
            if (_comma && separate) _sb.Append(',');
            _sb.Append(s);
            _comma = isValue;
            return this;
        }

        // Sign texts and player names are typed by players, so every string is escaped.
        private static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.Append('"').ToString();
        }
    }
}
