#version 330 core
// glTF meshes show one texture: position at attribute 0 and the first texture coordinate set at
// attribute 3, where GltfPbrShaderAttributeLocations puts them (colours take attribute 2).
layout (location = 0) in vec3 position;
layout (location = 3) in vec2 texCoords0;

uniform mat4 projectionMatrix;
uniform mat4 worldToViewMatrix;
uniform mat4 modelToWorldMatrix;

out vec2 uv;

void main()
{
    uv = texCoords0;
    gl_Position = projectionMatrix * worldToViewMatrix * modelToWorldMatrix * vec4(position, 1.0);
}
