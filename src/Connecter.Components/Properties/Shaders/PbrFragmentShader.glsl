#version 330 core
// Cook-Torrance PBR for GLPbrShaderProgram: metallic/roughness maps, or specular/glossiness in
// the same slots when metallicWorkflow is false; point lights, and image-based lighting from the
// irradiance, prefiltered (5 mip levels) and BRDF integration maps when useIBL is set. The mesh
// carries no tangents, so the normal map and parallax use a tangent frame from derivatives.
in vec3 worldPosition;
in vec3 worldNormal;
in vec2 uv;

out vec4 FragColor;

uniform sampler2D albedoMap;
uniform sampler2D normalMap;
uniform sampler2D metallicMap;
uniform sampler2D roughnessMap;
uniform sampler2D aoMap;
uniform sampler2D heightMap;
uniform sampler2D opacityMap;

uniform samplerCube irradianceMap;
uniform samplerCube prefilterMap;
uniform sampler2D brdfIntegrationMap;

uniform bool metallicWorkflow;
uniform bool useIBL;
uniform bool enableParallax;
uniform float heightScale;

const int MaxLights = 16;
uniform int lightsCount;
uniform vec3 lightPositions[MaxLights];
uniform float lightAttenuations[MaxLights];
uniform vec3 lightColors[MaxLights];
uniform float lightIntensities[MaxLights];

uniform mat4 envRotation;
uniform vec3 cameraPosition;

const float PI = 3.14159265359;
const float MaxReflectionLod = 4.0;

mat3 tangentFrame(vec3 n, vec3 p, vec2 t)
{
    vec3 dp1 = dFdx(p);
    vec3 dp2 = dFdy(p);
    vec2 dt1 = dFdx(t);
    vec2 dt2 = dFdy(t);
    vec3 dp2perp = cross(dp2, n);
    vec3 dp1perp = cross(n, dp1);
    vec3 tangent = dp2perp * dt1.x + dp1perp * dt2.x;
    vec3 bitangent = dp2perp * dt1.y + dp1perp * dt2.y;
    float invmax = inversesqrt(max(max(dot(tangent, tangent), dot(bitangent, bitangent)), 1e-12));
    return mat3(tangent * invmax, bitangent * invmax, n);
}

float distributionGGX(vec3 n, vec3 h, float roughness)
{
    float a = roughness * roughness;
    float a2 = a * a;
    float nDotH = max(dot(n, h), 0.0);
    float d = nDotH * nDotH * (a2 - 1.0) + 1.0;
    return a2 / max(PI * d * d, 1e-7);
}

float geometrySchlickGGX(float nDotV, float roughness)
{
    float r = roughness + 1.0;
    float k = r * r / 8.0;
    return nDotV / (nDotV * (1.0 - k) + k);
}

float geometrySmith(vec3 n, vec3 v, vec3 l, float roughness)
{
    return geometrySchlickGGX(max(dot(n, v), 0.0), roughness) * geometrySchlickGGX(max(dot(n, l), 0.0), roughness);
}

vec3 fresnelSchlick(float cosTheta, vec3 f0)
{
    return f0 + (1.0 - f0) * pow(clamp(1.0 - cosTheta, 0.0, 1.0), 5.0);
}

vec3 fresnelSchlickRoughness(float cosTheta, vec3 f0, float roughness)
{
    return f0 + (max(vec3(1.0 - roughness), f0) - f0) * pow(clamp(1.0 - cosTheta, 0.0, 1.0), 5.0);
}

void main()
{
    vec3 v = normalize(cameraPosition - worldPosition);
    vec3 geometryNormal = normalize(worldNormal);
    mat3 tbn = tangentFrame(geometryNormal, worldPosition, uv);

    vec2 texCoords = uv;
    if (enableParallax)
    {
        vec3 tangentView = normalize(transpose(tbn) * v);
        float height = texture(heightMap, uv).r;
        texCoords = uv - tangentView.xy / max(tangentView.z, 0.1) * (height * heightScale);
    }

    vec3 albedo = pow(texture(albedoMap, texCoords).rgb, vec3(2.2));
    float ao = texture(aoMap, texCoords).r;
    float opacity = texture(opacityMap, texCoords).r;
    vec3 n = normalize(tbn * (texture(normalMap, texCoords).rgb * 2.0 - 1.0));

    vec3 f0;
    vec3 diffuseColor;
    float roughness;
    if (metallicWorkflow)
    {
        float metallic = texture(metallicMap, texCoords).r;
        roughness = texture(roughnessMap, texCoords).r;
        f0 = mix(vec3(0.04), albedo, metallic);
        diffuseColor = albedo * (1.0 - metallic);
    }
    else
    {
        vec3 specular = pow(texture(metallicMap, texCoords).rgb, vec3(2.2));
        roughness = 1.0 - texture(roughnessMap, texCoords).r;
        f0 = specular;
        diffuseColor = albedo * (1.0 - max(specular.r, max(specular.g, specular.b)));
    }
    roughness = clamp(roughness, 0.04, 1.0);

    vec3 lo = vec3(0.0);
    for (int i = 0; i < lightsCount && i < MaxLights; i++)
    {
        vec3 toLight = lightPositions[i] - worldPosition;
        float distance = length(toLight);
        vec3 l = toLight / max(distance, 1e-5);
        vec3 h = normalize(v + l);
        vec3 radiance = lightColors[i] * lightIntensities[i] / (1.0 + lightAttenuations[i] * distance * distance);

        vec3 f = fresnelSchlick(max(dot(h, v), 0.0), f0);
        float ndf = distributionGGX(n, h, roughness);
        float g = geometrySmith(n, v, l, roughness);
        float nDotL = max(dot(n, l), 0.0);
        vec3 specularTerm = ndf * g * f / max(4.0 * max(dot(n, v), 0.0) * nDotL, 1e-4);
        vec3 kd = vec3(1.0) - f;
        lo += (kd * diffuseColor / PI + specularTerm) * radiance * nDotL;
    }

    vec3 ambient;
    if (useIBL)
    {
        float nDotV = max(dot(n, v), 0.0);
        vec3 f = fresnelSchlickRoughness(nDotV, f0, roughness);
        vec3 kd = vec3(1.0) - f;
        mat3 rotation = mat3(envRotation);
        vec3 irradiance = texture(irradianceMap, rotation * n).rgb;
        vec3 prefiltered = textureLod(prefilterMap, rotation * reflect(-v, n), roughness * MaxReflectionLod).rgb;
        vec2 brdf = texture(brdfIntegrationMap, vec2(nDotV, roughness)).rg;
        ambient = (kd * irradiance * diffuseColor + prefiltered * (f * brdf.x + brdf.y)) * ao;
    }
    else
    {
        ambient = vec3(0.03) * diffuseColor * ao;
    }

    vec3 color = ambient + lo;
    color = color / (color + vec3(1.0));
    color = pow(color, vec3(1.0 / 2.2));
    FragColor = vec4(color, opacity);
}
