using System;
using System.ComponentModel;

namespace Dravenor.Utilities.Common
{
    // An implementation of TypeDescriptionProvider Abstract class.
    // By providing Abstract and Base class types to this class.
    // The control's default Abstract class type will return a
    // base class control type instead.
    public class AbstractControlDescriptionProvider<TAbstract, TBase>
        : TypeDescriptionProvider
    {
        //constructor
        public AbstractControlDescriptionProvider()
            : base(TypeDescriptor.GetProvider(typeof(TAbstract)))
        { }

        /// <summary>
        /// The designer cannot instantiate an abstract type, so type queries for TAbstract are
        /// redirected to TBase; every other type passes through unchanged.
        /// </summary>
        public override Type GetReflectionType(
            Type objectType, object instance)
        {
            // When the designer queries for type information…
            if (objectType == typeof(TAbstract))
            {
                // Instead of an Abstract class, return the concrete Base
                // Class instead.
                return typeof(TBase);
            }
            // Otherwise just pass along the type.
            return base.GetReflectionType(objectType, instance);
        }

        /// <summary>
        /// Creation is redirected the same way, so TBase must be concrete and accept the same
        /// constructor arguments the designer passes.
        /// </summary>
        public override object CreateInstance(IServiceProvider provider,
            Type objectType, Type[] argTypes, object[] args)
        {
            // When our custom control is first created, also deal
            // with the Abstract class situation.
            if (objectType == typeof(TAbstract))
            {
                objectType = typeof(TBase); // Create this type instead.
            }
            return base.CreateInstance(provider, objectType, argTypes, args);
        }
    }
}
