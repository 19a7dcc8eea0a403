/*
 * Poolable, disposable AI debugger item that draws one decision option along with its index and
 * whether it is the best. It exposes an OnClicked callback that takes AiDecisionData.
 */
namespace SongsOfConquest.Common.Ai.Debug
{
    using System;
    using Fennelia.UtilityAI;
    using Fennelia.ZenjectExtensions;

    public interface IAiDebuggerVisualItem : IPoolable, IDisposable
    {
        void DrawOption(AiDecisionData decisionData, bool isBest, int index);
        Action<AiDecisionData> OnClicked { get; set; }
    }
}
