/*
 * Defines a serializable exception type with an optional message and inner exception, following
 * the usual four-constructor pattern.
 */
using System;
using System.Runtime.Serialization;

namespace JALRINIX.DataService.Modules.ERP
{
	[Serializable]
	public class NoSupportedVersionException : Exception
	{
		public NoSupportedVersionException()
		{
		}

		public NoSupportedVersionException(string message)
			: base(message)
		{
		}

		public NoSupportedVersionException(string message,
			Exception innerException)
			: base(message,
				innerException)
		{
		}

		/// <summary>
		/// Restores the exception's state from serialized data, which the Serializable attribute
		/// relies on during deserialization.
		/// </summary>
		protected NoSupportedVersionException(SerializationInfo info,
			StreamingContext context)
			: base(info,
				context)
		{
		}
	}
}
