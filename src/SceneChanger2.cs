/*
 * Loads sceneToLoad once the animator's base layer has entered animationStateName and played it
 * through once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneChanger2 : MonoBehaviour
{
    public Animator animator;
    public string sceneToLoad; 
    public string animationStateName;

    void Start()
    {
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        StartCoroutine(WaitForAnimationAndLoad());
    }

    IEnumerator WaitForAnimationAndLoad()
    {
        // One frame is skipped before the animator's state is first read.
        yield return null;

        while (!animator.GetCurrentAnimatorStateInfo(0).IsName(animationStateName))
        {
            yield return null;
        }

        // normalizedTime counts whole loops, so reaching 1.0 marks the end of the first pass.
        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return null;
        }

        SceneManager.LoadScene(sceneToLoad);
    }
}
