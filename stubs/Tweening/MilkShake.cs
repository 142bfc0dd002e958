// Stand-in for the MilkShake camera-shake plug-in (namespace MilkShake). The game only names the namespace
// (leftover `using` lines in Base/UI/AlignToTop.cs and AlignToBottom.cs), so one empty class keeps it in being.
namespace MilkShake
{
    public class Shaker { }
}
