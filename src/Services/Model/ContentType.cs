/*
 * Kinds of downloadable content, int-backed, Unknown as default.
 */
namespace Ralvitra.Services.Model
{
    public enum ContentType : int
    {
        Unknown = 0,
        Texture = 10,
        Image = 20,
        Audio = 30,
        Prefab = 40,
        GameManifest = 50
    }
}
