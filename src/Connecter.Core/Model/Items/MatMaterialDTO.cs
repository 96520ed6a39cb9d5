/*
 * One material entry of Mat metadata, holding its name and renderer as free text.
 */
namespace Connecter.Model.Items
{
    using Newtonsoft.Json;


    public class MatMaterialDTO
    {
        #region Public Properties

        public string Name { get; set; }

        public string Renderer { get; set; }

        #endregion Public Properties
    }
}
