#version 330 core
// The material's maps are sampled at the texture units PhongShaderProgram binds them to; the
// camera position is taken from the inverse of the view matrix.
struct Material
{
    sampler2D diffuseColor;
    sampler2D specularColor;
    sampler2D emissiveColor;
    sampler2D ambientColor;
    float shininess;
};

struct Light
{
    vec3 position;
    vec3 ambientColor;
    vec3 diffuseColor;
    vec3 specularColor;
};

in vec3 worldPosition;
in vec3 worldNormal;
in vec2 uv;

uniform Material material;
uniform Light light;
uniform mat4 worldToViewMatrix;
uniform bool useFlatShading;

out vec4 fragColor;

void main()
{
    // Flat shading uses the face normal from the screen-space derivatives of the position.
    vec3 n = useFlatShading ? normalize(cross(dFdx(worldPosition), dFdy(worldPosition))) : normalize(worldNormal);
    vec3 toLight = normalize(light.position - worldPosition);
    vec3 cameraPosition = (inverse(worldToViewMatrix) * vec4(0.0, 0.0, 0.0, 1.0)).xyz;
    vec3 toCamera = normalize(cameraPosition - worldPosition);
    vec3 reflected = reflect(-toLight, n);

    vec3 diffuseMap = texture(material.diffuseColor, uv).rgb;
    vec3 specularMap = texture(material.specularColor, uv).rgb;

    vec3 ambient = light.ambientColor * texture(material.ambientColor, uv).rgb * diffuseMap;
    vec3 diffuse = light.diffuseColor * max(dot(n, toLight), 0.0) * diffuseMap;
    vec3 specular = light.specularColor * pow(max(dot(toCamera, reflected), 0.0), max(material.shininess, 1.0)) * specularMap;
    vec3 emissive = texture(material.emissiveColor, uv).rgb;

    fragColor = vec4(ambient + diffuse + specular + emissive, 1.0);
}
