/*
 * Holds a unit's type, side and militia flag and drives its optional animator. Start gives each
 * unit a random start offset, playback speed and mirroring, so units of one group differ. The
 * other methods set the walking and fleeing flags or fire the shoot, death, salute and hit
 * triggers. Every method does nothing when no animator is assigned.
 */
using UnityEngine;

public class UnitData : MonoBehaviour
{
    public Defines.UnitType type;

    public Defines.Side side;

    public Animator animator;

    public bool isMilitia;

    /// <summary>
    /// These lengths are static, so one value serves every unit.
    /// </summary>
    public static float deathAnimationLength = 1.967f;

    public static float hitAnimationLength = 0.5f;

    public static float shootAnimationLength = 3.3f;

    public static float reloadAnimationLength = 4.367f;

    private void Start()
    {
        if (animator != null)
        {
            animator.SetFloat("StartOffset", Random.value);
            // The speed multiplier is drawn from 0.8 to 1.2, so playback varies by up to 20
            // percent either way.
            animator.SetFloat("SpeedMultiplier", Random.Range(0.8f, 1.2f));
            animator.SetBool("Militia", isMilitia);
            // About half the units get Mirror set. The rest keep the animator's default value,
            // since false is never written here.
            if (Random.value >= 0.5)
            {
                animator.SetBool("Mirror", true);
            }
        }
    }

    public void SetWalking(bool state)
    {
        if (animator != null)
        {
            animator.SetBool("Walking", state);
        }
    }

    public void SetFleeing(bool state)
    {
        if (animator != null)
        {
            animator.SetBool("Flee", state);
        }
    }

    public void Shoot()
    {
        if (animator != null)
        {
            animator.SetTrigger("Shoot");
        }
    }

    public void Death()
    {
        if (animator != null)
        {
            animator.SetTrigger("Death");
        }
    }

    public void Salute()
    {
        if (animator != null)
        {
            animator.SetTrigger("Salute");
        }
    }

    public void Hit()
    {
        if (animator != null)
        {
            animator.SetTrigger("Hit");
        }
    }
}
