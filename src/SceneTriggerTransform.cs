/*
 * Component holding a list of stTriggerTransform entries.
 */
using UnityEngine;
using System.Collections.Generic;


public class SceneTriggerTransform : MonoBehaviour
{
	public List<stTriggerTransform> triggerList;
}
