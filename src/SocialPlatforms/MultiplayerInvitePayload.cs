/*
 * Carries a lobby id for a multiplayer invite and converts it to and from command-line style text.
 * ConvertToString writes a single --lbId=<id> flag. ParseFromArgs scans process arguments, and
 * ParseFromConnectString splits one string of --key=value flags. Both use GetKeyValuePair to split
 * a flag at its '='. For example, "--lbId=abc" parses back to LobbyId "abc".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.SocialPlatforms
{
    public class MultiplayerInvitePayload
    {
        private const string LobbyIdPrefix = "lbId";
        public string LobbyId;

        public string ConvertToString()
        {
            string s = "";

            s += $"--{LobbyIdPrefix}={LobbyId}";

            return s;
        }
        /// <summary>
        /// Returns null for a null array or when no lobby id is found. Later --lbId= arguments
        /// overwrite earlier ones, but an --lbId= argument with more than one '=' ends the scan and
        /// is parsed as a whole connect string; for example, "--lbId=abc --x=1" yields "abc".
        /// </summary>
        public static MultiplayerInvitePayload ParseFromArgs(string[] commandLineArguments, ILog log)
        {
            if (commandLineArguments == null)
                return null;

            string lobbyId = null;

            foreach (string arg in commandLineArguments)
            {
                if (arg == null)
                    continue;

                if (arg.StartsWith("--" + LobbyIdPrefix + "="))
                {
                    if (arg.Count((char f) => f == '=') > 1)
                    {
                        return ParseFromConnectString(arg, log);
                    }
                }

                if (arg.StartsWith("--" + LobbyIdPrefix + "="))
                {
                    log.Info("[HOTLINK] Got lobby id from key value pair");
                    lobbyId = GetKeyValuePair(arg)?.value;
                }
            }

            if (!string.IsNullOrEmpty(lobbyId))
            {
                return new MultiplayerInvitePayload
                {
                    LobbyId = lobbyId,
                };
            }

            log.Info("[HOTLINK] Failed to parse");

            return null;
        }

        /// <summary>
        /// Each flag is the text after "--" up to the next space, so "--lbId=abc --x=1" gives
        /// "lbId=abc" and "x=1". If no flag is collected, the whole string becomes the lobby id.
        /// </summary>
        public static MultiplayerInvitePayload ParseFromConnectString(string connectString, ILog log)
        {
            log.Info($"[HOTLINK] Parsing from connect string: {connectString}");

            // Holds the previous character, so a second '-' in a row marks the start of a flag.
            char focus = '\0';

            string buffer = string.Empty;

            bool isParsingFlag = false;

            List<string> keyValuePairs = new List<string>();

            foreach (char f in connectString)
            {
                if (isParsingFlag)
                {
                    if (f == ' ')
                    {
                        isParsingFlag = false;

                        keyValuePairs.Add(buffer);
                        buffer = string.Empty;
                    }
                    else
                    {
                        buffer += f.ToString();
                    }
                }
                else if (f == '-' && focus.Equals('-'))
                {
                    isParsingFlag = true;
                }

                focus = f;
            }

            // The last flag has no trailing space after it, so it is added here.
            if (isParsingFlag && !string.IsNullOrEmpty(buffer))
            {
                keyValuePairs.Add(buffer);
            }

            var payload = new MultiplayerInvitePayload();

            if (keyValuePairs.Count <= 0)
            {
                payload.LobbyId = connectString;
            }
            else
            {
                foreach (string kvp in keyValuePairs)
                {
                    var p = GetKeyValuePair(kvp);
                    if (p == null)
                        continue;

                    switch (p.Value.key)
                    {
                        case LobbyIdPrefix:
                            payload.LobbyId = p.Value.value.Trim();
                            break;
                    }
                }
            }

            return payload;
        }

        /// <summary>
        /// Returns null unless the text has exactly one '=', so callers skip "a=b=c".
        /// </summary>
        private static (string key, string value)? GetKeyValuePair(string kvp)
        {
            var s = kvp.Split('=');
            if (s.Length != 2)
                return null;

            return (s[0], s[1]);
        }
    }
}
