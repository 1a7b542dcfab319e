// Stand-in for the A* Pathfinding Project's AIPath and AIDestinationSetter (an agent following a target): plain code, not the package; no graph, the path is the straight line.
using System;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>Gives the AIPath on the same object its target.</summary>
    public class AIDestinationSetter : MonoBehaviour
    {
        public Transform target;
    }

    /// <summary>
    /// An agent that moves its object straight toward its destination at maxSpeed, in the x/y plane (z is
    /// kept). While canSearch is true the destination is the target's position, taken again every frame;
    /// while it is false the last destination is kept (the path is not recalculated). It moves only while
    /// enabled and canMove, and stops on the destination. velocity is the last frame's actual movement,
    /// desiredVelocity the maxSpeed velocity toward the destination (also while canMove is false), and
    /// remainingDistance the distance left (infinite with no destination yet). maxAcceleration is kept but
    /// the speed changes at once.
    /// </summary>
    public class AIPath : MonoBehaviour
    {
        public bool canMove = true;

        public bool canSearch = true;

        public float maxSpeed = 1f;

        public float maxAcceleration = 8f;

        private Transform _target;
        private bool _hasDestination;
        private Vector3 _destination;

        public Vector3 velocity { get; private set; }

        public Vector3 desiredVelocity { get; private set; }

        public float remainingDistance { get; private set; } = float.PositiveInfinity;

        /// <summary>The target to follow: the AIDestinationSetter's on the same object when there is one.</summary>
        [Obsolete("Set the target on the AIDestinationSetter component instead.")]
        public Transform target
        {
            get => CurrentTarget;
            set
            {
                var setter = GetComponent<AIDestinationSetter>();
                if (setter != null)
                {
                    setter.target = value;
                }
                else
                {
                    _target = value;
                }
            }
        }

        private Transform CurrentTarget
        {
            get
            {
                var setter = GetComponent<AIDestinationSetter>();
                return setter != null ? setter.target : _target;
            }
        }

        private void Update()
        {
            var followed = CurrentTarget;
            if (canSearch && followed != null)
            {
                _destination = followed.position;
                _hasDestination = true;
            }

            if (!_hasDestination)
            {
                velocity = Vector3.zero;
                desiredVelocity = Vector3.zero;
                remainingDistance = float.PositiveInfinity;
                return;
            }

            var position = transform.position;
            var offset = new Vector3(_destination.x - position.x, _destination.y - position.y, 0f);
            var distance = offset.magnitude;
            var direction = distance > 1e-5f ? offset / distance : Vector3.zero;
            desiredVelocity = direction * maxSpeed;
            remainingDistance = distance;

            var dt = Time.deltaTime;
            if (!canMove || dt <= 0f || maxSpeed <= 0f || distance <= 1e-5f)
            {
                velocity = Vector3.zero;
                return;
            }

            var step = Math.Min(maxSpeed * dt, distance);
            transform.position = position + direction * step;
            velocity = direction * (step / dt);
            remainingDistance = distance - step;
        }

        private void OnDisable()
        {
            velocity = Vector3.zero;
            desiredVelocity = Vector3.zero;
        }
    }
}
