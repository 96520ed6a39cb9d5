/*
 * Version 6 update listing seven 3D, CAD and BIM extensions, with no custom settings step.
 */
namespace Connecter.Model.ItemsTypeSystem
{
	internal class ExtensionsUpdate_To_Ver6_AddMore3DFileTypesToGlobalList : ExtensionsUpdate
	{
		public override int Version => 6;

		protected override string Extensions => ".step;.stl;.bvh;" +
												".dxf;" +
												".gltf;" +
												".ply;" +
												".ifc;";
	}
}
