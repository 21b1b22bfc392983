/*
 * Plays the appear and win states on the assigned Animator, placing the object at (0, 5.5) before
 * it appears.
 */
using UnityEngine;

public class MainCharacter : MonoBehaviour
{
    public Animator animator;

    void Start()
    {
    }

    public void appear()
    {
        transform.position = new Vector2(0, 5.5F);
        animator.Play("Character1_anim1_appear");
    }

    public void win()
    {
        animator.Play("Character1_anim1_win");
    }
}
