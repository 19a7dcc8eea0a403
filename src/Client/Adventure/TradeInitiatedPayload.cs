namespace SongsOfConquest.Client.Adventure
{
    // A trade between two commanders that the player started; TradeTroops asks for the troop screen.
    public class TradeInitiatedPayload
    {
        public TradeInitiatedPayload(int tradingCommanderId, int tradeTargetCommanderId, bool tradeTroops = false)
        {
            TradingCommanderId = tradingCommanderId;
            TradeTargetCommanderId = tradeTargetCommanderId;
            TradeTroops = tradeTroops;
        }

        public int TradingCommanderId { get; }
        public int TradeTargetCommanderId { get; }
        public bool TradeTroops { get; }
    }
}
