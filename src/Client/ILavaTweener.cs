/*
 * Declares tween operations on an ITransform: kill all tweens, move in world or local space,
 * scale, and fade. Every operation except the kill returns LavaTweenData and takes a duration.
 */
using UnityEngine;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client {
    public interface ILavaTweener {
        void KillAllTweens(ITransform transform);
        LavaTweenData MoveTo(ITransform transform, Vector3 targetPosition, float duration);
        LavaTweenData MoveToLocal(ITransform transform, Vector3 targetPosition, float duration);
        LavaTweenData ScaleTo(ITransform transform, Vector3 targetPosition, float duration);
        LavaTweenData FadeTo(ITransform transform, float alpha, float duration);
    }
}
