/*
 * Catalog group types; CatalogElements puts the name, such as Featured, into the request path.
 */
namespace Ralvitra.Services.Model
{
    public enum ElementGroupType : int
    {
        Unknown = 0,
        Featured = 10,
        Sandbox = 20,
        Review = 30,
        Users = 40,
        My = 50,
        Bookmarked = 60,
        Trash = 70,
    }
}
