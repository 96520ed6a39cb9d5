#version 330 core
in vec3 localPos;
out vec4 FragColor;

uniform samplerCube environmentMap;

void main()
{
    FragColor = vec4(texture(environmentMap, localPos).rgb, 1.0);
}
