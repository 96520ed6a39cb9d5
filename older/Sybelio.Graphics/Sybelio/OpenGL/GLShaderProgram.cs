/*
 * Links one vertex shader and one fragment shader into an OpenGL program and sets its uniforms by
 * name. The static factories compile both shaders through GLShader, vertex first, and pass them to
 * the constructor. The constructor attaches and links them, throws with the program info log on
 * failure, and otherwise binds the new program. Each setter looks up the uniform location on every
 * call and writes to whichever program is in use, so this program must be active first. Dispose
 * deletes the program and then both shaders it holds.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public class GLShaderProgram : IDisposable
    {

        public static GLShaderProgram FromFiles(string vertexShaderFilePath, string flagmentShaderFilePath)
        {
            // C# evaluates arguments left to right, so the vertex shader compiles before the
            // fragment shader.
            return new GLShaderProgram(GLShader.FromFile(vertexShaderFilePath, ShaderType.VertexShader),
                GLShader.FromFile(flagmentShaderFilePath, ShaderType.FragmentShader));
        }

        public static async Task<GLShaderProgram> FromFilesAsync(string vertexShaderFilePath, string flagmentShaderFilePath)
        {
            // The awaits resume on the caller's context, so both shaders compile on the GL context
            // thread.
            GLShader vertexShader = await GLShader.FromFileAsync(vertexShaderFilePath, ShaderType.VertexShader);
            // Starts only after the vertex shader has finished, so the two files are read one
            // after the other, not in parallel.
            GLShader flagmentShader = await GLShader.FromFileAsync(flagmentShaderFilePath, ShaderType.FragmentShader);
            return new GLShaderProgram(vertexShader, flagmentShader);
        }

        public static GLShaderProgram FromStreams(Stream vertexShaderStream, Stream flagmentShaderStream)
        {
            // Each GLShader.FromStream wraps its stream in a StreamReader and disposes it, which
            // also closes the stream passed in.
            return new GLShaderProgram(GLShader.FromStream(vertexShaderStream, ShaderType.VertexShader),
                GLShader.FromStream(flagmentShaderStream, ShaderType.FragmentShader));

        }

        public static async Task<GLShaderProgram> FromStreamsAsync(Stream vertexShaderStream, Stream flagmentShaderStream)
        {
            // Neither await uses ConfigureAwait(false), so the code resumes on the caller's
            // context and both compile steps run there.
            GLShader vertexShader = await GLShader.FromStreamAsync(vertexShaderStream, ShaderType.VertexShader);
            GLShader flagmentShader = await GLShader.FromStreamAsync(flagmentShaderStream, ShaderType.FragmentShader);
            return new GLShaderProgram(vertexShader, flagmentShader);

        }

        public static GLShaderProgram FromSource(string vertexShaderSource, string flagmentShaderSource)
        {
            return new GLShaderProgram(GLShader.FromSource(vertexShaderSource, ShaderType.VertexShader),
                GLShader.FromSource(flagmentShaderSource, ShaderType.FragmentShader));

        }

        /// <summary>
        /// A value of 0 means there is no program; it is set after a failed link and after Dispose.
        /// </summary>
        public int ProgramID { get; private set;}

        public GLShader VertexShader { get; private set; }

        public GLShader FragmentShader { get; private set; }

    

        public GLShaderProgram(GLShader vertexShader, GLShader fragmentShader)
        {
            VertexShader = vertexShader;
            FragmentShader = fragmentShader;
            // The shaders are stored before linking, so Dispose can still reach them once
            // construction succeeds.
            ProgramID = GL.CreateProgram();
            // Link status is checked here, so a failed link throws with the program info log.
            GL.AttachShader(ProgramID, fragmentShader.ID);
            // Attach order does not affect linking.
            GL.AttachShader(ProgramID, vertexShader.ID);
            GL.LinkProgram(ProgramID);
            int linkStatus;
            GL.GetProgram(ProgramID, GetProgramParameterName.LinkStatus, out linkStatus);
            // GL reports a failed link as 0 and success as any other value.
            if (linkStatus == 0)
            {
                string infoLog = GL.GetProgramInfoLog(ProgramID);
                GL.DeleteProgram(ProgramID);
                // Resetting the ID here means a later Dispose will not delete this program a
                // second time.
                ProgramID = 0;
                throw new InvalidOperationException("Shader program link failed: " + infoLog);
            }

            // Leaves the new program bound and replaces whatever program was in use.
            Activate();


        }

        public void Activate()
        {
            // Must run before any setter, because glUniform writes to the program currently in
            // use.
            GL.UseProgram(ProgramID);
        }



        public void Deactivate()
        {
            // Unbinds whatever program is current, not only this one.
            GL.UseProgram(0);
        }


        public void SetBool(string name, bool value)
        {
            // The location is looked up on every call; an unknown or optimised-away name returns
            // -1, and GL silently ignores writes to -1. A bool is sent as int 1 or 0.
            GL.Uniform1(GL.GetUniformLocation(ProgramID, name), value ? 1 : 0);
        }


        public void SetInt(string name, int value)
        {
            GL.Uniform1(GL.GetUniformLocation(ProgramID, name), (int)value);
        }


        public void SetFloat(string name, float value)
        {
            GL.Uniform1(GL.GetUniformLocation(ProgramID, name), (float)value);
        }


        public void SetVec3(string name, Vector3 v)
        {
            GL.Uniform3(GL.GetUniformLocation(ProgramID, name), v);
        }
        public void SetColor4(string name, Color4 c)
        {
            GL.Uniform4(GL.GetUniformLocation(ProgramID, name), c);
        }

        public void SetMat4(string name, Matrix4 m)
        {
            // With transpose false, the Matrix4 values are uploaded in their stored order.
            GL.UniformMatrix4(GL.GetUniformLocation(ProgramID, name), false, ref m);
        }

        public void SetArrayElementBool(string arrayName, int index, bool v)
        {
            // Builds the element name and reuses the scalar setter; for example, arrayName
            // "lights" with index 2 gives "lights[2]".
            SetBool(string.Format("{0}[{1}]", arrayName, index), v);
        }

        public void SetArrayElementInt(string arrayName, int index, int v)
        {
            SetInt(string.Format("{0}[{1}]", arrayName, index), v);
        }

        public void SetArrayElementFloat(string arrayName, int index, float v)
        {
            SetFloat(string.Format("{0}[{1}]", arrayName, index), v);
        }

        public void SetArrayElementVec3(string arrayName, int index, Vector3 v)
        {
            SetVec3(string.Format("{0}[{1}]", arrayName, index), v);
        }

        public void SetArrayElementColor4(string arrayName, int index, Color4 c)
        {
            SetColor4(string.Format("{0}[{1}]", arrayName, index), c);
        }

        public void SetArrayElementMat4(string arrayName, int index, Matrix4 v)
        {
            SetMat4(string.Format("{0}[{1}]", arrayName, index), v);
        }



        /// <summary>
        /// Dispose the underlying resources.
        /// </summary>
        public void Dispose()
        {
            if (ProgramID != 0)
            {
                // Unbinds before deleting, which clears the current program even if a different
                // one was bound.
                GL.UseProgram(0);
                GL.DeleteProgram(ProgramID);
                ProgramID = 0;
            }
            // Runs even when the program is already gone; GLShader.Dispose checks its own ID, so
            // repeating it does nothing.
            VertexShader.Dispose();
            FragmentShader.Dispose();
        }
    }
}
