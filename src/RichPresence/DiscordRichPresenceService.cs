/*
 * Publishes rich-presence activity to Discord through its game SDK. The DiscordClient property
 * creates the client lazily on the first UpdateActivity and leaves it null if construction throws,
 * so a later call tries again. Tick pumps SDK callbacks while a client exists and drops the client
 * if that throws; Dispose releases it.
 */
using System;
using Discord;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.RichPresence
{
    public class DiscordRichPresenceService : IRichPresenceService, IDisposable, ITickable
    {
        private Discord.Discord _discord;
        
        private const long _clientId = 0L;
        private const bool _verboseLogging = false;

        private Discord.Discord DiscordClient
        {
            get
            {
                if (_discord == null)
                {
                    try
                    {
                        _discord = new Discord.Discord(_clientId, (ulong) CreateFlags.NoRequireDiscord);
                    }
                    catch (Exception)
                    {
                        _discord = null;
                    }
                }

                return _discord;
            }
        }
        
        public void Tick()
        {
            try
            {
                // Tick reads the field, not the property, so ticking never creates a client by
                // itself.
                if (_discord != null)
                {
                    _discord.RunCallbacks();
                }
            }
            catch (Exception)
            {
                // After a callback failure the client is released and nulled, so the next
                // UpdateActivity builds a fresh one.
                _discord?.Dispose();
                _discord = null;
            }
        }

        public void Dispose()
        {
            _discord?.Dispose();
        }


        public void UpdateActivity(RichPresenceActivity data)
        {
            if (DiscordClient == null) return;

            var activityManager = DiscordClient.GetActivityManager();

            var activity = new Activity
            {
                State = data.State,
                Details = data.Details,
                Assets =
                {
                    LargeImage = "icon_1024",
                    LargeText = data.LargeImageTooltip,
                },
                Instance = true
            };

            // The result callback runs from RunCallbacks during Tick; with _verboseLogging false
            // it logs nothing.
            activityManager.UpdateActivity(activity, result =>
            {
                if (_verboseLogging)
                {
                    Debug.Log(result == Discord.Result.Ok
                        ? "Discord UpdateActivity success!"
                        : $"Discord UpdateActivity status: {result}");
                }
            });
        }
    }
}
