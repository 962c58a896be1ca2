/*
 * Restarts the Animator's idleLeft state each time this object is enabled.
 */
using UnityEngine;

public class TitleRightSideBehaviour : MonoBehaviour {

	void OnEnable() {
		Animator animator = this.GetComponent<Animator> ();
		animator.Play ("idleLeft");
	}

}
