/*
 * Empty abstract MonoBehaviour base class that declares no members.
 */
using UnityEngine;

public abstract class VisitableBuildingWindow : MonoBehaviour
{
}
