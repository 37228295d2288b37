/*
 * Component holding one DesignParams so Unity serializes it on an object.
 */
using UnityEngine;

public class DesignParamsContainer : MonoBehaviour {

	public DesignParams DesignParams = new DesignParams();
	
}
