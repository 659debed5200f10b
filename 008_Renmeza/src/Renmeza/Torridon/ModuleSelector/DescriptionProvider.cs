/*
 * Type description provider that makes TypeDescriptor treat TAbstract as TBase, both when it
 * reports the reflection type and when it creates instances. Every other type goes to the provider
 * that was registered for TAbstract when this one was constructed.
 */
namespace Renmeza.Torridon.ModuleSelector
{
    using System;
    using System.ComponentModel;

    //used to redirect an abstract type to its concrete implementation
    public class DescriptionProvider<TAbstract, TBase> : TypeDescriptionProvider
    {
        public DescriptionProvider() : base(TypeDescriptor.GetProvider(typeof(TAbstract)))
        {
        }

        public override Type GetReflectionType(Type objectType, object instance)
        {
            if (objectType == typeof(TAbstract))
                return typeof(TBase);
            else
                return base.GetReflectionType(objectType, instance);
        }

        public override object CreateInstance(IServiceProvider provider, Type objectType, Type[] argTypes, object[] args)
        {
            if (objectType == typeof(TAbstract))
                objectType = typeof(TBase);
            return base.CreateInstance(provider, objectType, argTypes, args);
        }
    }
}
