// Stand-in for the JCS serializer's Type attribute: marks a dictionary field with its key and
// value types; the types are kept, nothing reads them here.
using System;

namespace JCS
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class TypeAttribute : Attribute
	{
		public readonly Type KeyType;
		public readonly Type ValueType;

		public TypeAttribute(Type keyType, Type valueType)
		{
			KeyType = keyType;
			ValueType = valueType;
		}
	}
}
