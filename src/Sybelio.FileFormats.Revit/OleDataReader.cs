using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using OpenMcdf;

namespace Sybelio.FileFormats.Revit
{
    /// <summary>
    /// Provides access to the OLE datastructures in Compound File (i.e. OLE) Files.
    /// </summary>
    public static class OleDataReader
    {
        #region Public Methods
        /// <summary>
        /// Gets the raw data from the named stream as an <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="fileFullPath">The full path to the OLE file (on disk) to be opened.</param>
        /// <param name="oleStream">The name of the stream to locate within the OLE file.</param>
        /// <returns>The data (raw and XML) from the stream if it exists.</returns>
        public static XmlDocument GetXml(string fileFullPath, string oleStream)
        {
            return GetXml(fileFullPath, oleStream, Encoding.UTF8);
        }

        /// <summary>
        /// Gets the raw data from the named stream as an <see cref="XmlDocument"/>.
        /// </summary>
        /// <param name="fileFullPath">The full path to the OLE file (on disk) to be opened.</param>
        /// <param name="oleStream">The name of the stream to locate within the OLE file.</param>
        /// <param name="encoding">The encoding of the byte data in the xml file.</param>
        /// <returns>The data (raw and XML) from the stream if it exists.</returns>
        public static XmlDocument GetXml(string fileFullPath, string oleStream, Encoding encoding)
        {
            try
            {
                string xmlString = GetString(fileFullPath, oleStream, encoding);
                var xml = new XmlDocument();
                // A null XmlResolver stops LoadXml from fetching external entities or DTDs named
                // inside the file's data.
                xml.XmlResolver = null;
                xml.LoadXml(xmlString);
                return xml;
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("Failed to get XML data from OLE metadata", ex);
            }
        }

        /// <summary>
        /// Gets the raw data from the named stream as a <see cref="String"/> (encoded as UTF-8).
        /// </summary>
        /// <param name="fileFullPath">The full path to the OLE file (on disk) to be opened.</param>
        /// <param name="oleStream">The name of the stream to locate within the OLE file.</param>
        /// <returns>The data (raw and string) from the stream if it exists.</returns>
        public static string GetString(string fileFullPath, string oleStream)
        {
            return GetString(fileFullPath, oleStream, Encoding.UTF8);
        }

        /// <summary>
        /// Gets the raw data from the named stream as a <see cref="String"/>.
        /// </summary>
        /// <param name="fileFullPath">The full path to the OLE file (on disk) to be opened.</param>
        /// <param name="oleStream">The name of the stream to locate within the OLE file.</param>
        /// <param name="encoding">The encoding to apply to the raw data.</param>
        /// <returns>The data (raw and string) from the stream if it exists.</returns>
        public static string GetString(string fileFullPath, string oleStream, Encoding encoding)
        {
            try
            {
                byte[] rawData = GetBytes(fileFullPath, oleStream);
                // The bytes are decoded as they are. Any trailing NUL padding in the stream stays
                // in the string, and LoadXml or Deserialize may then reject it.
                return encoding.GetString(rawData);
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("Failed to decode OLE byte data string", ex);
            }
        }

        /// <summary>
        /// Gets the raw data from the named stream as a <see cref="Byte"/> array.
        /// </summary>
        /// <param name="fileFullPath">The full path to the OLE file (on disk) to be opened.</param>
        /// <param name="oleStream">The name of the stream to locate within the OLE file.</param>
        /// <returns>The raw data from the stream if it exists.</returns>
        public static byte[] GetBytes(string fileFullPath, string oleStream)
        {
            byte[] bytes = null;
            // This opens the file by path and disposes it at the end of the using block. The
            // stream overload uses CompoundFileReader instead.
            using (var compoundFile = RootStorage.OpenRead(fileFullPath))
            {
                bytes = GetBytes(compoundFile, oleStream);
            }
            return bytes;
        }

        /// <summary>
        /// Gets the raw data from the named stream as a <see cref="Byte"/> array.
        /// </summary>
        /// <param name="stream">The <see cref="T:System.IO.Stream" /> containing a compound file
        /// with the stream of data to be retrieved.</param>
        /// <param name="oleStream">The name of the stream to locate within the OLE file.</param>
        /// <returns>The raw data from the stream if it exists.</returns>
        public static byte[] GetBytes(Stream stream, string oleStream)
        {
            // The compound file is closed before this returns, but the byte array returned by
            // GetData stays usable.
            return CompoundFileReader.OpenCompoundFileForReading(stream, (compoundFile) => GetBytes(compoundFile, oleStream));
        }

        /// <summary>
        /// Gets the raw data from the named stream as an object by deserializing 
        /// the data from the stream.
        /// </summary>
        /// <typeparam name="TResult">The type to deserialize the data into.</typeparam>
        /// <param name="fileFullPath">The full path to the OLE file (on disk) to be opened.</param>
        /// <param name="oleStream">The name of the stream to locate within the OLE file.</param>
        /// <returns>The data (raw and Serializable) from the stream if it exists.</returns>
        public static TResult GetData<TResult>(string fileFullPath, string oleStream) where TResult : class
        {
            return GetData<TResult>(fileFullPath, oleStream, Encoding.UTF8);
        }

        /// <summary>
        /// Gets the raw data from the named stream as an object by deserializing 
        /// the data from the stream.
        /// </summary>
        /// <typeparam name="TResult">The type to deserialize the data into.</typeparam>
        /// <param name="fileFullPath">The full path to the OLE file (on disk) to be opened.</param>
        /// <param name="oleStream">The name of the stream to locate within the OLE file.</param>
        /// <param name="encoding">The encoding of the byte data in the xml file.</param>
        /// <returns>The data (raw and Serializable) from the stream if it exists.</returns>
        public static TResult GetData<TResult>(string fileFullPath, string oleStream, Encoding encoding) where TResult : class
        {
            try
            {
                string xmlString = GetString(fileFullPath, oleStream, encoding);
                var ser = new XmlSerializer(typeof(TResult));
                using (var sr = new StringReader(xmlString))
                {
                    using (var xmlReader = XmlReader.Create(sr))
                    {
                        // `as` gives null when the root element deserializes to a type other than
                        // TResult.
                        return ser.Deserialize(xmlReader) as TResult;
                    }
                }

            }
            catch (Exception ex)
            {
                throw new InvalidDataException("Failed to get OLE data", ex);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets the raw data from the named stream as a <see cref="Byte"/> array.
        /// </summary>
        /// <param name="compoundFile">The open compound file to read from.</param>
        /// <param name="oleStream">The name of the stream to locate within the OLE file.</param>
        /// <returns>The raw data from the stream if it exists.</returns>
        private static byte[] GetBytes(RootStorage compoundFile, string oleStream)
        {
            try
            {
                compoundFile.TryOpenStream(oleStream, out CfbStream cfStream);
                // A missing stream is turned into InvalidDataException here, then wrapped again
                // below, so callers always see a nested exception.
                if (cfStream == null)
                {
                    throw new InvalidDataException("The stream does not exist in this file");
                }

                return cfStream.GetData();
            }
            catch (Exception ex)
            {
                // Every failure ends up as InvalidDataException, and the callers above wrap it
                // further, so the root cause is found in InnerException.
                throw new InvalidDataException("Failed to get raw OLE byte data", ex);
            }
        }
        #endregion
    }
}
