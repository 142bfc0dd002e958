using UnityEngine;

namespace Base.UI
{
    /// <summary>
    /// A full-screen window of the base. The navigation bar closes every open MenuWindow before it
    /// opens its own, so only one shows at a time.
    /// </summary>
    public class MenuWindow : MonoBehaviour
    {
        /// <summary>
        /// A window needs nothing set up of its own here; subclasses build their content in their
        /// override, and some do not call this one.
        /// </summary>
        protected virtual void Awake()
        {
        }
    }
}
