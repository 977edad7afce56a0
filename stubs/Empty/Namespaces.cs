// Stand-in for three assets that src/ only imports with `using` and never uses: Rewired (input),
// Spriter2UnityDX (Spriter animation import) and Overlays. A using directive compiles only when its
// namespace holds a type, so each holds one internal, empty marker.
namespace Rewired
{
    internal class Marker
    {
    }
}

namespace Spriter2UnityDX
{
    internal class Marker
    {
    }
}

namespace Overlays
{
    internal class Marker
    {
    }
}
