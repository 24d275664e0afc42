/*
 * Encrypts or decrypts a whole stream with a given symmetric algorithm and returns the result as
 * one byte array.
 */
using System.IO;
using System.Security.Cryptography;

namespace BRIRITOR.Common.RemotingLayer
{
	public static class SymmetricCryptoUtil
	{
		public static byte[] Encrypt(SymmetricAlgorithm symAlgo, System.IO.Stream originalDataStream)
		{
			byte[] retVal = null;
			int readLen = 0;
			byte[] buf = new byte[1024];

			using (MemoryStream memStreamEnc = new MemoryStream())
			{
				using (CryptoStream cryptoStream = new CryptoStream(memStreamEnc, symAlgo.CreateEncryptor(), CryptoStreamMode.Write))
				{
					do
					{
						// Reads from the stream's current position in 1 KB chunks until Read
						// returns 0.
						if ((readLen = originalDataStream.Read(buf, 0, buf.Length)) > 0)
						{
							cryptoStream.Write(buf, 0, readLen);
						}
					} while (readLen > 0);
				}
				// ToArray runs after the CryptoStream is disposed, because disposal writes the
				// final padded block; ToArray still works even though the memory stream is closed
				// by then.
				retVal = memStreamEnc.ToArray();
			}
			return retVal;
		}

		public static byte[] Decrypt(SymmetricAlgorithm symAlgo, System.IO.Stream encryptedDataStream)
		{
			byte[] retVal = null;
			int readLen = 0;
			byte[] buf = new byte[1024];

			using (MemoryStream memStreamDec = new MemoryStream())
			{
				using (CryptoStream cryptoStream = new CryptoStream(memStreamDec, symAlgo.CreateDecryptor(), CryptoStreamMode.Write))
				{
					do
					{
						if ((readLen = encryptedDataStream.Read(buf, 0, buf.Length)) > 0)
						{
							cryptoStream.Write(buf, 0, readLen);
						}
					} while (readLen > 0);
				}
				// As in Encrypt, the final block is only processed when the CryptoStream is
				// disposed, so the array is taken afterwards.
				retVal = memStreamDec.ToArray();
			}
			return retVal;
		}
	}
}
