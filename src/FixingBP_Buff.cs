/*
 * Finds the first object named BP_Buff in this hierarchy, this object included, and on each
 * LateUpdate sets its local x and z to zero, keeping only y.
 */
using UnityEngine;

public class FixingBP_Buff : MonoBehaviour {

    Transform BP_Buff;
	void Start () 
    {
        Transform[] children = transform.GetComponentsInChildren<Transform>();
        foreach(Transform child in children)
        {
            if (child.name == "BP_Buff")
            {
                BP_Buff = child;
                break;
            }
        }
	}

    void LateUpdate()
    {
        if (null != BP_Buff)
        {
            BP_Buff.localPosition = new Vector3(0,BP_Buff.localPosition.y , 0);
        }
    }
}
