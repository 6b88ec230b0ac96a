/*
 * Gives derived configuration classes typed access to string values: they look entries up in their
 * source and call ConvertToType, which parses enums and Guids separately and passes every other
 * target type to Convert.ChangeType with the invariant culture.
 */
using System;
using System.Globalization;

namespace Dravenor.Utilities.Configuration
{
	public abstract class BaseServiceConfiguration<TSource> : IServiceConfiguration
	{
		protected readonly IServiceConfigurationSource<TSource> Source;

		protected BaseServiceConfiguration(IServiceConfigurationSource<TSource> source)
		{
			Source = source;
		}

		public T GetValue<T>(string key)
		{
			// A missing key yields default(T), such as 0, false or null.
			return GetValue<T>(key, default(T));
		}

		public abstract T GetValue<T>(string key, T defaultValue);

		public abstract void SetValue<T>(string key, T value);

		protected T ConvertToType<T>(string value)
		{
			Type type = typeof(T);
			return (T) ConvertToType(value, type);
		}

		protected object ConvertToType(string value, Type targetType)
		{
			// Check if it is enum
			if (targetType.IsEnum)
			{
				return Enum.Parse(targetType, value);
			}
			// Guids get their own branch because Convert.ChangeType cannot turn a string into a
			// Guid.
			if (targetType == typeof(Guid))
			{
				return Convert.ChangeType(Guid.Parse(value), targetType, CultureInfo.InvariantCulture);
			}
			return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
		}
	}
}
