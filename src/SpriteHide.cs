using UnityEngine;

public class SpriteHide : StateMachineBehaviour {
    // Hides the animated object as soon as this state is entered
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		Global.Log("OnStateEnter Name:"+animator.name+" Hide");
		// Deactivating the whole object stops its Animator too, so the object stays hidden until
		// something reactivates it.
		animator.gameObject.SetActive(false);
    }
}
