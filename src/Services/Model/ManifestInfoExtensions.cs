/*
 * Assigns bounding boxes to prefab-based manifests from a built-in size table and decides whether
 * two manifests may be merged into one random element. AdaptBoundingBox finds a table entry by
 * lowercased prefix, overwrites the manifest's box and scales it by Scale.
 * CanCombineToRandomElement rejects mismatched types, subtypes and counters, accepts whatever
 * CanCombineToDeck accepts, and otherwise adapts both manifests and compares their boxes with
 * IsMatch under the same CombineThreshold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ralvitra.Services.Model.GameElements;

namespace Ralvitra.Services.Model
{
    public static class ManifestInfoExtensions
    {
        /// <summary>
        /// Keys are matched as prefixes, not whole names, so a key ending in a hyphen covers every
        /// name that continues after it, and a dotted key matches the filename.name string built in
        /// AdaptBoundingBox. Keys are lowercased once while the class initializes; two keys that
        /// are equal after lowercasing make Add throw at that point.
        /// </summary>
        private static readonly Dictionary<string, Vector3> PrefabBoundingBoxes = new Dictionary<string, Vector3>
        {
            {"Village.Meeple".ToLowerInvariant(), new Vector3(1.317209f, 0.8000001f, 2.346414f)},
            {"Village.Ship".ToLowerInvariant(), new Vector3(1.928689f, 0.8000001f, 1.584245f)},

            {"Standing-Man-40-".ToLowerInvariant(), new Vector3(2.2073f, 1.35834f, 4.075016f)},
            {"Standing-Man-24-".ToLowerInvariant(), new Vector3(1.330709f, 0.8188984f, 2.456694f)},

            {"Menchen-".ToLowerInvariant(), new Vector3(1.609319f, 1.02362f, 1.637783f)},
            {"CarcassonneMeeple".ToLowerInvariant(), new Vector3(1.6f, 1f, 1.6f)},

            {"Pawn-40-".ToLowerInvariant(), new Vector3(1.944885f, 1.944885f, 4.070878f)},
            {"Pawn-24-".ToLowerInvariant(), new Vector3(1.166907f, 1.166908f, 2.442518f)},

            {"Cyl-D30-H6-".ToLowerInvariant(), new Vector3(3.070866f, 3.070867f, 0.6141737f)},
            {"Cyl-D25-H15-".ToLowerInvariant(), new Vector3(2.559055f, 2.559056f, 1.535434f)},
            {"Cyl-D25-H4-".ToLowerInvariant(), new Vector3(2.559055f, 2.559055f, 0.4094492f)},
            {"Cyl-D15-H20-".ToLowerInvariant(), new Vector3(1.535433f, 1.535434f, 2.047245f)},
            {"Cyl-D15-H10-".ToLowerInvariant(), new Vector3(1.535433f, 1.535433f, 1.023622f)},
            {"Cyl-D15-H4-".ToLowerInvariant(), new Vector3(1.535433f, 1.535433f, 0.409449f)},
            {"Cyl-D10-H15-".ToLowerInvariant(), new Vector3(1.023622f, 1.023622f, 1.535433f)},
            {"Cyl-D10-H4-".ToLowerInvariant(), new Vector3(1.023622f, 1.023622f, 0.409449f)},

            {"Cube-20-".ToLowerInvariant(), new Vector3(2.047245f, 2.047244f, 2.047244f)},
            {"Cube-15-".ToLowerInvariant(), new Vector3(1.535433f, 1.535433f, 1.535433f)},
            {"Cube-10-".ToLowerInvariant(), new Vector3(1.023622f, 1.023622f, 1.023622f)},
            {"Cube-8-".ToLowerInvariant(), new Vector3(0.8188972f, 0.8188978f, 0.8188976f)},
            {"Block-25-5-5-".ToLowerInvariant(), new Vector3(0.5f, 2.5f, 0.5f)},

            {"Dice-D6-14-".ToLowerInvariant(), new Vector3(1.4f, 1.4f, 1.4f)},
            {"Dice-D6-20-".ToLowerInvariant(), new Vector3(2f, 2f, 2f)},

            {"CustomDice.D4-20mm".ToLowerInvariant(), new Vector3(2f, 2f, 2f)},
            {"CustomDice.D6-14mm".ToLowerInvariant(), new Vector3(1.4f, 1.4f, 1.4f)},
            {"CustomDice.D6-20mm".ToLowerInvariant(), new Vector3(2f, 2f, 2f)},
            {"CustomDice.D6-V2-20mm".ToLowerInvariant(), new Vector3(2f, 2f, 2f)},
            {"CustomDice.D8-20mm".ToLowerInvariant(), new Vector3(2f, 2f, 2f)},
            {"CustomDice.D10-20mm".ToLowerInvariant(), new Vector3(2f, 2f, 2f)},
            {"CustomDice.D12-20mm".ToLowerInvariant(), new Vector3(2f, 2f, 2f)},
            {"CustomDice.D20-20mm".ToLowerInvariant(), new Vector3(2f, 2f, 2f)},

            {"MarrakeshDice".ToLowerInvariant(), new Vector3(2.158859f, 2.15886f, 2.15886f)},
            {"PokerDice".ToLowerInvariant(), new Vector3(2.158859f, 2.15886f, 2.15886f)},
            {"OmnomDice".ToLowerInvariant(), new Vector3(2.158859f, 2.15886f, 2.15886f)},
            {"ColonialismDice".ToLowerInvariant(), new Vector3(2.158859f, 2.15886f, 2.15886f)},
            {"BerserkDice".ToLowerInvariant(), new Vector3(2.158859f, 2.15886f, 2.15886f)},
            {"NationsDice".ToLowerInvariant(), new Vector3(2.158859f, 2.15886f, 2.15886f)},

            {"Bag".ToLowerInvariant(), new Vector3(4f, 4f, 7.1f)},
            {"Table120x80".ToLowerInvariant(), new Vector3(120f, 80f, 5f)},

            {"Monument1".ToLowerInvariant(), new Vector3(1.74619f, 1.3f, 2f)},
            {"Monument2".ToLowerInvariant(), new Vector3(1.74619f, 1.3f, 1f)},
            {"Pyramid".ToLowerInvariant(), new Vector3(4f, 4f, 3f)},

            {"House-14-10-12-".ToLowerInvariant(), new Vector3(1.4f, 1f, 1.142096f)},
            {"GamePiecesPack1.Ship-40-26-10-".ToLowerInvariant(), new Vector3(1.025001f, 4.009487f, 2.549181f)},
            {"Stone-18-6-".ToLowerInvariant(), new Vector3(1.811621f, 1.8216f, 0.6074854f)},
            {"Train-32-17-8-".ToLowerInvariant(), new Vector3(0.8000005f, 2.924163f, 1.744291f)},
            {"MarrakeshMan".ToLowerInvariant(), new Vector3(2.719915f, 1.82083f, 4.662249f)},

            {"CloverBig".ToLowerInvariant(), new Vector3(1.713652f, 1.713652f, 1.5f)},
            {"CloverSmall".ToLowerInvariant(), new Vector3(1.250769f, 1.250769f, 1f)},
            {"ConcaveBox".ToLowerInvariant(), new Vector3(2.367276f, 2.367249f, 2.5f)},
            {"House".ToLowerInvariant(), new Vector3(2.1f, 1f, 2.094381f)},
            {"RoundedBox".ToLowerInvariant(), new Vector3(1.2f, 2.602573f, 2.5f)},

            // Napoleon
            {"Busts.Napoleone".ToLowerInvariant(), new Vector3(2.4f, 2.3f, 4.4f)},
            {"Busts.Noname".ToLowerInvariant(), new Vector3(2.3f, 2.3f, 3.6f)},

            // Alien Frontiers
            {"AlienFrontiers.ColonyToken".ToLowerInvariant(), new Vector3(2.3f, 2.328661f, 1.496723f)},
            {"AlienFrontiers.FieldGeneratorGreen".ToLowerInvariant(), new Vector3(4f, 4.000001f, 4.343743f)},
            {"AlienFrontiers.FieldGeneratorOrange".ToLowerInvariant(), new Vector3(4.168094f, 4.247249f, 4.055207f)},
            {"AlienFrontiers.FieldGeneratorPurple".ToLowerInvariant(), new Vector3(4f, 4.000001f, 3.631483f)},
            {"AlienFrontiers.Rocket".ToLowerInvariant(), new Vector3(2.220649f, 2.22065f, 3.422782f)},

            // Viticulture
            {"Viticulture.Bottle".ToLowerInvariant(), new Vector3(0.6558814f, 1.000058f, 1.755273f)},
            {"Viticulture.Cellar1".ToLowerInvariant(), new Vector3(1.752481f, 1.000058f, 1.561906f)},
            {"Viticulture.Cellar2".ToLowerInvariant(), new Vector3(1.763558f, 1.000058f, 1.517576f)},
            {"Viticulture.Cottage".ToLowerInvariant(), new Vector3(1.742155f, 1.000058f, 1.730088f)},
            {"Viticulture.Cylinder".ToLowerInvariant(), new Vector3(1f, 0.9848081f, 1.5f)},
            {"Viticulture.GrandWorker".ToLowerInvariant(), new Vector3(2.614953f, 1.000014f, 2.503196f)},
            {"Viticulture.Grape".ToLowerInvariant(), new Vector3(3.180571f, 1.000058f, 2.581081f)},
            {"Viticulture.Irrigation".ToLowerInvariant(), new Vector3(1.051354f, 1.000058f, 1.546371f)},
            {"Viticulture.Rooster".ToLowerInvariant(), new Vector3(2.303562f, 1.000058f, 2.135728f)},
            {"Viticulture.TastingRoom".ToLowerInvariant(), new Vector3(1.8015f, 1.000058f, 1.267246f)},
            {"Viticulture.TemporalWorker".ToLowerInvariant(), new Vector3(1.691326f, 1.000058f, 1.774887f)},
            {"Viticulture.Trells".ToLowerInvariant(), new Vector3(1.685391f, 1.000058f, 1.445026f)},
            {"Viticulture.Windmill".ToLowerInvariant(), new Vector3(1.386863f, 1.000058f, 1.906534f)},
            {"Viticulture.Yoke".ToLowerInvariant(), new Vector3(2.083291f, 1.000058f, 0.8870945f)}
        };

        /// <summary>
        /// The tolerance passed to IsMatch in both box comparisons, the deck check and the
        /// random-element check.
        /// </summary>
        const float CombineThreshold = 0.15f;

        /// <summary>
        /// Returns the instance it was given, with BoundingBox possibly replaced; null gives null.
        /// Only Prefab and TexturedPrefab manifests with a non-empty prefab name are looked up; any
        /// other manifest comes back unchanged.
        /// </summary>
        public static ManifestInfo AdaptBoundingBox(this ManifestInfo manifest)
        {
            if (manifest == null) return null;
            if ((manifest.Representation == RepresentationType.Prefab || manifest.Representation == RepresentationType.TexturedPrefab) &&
                manifest.Prefab != null && !string.IsNullOrEmpty(manifest.Prefab.Name))
            {

                // The lookup string joins the file name from Uri, without folder or extension, and
                // the trimmed lowercased prefab name. Example: Uri "models/CustomDice.bundle" with
                // name " D6-20mm-Red " gives "CustomDice.d6-20mm-red".
                var filename = Path.GetFileNameWithoutExtension(manifest.Prefab.Uri);
                var name = manifest.Prefab.Name.ToLowerInvariant().Trim();
                var fullname = $"{filename}.{name}";
                var found = false;

                // Takes the first key, in the dictionary's enumeration order, that prefixes the
                // full string or the bare name, trying the full string first. In the example,
                // "CustomDice.d6-20mm-red" starts with "customdice.d6-20mm" when case is ignored,
                // so the box becomes (2, 2, 2). Where one key prefixes another, as "house" does
                // "house-14-10-12-", that order decides which box is used.
                foreach( var pair in PrefabBoundingBoxes)
                {
                    if (fullname.StartsWith(pair.Key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        manifest.BoundingBox = pair.Value;
                        found = true;
                        break;
                    }

                    // The bare name lets keys without a file part, such as "cube-20-", match a
                    // name like "cube-20-red" whatever file the prefab comes from.
                    if (name.StartsWith(pair.Key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        manifest.BoundingBox = pair.Value;
                        found = true;
                        break;
                    }
                }

                // Scale is applied to a box from the table only, when it is neither 1 nor 0, so a
                // second call gives the same box. Example: box (2, 2, 2) at scale 1.5 becomes (3, 3, 3).
                if (found && Math.Abs(manifest.Scale - 1d) > 0d &&
                    Math.Abs(manifest.Scale) > 0f)
                {
                    // Every axis gets the same factor, so proportions are kept; a negative Scale
                    // passes the check above and flips the sign of every axis.
                    var newX = manifest.BoundingBox.X * manifest.Scale;
                    var newY = manifest.BoundingBox.Y * manifest.Scale;
                    var newZ = manifest.BoundingBox.Z * manifest.Scale;

                    manifest.BoundingBox = new Vector3(newX, newY, newZ);
                }
            }

            // When no key matched, the box the manifest arrived with is kept and Scale is not
            // applied to it.
            return manifest;
        }

        /// <summary>
        /// Requires the same ElementType and, for tokens, game pieces and dice, the same subtype;
        /// counters and picture counters never merge. The deck check runs before any adaptation, so
        /// it sees the boxes as they were passed in.
        /// </summary>
        public static bool CanCombineToRandomElement(this ManifestInfo source, ManifestInfo target)
        {
            // A subtype is compared only for its own element type; two Cards manifests pass here
            // whatever their TokenType, GamePiecesType or DiceType.
            if (source == null || target == null ||
                source.ElementType != target.ElementType ||
                (source.ElementType == GameElementType.Tokens && source.TokenType != target.TokenType) ||
                (source.ElementType == GameElementType.GamePieces && source.GamePiecesType != target.GamePiecesType) ||
                (source.ElementType == GameElementType.Dice && source.DiceType != target.DiceType))
            {
                return false;
            }

            // Simple counters cannot be combined to random element
            if (source.ElementType == GameElementType.Counters || source.ElementType == GameElementType.PictureCounters)
                return false;

            // Try combine to the deck
            if (CanCombineToDeck(source, target))
                return true;

            // AdaptBoundingBox changes both manifests in place; a box from the table is set afresh
            // and scaled each time, any other box is left as it is.
            var sourceBoundingBox = source.AdaptBoundingBox().BoundingBox;
            var targetBoundingBox = target.AdaptBoundingBox().BoundingBox;

            // Both boxes must be non-null after adaptation, so a manifest with no table entry and
            // no box of its own blocks the merge.
            return sourceBoundingBox != null && targetBoundingBox != null &&
                   sourceBoundingBox.IsMatch(targetBoundingBox, CombineThreshold);
        }

        /// <summary>
        /// An equal ElementId is accepted outright, before any type or box test. Otherwise the
        /// types must match and be Cards, Tiles or Tokens, with tokens limited to Horizontal.
        /// </summary>
        private static bool CanCombineToDeck(ManifestInfo source, ManifestInfo target)
        {
            if (source == null || target == null)
                return false;

            // Any card should be able to combine to a Deck
            if (source.ElementId == target.ElementId)
                return true;

            if (source.ElementType != target.ElementType)
                return false;

            if (source.ElementType != GameElementType.Cards &&
                source.ElementType != GameElementType.Tiles &&
                source.ElementType != GameElementType.Tokens)
            {
                return false;
            }

            // Only horizontal tokens can be combined to the deck 
            if (source.ElementType == GameElementType.Tokens &&
                source.TokenType != TokenType.Horizontal)
            {
                return false;
            }

            // A null source box rejects; a null target box is passed on to IsMatch as it is.
            return source.BoundingBox != null && source.BoundingBox.IsMatch(target.BoundingBox, CombineThreshold);
        }
    }
}
