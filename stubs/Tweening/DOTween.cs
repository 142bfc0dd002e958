// Stand-in for the DOTween plug-in (namespace DG.Tweening). The game only names the namespace (a leftover
// `using` in Base/UI/MissionWindow.cs), so one empty class keeps it in being.
namespace DG.Tweening
{
    public static class DOTween { }
}
