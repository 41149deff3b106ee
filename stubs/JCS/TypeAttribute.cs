// Stand-in for the JCS serializer's Type attribute: marks a dictionary field with its key and
// value types, for a serializer that is not used here.
using System;

namespace JCS
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class TypeAttribute : Attribute
	{
		public TypeAttribute(Type keyType, Type valueType)
		{
		}
	}
}
