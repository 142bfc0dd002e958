/*
 * Pulses the UI Image on its game object between its original color and a mix halfway toward gray,
 * one full cycle every two seconds. The Tutorial's OnStopHighlight event restores the color and
 * removes only this component, and OnDestroy unsubscribes from that event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shared.Tutorial
{
    public class Highlight : MonoBehaviour
    {
        private Image m_image;
        private Color m_originalColor;
        private Color m_targetColor;

        void Start()
        {
            m_image = GetComponent<Image>();
            m_originalColor = m_image.color;
            m_targetColor = Color.Lerp(m_originalColor, Color.gray, 0.5f);

            Tutorial.OnStopHighlight += StopHighlight;
        }
        
        void Update () {
            
            m_image.color = Color.Lerp(m_originalColor, m_targetColor, Mathf.PingPong(Time.time, 1));
		}

        public void StopHighlight()
        {
            m_image.color = m_originalColor;
            Destroy(this);
        }

        void OnDestroy()
        {
            Tutorial.OnStopHighlight -= StopHighlight;
        }
    }
}
