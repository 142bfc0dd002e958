using UnityEngine;
using UnityEngine.UI;

namespace Shared.UI
{
    /// <summary>
    /// A row of tab buttons over the pages they show: tapping a tab shows its page and hides the
    /// others. Button i belongs to page i.
    /// </summary>
    public class TabContainer : MonoBehaviour
    {
        [SerializeField] private Button[] m_tabButtons;
        [SerializeField] private GameObject[] m_pages;

        /// <summary>
        /// Tabs removed with HideTab; they can no longer be activated.
        /// </summary>
        private bool[] m_hidden;

        private int m_activeTab = -1;

        private bool[] Hidden => m_hidden ?? (m_hidden = new bool[m_pages.Length]);

        private void Awake()
        {
            for (int i = 0; i < m_tabButtons.Length; i++)
            {
                int index = i;
                m_tabButtons[i].onClick.AddListener(() => ActivateTab(index));
            }

            // A window whose owner has not picked a tab yet opens on the first one it may show.
            if (m_activeTab < 0)
            {
                ActivateFirstVisibleTab();
            }
        }

        /// <summary>
        /// Shows page index and hides the others; the active tab's button is not interactable.
        /// A hidden tab stays hidden.
        /// </summary>
        public void ActivateTab(int index)
        {
            if (index < 0 || index >= m_pages.Length || Hidden[index])
            {
                return;
            }

            m_activeTab = index;
            for (int i = 0; i < m_pages.Length; i++)
            {
                m_pages[i].SetActive(i == index);
                if (i < m_tabButtons.Length)
                {
                    m_tabButtons[i].interactable = i != index;
                }
            }
        }

        /// <summary>
        /// Removes a tab and its page; if it was showing, the first remaining tab shows instead.
        /// </summary>
        public void HideTab(int index)
        {
            if (index < 0 || index >= m_pages.Length)
            {
                return;
            }

            Hidden[index] = true;
            m_pages[index].SetActive(false);
            if (index < m_tabButtons.Length)
            {
                m_tabButtons[index].gameObject.SetActive(false);
            }

            if (m_activeTab == index || m_activeTab < 0)
            {
                ActivateFirstVisibleTab();
            }
        }

        private void ActivateFirstVisibleTab()
        {
            m_activeTab = -1;
            for (int i = 0; i < m_pages.Length; i++)
            {
                if (!Hidden[i])
                {
                    ActivateTab(i);
                    return;
                }
            }
        }
    }
}
