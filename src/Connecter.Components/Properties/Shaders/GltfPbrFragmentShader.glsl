#version 330 core
// glTF PBR for GLGltfPbrShaderProgram: metallic/roughness (roughness in green, metalness in blue)
// or, when metallicWorkflow is false, specular/glossiness in the same metallicRoughnessMap slot;
// each map is read from its texture coordinate set (0 or 1) through its transform. Base colour
// factor and vertex colour, occlusion, emissive, KHR_materials_clearcoat, the glTF alpha modes
// (GltfMaterialAlphaMode numbers), double-sided materials, point lights and image-based lighting
// from the irradiance, prefiltered (5 mip levels) and BRDF integration maps when useIBL is set.
// The mesh carries no tangents, so normal maps use a tangent frame from derivatives.
in vec3 worldPosition;
in vec3 worldNormal;
in vec4 vertexColor;
in vec2 uv0;
in vec2 uv1;

out vec4 FragColor;

uniform sampler2D albedoMap;
uniform sampler2D normalMap;
uniform sampler2D metallicRoughnessMap;
uniform sampler2D aoMap;
uniform sampler2D emissiveMap;
uniform sampler2D clearcoatMap;
uniform sampler2D clearcoatNormalMap;
uniform sampler2D clearcoatRoughnessMap;

uniform samplerCube irradianceMap;
uniform samplerCube prefilterMap;
uniform sampler2D brdfIntegrationMap;

uniform bool hasTexCoords;
uniform int albedoTexCoordsChannel;
uniform int normalTexCoordsChannel;
uniform int aoTexCoordsChannel;
uniform int emissiveTexCoordsChannel;
uniform int metallicRoughnessTexCoordsChannel;
uniform int clearcoatMapTexCoordsChannel;
uniform int clearcoatNormalMapTexCoordsChannel;
uniform int clearcoatRoughnessMapTexCoordsChannel;
uniform mat4 albedoTexCoordsTransform;
uniform mat4 normalTexCoordsTransform;
uniform mat4 aoTexCoordsTransform;
uniform mat4 emissiveTexCoordsTransform;
uniform mat4 metallicRoughnessTexCoordsTransform;
uniform mat4 clearcoatMapTexCoordsTransform;
uniform mat4 clearcoatNormalMapTexCoordsTransform;
uniform mat4 clearcoatRoughnessMapTexCoordsTransform;

uniform bool metallicWorkflow;
uniform vec4 baseColorFactor;
uniform float metallicFactor;
uniform float roughnessFactor;
uniform vec3 specularFactor;
uniform float glossinessFactor;

uniform bool hasAlphaMode;
uniform int alphaMode;
uniform float alphaCutoff;
uniform bool isMaterialDoubleSided;

uniform bool hasClearcoat;
uniform bool hasClearcoatNormalTexture;
uniform float clearcoatFactor;
uniform float clearcoatRoughnessFactor;

uniform bool useIBL;

const int MaxLights = 16;
uniform int lightsCount;
uniform vec3 lightPositions[MaxLights];
uniform float lightAttenuations[MaxLights];
uniform vec3 lightColors[MaxLights];
uniform float lightIntensities[MaxLights];

uniform mat4 envRotation;
uniform vec3 cameraPosition;

const int AlphaModeOpaque = 0;
const int AlphaModeMask = 1;
const int AlphaModeBlend = 2;

const float PI = 3.14159265359;
const float MaxReflectionLod = 4.0;

vec2 texCoords(int channel, mat4 transform)
{
    vec2 uv = hasTexCoords ? (channel == 1 ? uv1 : uv0) : vec2(0.0);
    return (transform * vec4(uv, 0.0, 1.0)).xy;
}

vec3 toLinear(vec3 color)
{
    return pow(color, vec3(2.2));
}

// Perturbs n with the tangent-space normal map read at t; without texture coordinates there is
// no tangent frame, so n is kept.
vec3 mapNormal(sampler2D map, vec3 n, vec2 t)
{
    if (!hasTexCoords)
    {
        return n;
    }

    vec3 dp1 = dFdx(worldPosition);
    vec3 dp2 = dFdy(worldPosition);
    vec2 dt1 = dFdx(t);
    vec2 dt2 = dFdy(t);
    vec3 dp2perp = cross(dp2, n);
    vec3 dp1perp = cross(n, dp1);
    vec3 tangent = dp2perp * dt1.x + dp1perp * dt2.x;
    vec3 bitangent = dp2perp * dt1.y + dp1perp * dt2.y;
    float invmax = inversesqrt(max(max(dot(tangent, tangent), dot(bitangent, bitangent)), 1e-12));
    mat3 tbn = mat3(tangent * invmax, bitangent * invmax, n);
    return normalize(tbn * (texture(map, t).rgb * 2.0 - 1.0));
}

float distributionGGX(float nDotH, float roughness)
{
    float a = roughness * roughness;
    float a2 = a * a;
    float d = nDotH * nDotH * (a2 - 1.0) + 1.0;
    return a2 / max(PI * d * d, 1e-7);
}

float geometrySchlickGGX(float nDotV, float roughness)
{
    float r = roughness + 1.0;
    float k = r * r / 8.0;
    return nDotV / (nDotV * (1.0 - k) + k);
}

vec3 fresnelSchlick(float cosTheta, vec3 f0)
{
    return f0 + (1.0 - f0) * pow(clamp(1.0 - cosTheta, 0.0, 1.0), 5.0);
}

vec3 fresnelSchlickRoughness(float cosTheta, vec3 f0, float roughness)
{
    return f0 + (max(vec3(1.0 - roughness), f0) - f0) * pow(clamp(1.0 - cosTheta, 0.0, 1.0), 5.0);
}

// Cook-Torrance specular term for one light direction (without nDotL and radiance).
vec3 specularTerm(vec3 n, vec3 v, vec3 l, vec3 f0, float roughness, out vec3 f)
{
    vec3 h = normalize(v + l);
    f = fresnelSchlick(max(dot(h, v), 0.0), f0);
    float nDotV = max(dot(n, v), 0.0);
    float nDotL = max(dot(n, l), 0.0);
    float g = geometrySchlickGGX(nDotV, roughness) * geometrySchlickGGX(nDotL, roughness);
    return distributionGGX(max(dot(n, h), 0.0), roughness) * g * f / max(4.0 * nDotV * nDotL, 1e-4);
}

void main()
{
    vec4 albedo = texture(albedoMap, texCoords(albedoTexCoordsChannel, albedoTexCoordsTransform));
    vec4 baseColor = baseColorFactor * vec4(toLinear(albedo.rgb), albedo.a) * vertexColor;

    float alpha = baseColor.a;
    if (hasAlphaMode && alphaMode == AlphaModeMask)
    {
        if (alpha < alphaCutoff)
        {
            discard;
        }
        alpha = 1.0;
    }
    else if (!hasAlphaMode || alphaMode == AlphaModeOpaque)
    {
        alpha = 1.0;
    }

    vec3 v = normalize(cameraPosition - worldPosition);
    vec3 geometryNormal = normalize(worldNormal);
    if (isMaterialDoubleSided && !gl_FrontFacing)
    {
        geometryNormal = -geometryNormal;
    }
    vec3 n = mapNormal(normalMap, geometryNormal, texCoords(normalTexCoordsChannel, normalTexCoordsTransform));

    vec4 surface = texture(metallicRoughnessMap, texCoords(metallicRoughnessTexCoordsChannel, metallicRoughnessTexCoordsTransform));
    vec3 f0;
    vec3 diffuseColor;
    float roughness;
    if (metallicWorkflow)
    {
        float metallic = clamp(metallicFactor * surface.b, 0.0, 1.0);
        roughness = roughnessFactor * surface.g;
        f0 = mix(vec3(0.04), baseColor.rgb, metallic);
        diffuseColor = baseColor.rgb * (1.0 - metallic);
    }
    else
    {
        vec3 specular = specularFactor * toLinear(surface.rgb);
        roughness = 1.0 - glossinessFactor * surface.a;
        f0 = specular;
        diffuseColor = baseColor.rgb * (1.0 - max(specular.r, max(specular.g, specular.b)));
    }
    roughness = clamp(roughness, 0.04, 1.0);

    float clearcoat = 0.0;
    float clearcoatRoughness = 0.04;
    vec3 clearcoatNormal = geometryNormal;
    if (hasClearcoat)
    {
        clearcoat = clearcoatFactor * texture(clearcoatMap, texCoords(clearcoatMapTexCoordsChannel, clearcoatMapTexCoordsTransform)).r;
        clearcoatRoughness = clamp(clearcoatRoughnessFactor * texture(clearcoatRoughnessMap, texCoords(clearcoatRoughnessMapTexCoordsChannel, clearcoatRoughnessMapTexCoordsTransform)).g, 0.04, 1.0);
        if (hasClearcoatNormalTexture)
        {
            clearcoatNormal = mapNormal(clearcoatNormalMap, geometryNormal, texCoords(clearcoatNormalMapTexCoordsChannel, clearcoatNormalMapTexCoordsTransform));
        }
    }

    vec3 lo = vec3(0.0);
    vec3 clearcoatLo = vec3(0.0);
    for (int i = 0; i < lightsCount && i < MaxLights; i++)
    {
        vec3 toLight = lightPositions[i] - worldPosition;
        float distance = length(toLight);
        vec3 l = toLight / max(distance, 1e-5);
        vec3 radiance = lightColors[i] * lightIntensities[i] / (1.0 + lightAttenuations[i] * distance * distance);

        vec3 f;
        vec3 specular = specularTerm(n, v, l, f0, roughness, f);
        lo += ((vec3(1.0) - f) * diffuseColor / PI + specular) * radiance * max(dot(n, l), 0.0);

        if (clearcoat > 0.0)
        {
            vec3 clearcoatF;
            vec3 clearcoatSpecular = specularTerm(clearcoatNormal, v, l, vec3(0.04), clearcoatRoughness, clearcoatF);
            clearcoatLo += clearcoatSpecular * radiance * max(dot(clearcoatNormal, l), 0.0);
        }
    }

    float ao = texture(aoMap, texCoords(aoTexCoordsChannel, aoTexCoordsTransform)).r;
    mat3 rotation = mat3(envRotation);
    vec3 ambient;
    vec3 clearcoatAmbient = vec3(0.0);
    if (useIBL)
    {
        float nDotV = max(dot(n, v), 0.0);
        vec3 f = fresnelSchlickRoughness(nDotV, f0, roughness);
        vec3 irradiance = texture(irradianceMap, rotation * n).rgb;
        vec3 prefiltered = textureLod(prefilterMap, rotation * reflect(-v, n), roughness * MaxReflectionLod).rgb;
        vec2 brdf = texture(brdfIntegrationMap, vec2(nDotV, roughness)).rg;
        ambient = ((vec3(1.0) - f) * irradiance * diffuseColor + prefiltered * (f * brdf.x + brdf.y)) * ao;

        if (clearcoat > 0.0)
        {
            float clearcoatNDotV = max(dot(clearcoatNormal, v), 0.0);
            vec3 clearcoatF = fresnelSchlickRoughness(clearcoatNDotV, vec3(0.04), clearcoatRoughness);
            vec3 clearcoatPrefiltered = textureLod(prefilterMap, rotation * reflect(-v, clearcoatNormal), clearcoatRoughness * MaxReflectionLod).rgb;
            vec2 clearcoatBrdf = texture(brdfIntegrationMap, vec2(clearcoatNDotV, clearcoatRoughness)).rg;
            clearcoatAmbient = clearcoatPrefiltered * (clearcoatF * clearcoatBrdf.x + clearcoatBrdf.y) * ao;
        }
    }
    else
    {
        ambient = vec3(0.03) * diffuseColor * ao;
    }

    vec3 emissive = toLinear(texture(emissiveMap, texCoords(emissiveTexCoordsChannel, emissiveTexCoordsTransform)).rgb);

    vec3 color = ambient + lo;
    if (clearcoat > 0.0)
    {
        // The coat layer dims the base by its own Fresnel reflectance and adds its reflection.
        float clearcoatFresnel = fresnelSchlick(max(dot(clearcoatNormal, v), 0.0), vec3(0.04)).r;
        color = color * (1.0 - clearcoat * clearcoatFresnel) + clearcoat * (clearcoatLo + clearcoatAmbient);
    }
    color += emissive;

    color = color / (color + vec3(1.0));
    color = pow(color, vec3(1.0 / 2.2));
    FragColor = vec4(color, alpha);
}
