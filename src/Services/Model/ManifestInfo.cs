/*
 * Plain data describing one element's published content: its ids, name, type, form, preview,
 * representation, atlases, sounds, prefab, reconstruction data, material, bounding boxes, scale
 * and hand size. It also carries per-type blocks for random elements, surfaces, tables, tokens,
 * game pieces, dice and picture counters. There is no logic here; callers read whichever blocks
 * match ElementType.
 */
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Services.Model
{
    public class ManifestInfo
    {
        /// <summary>
        /// Element ids are 64-bit here, unlike the int ids held by containers.
        /// </summary>
        public long ElementId {get; set;}
        public long PublicElementId {get; set;}
        public string ElementName {get; set;}
        public GameElementType ElementType {get; set;}
        public GameElementForm ElementForm { get; set; }
        public PreviewInfo Preview {get; set;}
        public RepresentationType Representation {get; set;}
        public AtlasInfo[] Atlases {get; set;}
        public SoundInfo[] Sounds {get; set;}
        public ResourceInfo Prefab {get; set;}
        public FlatReconstructionInfo FlatReconstruction {get; set;}
        /// <summary>
        /// A second flat reconstruction kept beside the first, with a separate one for the
        /// collider.
        /// </summary>
        public FlatReconstructionInfo FlatReconstruction2 {get; set;}
        public FlatReconstructionInfo FlatReconstructionCollider {get; set;}
        public ModelReconstructionInfo ModelReconstruction {get; set;}
        public MaterialInfo Material {get; set;}
        public Vector3 BoundingBox { get; set; }
        /// <summary>
        /// A second bounding box kept beside the first.
        /// </summary>
        public Vector3 BoundingBox2 { get; set; }
        public float Scale { get; set; }
        public float CounterFontSize { get; set; }
        public MagneticMapInfo FrontMagneticMap { get; set; }
        public int HandSizePercentage {get; set;}
        public RandomElementInfo RandomElementInfo { get; set; }
        public SurfaceElementInfo SurfaceInfo { get; set; }
        public TableElementInfo TableInfo { get; set; }

        public TokenType TokenType { get; set; }

        public GamePiecesType GamePiecesType { get; set; }

        public DiceType DiceType { get; set; }

        public PictureCounterInfo PictureCounterInfo { get; set; }

        public GamePieceElementInfo GamePieceInfo { get; set; }

        /// <summary>
        /// The advanced collider is carried as a plain string.
        /// </summary>
        public string AdvancedCollider { get; set; }
    }
}
