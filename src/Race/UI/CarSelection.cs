/*
 * Holds inspector-assigned references for car choice: a button prefab, two selection objects and
 * two arrow sprites, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Race.UI
{
    public class CarSelection : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_carButtonPrefab;
        [SerializeField]
        private GameObject m_carSelection;
        [SerializeField]
        private GameObject m_enemySelection;
        [SerializeField]
        private Sprite m_affinityArrow;
        [SerializeField]
        private Sprite m_aversionArrow;
    }
}
