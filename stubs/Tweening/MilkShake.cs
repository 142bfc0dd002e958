// Stand-in for the MilkShake camera-shake plug-in (namespace MilkShake). The game only names the namespace
// (leftover `using` lines in Base/UI/AlignToTop.cs and AlignToBottom.cs), so one component keeps it in being:
// a Shaker holds the strength it is asked to shake with and moves nothing.
using UnityEngine;

namespace MilkShake
{
    public class Shaker : MonoBehaviour
    {
        public float Strength;

        public void Shake(float strength) => Strength = strength;
    }
}
