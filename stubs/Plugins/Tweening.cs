// Stand-ins for DG.Tweening (the Ease values called) and UnityEngine.Advertisements (only what
// makes its using compile).
namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad }
}

namespace UnityEngine.Advertisements
{
    public static class Advertisement { }
}
