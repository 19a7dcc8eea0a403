/*
 * Serializable cutscene data: an array of entries, each with a delay plus optional image, text and
 * audio actions.
 */
using System;

namespace SongsOfConquest.Client.Menu.Cutscenes
{
    [Serializable]
    public struct SimpleCutscene
    {
        public SimpleCutsceneEntry[] entries;
    }

    [Serializable]
    public struct SimpleCutsceneEntry
    {
        public float delay;

        public string showImage;
        public bool hideImage;

        public string showText;
        public string showAnimatedText;
        public bool hideText;

        public string playAudio;
        public string stopAudio;
        public bool stopAllAudio;
    }
}
