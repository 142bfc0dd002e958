// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Image and Text. They hold the values
// set on them (colour, sprite, fill, text...); nothing is drawn. Every Graphic gets a RectTransform.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        private static Material s_DefaultUI;

        /// <summary>The material every UI graphic uses until one is set on it.</summary>
        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        public float alphaHitTestMinimumThreshold;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
