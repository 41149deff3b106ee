// Stand-in for the Blowfish cipher inside Toast's native record store (Skin.TCMLoadRecord with
// Toast.Export.MIME_BF): Blowfish in CBC mode. Its initial tables are the hex digits of pi, computed
// here once.
using System;
using System.Numerics;

namespace Toast.Chameleon
{
	internal sealed class Blowfish
	{
		static uint[] _pi;

		readonly uint[] _p = new uint[18];
		readonly uint[] _s = new uint[1024];

		public Blowfish(byte[] key)
		{
			uint[] pi = PiWords();
			Array.Copy(pi, 0, _p, 0, 18);
			Array.Copy(pi, 18, _s, 0, 1024);
			for (int i = 0, j = 0; i < 18; i++)
			{
				uint data = 0;
				for (int k = 0; k < 4; k++, j++)
					data = (data << 8) | key[j % key.Length];
				_p[i] ^= data;
			}
			uint l = 0, r = 0;
			for (int i = 0; i < 18; i += 2)
			{
				Encipher(ref l, ref r);
				_p[i] = l;
				_p[i + 1] = r;
			}
			for (int i = 0; i < 1024; i += 2)
			{
				Encipher(ref l, ref r);
				_s[i] = l;
				_s[i + 1] = r;
			}
		}

		uint F(uint x)
		{
			return ((_s[x >> 24] + _s[256 + ((x >> 16) & 0xFF)]) ^ _s[512 + ((x >> 8) & 0xFF)]) + _s[768 + (x & 0xFF)];
		}

		void Encipher(ref uint l, ref uint r)
		{
			for (int i = 0; i < 16; i++)
			{
				l ^= _p[i];
				r ^= F(l);
				uint t = l; l = r; r = t;
			}
			uint u = l; l = r; r = u;
			r ^= _p[16];
			l ^= _p[17];
		}

		void Decipher(ref uint l, ref uint r)
		{
			for (int i = 17; i > 1; i--)
			{
				l ^= _p[i];
				r ^= F(l);
				uint t = l; l = r; r = t;
			}
			uint u = l; l = r; r = u;
			r ^= _p[1];
			l ^= _p[0];
		}

		/// <summary>Deciphers whole 8-byte blocks in CBC mode, then drops PKCS#7 padding, or else
		/// trailing zero bytes.</summary>
		public byte[] DecryptCbc(byte[] data, byte[] iv)
		{
			int n = data.Length / 8 * 8;
			var plain = new byte[n];
			uint pl = Word(iv, 0), pr = Word(iv, 4);
			for (int i = 0; i < n; i += 8)
			{
				uint cl = Word(data, i), cr = Word(data, i + 4);
				uint l = cl, r = cr;
				Decipher(ref l, ref r);
				Put(plain, i, l ^ pl);
				Put(plain, i + 4, r ^ pr);
				pl = cl;
				pr = cr;
			}
			int pad = n > 0 ? plain[n - 1] : 0;
			bool pkcs = pad >= 1 && pad <= 8;
			for (int i = n - pad; pkcs && i < n; i++)
				pkcs = plain[i] == pad;
			if (pkcs) n -= pad;
			else while (n > 0 && plain[n - 1] == 0) n--;
			Array.Resize(ref plain, n);
			return plain;
		}

		static uint Word(byte[] b, int i)
		{
			return (uint) (b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
		}

		static void Put(byte[] b, int i, uint w)
		{
			b[i] = (byte) (w >> 24);
			b[i + 1] = (byte) (w >> 16);
			b[i + 2] = (byte) (w >> 8);
			b[i + 3] = (byte) w;
		}

		/// <summary>The first 1042 32-bit words of pi's fraction (pi = 16 atan 1/5 - 4 atan 1/239).</summary>
		static uint[] PiWords()
		{
			if (_pi != null) return _pi;
			const int words = 1042;
			int bits = words * 32 + 64;
			BigInteger one = BigInteger.One << bits;
			BigInteger pi = 16 * Atan(5, one) - 4 * Atan(239, one);
			BigInteger fraction = (pi - 3 * one) >> 64;
			var result = new uint[words];
			for (int i = words - 1; i >= 0; i--)
			{
				result[i] = (uint) (fraction & uint.MaxValue);
				fraction >>= 32;
			}
			return _pi = result;
		}

		static BigInteger Atan(int x, BigInteger one)
		{
			BigInteger power = one / x, sum = power, x2 = x * x;
			for (int k = 1; !power.IsZero; k++)
			{
				power /= x2;
				BigInteger term = power / (2 * k + 1);
				sum += k % 2 == 1 ? -term : term;
			}
			return sum;
		}
	}
}
