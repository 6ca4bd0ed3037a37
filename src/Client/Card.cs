/*
 * A card element that adds nothing to its Element base type.
 */
using Ralvitra.Client.Actions;

namespace Ralvitra.Client
{
    public class Card : Element
    {

    }
}
