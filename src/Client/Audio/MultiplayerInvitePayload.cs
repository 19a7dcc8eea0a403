/*
 * Converts invite data, a lobby id and a network region, to and from the "--lbId=... --reg=..."
 * argument format. ConvertToString writes that format. ParseFromArgs reads an already split
 * argument array, and hands off to ParseFromConnectString when a single argument holds more than
 * one '='. ParseFromConnectString splits one raw string on "--" markers and spaces itself. Both
 * parsers split each piece with GetKeyValuePair and keep the default region when Enum.Parse
 * rejects a value.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using System.Linq;

namespace SongsOfConquest.Client.Audio
{
    public class MultiplayerInvitePayload
    {
        private const string LobbyIdPrefix = "lbId";
        private const string RegionPrefix = "reg";

        public string LobbyId;
        public NetworkRegion Region;

        public string ConvertToString()
        {
            // The region is written by its enum name, so a LobbyId of "abc" gives "--lbId=abc
            // --reg=" followed by that name.
            return string.Format("--{0}={1} --{2}={3}", LobbyIdPrefix, LobbyId, RegionPrefix, Region);
        }

        public static MultiplayerInvitePayload ParseFromArgs(string [] commandLineArguments)
        {
            // A null array yields null, the same result as arguments with no lobby id.
            if (commandLineArguments == null) return null;
            
            string lobbyId = null;
            NetworkRegion region = NetworkRegion.Default;


            foreach (var arg in commandLineArguments)
            {
                if (arg != null)
                {
                    // A whole connect string passed as one argument, such as "--lbId=abc --reg=X",
                    // holds two '=' and is parsed as a unit instead.
                    if (arg.StartsWith("--lbId=") && arg.Count(f => f == '=') > 1)
                    {
                        return ParseFromConnectString(arg);
                    }

                    string modifiedArg = arg;
                    if (arg.StartsWith("--lbId="))
                    {
                        // The '=' count check above guarantees a single '=' here, so the pair is
                        // never null; a later --lbId argument overwrites an earlier one.
                        lobbyId = GetKeyValuePair(modifiedArg)?.Item2;
                    }
                    else
                    {
                        modifiedArg = arg;
                        if (arg.StartsWith("--reg="))
                        {
                            try
                            {
                                var kvp = GetKeyValuePair(modifiedArg)?.Item2;
                                if (!string.IsNullOrEmpty(kvp))
                                {
                                    // Enum.Parse is case-sensitive; on failure the region keeps
                                    // its previous value, either the default or one from an
                                    // earlier --reg argument.
                                    region = (NetworkRegion)Enum.Parse(typeof(NetworkRegion), kvp);
                                }
                            }
                            catch (Exception e)
                            {
                                // No-op. Any exception (likely Enum.Parse) is handled by falling back to our detected region.
                            }
                        }
                    }
                }
            }

            // A region without a lobby id is discarded and yields null.
            if (!string.IsNullOrEmpty(lobbyId))
            {
                return new MultiplayerInvitePayload { LobbyId = lobbyId, Region = region };
            }

            return null;
        }

        public static MultiplayerInvitePayload ParseFromConnectString(string connectString)
        {
            // Command line arg string is a bit of a pain. On windows with curly double quotes. On mac if we're using hyperlink it
            // does a bunch of encoding.
            char prevChar = '\0';
            // Characters after each "--" collect here until a space, so "--lbId=abc --reg=X"
            // yields "lbId=abc" and "reg=X".
            string curString = string.Empty;
            bool append = false;
            List<string> keyValuePairs = new List<string>();

            foreach (char c in connectString)
            {
                // While collecting, a '-' is kept as text; only a pair of dashes outside a token
                // starts a new one.
                if (append)
                {
                    if (c == ' ')
                    {
                        append = false;
                        keyValuePairs.Add(curString);
                        curString = string.Empty;
                    }
                    else
                    {
                        curString += c.ToString();
                    }
                }
                else if (c == '-' && prevChar.Equals('-'))
                {
                    append = true;
                }

                prevChar = c;
            }

            // The last token has no trailing space, so it is added here after the loop.
            if (append)
            {
                keyValuePairs.Add(curString);
            }

            // The result is never null; missing keys leave LobbyId null and Region at the enum's
            // zero value.
            var result = new MultiplayerInvitePayload();

            foreach (var kvp in keyValuePairs)
            {
                var keyValuePair = GetKeyValuePair(kvp);
                if (keyValuePair != null)
                {
                    // Keys arrive without the dashes, which the scan consumed; unknown keys are
                    // ignored, and for repeated keys the last one wins.
                    switch (keyValuePair.Value.Item1)
                    {
                        case LobbyIdPrefix:
                            result.LobbyId = keyValuePair.Value.Item2.Trim();
                            break;
                        case RegionPrefix:
                            try
                            {
                                if (!string.IsNullOrEmpty(keyValuePair.Value.Item2))
                                {
                                    result.Region = (NetworkRegion) Enum.Parse(typeof(NetworkRegion), keyValuePair.Value.Item2.Trim());
                                }
                            }
                            catch (Exception e)
                            {
                                // No-op. Any exception (likely Enum.Parse) is handled by falling back to our detected region.
                            }
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Exactly one '=' is required: "a=b" gives ("a","b"), "a=" gives ("a",""), while "a" or
        /// "a=b=c" gives null.
        /// </summary>
        private static (string, string)? GetKeyValuePair(string kvp)
        {
            var tokens = kvp.Split('=');
            if (tokens.Length != 2)
            {
                return null;
            }

            return (tokens[0], tokens[1]);
        }
    }
}
