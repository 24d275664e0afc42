/*
 * Encrypts a string under an RSA key given in XML form: the text becomes UTF-8 bytes, is padded
 * with PKCS#1 v1.5, and the ciphertext comes back as Base64, the shape DecryptString reads.
 */
using System.Security.Cryptography;
using System.Text;
using static System.Convert;

namespace BRIRITOR.License.TelroRex;

public class EncryptionTool
{
	public string EncryptString(string inputString, int dwKeySize, string xmlString)
	{
		RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
		string xmlString2 = xmlString;
		rSACryptoServiceProvider.FromXmlString(xmlString2);
		byte[] bytes = Encoding.UTF8.GetBytes(inputString);
		// With PKCS#1 v1.5 padding the input may be at most the modulus size minus 11 bytes, so a
		// 1024-bit key (128 bytes) takes up to 117 UTF-8 bytes, and longer input throws
		// CryptographicException.
		byte[] inArray = rSACryptoServiceProvider.Encrypt(bytes, fOAEP: false);
		return ToBase64String(inArray);
	}
}
