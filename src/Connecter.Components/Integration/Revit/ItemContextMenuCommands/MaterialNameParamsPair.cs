namespace Connecter.Components.Integration.Revit.ItemContextMenuCommands
{
    using Connecter.Model;

    internal class MaterialNameParamsPair
    {
        /// <summary>
        /// Fixed at construction; only Parameters can change later.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Not set by the constructor, so null until a caller assigns it.
        /// </summary>
        public CreateMaterialInRevitParams Parameters { get; set; }

        /// <summary>
        /// Parmeterized CTOR.
        /// </summary>
        /// <param name="name">The name of the <see cref="Material"/> to be added in the material tab.</param>
        public MaterialNameParamsPair(string name)
        {
            Name = name;
        }
    }
}
