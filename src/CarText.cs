/*
 * Each frame, after movement, keeps this object unrotated at a fixed offset from its parent.
 */
using UnityEngine;

public class CarText : MonoBehaviour
{
    [SerializeField]
    private Vector3 m_offset;

    private void LateUpdate()
    {
        transform.rotation = Quaternion.identity;
        transform.position = transform.parent.position + m_offset;
    }
}
