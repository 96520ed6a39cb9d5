using OpenTK.Graphics.OpenGL;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Sybelio.OpenGL
{
    /// <summary>
    /// Wraps one compiled GL shader object; it needs a current GL context on the calling thread.
    /// </summary>
    public class GLShader : IDisposable
    {
        /// <summary>
        /// Load the shader from a file
        /// </summary>
        /// <param name="filePath">Path to the shader file given the root folder</param>
        /// <param name="shaderType">The shader type.</param>
        /// <returns></returns>
        public static GLShader FromFile(string filePath, ShaderType shaderType)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                        return FromStream(stream, shaderType);
            }
        }

        /// <summary>
        /// Load the shader from a byte array
        /// </summary>
        /// <param name="data">The shader source code bytes.</param>
        /// <param name="shaderType">The shader type.</param>
        /// <returns></returns>
        public static GLShader FromBytes(byte[] data, ShaderType shaderType)
        {
            // The bytes are decoded by StreamReader, which defaults to UTF-8 and honours a
            // byte-order mark.
            using (MemoryStream stream = new MemoryStream(data))
            {
                return FromStream(stream, shaderType);
            }
        }


        public static async Task<GLShader> FromFileAsync(string filePath, ShaderType shaderType)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // ConfigureAwait(false) here affects only the stream disposal; the GL calls in
                // FromSource resume on the caller's context inside FromStreamAsync.
                return await FromStreamAsync(stream, shaderType).ConfigureAwait(false);
            }
        }

        public static GLShader FromStream(Stream stream, ShaderType shaderType)
        {
            string sourceCode = null;
            // Disposing the reader also closes the caller's stream.
            using (StreamReader sourceCodeReader = new StreamReader(stream))
            {
                sourceCode = sourceCodeReader.ReadToEnd();
            }
            return FromSource(sourceCode, shaderType);
        }

        public static async Task<GLShader> FromStreamAsync(Stream stream, ShaderType shaderType)
        {
            string sourceCode = null;
            using (StreamReader vertexShaderReader = new StreamReader(stream))
            {
                sourceCode = await vertexShaderReader.ReadToEndAsync();
            }
            return FromSource(sourceCode, shaderType);
        }


        public static GLShader FromSource(string shaderSourceCode, ShaderType shaderType)
        {
            int shaderId = GL.CreateShader(shaderType);
            GL.ShaderSource(shaderId, shaderSourceCode);
            GL.CompileShader(shaderId);
            string infoLog;
            // The log is read before the status check so that it can become the exception message
            // on failure.
            GL.GetShaderInfoLog(shaderId, out infoLog);
            int success;
            GL.GetShader(shaderId, ShaderParameter.CompileStatus, out success);
            // When compilation fails, the shader object is not deleted before the throw.
            if (success != (int)All.True)
                throw new ApplicationException(infoLog);
            return new GLShader(shaderId);
        }


       

        public int ID { get; private set; }


        public GLShader(int id)
        {
            ID = id;

        }




        /// <summary>
        /// Setting ID to zero makes repeated Dispose calls harmless.
        /// </summary>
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
