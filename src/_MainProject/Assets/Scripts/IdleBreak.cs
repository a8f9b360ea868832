/*
 * Animator state behaviour that counts entries into its state and, after a randomised number of
 * them, sets idleBreakPct to a random value from 0 to 100 and fires idleBreak. The static flag
 * turns breaks off for every instance.
 */
using UnityEngine;

public class IdleBreak : StateMachineBehaviour {
    public static bool s_IdleBreaksOff = false;
    public int minLoopsBeforeBreak = 3;
    public int randomAdditionalLoopsBeforeBreak = 3;
    private int randomLoops = -1;
    private int loopsSinceBreak = 0;
    void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (randomLoops == -1)
        {
            randomLoops = Random.Range(0, randomAdditionalLoopsBeforeBreak);
        }
        if (s_IdleBreaksOff)
        {
            return;
        }
        // With the defaults, randomLoops is 0, 1 or 2, since the integer Range excludes its
        // maximum, so a break fires on the 5th, 6th or 7th entry after the last one. A new random
        // value is drawn on the next entry after each break.
        if (loopsSinceBreak > minLoopsBeforeBreak + randomLoops)
        {
            randomLoops = -1;
            animator.SetFloat("idleBreakPct", Random.Range(0f, 100f));
            animator.SetTrigger("idleBreak");
            loopsSinceBreak = 0;
        }
        else
        {
            ++loopsSinceBreak;
        }
    }
}
