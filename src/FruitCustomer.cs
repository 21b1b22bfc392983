using UnityEngine;
using DG.Tweening;

/// <summary>
/// Holds two avatars: avatar1 for walking, avatar2 shown once the customer is in the queue.
/// </summary>
public class FruitCustomer : MonoBehaviour
{
    // vi tri cua targeter
    public Vector3[] orderPos;

    // tham chieu den avatar1
    public GameObject avatar1;
    public Animator animator1;

    // tham chieu den avatar2
    public GameObject avatar2;
    public Animator animator2;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void buttonClicked()
    {
        // The state name must match one in animator1's controller, or the call does nothing.
        animator1.Play("anim1_waiting");
    }

    public void goToQueue()
    {

        // Hides the walking avatar1 before showing the queue avatar2 so both are never visible at once.
        avatar1.SetActive(false);
        avatar2.SetActive(true);

    }

}
