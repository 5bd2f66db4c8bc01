// Part of the stand-in for the absent Velletra.Base library.
using System;
using System.Collections.Generic;
using Velletra.Base.Net;

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// Writes and reads single values, nullable values, lists and dictionaries over the wire primitives.
    /// A list or dictionary is an int32 count followed by its items; null is written as count -1 and
    /// reads back as null. A nullable value is a bool "present" flag followed by the value.
    /// </summary>
    public static class BinaryStreamHelpers
    {
        public static void Write<T>(IBinaryWriter writer, T value) where T : IBinaryStreamSerializable
        {
            value.Write(writer);
        }

        public static T Read<T>(IBinaryReader reader) where T : IBinaryStreamSerializable, new()
        {
            T value = new T();
            value.Read(reader);
            return value;
        }

        public static void WriteAllowNull<T>(IBinaryWriter writer, T value) where T : class, IBinaryStreamSerializable
        {
            writer.Write(value != null);
            if (value != null)
            {
                value.Write(writer);
            }
        }

        public static T ReadAllowNull<T>(IBinaryReader reader) where T : class, IBinaryStreamSerializable, new()
        {
            return reader.ReadBoolean() ? Read<T>(reader) : null;
        }

        public static void WriteList<T>(List<T> list, IBinaryWriter writer) where T : IBinaryStreamSerializable
        {
            WriteList(list, writer, (item, w) => item.Write(w));
        }

        public static void WriteList<T>(List<T> list, IBinaryWriter writer, Action<T, IBinaryWriter> writeItem)
        {
            if (list == null)
            {
                writer.Write(-1);
                return;
            }
            writer.Write(list.Count);
            foreach (T item in list)
            {
                writeItem(item, writer);
            }
        }

        public static List<T> ReadList<T>(IBinaryReader reader) where T : IBinaryStreamSerializable, new()
        {
            ReadList(out List<T> list, reader, Read<T>);
            return list;
        }

        public static void ReadList<T>(out List<T> list, IBinaryReader reader) where T : IBinaryStreamSerializable, new()
        {
            ReadList(out list, reader, Read<T>);
        }

        public static void ReadList<T>(out List<T> list, IBinaryReader reader, Func<IBinaryReader, T> readItem)
        {
            int count = reader.ReadInt32();
            if (count < 0)
            {
                list = null;
                return;
            }
            // No capacity up front: a damaged count must not cause one huge allocation.
            list = new List<T>();
            for (int i = 0; i < count; i++)
            {
                list.Add(readItem(reader));
            }
        }

        /// <summary>The same as ReadList(out list, reader, readItem), called on the reader.</summary>
        public static void ReadList<T>(this IBinaryReader reader, out List<T> list, Func<IBinaryReader, T> readItem)
        {
            ReadList(out list, reader, readItem);
        }

        public static void WriteDictionary<TKey, TValue>(Dictionary<TKey, TValue> dictionary, IBinaryWriter writer,
            Action<TKey, IBinaryWriter> writeKey, Action<TValue, IBinaryWriter> writeValue)
        {
            if (dictionary == null)
            {
                writer.Write(-1);
                return;
            }
            writer.Write(dictionary.Count);
            foreach (KeyValuePair<TKey, TValue> entry in dictionary)
            {
                writeKey(entry.Key, writer);
                writeValue(entry.Value, writer);
            }
        }

        public static void ReadDictionary<TKey, TValue>(out Dictionary<TKey, TValue> dictionary, IBinaryReader reader,
            Func<IBinaryReader, TKey> readKey, Func<IBinaryReader, TValue> readValue)
        {
            int count = reader.ReadInt32();
            if (count < 0)
            {
                dictionary = null;
                return;
            }
            dictionary = new Dictionary<TKey, TValue>();
            for (int i = 0; i < count; i++)
            {
                TKey key = readKey(reader);
                dictionary[key] = readValue(reader);
            }
        }
    }
}
