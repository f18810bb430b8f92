/*
 * Converts objects of type T to and from XML with XmlSerializer, for files, streams and strings.
 * Every read path ends in ReadFrom and every write path in WriteTo, and both wrap any serializer
 * failure in a SerializationException. The file variants open the stream, delegate to the stream
 * variants and wrap I/O and other system errors again, so file callers only need to catch
 * SerializationException.
 */
namespace caltevia.Common.Core
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    /// <summary>
    /// Offers xml serialize helper functions.
    /// </summary>
    public static class XmlSerializationHelper
    {
        /// <summary>
        /// Reads from file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T ReadFromFile<T>(string filename)
        {
            // A deserialization failure from ReadFrom is a SerializationException, which derives
            // from SystemException, so the second handler catches it. It therefore arrives nested
            // twice: the general error, then the unknown-error wrapper, then the serializer's own
            // exception.
            try
            {
                // FileShare.Read lets other readers open the file at the same time but blocks
                // writers while it is being read.
                using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return XmlSerializationHelper.ReadFromStream<T>(fileStream);
                }
            }
            catch (IOException ex)
            {
                throw new SerializationException("IO operation failed: please use the inner exception for details.", ex);
            }
            catch (SystemException ex)
            {
                throw new SerializationException("There was a general error: please use the inner exception for details.", ex);
            }
        }

        /// <summary>
        /// Reads from stream.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream">The source.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T ReadFromStream<T>(Stream stream)
        {
            // Reading always starts at the beginning of the stream, wherever the caller left the
            // position. Reading Position requires a stream that supports seeking, and errors from
            // it are not wrapped.
            if (stream.Position > 0)
            {
                stream.Position = 0;
            }

            // Clearing XmlResolver stops DTDs and external entities from being resolved while
            // parsing. The reader is not disposed, so the stream stays open and its owner must
            // close it.
            return XmlSerializationHelper.ReadFrom<T>(new XmlTextReader(stream) { XmlResolver = null });
        }

        /// <summary>
        /// Reads from string.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T ReadFromString<T>(string source)
        {
            // A null source fails in StringReader before ReadFrom's try block, so it surfaces
            // unwrapped as ArgumentNullException.
            return XmlSerializationHelper.ReadFrom<T>(new XmlTextReader(new StringReader(source)) { XmlResolver = null });
        }

        /// <summary>
        /// Reads from.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reader">The reader.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T ReadFrom<T>(XmlReader reader)
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                return (T)xmlSerializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                throw new SerializationException("An unknown error occured while trying to serialize the stuff to file.", ex);
            }
        }

        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filename">The filename.</param>
        /// <param name="data">The data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteToFile<T>(string filename, T data)
        {
            try
            {
                // FileMode.Create replaces the contents of an existing file, and FileShare.None
                // keeps others from opening it until writing finishes.
                using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    XmlSerializationHelper.WriteToStream<T>(fileStream, data);
                }
            }
            catch (IOException ex)
            {
                throw new SerializationException("IO operation failed: please use the inner exception for details.", ex);
            }
            catch (SystemException ex)
            {
                throw new SerializationException("There was a general error: please use the inner exception for details.", ex);
            }
        }

        /// <summary>
        /// Writes to stream.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream">The stream.</param>
        /// <param name="data">The data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteToStream<T>(Stream stream, T data)
        {
            // Unlike reading, writing starts at the stream's current position. The StreamWriter
            // uses UTF-8 and is not disposed, so the caller's stream stays open.
            XmlSerializationHelper.WriteTo<T>(new StreamWriter(stream), data);
        }

        /// <summary>
        /// Writes to string.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data">The data to serialize.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string WriteToString<T>(T data)
        {
            // StringWriter reports UTF-16 as its encoding, so the XML declaration in the returned
            // string names utf-16 however the string is saved later.
            StringWriter sw = new StringWriter();
            XmlSerializationHelper.WriteTo<T>(sw, data);
            return sw.ToString();
        }

        /// <summary>
        /// Writes to.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writer">The writer.</param>
        /// <param name="data">The data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteTo<T>(TextWriter writer, T data)
        {
            try
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                xmlSerializer.Serialize(writer, data);
            }
            catch (Exception ex)
            {
                throw new SerializationException("An unknown error occured while trying to serialize the stuff to file.", ex);
            }
        }
    }
}
