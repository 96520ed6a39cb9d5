/*
 * Extension methods that read a 3MF model's XML with LINQ to XML: they find the resources and
 * build sections, list the object, texture, color-group and build-item elements, and turn
 * triangle, vertex, beam, transform and color attributes into numbers and OpenTK types. Element
 * names are compared by local name only, so namespace prefixes on elements are ignored. Attributes
 * read through Attribute(name) must carry no namespace. Document-level helpers all start from
 * GetElementWithName. Element-level helpers go down from an object or mesh one child level at a
 * time. The enumerators use yield, so no lookup runs until iteration begins.
 */
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Platform.Windows;
using Connecter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Connecter.Components;

namespace Connecter.Components.ModelsVisualizer._3MF
{
    static class _3mfXmlLinqExtensions
    {
        /// <summary>
        /// Attribute names passed to XElement.Attribute become XNames with no namespace, so they
        /// match only unprefixed attributes of exactly this text.
        /// </summary>
        const string IDAttributeName = "id";
        const string PathAttributeName = "path";
        const string TextICAttributeName = "texid";
        const string ColorAttributeName = "color";
        const string ObjectIDAttributeName = "objectid";
        const string TransformAttributeName = "transform";

        /// <summary>
        /// Element names below are compared with string.Equals against XName.LocalName, which is
        /// ordinal and case-sensitive.
        /// </summary>
        const string MeshElementName = "mesh";
        const string BuildElementName = "build";
        const string ColorElementName = "color";
        const string ObjectElementName = "object";
        const string VerticesElementName = "vertices";
        const string ResourcesElementName = "resources";
        const string TrianglesElementName = "triangles";
        const string Texture2DElementName = "texture2d";
        const string ColorGroupElementName = "colorgroup";
        const string Text2CoordsElementName = "tex2coord";
        const string BaseMaterialElementName = "basematerials";
        const string Texture2DGroupElementName = "texture2dgroup";
        const string ComponentsElementName = "components";
        const string SliceStackElementName = "slicestack";
        const string BeamsElementName = "beams";
        const string BeamlatticeElementName = "beamlattice";

        /// <summary>
        /// Checks only direct children of the resources element. If the document has no resources
        /// element, GetResourceElement returns null and calling Elements on it throws a
        /// NullReferenceException; HasBaseMaterial and HasSliceStacks behave the same way.
        /// </summary>
        public static bool HasColorGroups( this XDocument document )
        {
            return GetResourceElement(document).Elements().Any( e => e.Name.LocalName == ColorGroupElementName );
        }

        public static bool HasBaseMaterial( this XDocument document )
        {
            return GetResourceElement( document ).Elements().Any( e => e.Name.LocalName == BaseMaterialElementName );
        }

        public static bool HasSliceStacks( this XDocument document )
        {
            return GetResourceElement( document ).Elements().Any( e => e.Name.LocalName == SliceStackElementName );
        }

        public static XElement GetBuldElement( this XDocument document )
        {
            return GetElementWithName(document, BuildElementName);
        }

        public static XElement GetResourceElement(this XDocument document)
        {
            return GetElementWithName(document, ResourcesElementName);
        }

        /// <summary>
        /// Walks every descendant of the root in document order and returns the first one whose
        /// local name matches. The search is not limited to one depth, so an earlier nested element
        /// with the same name wins. Returns null when nothing matches. It throws if the document
        /// has no root.
        /// </summary>
        public static XElement GetElementWithName(this XDocument document, string elementName)
        {
            XElement resourceElement = null;
            foreach (var element in document.Root.Descendants())
            {
                if (string.Equals(element.Name.LocalName, elementName))
                {
                    resourceElement = element;
                    break;
                }
            }
            return resourceElement;
        }

        /// <summary>
        /// A missing attribute makes Attribute return null, and reading Value on it throws. The
        /// same holds for V, V1 to V3, P1 to P3 and TexID.
        /// </summary>
        public static float U( this XElement triangleElement )
        {
            return triangleElement.Attribute("u").Value.ToFloat();
        }

        public static float V( this XElement triangleElement )
        {
            return triangleElement.Attribute( "v" ).Value.ToFloat();
        }

        /// <summary>
        /// V1 to V3 read the vertex indices of a triangle, which are positions in the list built by
        /// GetVertices.
        /// </summary>
        public static int V1( this XElement triangleElement )
        {
            return triangleElement.Attribute("v1").Value.ToInt();
        }

        public static int V2( this XElement triangleElement )
        {
            return triangleElement.Attribute("v2").Value.ToInt();
        }

        public static int V3( this XElement triangleElement )
        {
            return triangleElement.Attribute("v3").Value.ToInt();
        }

        public static int P1(this XElement triangleElement)
        {
            return triangleElement.Attribute("p1").Value.ToInt();
        }

        public static int P2(this XElement triangleElement)
        {
            return triangleElement.Attribute("p2").Value.ToInt();
        }

        public static int P3(this XElement triangleElement)
        {
            return triangleElement.Attribute("p3").Value.ToInt();
        }

        /// <summary>
        /// Falls back to 0 when p1 is absent, so a missing p1 cannot be told apart from an explicit
        /// p1 of 0. TryGetP2 and TryGetP3 do the same.
        /// </summary>
        public static int TryGetP1 ( this XElement triangleElement )
        {
            return HasP1( triangleElement ) ? P1( triangleElement ) : 0;
        }

        public static int TryGetP2( this XElement triangleElement )
        {
            return HasP2( triangleElement ) ? P2( triangleElement ) : 0;
        }

        public static int TryGetP3( this XElement triangleElement )
        {
            return HasP3( triangleElement ) ? P3( triangleElement ) : 0;
        }

        public static bool HasP1( this XElement triangleElement )
        {
            return triangleElement.Attribute( "p1" ) != null;
        }

        public static bool HasP2( this XElement triangleElement )
        {
            return triangleElement.Attribute( "p2" ) != null;
        }

        public static bool HasP3( this XElement triangleElement )
        {
            return triangleElement.Attribute( "p3" ) != null;
        }

        public static long TexID(this XElement triangleElement)
        {
            return triangleElement.Attribute(TextICAttributeName).Value.ToLong();
        }

        /// <summary>
        /// Returns -1 only when pid is absent. A pid that is present but malformed still goes
        /// through ToInt.
        /// </summary>
        public static int TryGetPID( this XElement triangleElement )
        {
            var pidAttribute = triangleElement.Attribute( "pid" );
            if ( pidAttribute != null )
            {
                return pidAttribute.Value.ToInt();
            }
            return -1;
        }

        /// <summary>
        /// Returns -1 both when id is missing and when it does not parse as a long. For example,
        /// id="7" gives 7, while id="x7" gives -1.
        /// </summary>
        public static long TryGetIDAttribute( this XElement element )
        {
            var idAttribute = element.Attribute(IDAttributeName);
            long id;
            if ( idAttribute != null && long.TryParse( idAttribute.Value, out id ) )
            {
                return id;
            }
            return -1;
        }

        public static long TryGetObjectIDAttribute(this XElement element)
        {
            var idAttribute = element.Attribute(ObjectIDAttributeName);
            long id;
            if (idAttribute != null && long.TryParse(idAttribute.Value, out id))
            {
                return id;
            }
            return -1;
        }

        /// <summary>
        /// Unlike Attribute(name), this matches by local name, so a namespace-qualified path
        /// attribute is also found. When several match, the first wins.
        /// </summary>
        public static string TryGetPathAttribute(this XElement element)
        {
            var pathAttribute = element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, PathAttributeName));
            if ( pathAttribute != null )
            {
                return pathAttribute.Value;
            }
            return null;
        }

        /// <summary>
        /// Expects at least 12 space-separated numbers, read with the invariant culture so the
        /// decimal point is always '.'. They fill the first three columns of four rows in order,
        /// and the last column is set to 0,0,0,1. For example, "1 0 0 0 1 0 0 0 1 10 20 30" gives
        /// identity rotation with (10,20,30) in the fourth row. Fewer than 12 values throws
        /// IndexOutOfRangeException, and values past the twelfth are ignored.
        /// </summary>
        public static Matrix4 GetTransformAttribute(this XElement element)
        {
            var transformAttribute = element.Attribute(TransformAttributeName);
            if ( transformAttribute != null )
            {
                var split = transformAttribute.Value.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
                var splitFloats = split.Select( e => float.Parse(e, CultureInfo.InvariantCulture) ).ToArray();
                return new Matrix4(splitFloats[0],
                    splitFloats[1],
                    splitFloats[2], 0,
                    splitFloats[3],
                    splitFloats[4],
                    splitFloats[5], 0,
                    splitFloats[6],
                    splitFloats[7],
                    splitFloats[8], 0,
                    splitFloats[9],
                    splitFloats[10],
                    splitFloats[11], 1);
            }
            return Matrix4.Identity;
        }

        /// <summary>
        /// Without a color attribute the result is (1,1,1,1). The attribute is matched by local
        /// name, like the path attribute.
        /// </summary>
        public static Vector4 GetColorAttribute( this XElement element )
        {
            var colorAttribute = element.Attributes().FirstOrDefault(a => a.Name.LocalName == ColorAttributeName);
            if (colorAttribute != null)
            {
                return colorAttribute.Value.ConvertRgbaColorToArgbIfHasAlpha().ToColor().ToOpenTKColor().ToVector4();
            }
            return new Vector4(1f);
        }

        /// <summary>
        /// Returns the first direct vertices child, or null.
        /// </summary>
        public static XElement GetVerticesElement( this XElement element ) 
        {
            return element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, VerticesElementName));
        }

        /// <summary>
        /// Scans object resources in order. Because TryGetIDAttribute reports -1 for a missing or
        /// unparsable id, passing -1 matches the first such object. Returns null when nothing
        /// matches.
        /// </summary>
        public static XElement GetObjectElementByID( this XDocument document, long objectID )
        {
            return document.EnumerateObjectElements().FirstOrDefault( o => o.TryGetIDAttribute() == objectID );
        }

        /// <summary>
        /// Flattens each beam into its two endpoint indices in order, so the list length is always
        /// even. For example, beams (0,3) and (3,5) give [0,3,3,5].
        /// </summary>
        public static IReadOnlyList<int> GetBeamIndices(this XElement element)
        {
            var beamIndices = new List<int>();
            foreach( var beamElement in element.EnumerateBeamLatticeBeamsElements() )
            {
                var v1 = beamElement.Attribute("v1").Value.ToInt();
                var v2 = beamElement.Attribute("v2").Value.ToInt();
                beamIndices.Add(v1);
                beamIndices.Add(v2);
            }

            return beamIndices;
        }

        /// <summary>
        /// The array keeps the order of the vertex children, so index i is the i-th vertex that
        /// triangle and beam indices point to. Each of x, y and z must be present.
        /// </summary>
        public static IReadOnlyList<Vector3> GetVertices(this XElement element)
        {
            return element.EnumerateVerciesElement().Select(vertexElement => {

                return new Vector3(vertexElement.Attribute("x").Value.ToFloat(), vertexElement.Attribute("y").Value.ToFloat(), vertexElement.Attribute("z").Value.ToFloat());

            } ).ToArray();
        }

        /// <summary>
        /// Materializes the lazy enumeration so the build lookup runs once and the result can be
        /// indexed.
        /// </summary>
        public static IReadOnlyList<XElement> GetBuildItemElements (this XDocument document) 
        {
            return document.EnumerateBuildItemElements().ToArray();
        }

        /// <summary>
        /// Yields every direct child of build whatever its name. It yields nothing, rather than
        /// throwing, when the document has no build element.
        /// </summary>
        public static IEnumerable<XElement> EnumerateBuildItemElements( this XDocument document )
        {
            var buildElement = document.GetBuldElement();
            if (buildElement != null)
            {
                XElement element;
                foreach ( var e in buildElement.Elements() )
                {
                    element = e;
                    yield return element;
                }
            }
        }

        public static IEnumerable<XElement> EnumerateObjectElements(this XDocument document)
        {
            return document.EnumerateResourceElementsWithName(ObjectElementName);
        }

        public static IEnumerable<XElement> EnumerateTexture2DElements(this XDocument document)
        {
            return document.EnumerateResourceElementsWithName(Texture2DElementName);
        }

        public static IEnumerable<XElement> EnumerateTexture2DGroupElements( this XDocument document )
        {
            return document.EnumerateResourceElementsWithName( Texture2DGroupElementName );
        }

        public static IEnumerable<XElement> EnumerateColorGroupElements(this XDocument document)
        {
            return document.EnumerateResourceElementsWithName(ColorGroupElementName);
        }

        /// <summary>
        /// Yields nothing when there is no resources element, unlike the Has methods above, which
        /// throw. Only direct children of resources are checked, so nested elements with the same
        /// name are skipped.
        /// </summary>
        public static IEnumerable<XElement> EnumerateResourceElementsWithName( this XDocument document, string name )
        {
            var resourceElement = document.GetResourceElement();
            if ( resourceElement != null )
            {
                XElement element;
                foreach(var e in resourceElement.Elements())
                {
                    element = e;
                    if (string.Equals(element.Name.LocalName, name))
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Yields every child of the first vertices element whatever its name, and nothing when
        /// there is none.
        /// </summary>
        public static IEnumerable<XElement> EnumerateVerciesElement(this XElement element)
        {
            var verticesElement = element.GetVerticesElement();
            if ( verticesElement != null )
            {
                XElement vertexElement;
                foreach ( var e in verticesElement.Elements() )
                {
                    vertexElement = e ;
                    yield return vertexElement;
                }
            }
        }

        /// <summary>
        /// Returns all direct mesh children, not just the first.
        /// </summary>
        public static IEnumerable<XElement> EnumerateMeshElements( this XElement element )
        {
            return element.Elements().Where(e => string.Equals(e.Name.LocalName, MeshElementName));
        }

        /// <summary>
        /// Only the first beamlattice child and, inside it, the first beams child are read. Any
        /// later ones are ignored.
        /// </summary>
        public static IEnumerable<XElement> EnumerateBeamLatticeBeamsElements(this XElement element)
        {
            var beamlatticeElement = element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, BeamlatticeElementName) );
            if (beamlatticeElement != null)
            {
                var beamsElement = beamlatticeElement.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, BeamsElementName) );
                if (beamsElement != null)
                {
                    XElement beamlatticeElement2;
                    foreach (var e in beamsElement.Elements())
                    {
                        beamlatticeElement2 = e;
                        yield return beamlatticeElement2;
                    }
                }
            }
        }

        /// <summary>
        /// Yields every child of the first direct triangles child, and nothing when that child is
        /// missing.
        /// </summary>
        public static IEnumerable<XElement> EnumerateTriangleElements(this XElement element)
        {
            var texture2dGroupElement = element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, TrianglesElementName));
            if (texture2dGroupElement != null)
            {
                XElement texture2dElement;
                foreach (var e in texture2dGroupElement.Elements())
                {
                    texture2dElement = e;
                    yield return texture2dElement;
                }
            }
        }

        /// <summary>
        /// Yields every child of the first direct components child, and nothing when that child is
        /// missing.
        /// </summary>
        public static IEnumerable<XElement> EnumerateComponentElements(this XElement element)
        {
            var componentsElement = element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, ComponentsElementName) );
            if ( componentsElement != null )
            {
                XElement componentElement;
                foreach( var e in componentsElement.Elements() )
                {
                    componentElement = e;
                    yield return componentElement;
                }
            }
        }

        /// <summary>
        /// Matches only direct children of the element it is called on.
        /// </summary>
        public static IEnumerable<XElement> EnumerateText2CoordElements(this XElement element)
        {
            return element.Elements().Where( e => string.Equals( e.Name.LocalName, Text2CoordsElementName ) );
        }

        /// <summary>
        /// Matches direct children whose local name is "color".
        /// </summary>
        public static IEnumerable<XElement> EnumerateColorElements(this XElement element)
        {
            return element.Elements().Where(e => string.Equals(e.Name.LocalName, ColorAttributeName));
        }

        /// <summary>
        /// Works on any sequence of elements, such as the result of GetBuildItemElements. It
        /// returns the first whose objectid equals objectID, or null. As with ids, -1 matches an
        /// element whose objectid is missing or unparsable.
        /// </summary>
        public static XElement GetBuildItemWithObjectID( this IEnumerable<XElement> elements, long objectID )
        {
            return elements.FirstOrDefault( e => e.TryGetObjectIDAttribute() == objectID );
        }
    }
}
