/*
 * Exposes one public float, Distance, editable in the Unity inspector.
 */
using UnityEngine;

public class BackgroundBehaviour : MonoBehaviour {
	public float Distance;
}
