// Stand-in for Zenject's factories: a PlaceholderFactory creates a new object each call through the provider its BindFactory binding gave it.
using System;

namespace Zenject
{
    public interface IFactory<TValue>
    {
        TValue Create();
    }

    internal interface IPlaceholderFactory
    {
        void SetCreator(Func<object> creator);
    }

    public class PlaceholderFactory<TValue> : IFactory<TValue>, IPlaceholderFactory
    {
        private Func<object> creator;

        void IPlaceholderFactory.SetCreator(Func<object> newCreator)
        {
            creator = newCreator;
        }

        public virtual TValue Create()
        {
            if (creator == null)
            {
                throw new ZenjectException("Factory '" + TypeNames.Pretty(GetType()) + "' was not created through a BindFactory binding, so it cannot create anything.");
            }
            object result = creator();
            if (result == null)
            {
                throw new ZenjectException("Factory '" + TypeNames.Pretty(GetType()) + "' produced a null '" + TypeNames.Pretty(typeof(TValue)) + "'.");
            }
            return (TValue)result;
        }
    }
}
