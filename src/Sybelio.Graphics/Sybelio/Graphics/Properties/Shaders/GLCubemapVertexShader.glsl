#version 330 core
// Draws a unit cube seen from its centre; the local position is the direction sampled in the
// cube-map passes.
layout (location = 0) in vec3 aPos;

out vec3 localPos;

uniform mat4 projection;
uniform mat4 view;

void main()
{
    localPos = aPos;
    gl_Position = projection * view * vec4(aPos, 1.0);
}
