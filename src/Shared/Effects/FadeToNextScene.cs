using UnityEngine;

namespace Shared.Effects
{
    /// <summary>
    /// Fade overlay of the race scene. Game keeps a reference to it but never calls it: the scene
    /// change after a race goes through TransitionHandler, so the component has no members.
    /// </summary>
    public class FadeToNextScene : MonoBehaviour
    {
    }
}
