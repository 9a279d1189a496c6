/*
 * Component subtype that adds no members to what it inherits.
 */
using ClassContract;

namespace ClassLibrary1
{
    public class Dispatcher : Component { }
}
