#version 330 core
// Phong shading in world space: position, normal and texture coordinates at attributes 0, 1, 2.
layout (location = 0) in vec3 position;
layout (location = 1) in vec3 normal;
layout (location = 2) in vec2 texCoords;

uniform mat4 projectionMatrix;
uniform mat4 worldToViewMatrix;
uniform mat4 modelToWorldMatrix;

out vec3 worldPosition;
out vec3 worldNormal;
out vec2 uv;

void main()
{
    vec4 world = modelToWorldMatrix * vec4(position, 1.0);
    worldPosition = world.xyz;
    worldNormal = mat3(transpose(inverse(modelToWorldMatrix))) * normal;
    uv = texCoords;
    gl_Position = projectionMatrix * worldToViewMatrix * world;
}
