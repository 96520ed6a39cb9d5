using OpenTK.Graphics.OpenGL;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Sybelio.OpenGL
{
   /// <summary>
   /// Wraps one compiled GL shader object. Dispose deletes it at most once, and an ID of 0 counts
   /// as already deleted.
   /// </summary>
   public class GLShader : IDisposable
   {
        public int ID { get; private set; }

        /// <summary>
        /// Helper method to create a shader from a file
        /// </summary>
        public static GLShader FromFile(string filePath, ShaderType shaderType)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return FromStream(fs, shaderType);
            }
        }

        /// <summary>
        /// Helper method to create a shader from a byte array
        /// </summary>
        public static GLShader FromBytes(byte[] data, ShaderType shaderType)
        {
            using (var ms = new MemoryStream(data))
            {
                return FromStream(ms, shaderType);
            }
        }

        /// <summary>
        /// The compile resumes on the calling context, so callers must ensure the GL context
        /// is current there.
        /// </summary>
        public static async Task<GLShader> FromFileAsync(string filePath, ShaderType shaderType)
        {
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return await FromStreamAsync(fs, shaderType).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Helper method to create a shader from a stream (like an embedded resource)
        /// </summary>
        public static GLShader FromStream(Stream stream, ShaderType shaderType)
        {
            var src = string.Empty;
            // The reader closes the caller's stream when it is disposed.
            using (var reader = new StreamReader(stream))
            {
                src = reader.ReadToEnd();
            }
            return FromSource(src, shaderType);
        }

        public static async Task<GLShader> FromStreamAsync(Stream stream, ShaderType shaderType)
        {
            string src;
            using (StreamReader reader = new StreamReader(stream))
            {
                src = await reader.ReadToEndAsync();
            }
            return FromSource(src, shaderType);
        }

        /// <summary>
        /// Helper method to create a shader from a string
        /// </summary>
        public static GLShader FromSource(string shaderSourceCode, ShaderType shaderType)
        {
            var shaderId = GL.CreateShader(shaderType);

            GL.ShaderSource(shaderId, shaderSourceCode);
            GL.CompileShader(shaderId);

            string info;
            GL.GetShaderInfoLog(shaderId, out info);

            // The compile status is 1 on success; on failure the info log becomes the exception
            // message.
            int status_code;
            GL.GetShader(shaderId, ShaderParameter.CompileStatus, out status_code);

            // throw exception if compile failed
            if (status_code != 1)
            {
                // The failed shader object is not deleted before the exception is thrown.
                throw new ApplicationException(info);
            }
            return new GLShader(shaderId);
        }
        public GLShader(int id)
        {
            ID = id;
        }

        public void Dispose()
        {
            if (ID != 0)
            {
                GL.DeleteShader(ID);
                ID = 0;
            }
        }
    }
}
