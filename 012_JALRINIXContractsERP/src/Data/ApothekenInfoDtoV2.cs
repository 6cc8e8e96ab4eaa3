/*
 * Extends the V1 pharmacy contract with address fields, IDF and SAP credentials, and adds static
 * helpers that turn a password string into the bytes kept in SAP_PWD and back again. Encrypt takes
 * the UTF-8 bytes and XORs each one first with a key stream derived from the username, then with a
 * repeating fixed table. Decrypt runs the same two XORs, which cancel out, and then decodes the
 * UTF-8. Both calls need the same username, because the username alone chooses the key stream.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace JALRINIX.Contracts.ERP.Data;

[DataContract]
public class ApothekenInfoDtoV2
{
    /// <summary>
    /// Second XOR layer shared by Encrypt and Decrypt; GetFixedBytes repeats it end to end until it
    /// covers any length.
    /// </summary>
    private static readonly byte[] SAP_PWD_XOR = new byte[]
    {
        // Placeholder: supply the fixed key bytes.
        1, 2, 3, 4, 5, 6, 7, 8
    };

    [DataMember]
    public Version? DatabaseVersion { get; set; }

    [DataMember]
    public Version? ERPSystemVersion { get; set; }

    [DataMember]
    public int Betriebsnummer { get; set; }

    [DataMember]
    public string? ApothekenName { get; set; }

    [DataMember]
    public string? PLZ { get; set; }

    [DataMember]
    public string? Ort { get; set; }

    [DataMember]
    public string? Strasse { get; set; }

    [DataMember]
    public string? IDF { get; set; }

    [DataMember]
    public string? SAP_Benutzername { get; set; }

    [DataMember]
    public byte[]? SAP_PWD { get; set; }

    public static byte[] Encrypt(string username, string? password)
    {
        if (username == null)
        {
            throw new ArgumentNullException("username");
        }
        if (password == null)
        {
            throw new ArgumentNullException("password");
        }
        byte[] bytes = Encoding.UTF8.GetBytes(password);
        byte[] key = GetKey(username, bytes.Length);
        byte[] fixedBytes = GetFixedBytes(bytes.Length);
        // Zip stops at the shorter sequence, so the result has exactly the password's UTF-8 byte
        // count. For example, a 10-byte password uses 10 key bytes and only the first 10 bytes of
        // the tiled table.
        return bytes.Zip(key, (byte b1, byte b2) => (byte)((uint)b1 ^ (uint)b2)).Zip(fixedBytes, (byte b1, byte b2) => (byte)((uint)b1 ^ (uint)b2))
            .ToArray();
    }

    public static string Decrypt(string username, byte[] password)
    {
        if (username == null)
        {
            throw new ArgumentNullException("username");
        }
        if (password == null)
        {
            throw new ArgumentNullException("password");
        }
        byte[] key = GetKey(username, password.Length);
        byte[] fixedBytes = GetFixedBytes(password.Length);
        byte[] bytes = password.Zip(key, (byte b1, byte b2) => (byte)((uint)b1 ^ (uint)b2)).Zip(fixedBytes, (byte b1, byte b2) => (byte)((uint)b1 ^ (uint)b2))
            .ToArray();
        return Encoding.UTF8.GetString(bytes);
    }

    private static byte[] GetFixedBytes(int length)
    {
        byte[] array = new byte[0];
        while (array.Length < length)
        {
            array = array.Concat(SAP_PWD_XOR).ToArray();
        }
        return array;
    }

    private static byte[] GetKey(string username, int length)
    {
        byte[] array = new byte[length];
        // A new Random is seeded from the username on every call, so Encrypt and Decrypt
        // regenerate the same bytes for the same username and length.
        GetRandom(username).NextBytes(array);
        return array;
    }

    private static Random GetRandom(string username)
    {
        // The digits are taken in order and parsed, so "apo42x7" gives 427. If there are no
        // digits, or more than an int can hold, TryParse fails and a multiply-by-31 hash over
        // every character becomes the seed instead.
        if (!int.TryParse(new string(username.Where(char.IsDigit).ToArray()), out var result))
        {
            result = username.Aggregate(0, (int i, char c) => i * 31 + c);
        }
        return new Random(result);
    }
}
