/*
 * Wraps the .NET cipher providers and the BlowFishCS class behind one lazily created Cryptography
 * instance. It offers Blowfish, 3DES, DES and 256-bit AES, each as string and byte[] overloads.
 * Keys and IVs come from the class constants, except for AES overloads that take them as
 * arguments. String encryptors UTF-8 encode their input and return Base64; the string decryptors
 * take Base64 and return the UTF-8 decoded text. Apart from the single BlowFish object built in
 * the constructor, every call creates its own provider, so calls share no cipher state.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using BlowFishCS;
using System.IO;

/// <summary>
///  Last Chaos에서 사용하는 Cryptography.
/// 
/// 1. BlowFish
/// Mode : CBC
/// 
/// 2. 3DES
/// Mode : ECB
/// Padding : PKCS7
/// 
/// 3. DES
/// Mode : CBC
/// Padding : PKCS7
/// </summary>
namespace WELROFEN.Security
{
	public class Cryptography
	{
		public const string kBLOWFISH_KEY = "BLOWFISH_KEY_PLACEHOLDER";
		public const string kBLOWFISH_IV = "0000000000000000";
		public const string k3DES_KEY = "3DES_KEY_PLACEHOLDER";
		public const string kAES_DEC_KEY = "AES_DEC_KEY_PLACEHOLDER_32BYTES!";
		public const string kAES_DEC_IV = "AES_DEC_IV_PH_16";
		public const string kAES_ENC_KEY = "AES_ENC_KEY_PLACEHOLDER_32BYTES!";
		public const string kAES_ENC_IV = "AES_ENC_IV_PH_16";
		
		private static Cryptography _inst;
		/// <summary>
		/// Created on first access; every Blowfish call then goes through the same BlowFish object.
		/// </summary>
		public static Cryptography Inst
		{
			get
			{
				if( null == _inst )
				{
					_inst = new Cryptography();
				}
				
				return _inst;
			}
		}
		
		private BlowFish	_blowFish;
		public BlowFish		BlowFish { get { return _blowFish;} }
		
		/// <summary>
		/// Exactly 8 ASCII bytes; Encrypt_DES checks this length before use, and both DES methods
		/// must share it for output to decrypt.
		/// </summary>
		private readonly byte[] _kDESKey = Encoding.ASCII.GetBytes( "DESKEY_P" );
		
		/// <summary>
		/// Key and IV are fixed once here, so all four Blowfish methods use the same settings for
		/// the instance's lifetime.
		/// </summary>
		private Cryptography()
		{	
			_blowFish = new BlowFish( kBLOWFISH_KEY );
			_blowFish.SetSpecificIV( kBLOWFISH_IV );
		}
		
		public string Encrypt_BlowFish( string str )
		{
			return _blowFish.Encrypt_CBC( str );
		}
		
		public byte[] Encrypt_BlowFish( byte[] bytes )
		{
			return _blowFish.Encrypt_CBC( bytes );
		}
		
		public string Decrypt_BlowFish( string str )
		{
			return _blowFish.Decrypt_CBC( str );
		}
		
		public byte[] Decrypt_BlowFish( byte[] bytes )
		{
			return _blowFish.Decrypt_CBC( bytes );
		}
		
		/// <summary>
		/// The key is the 16-byte MD5 hash of the key string's UTF-8 bytes, which 3DES takes as a
		/// two-key triple. Output is padded to a multiple of 8 bytes: a 5-byte string becomes 8
		/// bytes, which is 12 Base64 characters.
		/// </summary>
		public string Encrypt_3DES( string str )
		{
			byte[]				results;
	        UTF8Encoding		utf8 		= new UTF8Encoding();
	        MD5CryptoServiceProvider md5 	= new MD5CryptoServiceProvider();
	        byte[] tdesKey 					= md5.ComputeHash( utf8.GetBytes( k3DES_KEY ) );
	        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
	
	        tdes.Key = tdesKey;
	        tdes.Mode = CipherMode.ECB;
	        tdes.Padding = PaddingMode.PKCS7;
	
	        byte[] DataToEncrypt 			= utf8.GetBytes( str );
	
	        try
			{
	            ICryptoTransform Encryptor 	= tdes.CreateEncryptor();
	            results 					= Encryptor.TransformFinalBlock( DataToEncrypt, 0, DataToEncrypt.Length );
	        }
			finally
			{
	            tdes.Clear();
				md5.Clear();
	        }
	
	        return Convert.ToBase64String( results );    
		}
		
		/// <summary>
		/// Same key derivation as the string version, without text encoding or Base64. The output
		/// length rounds up to the next multiple of 8, and input that is already a multiple gains a
		/// full 8-byte block.
		/// </summary>
		public byte[] Encrypt_3DES( byte[] bytes )
		{
			byte[]				results;
	        UTF8Encoding		utf8 		= new UTF8Encoding();
	        MD5CryptoServiceProvider md5 	= new MD5CryptoServiceProvider();
	        byte[] tdesKey 					= md5.ComputeHash( utf8.GetBytes( k3DES_KEY ) );
	        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
	
	        tdes.Key = tdesKey;
	        tdes.Mode = CipherMode.ECB;
	        tdes.Padding = PaddingMode.PKCS7;
	
	        try
			{
	            ICryptoTransform Encryptor 	= tdes.CreateEncryptor();
	            results 					= Encryptor.TransformFinalBlock( bytes, 0, bytes.Length );
	        }
			finally
			{
	            tdes.Clear();
				md5.Clear();
	        }
			
			return results;
		}
		
		/// <summary>
		/// Expects Base64 text produced by Encrypt_3DES(string). Malformed Base64 throws
		/// FormatException here, outside the try. A wrong key or damaged data fails the PKCS7 check
		/// with CryptographicException.
		/// </summary>
		public string Decrypt_3DES( string str )
		{
			byte[] results;
	        UTF8Encoding utf8 				= new UTF8Encoding();
	        MD5CryptoServiceProvider md5	= new MD5CryptoServiceProvider();
	        byte[] tdesKey 					= md5.ComputeHash( utf8.GetBytes( k3DES_KEY ) );
	        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
	
	        tdes.Key = tdesKey;
	        tdes.Mode = CipherMode.ECB;
	        tdes.Padding = PaddingMode.PKCS7;
	
	        byte[] DataToDecrypt = Convert.FromBase64String(str);
	        try
			{
	            ICryptoTransform Decryptor = tdes.CreateDecryptor();
	            results = Decryptor.TransformFinalBlock( DataToDecrypt, 0, DataToDecrypt.Length );
	        }
			finally
			{
	            tdes.Clear();
				md5.Clear();
	        }
	
	        return utf8.GetString( results );
		}
		
		/// <summary>
		/// Reverses Encrypt_3DES(byte[]); the input must be a whole number of 8-byte blocks that
		/// end in valid PKCS7 padding.
		/// </summary>
		public byte[] Decrypt_3DES( byte[] bytes )
		{
			byte[] results;
	        UTF8Encoding utf8 				= new UTF8Encoding();
	        MD5CryptoServiceProvider md5	= new MD5CryptoServiceProvider();
	        byte[] tdesKey 					= md5.ComputeHash( utf8.GetBytes( k3DES_KEY ) );
	        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
	
	        tdes.Key = tdesKey;
	        tdes.Mode = CipherMode.ECB;
	        tdes.Padding = PaddingMode.PKCS7;
	
	        try
			{
	            ICryptoTransform Decryptor = tdes.CreateDecryptor();
	            results = Decryptor.TransformFinalBlock( bytes, 0, bytes.Length );
	        }
			finally
			{
	            tdes.Clear();
				md5.Clear();
	        }
			
			return results;
		}
		
		public string Encrypt_DES( string str )
		{
			// Guards the key length; a null str throws at ToCharArray below.
			if( _kDESKey.Length != 8)
			{
				throw new System.Exception("Invalid key. Key length must be 8 byte.");
			}
			
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = _kDESKey;
			des.IV = _kDESKey;
			
			MemoryStream ms = new MemoryStream();
			CryptoStream cs = new CryptoStream( ms, des.CreateEncryptor(), CryptoStreamMode.Write );
			
			byte[] bytes = Encoding.UTF8.GetBytes( str.ToCharArray() );
			cs.Write( bytes, 0, bytes.Length );
			// FlushFinalBlock writes the padded last block into ms; without it, the Base64 result
			// would miss the final block.
			cs.FlushFinalBlock();
			
			return Convert.ToBase64String( ms.ToArray() );
		}
		
		/// <summary>
		/// Mirrors Encrypt_DES with the same 8 bytes. FlushFinalBlock removes the PKCS7 padding,
		/// the provider's default, before the UTF-8 decode.
		/// </summary>
		public string Decrypt_DES( string str )
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Key = _kDESKey;
			des.IV = _kDESKey;
			
			MemoryStream ms = new MemoryStream();
			
			CryptoStream cs = new CryptoStream( ms, des.CreateDecryptor(), CryptoStreamMode.Write );
			byte[] bytes = Convert.FromBase64String( str );
			cs.Write( bytes, 0, bytes.Length );
			cs.FlushFinalBlock();
			
			return Encoding.UTF8.GetString( ms.ToArray() );
		}
		
		#region AES
		/// <summary>
		/// Spaces are removed before encoding; the key must then give exactly 32 UTF-8 bytes and
		/// the IV 16, or the Key and IV setters throw. Example: 10 input bytes pad to 16, which is
		/// 24 Base64 characters, and 16 input bytes become 32.
		/// </summary>
		public string AESEncrypt256( string str )
		{
			RijndaelManaged rijndaelCipher = new RijndaelManaged();	
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.PKCS7;

			// 0x100 is a 256-bit key and 0x80 a 128-bit block; the Key assignment below must match
			// this size.
			rijndaelCipher.KeySize = 0x100;
			rijndaelCipher.BlockSize = 0x80;	
			rijndaelCipher.Key = Encoding.UTF8.GetBytes(kAES_ENC_KEY.Replace( " ", string.Empty));
			rijndaelCipher.IV = Encoding.UTF8.GetBytes(kAES_ENC_IV.Replace( " ", string.Empty));
			
			ICryptoTransform transform = rijndaelCipher.CreateEncryptor( rijndaelCipher.Key, rijndaelCipher.IV );
			
			byte[] encrypted = null;
			using( MemoryStream ms = new MemoryStream() )
			{				
				using( CryptoStream cs = new CryptoStream( ms, transform, CryptoStreamMode.Write) )
				{
					byte[] targetBytes = Encoding.UTF8.GetBytes( str );
					cs.Write(targetBytes, 0, targetBytes.Length);
				}				
				// ToArray is called after the inner using ends, because disposing cs is what
				// writes the final padded block into ms.
				encrypted = ms.ToArray();		
			}
			string encryptStr = Convert.ToBase64String(encrypted);
			
			return encryptStr;
		}
		
		/// <summary>
		/// Same as the constant-key version; the caller's key and IV follow the same 32-byte and
		/// 16-byte rules after spaces are removed.
		/// </summary>
		public string AESEncrypt256( string str, string aesEncKey, string aesEncIV )
		{
			RijndaelManaged rijndaelCipher = new RijndaelManaged();	
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.PKCS7;

			rijndaelCipher.KeySize = 0x100;
			rijndaelCipher.BlockSize = 0x80;	
			rijndaelCipher.Key = Encoding.UTF8.GetBytes( aesEncKey.Replace( " ", string.Empty) );
			rijndaelCipher.IV = Encoding.UTF8.GetBytes( aesEncIV.Replace( " ", string.Empty ) );
			
			ICryptoTransform transform = rijndaelCipher.CreateEncryptor( rijndaelCipher.Key, rijndaelCipher.IV );
			
			byte[] encrypted = null;
			using( MemoryStream ms = new MemoryStream() )
			{				
				using( CryptoStream cs = new CryptoStream( ms, transform, CryptoStreamMode.Write ) )
				{
					byte[] targetBytes = Encoding.UTF8.GetBytes( str );
					cs.Write(targetBytes, 0, targetBytes.Length);
				}				
				encrypted = ms.ToArray();		
			}
			string encryptStr = Convert.ToBase64String(encrypted);
			
			return encryptStr;
		}
		
		/// <summary>
		/// Raw-byte form of the constant-key encryptor, without UTF-8 or Base64.
		/// </summary>
		public byte[] AESEncrypt256( byte[] bytes )
		{
			RijndaelManaged rijndaelCipher = new RijndaelManaged();	
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.PKCS7;

			rijndaelCipher.KeySize = 0x100;
			rijndaelCipher.BlockSize = 0x80;	
			rijndaelCipher.Key = Encoding.UTF8.GetBytes( kAES_ENC_KEY.Replace( " ", string.Empty ) );
			rijndaelCipher.IV = Encoding.UTF8.GetBytes(kAES_ENC_IV.Replace( " ", string.Empty ) );
			
			ICryptoTransform transform = rijndaelCipher.CreateEncryptor( rijndaelCipher.Key, rijndaelCipher.IV );
			
			byte[] encrypted = null;
			using( MemoryStream ms = new MemoryStream() )
			{				
				using( CryptoStream cs = new CryptoStream( ms, transform, CryptoStreamMode.Write ) )
				{
					cs.Write(bytes, 0, bytes.Length);
				}
				
				encrypted = ms.ToArray();		
			}
			
			return encrypted;
		}
		
		/// <summary>
		/// Raw-byte form with caller-supplied key and IV.
		/// </summary>
		public byte[] AESEncrypt256( byte[] bytes, string aesEncKey, string aesEncIV )
		{
			RijndaelManaged rijndaelCipher = new RijndaelManaged();	
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.PKCS7;

			rijndaelCipher.KeySize = 0x100;
			rijndaelCipher.BlockSize = 0x80;	
			rijndaelCipher.Key = Encoding.UTF8.GetBytes( aesEncKey.Replace( " ", string.Empty ) );
			rijndaelCipher.IV = Encoding.UTF8.GetBytes( aesEncIV.Replace( " ", string.Empty ) );
			
			ICryptoTransform transform = rijndaelCipher.CreateEncryptor( rijndaelCipher.Key, rijndaelCipher.IV );
			
			byte[] encrypted = null;
			using( MemoryStream ms = new MemoryStream() )
			{				
				using( CryptoStream cs = new CryptoStream( ms, transform, CryptoStreamMode.Write) )
				{
					cs.Write(bytes, 0, bytes.Length);
				}
				encrypted = ms.ToArray();		
			}
			
			return encrypted;
		}
		
		/// <summary>
		/// Uses the DEC key and IV, a separate pair from the ENC constants. Padding is None, so the
		/// decoded input must be a whole number of 16-byte blocks, and no trailing bytes are
		/// removed from the result before the UTF-8 decode.
		/// </summary>
		public string AESDecrypt256( string str )
		{
			RijndaelManaged rijndaelCipher = new RijndaelManaged();	
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.None;

			rijndaelCipher.KeySize = 0x100;
			rijndaelCipher.BlockSize = 0x80;	
			rijndaelCipher.Key = Encoding.UTF8.GetBytes( kAES_DEC_KEY.Replace( " ", string.Empty ) );
			rijndaelCipher.IV = Encoding.UTF8.GetBytes( kAES_DEC_IV.Replace( " ", string.Empty ) );
			
			// With no arguments, the decryptor uses the Key and IV set just above.
			ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
			
			byte[] encrypted = null;
			using( MemoryStream ms = new MemoryStream() )
			{				
				using( CryptoStream cs = new CryptoStream( ms, transform, CryptoStreamMode.Write ) )
				{
					// FromBase64String throws FormatException for malformed input, and it runs
					// inside the using, so cs is still disposed.
					byte[] targetBytes = System.Convert.FromBase64String(str);
					cs.Write(targetBytes, 0, targetBytes.Length);
				}				
				encrypted = ms.ToArray();		
			}
			string encryptStr = Encoding.UTF8.GetString(encrypted);
			
			return encryptStr;
		}
		
		/// <summary>
		/// The same decryption with caller-supplied key and IV, under the same length rules.
		/// </summary>
		public string AESDecrypt256( string str, string aesDecKey, string aesDecIV )
		{
			RijndaelManaged rijndaelCipher = new RijndaelManaged();	
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.None;

			rijndaelCipher.KeySize = 0x100;
			rijndaelCipher.BlockSize = 0x80;	
			rijndaelCipher.Key = Encoding.UTF8.GetBytes( aesDecKey.Replace( " ", string.Empty ) );
			rijndaelCipher.IV = Encoding.UTF8.GetBytes( aesDecIV.Replace( " ", string.Empty ) );
			
			ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
			
			byte[] encrypted = null;
			using( MemoryStream ms = new MemoryStream() )
			{				
				using( CryptoStream cs = new CryptoStream( ms, transform, CryptoStreamMode.Write ) )
				{
					byte[] targetBytes = System.Convert.FromBase64String(str);
					cs.Write(targetBytes, 0, targetBytes.Length);
				}				
				encrypted = ms.ToArray();		
			}
			string encryptStr = Encoding.UTF8.GetString(encrypted);
			
			return encryptStr;
		}
		
		/// <summary>
		/// Raw-byte form; the input length must be a multiple of 16, and the output keeps every
		/// decrypted byte.
		/// </summary>
		public byte[] AESDecrypt256( byte[] bytes )
		{
			RijndaelManaged rijndaelCipher = new RijndaelManaged();	
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.None;

			rijndaelCipher.KeySize = 0x100;
			rijndaelCipher.BlockSize = 0x80;	
			rijndaelCipher.Key = Encoding.UTF8.GetBytes( kAES_DEC_KEY.Replace( " ", string.Empty ) );
			rijndaelCipher.IV = Encoding.UTF8.GetBytes( kAES_DEC_IV.Replace( " ", string.Empty ) );
			
			ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
			
			byte[] encrypted = null;
			using( MemoryStream ms = new MemoryStream() )
			{				
				using( CryptoStream cs = new CryptoStream( ms, transform, CryptoStreamMode.Write ) )
				{
					cs.Write(bytes, 0, bytes.Length);
				}				
				encrypted = ms.ToArray();		
			}
			
			return encrypted;
		}
		
		/// <summary>
		/// Raw-byte form with caller-supplied key and IV.
		/// </summary>
		public byte[] AESDecrypt256( byte[] bytes, string aesDecKey, string aesDecIV )
		{
			RijndaelManaged rijndaelCipher = new RijndaelManaged();	
			rijndaelCipher.Mode = CipherMode.CBC;
			rijndaelCipher.Padding = PaddingMode.None;

			rijndaelCipher.KeySize = 0x100;
			rijndaelCipher.BlockSize = 0x80;	
			rijndaelCipher.Key = Encoding.UTF8.GetBytes( aesDecKey.Replace( " ", string.Empty ) );
			rijndaelCipher.IV = Encoding.UTF8.GetBytes( aesDecIV.Replace( " ", string.Empty ) );
			
			ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
			
			byte[] encrypted = null;
			using( MemoryStream ms = new MemoryStream() )
			{				
				using( CryptoStream cs = new CryptoStream( ms, transform, CryptoStreamMode.Write ) )
				{
					cs.Write(bytes, 0, bytes.Length);
				}				
				encrypted = ms.ToArray();		
			}
			
			return encrypted;
		}
		
	}
	
	#endregion
}
