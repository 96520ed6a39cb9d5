/*
 * Describes where an Assimp scene is to be read from: either a file path, whose extension supplies
 * the format, or an in-memory byte array with an explicitly given format. Type records which of
 * the two is set, and the other property stays null.
 */
using Connecter.IO;
using System;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal class AssimpSceneSource
    {
        public static AssimpSceneSource ForFilePath(FilePath filePath)
        {
            return new AssimpSceneSource(filePath);
        }

        public static AssimpSceneSource ForBytes(byte[] bytes, FileExtension format)
        {
            return new AssimpSceneSource(bytes, format);
        }

        public FilePath FilePath { get; private set; }

        public byte[] Bytes { get; private set; }

        public FileExtension Format { get; private set; }

        public AssimpSceneSourceType Type { get; private set; }

        public AssimpSceneSource(FilePath filePath)
        {
            FilePath = filePath;
            Format = filePath.FileExtension;
            Type = AssimpSceneSourceType.FilePath;
        }

        public AssimpSceneSource(byte[] bytes, FileExtension format)
        {
            Bytes = bytes;
            Format = format;
            Type = AssimpSceneSourceType.Bytes;
        }
    }
}
