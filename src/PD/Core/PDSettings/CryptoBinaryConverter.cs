/*
 * Turns settings objects into strings and back: DataContractSerializer writes a binary XML stream,
 * AES-CBC encrypts it and Base64 makes it text, and Deserialize undoes these steps in reverse
 * order. Both directions must use the same key, IV and resolver, or a stored value can no longer
 * be read back.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Bobasoft.Serialization;

namespace PD.Core.PDSettings
{
    /// <summary>
    /// Serializes settings with the DataContractSerializer, then AES-encrypts them with the
    /// program's fixed key and writes Base64. Polymorphic values (the accounts list) carry their
    /// assembly-qualified type name, so no known-type list is needed.
    /// </summary>
    public class CryptoBinaryConverter : IConverter
    {
        /// <summary>
        /// SHA-256 yields 32 bytes, so AES runs with a 256-bit key; MD5 yields 16 bytes, the AES
        /// block size CBC needs for its IV. Both are computed once per process.
        /// </summary>
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("StepsToReproduce.Settings.Key"));
        private static readonly byte[] IV = MD5.HashData(Encoding.UTF8.GetBytes("StepsToReproduce.Settings.IV"));

        public string Serialize(object value)
        {
            if (value == null)
                return null;

            using (var stream = new MemoryStream())
            {
                var serializer = CreateSerializer(value.GetType());
                using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                {
                    serializer.WriteObject(writer, value);
                }

                using (var aes = CreateAes())
                {
                    // EncryptCbc pads with PKCS7 by default, so the ciphertext is always a whole
                    // number of 16-byte blocks.
                    return Convert.ToBase64String(aes.EncryptCbc(stream.ToArray(), IV));
                }
            }
        }

        public T Deserialize<T>(string value)
        {
            // Mirrors Serialize, which writes null for a null value, so an absent value reads back
            // as null for reference types.
            if (string.IsNullOrEmpty(value))
                return default(T);

            byte[] data;
            using (var aes = CreateAes())
            {
                // Invalid Base64 throws FormatException, and altered ciphertext normally fails the
                // padding check with CryptographicException; both reach the caller.
                data = aes.DecryptCbc(Convert.FromBase64String(value), IV);
            }

            // Max quotas lift the binary reader's size limits, so large settings such as long
            // account lists can be read.
            using (var reader = XmlDictionaryReader.CreateBinaryReader(data, XmlDictionaryReaderQuotas.Max))
            {
                // The serializer is built for the declared T; derived or interface-typed values
                // inside are found through the resolver.
                return (T)CreateSerializer(typeof(T)).ReadObject(reader);
            }
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = Key;
            return aes;
        }

        private static DataContractSerializer CreateSerializer(Type type)
        {
            return new DataContractSerializer(type, new DataContractSerializerSettings { DataContractResolver = new TypeNameResolver() });
        }

        /// <summary>
        /// Writes a type the serializer doesn't know as its full name in a namespace holding its
        /// assembly's name, and resolves it back with Type.GetType.
        /// </summary>
        private class TypeNameResolver : DataContractResolver
        {
            private const string Prefix = "clr-type:";

            public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
            {
                // Types the serializer already knows keep their normal contract names; only the
                // rest get the type-name form.
                if (knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace))
                    return true;

                var dictionary = new XmlDictionary();
                typeName = dictionary.Add(type.FullName);
                // For example, a type Foo.Bar gets the name "Foo.Bar" and the namespace
                // "clr-type:" followed by its assembly's full name.
                typeNamespace = dictionary.Add(Prefix + type.Assembly.FullName);
                return true;
            }

            public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
            {
                if (typeNamespace != null && typeNamespace.StartsWith(Prefix, StringComparison.Ordinal))
                    return Type.GetType(typeName + ", " + typeNamespace.Substring(Prefix.Length), true);

                return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
            }
        }
    }
}
