// Stand-in for Unity's script attributes (SerializeField, HideInInspector, RequireComponent, ...): markers
// the engine reads from the game's classes; RequireComponent makes AddComponent add the named components.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] _types;

		/// <summary>
		/// Only the one-type form here; Unity's RequireComponent also takes two or three types.
		/// </summary>
		public RequireComponent(Type requiredComponent) { _types = new Type[] { requiredComponent }; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class RPC : Attribute
	{
	}
}
