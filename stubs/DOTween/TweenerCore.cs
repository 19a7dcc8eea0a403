// Stand-in for the tween library's TweenerCore: a tweener that reads a start value through a getter and writes interpolated values through a setter.
using System;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal DOGetter<T1> getter;
        internal DOSetter<T1> setter;
        internal T2 startValue;
        internal T2 endValue;
        internal TPlugOptions plugOptions;
        internal Func<T1, T2> read;
        internal Func<TweenerCore<T1, T2, TPlugOptions>, float, T1> evaluate;

        internal TweenerCore()
        {
        }

        internal override void Startup()
        {
            startValue = read(getter());
        }

        internal override void Apply(float progress)
        {
            setter(evaluate(this, progress));
        }
    }
}
