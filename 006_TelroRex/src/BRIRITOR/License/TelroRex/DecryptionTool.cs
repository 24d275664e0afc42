/*
 * Converts Base64 RSA ciphertext back into a UTF-8 string, loading the key from its XML form and
 * decrypting with PKCS#1 v1.5 padding.
 */
using System.Security.Cryptography;
using System.Text;

namespace BRIRITOR.License.TelroRex;

public class DecryptionTool
{
	public string DecryptString(string inputString, int dwKeySize, string xmlString)
	{
		RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
		byte[] array = System.Convert.FromBase64String(inputString);
		string xmlString2 = xmlString;
		rSACryptoServiceProvider.FromXmlString(xmlString2);
		// fOAEP false selects PKCS#1 v1.5 padding; decrypting needs the private parameters in the
		// XML, and a public-only key, a wrong key or damaged data throws CryptographicException.
		byte[] bytes = rSACryptoServiceProvider.Decrypt(array, fOAEP: false);
		return Encoding.UTF8.GetString(bytes);
	}
}
