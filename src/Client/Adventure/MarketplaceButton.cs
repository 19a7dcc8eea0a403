/*
 * A button that carries a resource type, an amount and whether it buys.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public class MarketplaceButton : UIButton
    {
        public ResourceType ResourceType;
        
        public int Amount;
        public bool IsBuyButton;
    }
}
