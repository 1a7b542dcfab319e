using System;
using System.Collections;
using Pathfinding;
using Sprites._Main_character.Controller_scripts.Scripts.Player;
using Sprites._Main_character.Scripts;
using UnityEngine;

/// <summary>
/// Sleepy_IA Class
/// This Class handles an Artificial Intelligence which detects the player and chase him.
/// </summary>
// ReSharper disable once CheckNamespace
public class Sleepy_IA : MonoBehaviour
{
    //To Work with the Animator on a faster way, we convert the name parameters as integers.
    private static readonly int Wake = Animator.StringToHash("Wake");
    public int damage = 30;
    private float distanceToPlayer;
    private bool isColliding;
    /// <summary>
    /// Base speed read at Start. The ice-stone slowdown divides this value.
    /// </summary>
    private float _IASpeed;
    private bool _canAttack = true;
    public AIPath aipath;

    /// <summary>
    /// AI initialization
    /// </summary>
    private void Start()
    {
        aipath = GetComponent<AIPath>();
        _IASpeed = aipath.maxSpeed;
    }

    /// <summary>
    /// WIP Update
    /// </summary>
    [Obsolete]
    private void Update()
    {
        // Cleared every frame, so it only blocks hits within one frame. The lasting guard is
        // _canAttack.
        isColliding = false;
        if (FindObjectOfType<PlayerSystem>() != null)
        {
            // The chase target is the object holding StoneSystem, looked up again every frame.
            var thePlayer = FindObjectOfType<StoneSystem>();
            aipath.target = thePlayer.transform;
            //Patch for the ice stone power up
            if (aipath.target.gameObject.GetComponent<StoneSystem>().GetCurrentStone() == "icestone")
            {
                // With the ice stone active, a base speed of 6 becomes 2, and the animation plays
                // at 0.3 speed.
                aipath.maxSpeed = _IASpeed / 3;
                GetComponent<Animator>().speed = 0.3f;
            }
            else
            {
                aipath.maxSpeed = _IASpeed;
                GetComponent<Animator>().speed = 1f;
            }

            //Get the desired velocity of the AI
            //Relative to where the AI is going to walk, using the Unity Space Coordinates
            if (aipath.desiredVelocity.x >= 0.01f)
            {
                // The sprite is flipped by the sign of the x scale. A desired velocity within
                // ±0.01 keeps the current facing.
                transform.localScale = new Vector3(2.715501f, transform.localScale.y, transform.localScale.z);
            }
            else if (aipath.desiredVelocity.x <= -0.01f)
            {
                transform.localScale =
                    new Vector3(-2.715501f, transform.localScale.y, transform.localScale.z);
            }

            //Calculate the distance between the AI and Player
            distanceToPlayer = Vector3.Distance((Vector2) transform.position,
                (Vector2) GetComponent<AIDestinationSetter>().target.transform.position);

            //If the distance is smaller compared to the attack range, make the AI wake up
            if (distanceToPlayer < 8 && _canAttack)
            {
                GetComponent<Animator>().SetBool(Wake, true);
                GetComponent<CircleCollider2D>().isTrigger = false;
                aipath.canMove = true;
            }
            else
            {
                GetComponent<Animator>().SetBool(Wake, false);
                GetComponent<CircleCollider2D>().isTrigger = true;
                aipath.canMove = false;
            }
        }
    }

    //Damages the player and Debounce before 
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (GetComponent<Animator>().GetBool(Wake) && collision.CompareTag("Player"))
        {
            if (isColliding)
            {
                return;
            }

            // On a hit, the player takes damage and a knockback, and the AI sleeps until
            // ResetAttack ends.
            isColliding = true;
            collision.gameObject.GetComponent<PlayerSystem>().TakeDamage(damage);
            collision.GetComponent<CharacterController2D>().Move(10, true, false);
            GetComponent<Animator>().SetBool(Wake, false);
            GetComponent<CircleCollider2D>().isTrigger = true;
            aipath.canMove = false;
            _canAttack = false;
            StartCoroutine(ResetAttack());
        }

        if (collision.CompareTag("Patrol Collider"))
        {
            // Update sets canMove again each frame, so this stop lasts only until the next Update.
            aipath.canMove = false;
        }
    }

    //Delay to prevent the monster to attack instantly
    private IEnumerator ResetAttack()
    {
        // Waits just over 3 s of scaled time, so the 30% time scale after death makes it longer.
        var delay = 0f;

        while (delay <= 3f)
        {
            delay += Time.deltaTime;
            yield return null;
        }

        _canAttack = true;
    }
}
