#version 330 core
// The mesh shows one texture: position at attribute 0, texture coordinates at attribute 2.
layout (location = 0) in vec3 position;
layout (location = 2) in vec2 texCoords;

uniform mat4 projectionMatrix;
uniform mat4 worldToViewMatrix;
uniform mat4 modelToWorldMatrix;

out vec2 uv;

void main()
{
    uv = texCoords;
    gl_Position = projectionMatrix * worldToViewMatrix * modelToWorldMatrix * vec4(position, 1.0);
}
