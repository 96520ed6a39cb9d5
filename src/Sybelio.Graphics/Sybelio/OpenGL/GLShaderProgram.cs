/*
 * Links a vertex shader and a fragment shader into one GL program and manages its uniforms and
 * named texture slots. The static factories load or compile both shaders, vertex first, from
 * files, streams or source text, and then call the constructor. The constructor links the program,
 * throws on failure, and leaves the program in use. Each uniform setter looks up the location by
 * name on every call and writes it with glUniform, which targets the program currently in use, so
 * Activate must come first. ActivateTextures binds each slot's texture to its unit. Dispose
 * deletes the program, disposes the slots and then both shaders.
 */
using Sybelio.Graphics;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System.Collections.Generic;
using OpenTK;
using System.Threading.Tasks;
using System.IO;
using System;

namespace Sybelio.OpenGL
{
    public class GLShaderProgram : IGLShaderProgram, IDisposable
    {
        /// <summary>
        /// Both shaders are compiled before linking, and any exception from GLShader propagates to
        /// the caller.
        /// </summary>
        public static GLShaderProgram FromFiles(string vertexShaderFilePath, string flagmentShaderFilePath)
        {
            var vertexShader = GLShader.FromFile(vertexShaderFilePath, ShaderType.VertexShader);
            var flagmentShader = GLShader.FromFile(flagmentShaderFilePath, ShaderType.FragmentShader);
            return new GLShaderProgram(vertexShader, flagmentShader);
        }

        public async static Task<GLShaderProgram> FromFilesAsync(string vertexShaderFilePath, string flagmentShaderFilePath)
        {
            // The awaits resume on the caller's context, so the compiles and the constructor's GL
            // calls run where the GL context is current.
            GLShader vertexShader = await GLShader.FromFileAsync(vertexShaderFilePath, ShaderType.VertexShader);
            GLShader flagmentShader = await GLShader.FromFileAsync(flagmentShaderFilePath, ShaderType.FragmentShader);

            return new GLShaderProgram(vertexShader, flagmentShader);
        }

        public static GLShaderProgram FromStreams(Stream vertexShaderStream, Stream flagmentShaderStream)
        {
            var vertexShader = GLShader.FromStream(vertexShaderStream, ShaderType.VertexShader);
            var flagmentShader = GLShader.FromStream(flagmentShaderStream, ShaderType.FragmentShader);
            return new GLShaderProgram(vertexShader, flagmentShader);
        }

        public async static Task<GLShaderProgram> FromStreamsAsync(Stream vertexShaderStream, Stream flagmentShaderStream)
        {
            // As in FromFilesAsync, the awaits resume on the caller's context, where the GL
            // context is current.
            GLShader vertexShader = await GLShader.FromStreamAsync(vertexShaderStream, ShaderType.VertexShader);
            GLShader flagmentShader = await GLShader.FromStreamAsync(flagmentShaderStream, ShaderType.FragmentShader);

            return new GLShaderProgram(vertexShader, flagmentShader);
        }

        /// <summary>
        /// Takes GLSL text directly; GLHeightMapTestShader follows the same shader-then-program
        /// path with embedded source.
        /// </summary>
        public static GLShaderProgram FromSource(string vertexShaderSource, string flagmentShaderSource)
        {
            var vertexShader = GLShader.FromSource(vertexShaderSource, ShaderType.VertexShader);
            var flagmentShader = GLShader.FromSource(flagmentShaderSource, ShaderType.FragmentShader);
            return new GLShaderProgram(vertexShader, flagmentShader);
        }

        /// <summary>
        /// Becomes 0 after a failed link or after Dispose; Dispose checks for 0 so it does not
        /// delete the program twice.
        /// </summary>
        public int ProgramID { get; private set; } // A pointer to the native shader program, in opengl this is an unsigned int
        public GLShader VertexShader { get; private set; }
        public GLShader FragmentShader { get; private set; }


        /// <summary>
        /// Keyed by the sampler uniform name, which also serves as the slot's TextureName, so names
        /// are unique.
        /// </summary>
        readonly Dictionary<string, GLShaderTextureSlot> mTextureSlots = new Dictionary<string, GLShaderTextureSlot>();
        public IEnumerable<GLShaderTextureSlot> TextureSlots { get { return mTextureSlots.Values; } }
        /// <summary>
        /// Throws KeyNotFoundException for a name that has no slot.
        /// </summary>
        public GLShaderTextureSlot this[string key] { get { return mTextureSlots[key]; } }


        /// <summary>
        /// Link status is checked here, so a link failure throws with the program info log.
        /// </summary>
        public GLShaderProgram(GLShader vertexShader, GLShader fragmentShader)
        {
            VertexShader = vertexShader;
            FragmentShader = fragmentShader;

            ProgramID = GL.CreateProgram();
            GL.AttachShader(ProgramID, fragmentShader.ID);
            GL.AttachShader(ProgramID, vertexShader.ID);
            GL.LinkProgram(ProgramID);
            int linkStatus;
            // GL reports a link status of 0 when linking fails, and the info log then holds the
            // reason.
            GL.GetProgram(ProgramID, GetProgramParameterName.LinkStatus, out linkStatus);
            if (linkStatus == 0)
            {
                var infoLog = GL.GetProgramInfoLog(ProgramID);
                // The program is deleted and the ID reset before throwing, so no GL program is
                // left behind.
                GL.DeleteProgram(ProgramID);
                ProgramID = 0;
                throw new InvalidOperationException("Shader program link failed: " + infoLog);
            }

            // Leaves this program current, so uniform setters called right after construction
            // apply to it.
            Activate();
        }

        public void Activate()
        {
            GL.UseProgram(ProgramID);
        }

        public void Deactivate()
        {
            GL.UseProgram(0);
        }

        public void ActivateTextures()
        {
            // Slots with a null texture do nothing in Activate, so empty slots are skipped.
            foreach (var slot in TextureSlots)
            {
                slot.Activate();
            }
        }

        // texture slots
        public GLShaderTextureSlot AddTextureSlot(string textureName, bool ownsTexture = false)
        {
            return AddTextureSlot(textureName, null, ownsTexture);
        }

        public GLShaderTextureSlot AddTextureSlot(string textureName, IGLTexture texture, bool ownsTexture = false)
        {
            // The index equals the number of slots added before this one, so the first slot gets
            // index 0 and the third gets index 2, before conversion to a TextureUnit.
            int index = mTextureSlots.Count;
            return AddTextureSlot(textureName, texture, index.ShaderTextureIndexToTextureUnit(), ownsTexture);
        }

        public GLShaderTextureSlot AddTextureSlot(string textureName, TextureUnit textureUnit, bool ownsTexture = false)
        {
            return AddTextureSlot(textureName, null, textureUnit, ownsTexture);
        }

        public GLShaderTextureSlot AddTextureSlot(string textureName, IGLTexture texture, TextureUnit textureUnit, bool ownsTexture = false)
        {
            // A duplicate name throws before any slot is created, so the existing slot and its
            // texture are left untouched.
            if (mTextureSlots.ContainsKey(textureName))
            {
                throw new System.ArgumentException("Slot with thi sname is already contained");
            }
            var slot = new GLShaderTextureSlot(this, textureName, texture, textureUnit, ownsTexture);
            mTextureSlots.Add(textureName, slot);
            return slot;
        }

        public bool RemoveTextureSlot(GLShaderTextureSlot slot)
        {
            // ContainsValue scans every slot, and it matches by reference because
            // GLShaderTextureSlot does not override Equals.
            if (mTextureSlots.ContainsValue(slot))
            {
                mTextureSlots.Remove(slot.TextureName);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// An unknown name returns false and does not add a slot; an existing slot releases its
        /// previous texture only if it owned it.
        /// </summary>
        public bool FillTextureSlot(string textureName, IGLTexture texture, bool ownsTexture = false)
        {
            GLShaderTextureSlot slot = null;
            if (mTextureSlots.TryGetValue(textureName, out slot))
            {
                slot.FillSlot(texture, ownsTexture);
                return true;
            }
            return false;
        }

        public void SetBool(string name, bool value)
        {
            // A bool is sent as the integer 1 or 0. A name with no active uniform gives location
            // −1, and GL silently ignores a write to −1.
            GL.Uniform1(GL.GetUniformLocation(ProgramID, name), value ? 1 : 0);
        }

        public void SetInt(string name, int value)
        {
            GL.Uniform1(GL.GetUniformLocation(ProgramID, name), value);
        }

        public void SetFloat(string name, float value)
        {
            GL.Uniform1(GL.GetUniformLocation(ProgramID, name), value);
        }

        public void SetVec3(string name, Vector3 v)
        {
            GL.Uniform3(GL.GetUniformLocation(ProgramID, name), v);
        }

        public void SetVec4(string name, Vector4 v)
        {
            GL.Uniform4(GL.GetUniformLocation(ProgramID, name), v);
        }

        public void SetColor4(string name, Color4 c)
        {
            GL.Uniform4(GL.GetUniformLocation(ProgramID, name), c);
        }

        public void SetMat4(string name, Matrix4 m)
        {
            // Passing false for transpose sends the matrix as it is stored, with no transposition.
            GL.UniformMatrix4(GL.GetUniformLocation(ProgramID, name), false, ref m);
        }

        public void SetMat3(string name, Matrix3 m)
        {
            GL.UniformMatrix3(GL.GetUniformLocation(ProgramID, name), false, ref m);
        }

        public void SetMat2(string name, Matrix2 m)
        {
            GL.UniformMatrix2(GL.GetUniformLocation(ProgramID, name), false, ref m);
        }

        public void SetArrayElementBool(string arrayName, int index, bool v)
        {
            // Builds a GLSL array element name; for example, arrayName "lights" with index 2 gives
            // "lights[2]".
            var name = arrayName + "[" + index + "]";
            SetBool(name, v);
        }

        public void SetArrayElementInt(string arrayName, int index, int v)
        {
            var name = arrayName + "[" + index + "]";
            SetInt(name, v);
        }

        public void SetArrayElementFloat(string arrayName, int index, float v)
        {
            var name = arrayName + "[" + index + "]";
            SetFloat(name, v);
        }

        public void SetArrayElementVec3(string arrayName, int index, Vector3 v)
        {
            var name = arrayName + "[" + index + "]";
            SetVec3(name, v);
        }

        public void SetArrayElementColor4(string arrayName, int index, Color4 c)
        {
            var name = arrayName + "[" + index + "]";
            SetColor4(name, c);
        }

        public void SetArrayElementMat4(string arrayName, int index, Matrix4 v)
        {
            var name = arrayName + "[" + index + "]";
            SetMat4(name, v);
        }



        public void Dispose()
        {
            // The ID check makes a repeated Dispose skip the GL calls. Unbinding first ensures a
            // deleted program is not left in use.
            if (ProgramID != 0)
            {
                GL.UseProgram(0);
                GL.DeleteProgram(ProgramID);
                ProgramID = 0;
            }

            // Each slot disposes only the textures it owns; the dictionary is cleared afterwards
            // so no disposed slot stays reachable.
            foreach (var slot in TextureSlots)
            {
                slot.Dispose();
            }
            mTextureSlots.Clear();

            // The shaders are disposed last, after the program they were attached to has been
            // deleted.
            VertexShader.Dispose();
            FragmentShader.Dispose();
        }
    }
}
