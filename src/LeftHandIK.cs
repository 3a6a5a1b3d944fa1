/*
 * Each LateUpdate, after animation, bends the chain from "from" to "to" toward target and gives
 * the end bone the target's rotation.
 */
using UnityEngine;

public class LeftHandIK : MonoBehaviour {

  public Transform target = null;
  public Transform from = null;
  public Transform to = null;

  private IKSolver ikSolver;

  /// <summary>
  /// A shoulder-to-hand call returns shoulder, elbow, hand, root first; upper must be lower itself
  /// or an ancestor of lower.
  /// </summary>
  public Transform[] GetTransformChain(Transform upper, Transform lower) {
    Transform it = lower;
    int cnt = 1;
    while (it != upper) {
      it = it.parent;
      cnt ++;
    }

    Transform[] chain = new Transform[cnt];
    it = lower;
    for (int i = 0; i < cnt; i ++) {
      chain[cnt - 1 - i] = it;
      it = it.parent;
    }

    return chain;
  }

  void Start() {
    ikSolver = new IK1JointAnalytic();
  }

  void LateUpdate() {
    if (to && from && target) {
      ikSolver.Solve(GetTransformChain(from, to), target.position);
      to.rotation = target.rotation;
    }
  }
}
