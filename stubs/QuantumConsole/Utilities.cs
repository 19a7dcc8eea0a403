// Stand-in for the developer console's utilities: command naming, splitting a typed line into tokens and converting tokens to parameter values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace QFSW.QC.Utilities
{
    public static class CommandNaming
    {
        // "AddGold" -> "add-gold", "HideHUD" -> "hide-hud", "HUDElement" -> "hud-element".
        public static string ToKebabCase(string name)
        {
            StringBuilder result = new StringBuilder(name.Length + 8);
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (c == '_' || c == '-' || c == ' ')
                {
                    if (result.Length > 0 && result[result.Length - 1] != '-')
                    {
                        result.Append('-');
                    }
                    continue;
                }
                if (char.IsUpper(c) && i > 0 && result.Length > 0 && result[result.Length - 1] != '-')
                {
                    char previous = name[i - 1];
                    bool afterLowerOrDigit = char.IsLower(previous) || char.IsDigit(previous);
                    bool endsAcronym = char.IsUpper(previous) && i + 1 < name.Length && char.IsLower(name[i + 1]);
                    if (afterLowerOrDigit || endsAcronym)
                    {
                        result.Append('-');
                    }
                }
                result.Append(char.ToLowerInvariant(c));
            }
            return result.ToString();
        }
    }

    public static class CommandLineParser
    {
        // Splits on white space; "double quotes" make one token (with \" and \\ escapes), and
        // (...), [...] or {...} stay one token even with spaces inside.
        public static List<string> Tokenize(string line)
        {
            List<string> tokens = new List<string>();
            StringBuilder current = new StringBuilder();
            bool inToken = false;
            int depth = 0;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"' && depth == 0)
                {
                    int end = ReadQuoted(line, i + 1, current);
                    inToken = true;
                    i = end;
                    continue;
                }
                if (char.IsWhiteSpace(c) && depth == 0)
                {
                    if (inToken)
                    {
                        tokens.Add(current.ToString());
                        current.Clear();
                        inToken = false;
                    }
                    continue;
                }
                if (c == '(' || c == '[' || c == '{')
                {
                    depth++;
                }
                else if ((c == ')' || c == ']' || c == '}') && depth > 0)
                {
                    depth--;
                }
                current.Append(c);
                inToken = true;
            }
            if (depth != 0)
            {
                throw new FormatException("unbalanced brackets");
            }
            if (inToken)
            {
                tokens.Add(current.ToString());
            }
            return tokens;
        }

        private static int ReadQuoted(string line, int start, StringBuilder into)
        {
            for (int i = start; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '\\' && i + 1 < line.Length && (line[i + 1] == '"' || line[i + 1] == '\\'))
                {
                    into.Append(line[++i]);
                }
                else if (c == '"')
                {
                    return i;
                }
                else
                {
                    into.Append(c);
                }
            }
            throw new FormatException("unterminated quoted string");
        }
    }

    public static class ArgumentConverter
    {
        public static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (text == "null")
                {
                    return true;
                }
                type = underlying;
            }
            if (type == typeof(string) || type == typeof(object))
            {
                value = text;
                return true;
            }
            if (type == typeof(bool))
            {
                return TryParseBool(text, out value);
            }
            if (type.IsEnum)
            {
                if (Enum.TryParse(type, text, true, out object parsed))
                {
                    value = parsed;
                    return true;
                }
                return false;
            }
            if (type == typeof(Vector2) || type == typeof(Vector3))
            {
                return TryParseVector(text, type, out value);
            }
            if (type == typeof(char))
            {
                if (text.Length != 1)
                {
                    return false;
                }
                value = text[0];
                return true;
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                try
                {
                    value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
                {
                    return false;
                }
            }
            return false;
        }

        private static bool TryParseBool(string text, out object value)
        {
            switch (text.ToLowerInvariant())
            {
                case "true":
                case "yes":
                case "on":
                case "1":
                    value = true;
                    return true;
                case "false":
                case "no":
                case "off":
                case "0":
                    value = false;
                    return true;
                default:
                    value = null;
                    return false;
            }
        }

        // "x,y" or "x,y,z", optionally inside brackets; a Vector3 given two values gets z = 0.
        private static bool TryParseVector(string text, Type type, out object value)
        {
            value = null;
            string[] parts = text.Trim('(', ')', '[', ']', '{', '}').Split(',');
            bool isVector3 = type == typeof(Vector3);
            if (parts.Length < 2 || parts.Length > (isVector3 ? 3 : 2))
            {
                return false;
            }
            float[] components = new float[3];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out components[i]))
                {
                    return false;
                }
            }
            value = isVector3 ? new Vector3(components[0], components[1], components[2]) : (object)new Vector2(components[0], components[1]);
            return true;
        }
    }
}
