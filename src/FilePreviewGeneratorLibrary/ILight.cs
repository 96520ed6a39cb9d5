using OpenTK;
using OpenTK.Graphics;

namespace FilePreviewGeneratorLibrary
{
    /// <summary>
    /// Represents a light source.
    /// </summary>
    public interface ILight
    {
        /// <summary>
        /// Gets the light type.
        /// </summary>
        LightType LightType { get; }
      
        /// <summary>
        /// Gets or sets the diffuse light value.
        /// </summary>
        Color4 ColorDiffuse { get; set; }        

        /// <summary>
        /// Gets or sets the specular light value.
        /// </summary>
        Color4 ColorSpecular { get; set; }       
 
        /// <summary>
        /// Gets or sets the ambient light value.
        /// </summary>
        Color4 ColorAmbient { get; set; }

        /// <summary>
        /// Gets or sets the position vector. Ignored for LightType.Directional.
        /// </summary>
        Vector3 Position { get; set; }     
        
        /// <summary>
        /// Gets or sets the direction vector. Obly applicable for LightType.Directional.
        /// </summary>
        Vector3 Direction { get; set; }       

        /// <summary>
        /// Gets or sets the constant light attenuation factor.
        /// </summary>
        float AttenuationConstant { get; set; }

        /// <summary>
        /// Gets or sets the linear light attenuation factor.
        /// </summary>
        float AttenuationLinear { get; set; }

        /// <summary>
        /// Gets or sets the quadratic light attenuation factor.
        /// </summary>
        float AttenuationQuadratic { get; set; }
    }

    /// <summary>
    /// Represents the type of the light source.
    /// </summary>
    public enum LightType
    {
        /// <summary>
        /// Undefined light type.
        /// </summary>
        Undefined = 0,
        
        /// <summary>
        /// Directional light source.
        /// </summary>
        Directional = 1,

        /// <summary>
        /// Point light source.
        /// </summary>
        Point = 2,

        /// <summary>
        /// Spot light source.
        /// </summary>
        Spot = 3,

        /// <summary>
        /// Ambient light source.
        /// </summary>
        Ambient = 4,

        /// <summary>
        /// Area light source.
        /// </summary>
        Area = 5
    }
}
