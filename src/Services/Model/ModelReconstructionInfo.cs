namespace Ralvitra.Services.Model
{
    /// <summary>
    /// Geometry for a flat piece: front vertices and UVs, element count and share of white.
    /// </summary>
    public class FlatReconstructionInfo
    {
        public Vector2[] FrontVertices { get; set; }

        public Vector2[] FrontUVs { get; set; }

        public int TotalElements { get; set; }

        public float WhiteShare { get; set; }
    }

    /// <summary>
    /// Color and Material here are obsolete; new code reads them from MaterialInfo.
    /// </summary>
    public class ModelReconstructionInfo
    {
        public string Obj { get; set; }

        [System.Obsolete("Migrated to MaterialInfo")]
        public string Color { get; set; }

        [System.Obsolete("Migrated to MaterialInfo")]
        public MaterialType Material { get; set; }
    }

    /// <summary>
    /// Surface look of a model; a null Glow means the model does not glow.
    /// </summary>
    public class MaterialInfo
    {
        public string Color { get; set; }

        /// <summary>
        /// Absence of the material assumes normal material that is visually similar to plastic.
        /// </summary>
        public MaterialType Material { get; set; }

        /// <summary>
        /// Absence of the glow assumes no glowing.
        /// </summary>
        public GlowInfo Glow { get; set; }
    }
}
