/*
 * A scene node that holds one GL shape and one material. The node owns the shape and disposes it
 * when the shape is replaced or the node is disposed.
 */
using Sybelio.Graphics;
using Sybelio.OpenGL.Shapes;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class PBRSceneGLShapeNode : SceneNodeBase<PBRSceneGLShapeNode>
    {
        public GLShapeBase Shape { get; private set; }

        public IMaterial Material { get; set; }

        public PBRSceneGLShapeNode(GLShapeBase shape)
        {
            Shape = shape;
        }

        public void ChangeShape(GLShapeBase shape)
        {
            // The old shape is disposed before the replacement is stored, so callers must stop
            // using it.
            DisposeShape();
            Shape = shape;
        }

        public override void AssignSingleMaterial(IMaterial material)
        {
            Material = material;
        }

        private void DisposeShape()
        {
            if(Shape != null)
            {
                Shape.Dispose();
                // Setting Shape to null makes a second disposal do nothing.
                Shape = null;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            DisposeShape();
        }
    }    
}
