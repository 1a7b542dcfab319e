/*
 * Makes a lever that toggles a set of controlled objects when the player presses Attack inside its
 * trigger. Start opens each object whose matching objectsState entry is true and disables its box
 * collider. Each later use flips every object between its open and closing animations, turning the
 * collider back on when an object closes. A 2-second use cooldown and a 5-second indicator
 * cooldown run as coroutines. Opening an object 10 or more units away also spawns an arrow
 * pointing toward it, and the HUD interaction hint shows on trigger enter and hides on exit.
 */
using System.Collections;
using Sprites._Main_character.Scripts;
using TMPro;
using UnityEngine;

namespace Sprites._Jungle.Button
{
    public class SimpleSwitchScript : MonoBehaviour
{
    private static readonly int Open = Animator.StringToHash("Open");
    private static readonly int Use = Animator.StringToHash("Use");
    private static readonly int Closing = Animator.StringToHash("Closing");
    /// <summary>
    /// objectsState is read by the same index, so it needs at least as many entries as
    /// objectsToControl.
    /// </summary>
    public GameObject[] objectsToControl;
    [Header("First state (False=Closed, True=Opened)")]
    public bool[] objectsState;

    /// <summary>
    /// Counts down from 5, so at most one arrow indicator appears every 5 seconds.
    /// </summary>
    private float _indicatorCooldown;
    private Animator _animator;
    /// <summary>
    /// Counts down from 2 and blocks further uses until it reaches 0.
    /// </summary>
    private float _cooldown;
    // Start is called before the first frame update
    void Start()
    {
        _animator = GetComponent<Animator>();
        int a = 0;
        foreach (var g in objectsToControl)
        {
            if (objectsState[a])
            {
                g.GetComponent<Animator>().SetTrigger(Open);
                g.GetComponent<BoxCollider2D>().enabled = false;
            }
            a = a+1;
        }
    }

    void OnTriggerStay2D(Collider2D other)
    {
        // The lever reacts only to the Attack button going down during an overlap, and not while
        // the cooldown runs.
        if (!other.CompareTag("Player") ||
            !other.GetComponent<PlayerSystem>().GlobalVariables.GetPlayer().GetButtonDown("Attack") || _cooldown > 0)
        {
            return;
        }

        _cooldown = 2f;
        _animator.SetTrigger(Use);
        StartCoroutine(Cooldown());
        foreach (var g in objectsToControl)
        {
            var animator = g.GetComponent<Animator>();
            // The current state comes from the "Open" tag on layer 0, not from objectsState. An
            // object whose current state lacks that tag, such as one still animating, is treated
            // as closed and opened.
            if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Open"))
            {
                animator.SetTrigger(Closing);
                // A closing object gets its collider back so it blocks again.
                g.GetComponent<BoxCollider2D>().enabled = true;
            }
            else
            {
                animator.SetTrigger(Open);
                g.GetComponent<BoxCollider2D>().enabled = false;
                // If the puzzle solver is far from the lever, display an indicator
                if (Vector2.Distance(transform.position, g.transform.position) >= 10f && _indicatorCooldown <= 0)
                {
                    StartCoroutine(IndicatorCooldown());
                    var pos = transform.position;
                    var dir = (Vector2)g.transform.position - (Vector2)pos;
                    dir.Normalize();

                    var indicator =
                        Instantiate(
                            other.GetComponent<PlayerSystem>().GlobalVariables.GetGameManager().indicatorArrow, pos,
                            Quaternion.identity);
                    // Worked example: a target straight to the right gives an angle of 0 and a z
                    // rotation of 270, and a target straight up gives 90 and 360.
                    float angle = Mathf.Atan2(dir.y,dir.x)*Mathf.Rad2Deg;
                    indicator.transform.rotation = Quaternion.Euler(Vector3.forward * (180f + (angle+90)));
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }
        other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(true, "lever");
    }
    
    void OnTriggerExit2D(Collider2D other)
    {
        if (!other.CompareTag("Player"))
        {
            return;
        }
        other.GetComponent<PlayerSystem>().GlobalVariables.GetHud().ToggleInteractHelp(false, "lever");
    }

    IEnumerator IndicatorCooldown()
    {
        _indicatorCooldown = 5f;
        // The loop ends once the value drops below zero, which already passes the <= 0 check for
        // the next arrow.
        while (_indicatorCooldown >= 0f)
        {
            _indicatorCooldown -= Time.deltaTime;
            yield return null;
        }
    }
    
    IEnumerator Cooldown()
    {
        while (_cooldown > 0)
        {
            _cooldown -= Time.deltaTime;
            yield return null;
        }
        // Clamping the overshoot back to 0 leaves the cooldown at exactly zero for the check on
        // the next use.
        _cooldown = 0;
    }
}
}
