// Stand-in for the Unity engine: UnityEngine.AI (NavMesh, NavMeshAgent, NavMeshPath, NavMeshHit).
// Written from the calls in src/ and ../shared/design.md, not Unity's code.
// The whole world is walkable: a point is on the NavMesh where it is, and a path is the straight line.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2,
        GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null) return false;
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    // Walks straight at `speed` toward its destination in frame step 4, in the horizontal plane at its
    // height (the floor is flat where it stands), stopping at stoppingDistance, and turns (about y, at
    // angularSpeed) to face where it goes when updateRotation is on.
    public sealed class NavMeshAgent : Behaviour
    {
        [SerializeField] float speedField = 3.5f, angularSpeedField = 120f, stoppingDistanceField;
        [SerializeField] bool updatePositionField = true;
        [SerializeField] ObstacleAvoidanceType avoidance = ObstacleAvoidanceType.HighQualityObstacleAvoidance;

        Vector3 simPosition, destinationPoint, currentVelocity;
        bool pathSet, velocitySet;

        public float speed { get => speedField; set => speedField = value; }
        public float angularSpeed { get => angularSpeedField; set => angularSpeedField = value; }
        public float stoppingDistance { get => stoppingDistanceField; set => stoppingDistanceField = value; }
        public ObstacleAvoidanceType obstacleAvoidanceType { get => avoidance; set => avoidance = value; }
        public bool updateRotation { get; set; } = true;
        public bool isStopped { get; set; }
        public bool pathPending => false;
        public bool hasPath => pathSet;
        public bool isOnNavMesh => isEnabledNow;

        // Where the agent is in the simulation: the transform's position while updatePosition is on.
        public Vector3 nextPosition
        {
            get => updatePositionField ? transform.position : simPosition;
            set { simPosition = value; if (updatePositionField) transform.position = value; }
        }

        public bool updatePosition
        {
            get => updatePositionField;
            set
            {
                if (updatePositionField == value) return;
                if (value) transform.position = simPosition; else simPosition = transform.position;
                updatePositionField = value;
            }
        }

        public Vector3 destination
        {
            get => pathSet ? destinationPoint : nextPosition;
            set => SetDestination(value);
        }

        // A script that sets the velocity moves the agent by it on the next step.
        public Vector3 velocity
        {
            get => currentVelocity;
            set { currentVelocity = value; velocitySet = true; }
        }

        // The straight-line distance left along the floor (0 without a path); within stoppingDistance,
        // at most that.
        public float remainingDistance
        {
            get
            {
                if (!pathSet) return 0f;
                float d = Flat(destinationPoint - nextPosition).magnitude;
                return d <= stoppingDistanceField + 1e-4f ? Mathf.Min(d, stoppingDistanceField) : d;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isEnabledNow)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            destinationPoint = target;
            pathSet = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            simPosition = newPosition;
            transform.position = newPosition;
            pathSet = velocitySet = false;
            currentVelocity = Vector3.zero;
            return true;
        }

        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        internal override void OnHostEnable() { if (!updatePositionField) simPosition = transform.position; }

        internal override void HostNavStep(float deltaTime)
        {
            if (!isEnabledNow || deltaTime <= 0f) return;
            Vector3 from = nextPosition, to = from;
            if (velocitySet) { to = from + currentVelocity * deltaTime; velocitySet = false; }
            else if (pathSet && !isStopped)
            {
                Vector3 offset = Flat(destinationPoint - from);
                float left = offset.magnitude - stoppingDistanceField;
                if (left > 0f) to = from + offset / offset.magnitude * Mathf.Min(speedField * deltaTime, left);
                currentVelocity = (to - from) / deltaTime;
            }
            else currentVelocity = Vector3.zero;

            to.y = from.y;
            if (updatePositionField) transform.position = to; else simPosition = to;
            Vector3 flat = Flat(to - from);
            if (updateRotation && flat.sqrMagnitude > 1e-10f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeedField * deltaTime);
        }
    }
}
