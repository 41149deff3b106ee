/// <summary>
/// Zip helpers; the game uses the CRC-32 checksum (the zip polynomial) to hash ids and data.
/// </summary>
public static class UZip
{
	/// <summary>
	/// CRC-32 over all bytes given to Update so far; _crc holds the checksum, e.g. "123456789"
	/// gives 0xCBF43926.
	/// </summary>
	public class CRC32
	{
		const uint kPOLYNOMIAL = 0xEDB88320;
		static uint[] _table = null;

		public uint _crc = 0;

		static uint[] Table
		{
			get {
				if (_table == null) {
					uint[] table = new uint[256];
					for (uint i = 0; i < 256; i++) {
						uint c = i;
						for (int k = 0; k < 8; k++) {
							c = (c & 1) != 0 ? kPOLYNOMIAL ^ (c >> 1) : c >> 1;
						}
						table[i] = c;
					}
					_table = table;
				}
				return _table;
			}
		}

		public void Update(byte[] buf)
		{
			Update(buf, 0, buf.Length);
		}

		public void Update(byte[] buf, int offset, int count)
		{
			uint[] table = Table;
			uint c = _crc ^ 0xFFFFFFFF;
			for (int i = offset; i < offset + count; i++) {
				c = table[(c ^ buf[i]) & 0xFF] ^ (c >> 8);
			}
			_crc = c ^ 0xFFFFFFFF;
		}

		public void Reset()
		{
			_crc = 0;
		}
	}
}
