using UnityEngine;

public class LookAtCamera : MonoBehaviour {
	private GameObject directionTest;
	private Vector3 lookAtThis;
	
	// Use this for initialization
	void Start () {
        directionTest = GameObject.FindGameObjectWithTag("LookAtMe");
    }
	
	// Update is called once per frame
	void Update () {
        lookAtThis = (transform.position - directionTest.transform.position);
        // The view direction points away from the "LookAtMe" object, so forward faces away from
        // it.
        transform.LookAt(transform.position + lookAtThis);
    }
}
