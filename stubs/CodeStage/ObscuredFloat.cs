// Stand-in for CodeStage Anti-Cheat's ObscuredFloat: a float kept in memory XOR-ed with a per-value
// random key, converted to and from float implicitly so it keeps its value through the game's
// arithmetic, comparisons and formatting.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>, IFormattable
	{
		int _key;
		int _hidden;

		ObscuredFloat(float value)
		{
			_key = Random.Shared.Next();
			_hidden = BitConverter.SingleToInt32Bits(value) ^ _key;
		}

		float Value
		{
			get { return BitConverter.Int32BitsToSingle(_hidden ^ _key); }
		}

		public static implicit operator ObscuredFloat(float value)
		{
			return new ObscuredFloat(value);
		}

		public static implicit operator float(ObscuredFloat value)
		{
			return value.Value;
		}

		public override bool Equals(object obj)
		{
			return obj is ObscuredFloat && Equals((ObscuredFloat)obj);
		}

		public bool Equals(ObscuredFloat other)
		{
			return Value.Equals(other.Value);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public int CompareTo(ObscuredFloat other)
		{
			return Value.CompareTo(other.Value);
		}

		public override string ToString()
		{
			return Value.ToString();
		}

		public string ToString(string format)
		{
			return Value.ToString(format);
		}

		public string ToString(string format, IFormatProvider provider)
		{
			return Value.ToString(format, provider);
		}
	}
}
