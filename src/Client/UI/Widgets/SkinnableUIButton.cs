using System;
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A button whose background sprite changes with the function it performs; a function
    /// without a configured skin keeps the current sprite.
    /// </summary>
    public class SkinnableUIButton : UIButton
    {
        public enum ButtonFunction
        {
            Constructive,
            Destructive,
            Cautionary
        }

        [Serializable]
        public class Skin
        {
            public ButtonFunction Function;
            public Sprite Sprite;
        }

        [SerializeField] private List<Skin> _skins = new List<Skin>();

        public void SetColor(ButtonFunction function)
        {
            var skin = _skins.Find(x => x.Function == function);
            if (skin != null)
            {
                Sprite = skin.Sprite;
            }
        }
    }
}
