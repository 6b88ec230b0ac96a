using System.Collections.Generic;

namespace Dravenor.Utilities.Configuration
{
    /// <summary>
    /// An interface to configure the service type IServiceConfigurationSource<IConfigurationEntry>
    /// </summary>
    /// <typeparam name="T">The type</typeparam>
    public interface IServiceConfigurationSource<T>
    {
        /// <summary>
        /// Items exposes the entries as IEnumerable&lt;T&gt; and has no setter.
        /// </summary>
        void Add(T item);
        void Update(T item);
        void Remove(T item);
        IEnumerable<T> Items { get; }
    }    
}
