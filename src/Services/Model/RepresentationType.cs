/*
 * How an element is represented visually; values step by ten from 10, with Unknown at 0 as the
 * default.
 */
namespace Ralvitra.Services.Model
{
    public enum RepresentationType : int
    {
        Unknown = 0,
        FlatReconstruction = 10,
        Prefab = 20,
        MultiTexture = 30,
        TexturedPrefab = 40,
        ModelReconstruction = 50
    }
}
