/*
 * Base for all schema items: Fill copies one data row into the lazily created Properties bag, and
 * subclasses read typed values from it.
 */
using System.Collections.Generic;

namespace DatabaseSchema
{
	public abstract class MetaItem
	{
		public abstract string FullName { get; }

		private Dictionary<string, object> _properties;

		protected internal Dictionary<string, object> Properties
		{
			get
			{
				if (_properties == null)
				{
					_properties = new Dictionary<string, object>();
				}

				return _properties;
			}
		}

		/// <summary>
		/// Returns null for a missing key, whereas Properties[...] throws.
		/// </summary>
		protected object this[string propertyName]
		{
			get
			{
				if (_properties.ContainsKey(propertyName))
				{
					return _properties[propertyName];
				}

				return null;
			}
		}
	}
}
