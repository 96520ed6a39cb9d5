#version 330 core
// glTF meshes: position, normal, vertex colour and the two texture coordinate sets at attributes
// 0 to 4 (GltfPbrShaderAttributeLocations). Uniform names are the ones PbrShaderProgramBase sets.
layout (location = 0) in vec3 position;
layout (location = 1) in vec3 normal;
layout (location = 2) in vec4 color;
layout (location = 3) in vec2 texCoords0;
layout (location = 4) in vec2 texCoords1;

uniform mat4 projection;
uniform mat4 worldToView;
uniform mat4 modelToWorld;
uniform mat4 normalModelToWorld;

out vec3 worldPosition;
out vec3 worldNormal;
out vec4 vertexColor;
out vec2 uv0;
out vec2 uv1;

void main()
{
    vec4 world = modelToWorld * vec4(position, 1.0);
    worldPosition = world.xyz;
    worldNormal = mat3(normalModelToWorld) * normal;
    vertexColor = color;
    uv0 = texCoords0;
    uv1 = texCoords1;
    gl_Position = projection * worldToView * world;
}
