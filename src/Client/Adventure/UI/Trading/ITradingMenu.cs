/*
 * Declares a trading menu opened from a TradeInitiatedPayload and closed with sound by default.
 */
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Adventure.UI.Trading
{
    public interface ITradingMenu
    {
        Async Open(TradeInitiatedPayload payload);
        void Close(bool playSound = true);
    }
}
