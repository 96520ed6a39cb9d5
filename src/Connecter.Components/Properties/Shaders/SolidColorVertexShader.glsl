#version 330 core
// One colour for the whole mesh: only the position is read (attribute 0, as the visualizer's
// vertex buffers lay it out).
layout (location = 0) in vec3 position;

uniform mat4 projectionMatrix;
uniform mat4 worldToViewMatrix;
uniform mat4 modelToWorldMatrix;

void main()
{
    gl_Position = projectionMatrix * worldToViewMatrix * modelToWorldMatrix * vec4(position, 1.0);
}
