#version 330 core
// PBR meshes: position, normal and texture coordinates at attributes 0, 1, 2 (as the PBR mesh
// renderers and GLVertexBufferFactory lay them out). Uniform names are PbrShaderProgramParameters'.
layout (location = 0) in vec3 position;
layout (location = 1) in vec3 normal;
layout (location = 2) in vec2 texCoords;

uniform mat4 projection;
uniform mat4 worldToView;
uniform mat4 modelToWorld;
uniform mat4 normalModelToWorld;

out vec3 worldPosition;
out vec3 worldNormal;
out vec2 uv;

void main()
{
    vec4 world = modelToWorld * vec4(position, 1.0);
    worldPosition = world.xyz;
    worldNormal = mat3(normalModelToWorld) * normal;
    uv = texCoords;
    gl_Position = projection * worldToView * world;
}
