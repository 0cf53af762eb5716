/*
 * Splits one command's words into switches and free text in a single pass, and throws
 * ArgumentException with a usage line on a malformed switch. InRange then filters positions by the
 * -near circle, and WithoutOffset strips an -offset pair from a raw command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Ratatoskr.Commands
{
    /// <summary>
    /// Command words: -near x z r, -all, -offset n; every other word is free text.
    /// </summary>
    internal sealed class Args
    {
        public string Text { get; }
        public int Offset { get; }
        public bool All { get; }
        /// <summary>
        /// _x and _z start at 0. A range of -1, or any negative range given to -near, makes InRange
        /// pass every position.
        /// </summary>
        private readonly float _x, _z, _r = -1f; // a negative range means no -near

        public Args(IReadOnlyList<string> words)
        {
            var text = new List<string>();
            for (int i = 0; i < words.Count; i++)
            {
                if (words[i] == "-all") All = true;
                else if (words[i] == "-offset")
                {
                    // NumberStyles.None allows no sign, so -offset -1 fails here. If -offset is
                    // repeated, the last value is kept.
                    if (++i >= words.Count || !int.TryParse(words[i], NumberStyles.None, CultureInfo.InvariantCulture, out int n))
                        throw new ArgumentException("usage: -offset n (n >= 0)");
                    Offset = n;
                }
                else if (words[i] == "-near")
                {
                    _x = Number(words, ++i);
                    _z = Number(words, ++i);
                    _r = Number(words, ++i);
                }
                else text.Add(words[i]);
            }
            Text = string.Join(" ", text);
        }

        /// <summary>Horizontal (x/z) distance only: height doesn't count.</summary>
        public bool InRange(Vector3 pos) => _r < 0 || (pos.x - _x) * (pos.x - _x) + (pos.z - _z) * (pos.z - _z) <= _r * _r;

        /// <summary>
        /// Drops -offset, the token after it and the space before it: "rtPortals -offset 20 -all"
        /// becomes "rtPortals -all".
        /// </summary>
        public static string WithoutOffset(string raw) => Regex.Replace(raw, @"(^|\s+)-offset\s+\S+", "").Trim();

        /// <summary>
        /// Uses the invariant culture, so "1.5" parses and "1,5" throws.
        /// </summary>
        private static float Number(IReadOnlyList<string> words, int i)
            => i < words.Count && float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f
                : throw new ArgumentException("usage: -near x z r");
    }
}
