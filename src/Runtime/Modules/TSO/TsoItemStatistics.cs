/*
 * Collects size and complexity figures for a VCI item and formats them as a text report set
 * against fixed caps. FromDescriptor walks the item's GameObject hierarchy and its VCIObject
 * scripts, counting transforms, renderers, distinct materials and textures, texture pixels,
 * triangles, colliders, sub-meshes and script lines. It uses the GetTextures and CountPolygons
 * helpers and stores the results in an immutable struct. ToReport then writes a heading with the
 * item name and one AppendStat call per figure, pairing each measured value with the matching
 * field of the static Limits instance. The texture scan calls the editor-only ShaderUtil API, so
 * the code needs the Unity Editor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEditor;
using UnityEngine;
using CyriMex.Runtime.Components;
using VCI;

namespace CyriMex.Runtime.Modules.TSO
{
    internal readonly partial struct TsoItemStatistics
    {
        /// <summary>
        /// Reference caps, built with the same constructor as a measured item so each field lines
        /// up with the value it bounds; ToReport reads them field by field. The name is empty
        /// because only the numbers are used. The pixel cap is 10 × 1024 × 1024.
        /// </summary>
        private static readonly TsoItemStatistics Limits = new TsoItemStatistics(string.Empty, 500, 20, 5, 20, 10, 10485760, 50000, 25, 25, -1);

        /// <summary>
        /// The item's name as given by its descriptor, printed in the report heading.
        /// </summary>
        private readonly string Name;
        private readonly int TransformCount;
        private readonly int MeshRendererCount;
        private readonly int SkinnedMeshRendererCount;
        private readonly int MaterialCount;
        private readonly int TextureCount;
        /// <summary>
        /// Sum of width × height over the item's distinct textures, in raw pixels; ToReport scales
        /// it down before printing.
        /// </summary>
        private readonly int TexturePixelCount;
        /// <summary>
        /// Triangle count over every mesh, taken from index counts by CountPolygons.
        /// </summary>
        private readonly int PolygonCount;
        private readonly int ColliderCount;
        private readonly int SubMeshCount;
        /// <summary>
        /// Number of newline characters across all scripts, not the number of text lines.
        /// </summary>
        private readonly int ScriptLineCount;

        /// <summary>
        /// Private, so values come only from FromDescriptor or the Limits field; arguments map one
        /// to one onto the fields in declaration order.
        /// </summary>
        private TsoItemStatistics(string name, int transformCount, int meshRendererCount, int skinnedMeshRendererCount, int materialCount, int textureCount, int texturePixelCount, int polygonCount, int colliderCount, int subMeshCount, int scriptLineCount)
        {
            Name = name;
            TransformCount = transformCount;
            MeshRendererCount = meshRendererCount;
            SkinnedMeshRendererCount = skinnedMeshRendererCount;
            MaterialCount = materialCount;
            TextureCount = textureCount;
            TexturePixelCount = texturePixelCount;
            PolygonCount = polygonCount;
            ColliderCount = colliderCount;
            SubMeshCount = subMeshCount;
            ScriptLineCount = scriptLineCount;
        }

        /// <summary>
        /// Unity's GetComponentsInChildren includes the root object and, with no argument, skips
        /// inactive children, so every count here covers the root plus its active descendants only.
        /// </summary>
        public static TsoItemStatistics FromDescriptor(TsoItemDescriptor descriptor)
        {
            var gameObject = descriptor.gameObject;
            // The scripts are read from this component on the root object itself, not from
            // children.
            var vciObject = gameObject.GetComponent<VCIObject>();
            // Shared materials from all renderers are deduplicated, so a material used by ten
            // renderers counts once; Distinct runs before the null filter, so every empty slot
            // collapses to one null that Where then drops.
            var materials = gameObject.GetComponentsInChildren<Renderer>().SelectMany(r => r.sharedMaterials).Distinct().Where(m => m != null).ToArray();
            // Textures are found per shader property by GetTextures and deduplicated across
            // materials, so a texture shared by two materials adds its pixels only once.
            var textures = materials.SelectMany(m => GetTextures(m)).Distinct().Where(t => t != null).ToArray();
            // Meshes from skinned renderers and mesh filters are joined without deduplication, so
            // a mesh referenced by two filters adds its triangles and sub-meshes twice.
            var meshes = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>().Select(r => r.sharedMesh).Concat(gameObject.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh)).Where(m => m != null).ToArray();
            // An assigned text asset takes precedence over the inline source string for each
            // script.
            var scripts = vciObject.Scripts.Select(s => s.textAsset ? s.textAsset.text : s.source).ToArray();
            // Arguments follow the constructor order; the pixel figure for one 2048 × 2048 texture
            // would be 4194304.
            return new TsoItemStatistics(
                descriptor.name,
                gameObject.GetComponentsInChildren<Transform>().Length,
                gameObject.GetComponentsInChildren<MeshRenderer>().Length,
                gameObject.GetComponentsInChildren<SkinnedMeshRenderer>().Length,
                materials.Length,
                textures.Length,
                textures.Sum(t => t.width * t.height),
                meshes.Sum(m => CountPolygons(m)),
                gameObject.GetComponentsInChildren<Collider>().Length,
                meshes.Sum(m => m.subMeshCount),
                scripts.Sum(s => s.Count(c => c == '\n')));
        }

        /// <summary>
        /// Builds the report in a fixed order: a heading line with the item name between two
        /// literal strings, a blank line, then one AppendStat call per statistic. Each call gets a
        /// label string, the measured value, the matching Limits value and the showLimits flag.
        /// </summary>
        public string ToReport(bool showLimits)
        {
            // Copies the static caps into a local so every AppendStat call below reads the same
            // instance.
            var limits = Limits;
            var builder = new StringBuilder();
            builder.AppendLine(
                new string(new[] {
                    (char)(1663439528u ^ 1663439590u), (char)(1077065888u ^ 1077065921u), (char)(1755467744u ^ 1755467661u), (char)(199440266u ^ 199440367u),
                    (char)(886487768u ^ 886487778u), (char)(226026494u ^ 226026462u), (char)(1431124657u ^ 1431124627u)
                })
                + Name
                + new string(new[] { (char)(1622554753u ^ 1622554787u) }));
            // Empty line separating the heading from the statistic lines.
            builder.AppendLine();
            AppendStat(builder, showLimits, new string(new[] {
                (char)(827170356u ^ 827170419u), (char)(272899091u ^ 272899186u), (char)(237026103u ^ 237026138u), (char)(1055916644u ^ 1055916545u),
                (char)(484501717u ^ 484501658u), (char)(243135496u ^ 243135594u), (char)(450621083u ^ 450621169u), (char)(1532949272u ^ 1532949373u),
                (char)(919228413u ^ 919228318u), (char)(272492340u ^ 272492352u), (char)(905256030u ^ 905256062u), (char)(1726703613u ^ 1726703518u),
                (char)(1907745403u ^ 1907745300u), (char)(1093803012u ^ 1093803121u), (char)(1949782740u ^ 1949782714u), (char)(570624684u ^ 570624728u)
            }), TransformCount, limits.TransformCount);
            AppendStat(builder, showLimits, new string(new[] {
                (char)(895562943u ^ 895562994u), (char)(1085508907u ^ 1085508942u), (char)(1388391431u ^ 1388391540u), (char)(1203443013u ^ 1203442989u),
                (char)(2031645219u ^ 2031645297u), (char)(636007422u ^ 636007323u), (char)(463892497u ^ 463892607u), (char)(2048400213u ^ 2048400177u),
                (char)(769400108u ^ 769400137u), (char)(687872217u ^ 687872171u), (char)(1852749454u ^ 1852749547u), (char)(1873927407u ^ 1873927325u),
                (char)(145001513u ^ 145001481u), (char)(1991090069u ^ 1991090166u), (char)(1538694121u ^ 1538694022u), (char)(72359301u ^ 72359408u),
                (char)(821311604u ^ 821311514u), (char)(253008457u ^ 253008445u)
            }), MeshRendererCount, limits.MeshRendererCount);
            AppendStat(builder, showLimits, new string(new[] {
                (char)(828267839u ^ 828267884u), (char)(578364932u ^ 578365039u), (char)(2036554667u ^ 2036554690u), (char)(1052112987u ^ 1052112949u),
                (char)(522744439u ^ 522744345u), (char)(1436992296u ^ 1436992333u), (char)(1387471095u ^ 1387470995u), (char)(94675671u ^ 94675610u),
                (char)(1526823061u ^ 1526823152u), (char)(736963222u ^ 736963301u), (char)(1782500129u ^ 1782500169u), (char)(252295127u ^ 252295045u),
                (char)(2006690042u ^ 2006689951u), (char)(1172508367u ^ 1172508321u), (char)(296551383u ^ 296551347u), (char)(761649487u ^ 761649450u),
                (char)(423393635u ^ 423393553u), (char)(1400622290u ^ 1400622263u), (char)(1397649402u ^ 1397649288u), (char)(853181304u ^ 853181272u),
                (char)(665867374u ^ 665867277u), (char)(798492740u ^ 798492715u), (char)(2081562151u ^ 2081562194u), (char)(1466435585u ^ 1466435695u),
                (char)(1875342664u ^ 1875342652u)
            }), SkinnedMeshRendererCount, limits.SkinnedMeshRendererCount);
            AppendStat(builder, showLimits, new string(new[] {
                (char)(296139717u ^ 296139656u), (char)(1475952375u ^ 1475952278u), (char)(793649193u ^ 793649245u), (char)(1646839701u ^ 1646839792u),
                (char)(1846269581u ^ 1846269695u), (char)(753964740u ^ 753964717u), (char)(1130719090u ^ 1130718995u), (char)(1275008023u ^ 1275008123u),
                (char)(79896608u ^ 79896576u), (char)(512893267u ^ 512893232u), (char)(1956784789u ^ 1956784890u), (char)(215532091u ^ 215532110u),
                (char)(1032613095u ^ 1032613001u), (char)(1061672846u ^ 1061672954u)
            }), MaterialCount, limits.MaterialCount);
            AppendStat(builder, showLimits, new string(new[] {
                (char)(646192421u ^ 646192497u), (char)(1844456132u ^ 1844456097u), (char)(993015734u ^ 993015758u), (char)(356909307u ^ 356909199u),
                (char)(873750998u ^ 873750947u), (char)(1045122595u ^ 1045122641u), (char)(718522281u ^ 718522316u), (char)(1724977299u ^ 1724977331u),
                (char)(266612644u ^ 266612679u), (char)(672811868u ^ 672811827u), (char)(775600333u ^ 775600312u), (char)(177491385u ^ 177491415u),
                (char)(648941452u ^ 648941560u)
            }), TextureCount, limits.TextureCount);
            // Pixel totals are shown in units of 1024 × 1024 by integer division, which truncates:
            // 5000000 pixels gives 4, and the 10485760 cap gives exactly 10.
            AppendStat(builder, showLimits, new string(new[] {
                (char)(1703851129u ^ 1703851053u), (char)(867393633u ^ 867393540u), (char)(1570500331u ^ 1570500243u), (char)(750982038u ^ 750982114u),
                (char)(998494652u ^ 998494665u), (char)(1310148646u ^ 1310148692u), (char)(1164727356u ^ 1164727385u), (char)(1966874830u ^ 1966874862u),
                (char)(1404745288u ^ 1404745276u), (char)(1892921110u ^ 1892921209u), (char)(1036611584u ^ 1036611700u), (char)(1136556648u ^ 1136556553u),
                (char)(2054936482u ^ 2054936526u), (char)(668327379u ^ 668327411u), (char)(1447650949u ^ 1447651061u), (char)(1573605683u ^ 1573605722u),
                (char)(2036784798u ^ 2036784870u), (char)(1014471929u ^ 1014471836u), (char)(1604185699u ^ 1604185615u), (char)(1467649257u ^ 1467649225u),
                (char)(876705498u ^ 876705465u), (char)(1106526868u ^ 1106526971u), (char)(1552229465u ^ 1552229420u), (char)(4019671u ^ 4019641u),
                (char)(1917659687u ^ 1917659731u), (char)(1277995408u ^ 1277995440u), (char)(515746744u ^ 515746711u), (char)(154714347u ^ 154714315u),
                (char)(1916491208u ^ 1916491257u), (char)(641206304u ^ 641206288u), (char)(1793524573u ^ 1793524591u), (char)(507666253u ^ 507666297u),
                (char)(459027217u ^ 459027305u), (char)(2071538908u ^ 2071538925u), (char)(1363403285u ^ 1363403301u), (char)(1673565071u ^ 1673565117u),
                (char)(737709292u ^ 737709272u)
            }), TexturePixelCount / 1024 / 1024, limits.TexturePixelCount / 1024 / 1024);
            AppendStat(builder, showLimits, new string(new[] {
                (char)(77322910u ^ 77322954u), (char)(1797368498u ^ 1797368541u), (char)(1063860746u ^ 1063860862u), (char)(1117179730u ^ 1117179699u),
                (char)(35576565u ^ 35576473u), (char)(1667906232u ^ 1667906200u), (char)(1855732765u ^ 1855732845u), (char)(1635695231u ^ 1635695120u),
                (char)(1863206362u ^ 1863206326u), (char)(1321157842u ^ 1321157803u), (char)(680617897u ^ 680617934u), (char)(221180472u ^ 221180503u),
                (char)(1978487339u ^ 1978487365u), (char)(924453004u ^ 924453036u), (char)(692346669u ^ 692346702u), (char)(1764855681u ^ 1764855790u),
                (char)(2034145564u ^ 2034145641u), (char)(279741712u ^ 279741822u), (char)(769263096u ^ 769262988u), (char)(28031164u ^ 28024079u)
            }), PolygonCount, limits.PolygonCount);
            AppendStat(builder, showLimits, new string(new[] {
                (char)(476138303u ^ 476138364u), (char)(1742145070u ^ 1742145089u), (char)(883962440u ^ 883962404u), (char)(567455556u ^ 567455528u),
                (char)(1720447435u ^ 1720447394u), (char)(594731289u ^ 594731389u), (char)(1700678197u ^ 1700678224u), (char)(1306500680u ^ 1306500666u),
                (char)(1963626574u ^ 1963626606u), (char)(289595210u ^ 289595177u), (char)(2007166581u ^ 2007166490u), (char)(700714138u ^ 700714223u),
                (char)(1076542497u ^ 1076542543u), (char)(1610048548u ^ 1610048592u)
            }), ColliderCount, limits.ColliderCount);
            AppendStat(builder, showLimits, new string(new[] {
                (char)(161154956u ^ 161155039u), (char)(655643380u ^ 655643265u), (char)(1433188753u ^ 1433188851u), (char)(1036752535u ^ 1036752602u),
                (char)(1843104219u ^ 1843104190u), (char)(2012053556u ^ 2012053575u), (char)(185237278u ^ 185237366u), (char)(1779735322u ^ 1779735354u),
                (char)(863398236u ^ 863398207u), (char)(2137093929u ^ 2137093958u), (char)(1143552030u ^ 1143552107u), (char)(1610224728u ^ 1610224694u),
                (char)(1674909376u ^ 1674909364u)
            }), SubMeshCount, limits.SubMeshCount);
            AppendStat(builder, showLimits, new string(new[] {
                (char)(1116554540u ^ 1116554623u), (char)(1675645917u ^ 1675645886u), (char)(1805785544u ^ 1805785530u), (char)(16563359u ^ 16563446u),
                (char)(1532755761u ^ 1532755777u), (char)(188921773u ^ 188921817u), (char)(1930735671u ^ 1930735639u), (char)(1856789601u ^ 1856789517u),
                (char)(521568086u ^ 521568063u), (char)(1298090525u ^ 1298090611u), (char)(1372935585u ^ 1372935620u), (char)(873291225u ^ 873291178u)
            }), ScriptLineCount, limits.ScriptLineCount);
            // A single string with a line ending after the heading, after the blank line, and
            // after whatever AppendStat writes.
            return builder.ToString();
        }

        /// <summary>
        /// Lazily yields the texture bound to each texture-type property of the material's shader,
        /// one per property, in property order. An unassigned slot yields null, which
        /// FromDescriptor filters out. ShaderUtil lives in UnityEditor, so this only runs inside
        /// the editor.
        /// </summary>
        private static IEnumerable<Texture> GetTextures(Material material)
        {
            var shader = material.shader;
            // The property count is re-read on each pass; the shader does not change during the
            // loop.
            for (var i = 0; i < ShaderUtil.GetPropertyCount(shader); i++)
            {
                // Only TexEnv properties hold textures; colour, float, vector and range properties
                // are skipped.
                if (ShaderUtil.GetPropertyType(shader, i) == ShaderUtil.ShaderPropertyType.TexEnv)
                {
                    yield return material.GetTexture(ShaderUtil.GetPropertyName(shader, i));
                }
            }
        }

        /// <summary>
        /// Sums triangles over all sub-meshes by treating every three indices as one polygon,
        /// regardless of the sub-mesh's topology. For example, a cube with one sub-mesh of 36
        /// indices gives 12.
        /// </summary>
        private static int CountPolygons(Mesh mesh)
        {
            var count = 0;
            for (var i = 0; i < mesh.subMeshCount; i++)
            {
                // GetIndexCount returns an unsigned value, so the division stays unsigned and
                // drops any remainder; 37 indices would still give 12.
                count += (int)(mesh.GetIndexCount(i) / 3u);
            }
            return count;
        }
    }
}
