/*
 * Encrypts and decrypts byte arrays with 128-bit AES in CBC mode with PKCS7 padding, using a key
 * and IV both derived from the built-in passphrase and salt, so every call shares one key and IV.
 * The Default type wraps the ciphertext in a text envelope of timestamp, Base64 ciphertext and a
 * SHA-256 hex digest, which Decrypt recomputes before decrypting; Simple passes raw ciphertext,
 * and None skips encryption.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
/// <summary>
/// This class uses AES to encrypt & decrypt data
/// </summary>
public class Aes
{
    const string DefaultKey = "PLACEHOLDER_AES_KEY";
    const string Salt = "PLACEHOLDER_AES_SALT";
    /// <summary>
    /// Filled by getDefaultKey on first call and reused afterwards; NewRijndaelManaged derives from
    /// the DefaultKey string, not this array.
    /// </summary>
    public static byte[] DefaultKeyBytes = null;
    public static byte[] getDefaultKey()
    {
        if (DefaultKeyBytes != null)
        {
            return DefaultKeyBytes;
        }

        DefaultKeyBytes = Encoding.UTF8.GetBytes(DefaultKey);

        return DefaultKeyBytes;
    }

    /// <summary>
    /// Cached UTF-8 bytes of Salt, filled on the first getSalt call; the same bytes salt the key
    /// derivation.
    /// </summary>
    public static byte[] SaltBytes;
    public static byte[] getSalt()
    {
        if (SaltBytes != null)
        {
            return SaltBytes;
        }

        SaltBytes = Encoding.UTF8.GetBytes(Salt);

        return SaltBytes;
    }
    public enum Type
    {
        None,
        Default,
        Simple,
    }

    static RijndaelManaged NewRijndaelManaged()
    {
        var derive = new Rfc2898DeriveBytes(DefaultKey, getSalt());
        var RM = new RijndaelManaged();
        RM.Mode = CipherMode.CBC;
        RM.Padding = PaddingMode.PKCS7;

        RM.KeySize = 128;
        RM.BlockSize = 128;
        // Key and IV come from one derivation stream, so order matters: the first 16 bytes become
        // the key and the next 16 the IV; swapping these lines changes both and breaks decryption
        // of existing data.
        RM.Key = derive.GetBytes(RM.KeySize / 8);
        RM.IV = derive.GetBytes(RM.BlockSize / 8);

        return RM;
    }

    /// <summary>
    /// Encrypts data using the Rijndael algorithm.
    /// </summary>
    /// <param name="textToEncrypt">The bytes to encrypt</param>
    public static byte[] Encrypt(byte[] textToEncrypt, Type type)
    {
        if(type == Type.None)
        {
            return textToEncrypt;
        }
        
        RijndaelManaged RM = NewRijndaelManaged();
        ICryptoTransform Encryptor = RM.CreateEncryptor();
        byte[] encoded = textToEncrypt;
        // PKCS7 always pads to the next 16-byte boundary, e.g. 20 input bytes give 32 and 16 give
        // 32.
        byte[] result = Encryptor.TransformFinalBlock(encoded, 0, encoded.Length);

        using (MemoryStream stream = new MemoryStream())
        {
            using (CryptoStream cs = new CryptoStream(stream, Encryptor, CryptoStreamMode.Write))
            {
                var buffer = textToEncrypt;
                cs.Write(buffer, 0, buffer.Length);
            }
        }
        if(type == Type.Default)
        {
            var sha = System.Security.Cryptography.SHA256.Create();
            var date = Timef.timestamp.ToString();
            var base64 = Convert.ToBase64String(result);
            var hashedBuffer = sha.ComputeHash(Encoding.UTF8.GetBytes(base64 + Salt + date));

            // The envelope is "timestamp:base64:hash"; Base64 never contains a colon, so Decrypt
            // can split on it.
            result = Encoding.UTF8.GetBytes(date + ":" + base64 + ":" + ByteToString(hashedBuffer));
        }

        return result;
    }

    /// <summary>
    /// Each byte becomes two lowercase hex digits, e.g. {0x0A, 0xFF} gives "0aff"; a SHA-256 digest
    /// gives 64 characters.
    /// </summary>
    public static string ByteToString(byte[] bytes)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < bytes.Length; i++)
        {
            sb.Append(bytes[i].ToString("x2"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Decrypts data using the Rijndael algorithm.
    /// </summary>
    /// <param name="textToDecrypt">The bytes to decrypt</param>
    public static bool Decrypt(byte[] textToDecrypt, Type type, out byte[] decryptResult)
    {
        if (type == Type.None)
        {
            decryptResult = textToDecrypt;
            return true;
        }

        byte[] baseBuffer = null;

        switch (type)
        {
            case Type.Simple:
                baseBuffer = textToDecrypt;
                break;
            case Type.Default:
                var textToDecryptString = Encoding.UTF8.GetString(textToDecrypt);
                // Needs at least three colon-separated parts; extra parts are ignored, and the
                // timestamp is checked only through the hash.
                var split = textToDecryptString.Split(':');
                if (split.Length > 2)
                {
                    var date = split[0];
                    var sha = System.Security.Cryptography.SHA256.Create();
                    var hashedBuffer = sha.ComputeHash(Encoding.UTF8.GetBytes(split[1] + Salt + date));

                    if (split[2] == ByteToString(hashedBuffer))
                    {
                        baseBuffer = Convert.FromBase64String(split[1]);
                    }
                }
                break;
        }

        // Null here means a hash mismatch, too few parts, or a type outside the enum; the input
        // comes back unchanged with false.
        if(baseBuffer == null)
        {
            decryptResult = textToDecrypt;
            return false;
        }


        RijndaelManaged RM = NewRijndaelManaged();

        var decryptor = RM.CreateDecryptor();
        // Same derived key and IV as Encrypt; bad padding makes this throw rather than return
        // false.
        decryptResult = decryptor.TransformFinalBlock(baseBuffer, 0, baseBuffer.Length);

        return true;
    }
}
