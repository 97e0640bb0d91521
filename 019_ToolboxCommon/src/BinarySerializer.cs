/*
 * Converts a List<T> to and from bytes with BinaryFormatter: Serialize reads a byte array back
 * into a list and DeSerialize writes a list out as bytes. Reading goes through ListBinder, which
 * rejects any type outside a small set. Null input and any failure while reading both give an
 * empty list instead of an exception, so callers of Serialize get a list back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ToolboxCommon
{
    public class BinarySerializer<T>
    {
        /// <summary>
        /// Type filter for reads. Only List&lt;T&gt;, T, T[], primitive types and string are
        /// resolved. Any other type name, or one Type.GetType cannot resolve, throws
        /// SerializationException, which Serialize catches and turns into an empty list.
        /// </summary>
        private sealed class ListBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Rebuilds an assembly-qualified name from the two parts, so "System.String" plus
                // its assembly name becomes "System.String, <assembly>". A null result means the
                // type could not be resolved.
                var type = Type.GetType($"{typeName}, {assemblyName}");
                if (type != null && (type == typeof(List<T>) || type == typeof(T) || type == typeof(T[]) || type.IsPrimitive || type == typeof(string)))
                    return type;

                throw new SerializationException($"Unexpected type in serialized data: {typeName}");
            }
        }

        public static List<T> Serialize(byte[] data)
        {
            if (data == null)
            {
                // Null data is treated as an empty stored list.
                return new List<T>();
            }

            using (var stream = new MemoryStream(data))
            {
                var formatter = new BinaryFormatter();
                formatter.Binder = new ListBinder();
                try
                {
                    // The cast checks only the root object. A root of another allowed type, such
                    // as a string, fails the cast and lands in the catch below.
                    return (List<T>)formatter.Deserialize(stream);
                }
                catch (Exception ex)
                {
                    Logging.PTLog("An error occurred while deserializing. {0}", ex.Message);
                    return new List<T>();
                }
            }
        }

        /// <summary>
        /// Writes the list with a plain BinaryFormatter, giving the byte form that Serialize reads
        /// back.
        /// </summary>
        public static byte[] DeSerialize(List<T> items)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, items);
                return stream.ToArray();
            }
        }
    }
}
