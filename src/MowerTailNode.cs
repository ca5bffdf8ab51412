/*
 * Models one segment of a trailing chain as a rolling particle kept a set horizontal distance
 * behind an anchor, inside an angle limit, and sprung toward the anchor's height. The owning tail
 * calls SetTail to hand over the anchor, index and tuning, then calls ManualUpdate each step. That
 * runs particle physics, the anchor constraint, the transform copy and the subclass hook, in that
 * order. A 2D collider mirrors the body into collision space when each detection pass begins, and
 * turns static solid contacts into particle walls when it ends. Subclasses supply the abstract
 * hooks.
 */
using UnityEngine;

using Transform2d = MirevexPhysics.Transform2d;
using MirevexPhysics;

/// <summary>
/// Implementing the anchor interface lets one node be passed to another node as its anchor; as a
/// collider owner it reports itself as neither static nor small.
/// </summary>
public abstract class MowerTailNode : MonoBehaviour, IMowerTailNodeAnchor, Collider2d.IOwner
{

    protected MowerTail _tail;
    private int _nodeId;
    /// <summary>
    /// What the node trails behind; SetTail must set it before InitPosition or any update, since
    /// both read it without a null check.
    /// </summary>
    private IMowerTailNodeAnchor _anchor;
    protected RollingParticle _rp;
    private Plane _groundPlane;
    /// <summary>
    /// Target horizontal distance to the anchor; _maxAngle is compared directly with an Asin
    /// result, so it is the allowed swing in radians either side of the anchor's forward.
    /// </summary>
    private float _wantLength;
    private float _maxAngle;
    /// <summary>
    /// Fraction of the remaining position error closed per second, capped at the whole error in one
    /// step.
    /// </summary>
    private float _posSmoothRate;
    /// <summary>
    /// Velocity change per second imposed by the last constraint step; it keeps its previous value
    /// when dt is zero.
    /// </summary>
    private Vector3 _constraintAccel;
    private Bounds _nodeBounds;
    private float _upConstraintSpring;
    private float _upConstraintDamping;
    /// <summary>
    /// Ground speed in m/s below which the up-spring force is remapped through MathHelper.Lerp
    /// before it is applied.
    /// </summary>
    private float _upConstraintSpeed;

    private float _collisionRadius;
    protected Collider2d _collider;
    /// <summary>
    /// Pose and velocity in 2D collision space, refreshed from the body when each detection pass
    /// begins and read by the collision world through IOwner.
    /// </summary>
    private Transform2d _colliderTransform;
    private Vector2 _colliderVelocity;

    protected abstract void OnAwake();
    protected abstract void OnUpdate(float dt);
    protected abstract void OnRefreshCollider();
    protected abstract void OnRefreshTailParams();

    Vector3 IMowerTailNodeAnchor.Position
    {
        get { return Position; }
    }

    Quaternion IMowerTailNodeAnchor.Rotation
    {
        get { return Rotation; }
    }

    Vector3 IMowerTailNodeAnchor.Up
    {
        get { return Up; }
    }

    Vector3 IMowerTailNodeAnchor.Forward
    {
        get { return Forward; }
    }

    Vector3 IMowerTailNodeAnchor.Velocity
    {
        get { return Velocity; }
    }

    Transform2d Collider2d.IOwner.Transform
    {
        get { return _colliderTransform; }
    }

    Vector2 Collider2d.IOwner.Velocity
    {
        get { return _colliderVelocity; }
    }

    bool Collider2d.IOwner.IsStatic
    {
        get { return false; }
    }

    bool Collider2d.IOwner.IsSmall
    {
        get { return false; }
    }

    bool Collider2d.IOwner.IsEnabled
    {
        // Counts as enabled only while the component is enabled and its GameObject is active in
        // the hierarchy.
        get { return enabled && gameObject.activeInHierarchy; }
    }

    int Collider2d.IOwner.Layer
    {
        get { return gameObject.layer; }
    }

    /// <summary>
    /// Subscribes to the world's pass events when added and unsubscribes when removed, so pose
    /// mirroring and wall gathering run only while the collider is registered.
    /// </summary>
    void Collider2d.IOwner.OnAddRemove(CollisionWorld2d world, bool isAdd)
    {
        if (isAdd)
        {
            world._pOnBeginCollisionDetection += OnBeginCollisionDetection;
            world._pOnEndCollisionDetection += OnEndCollisionDetection;
        }
        else
        {
            world._pOnBeginCollisionDetection -= OnBeginCollisionDetection;
            world._pOnEndCollisionDetection -= OnEndCollisionDetection;
        }
    }

    /// <summary>
    /// Accepts every detected collision; contacts are acted on only in OnEndCollisionDetection.
    /// </summary>
    bool Collider2d.IOwner.OnCollisionDetected(Collider2d otherCollider, Collision2d.Result result)
    {
        return true;
    }

    void Collider2d.IOwner.OnBeginContact(Collider2d otherCollider)
    {
    }

    void Collider2d.IOwner.OnEndContact(Collider2d otherCollider)
    {
    }

    public MowerTail Tail
    {
        get { return _tail; }
    }

    public int _pNodeId
    {
        get { return _nodeId; }
    }

    private RollingParticle.WallCollisionParams _wallCollisionParams
    {
        get { return _tail != null ? _tail.WallCollisionParams : null; }
    }

    /// <summary>
    /// The body wrappers return zero or identity and ignore writes while _rp is null; Awake creates
    /// _rp, so this only matters before Awake has run.
    /// </summary>
    private Vector3 _bodyPosition
    {
        get { return _rp != null ? _rp.Position : Vector3.zero; }
        set { if (_rp != null) _rp.Position = value; }
    }

    private Quaternion _bodyRotation
    {
        get { return _rp != null ? _rp.Rotation : Quaternion.identity; }
        set { if (_rp != null) _rp.Rotation = value; }
    }

    private Vector3 _bodyUp
    {
        get { return _rp != null ? _rp.TransformUp : Vector3.zero; }
        set { if (_rp != null) _rp.TransformUp = value; }
    }

    private Vector3 _bodyForward
    {
        get { return _rp != null ? _rp.TransformForward : Vector3.zero; }
        set { if (_rp != null) _rp.TransformForward = value; }
    }

    private Vector3 _bodyVelocity
    {
        get { return _rp != null ? _rp.Velocity : Vector3.zero; }
        set { if (_rp != null) _rp.Velocity = value; }
    }

    private Vector3 _bodyGroundVel
    {
        get { return _rp != null ? _rp.GroundVelocity : Vector3.zero; }
    }

    protected float _bodyMass
    {
        get { return _rp != null ? _rp.Mass : 0; }
        set { if (_rp != null) _rp.Mass = value; }
    }

    private Vector3 _bodyGravity
    {
        get { return _rp != null ? _rp.Gravity : Vector3.zero; }
        set { if (_rp != null) _rp.Gravity = value; }
    }

    public Vector3 Position
    {
        get { return _bodyPosition; }
        set { _bodyPosition = value; }
    }

    public Quaternion Rotation
    {
        get { return _bodyRotation; }
        set { _bodyRotation = value; }
    }

    public Vector3 Up
    {
        get { return _bodyUp; }
        set { _bodyUp = value; }
    }

    public Vector3 Forward
    {
        get { return _bodyForward; }
        set { _bodyForward = value; }
    }

    public Vector3 Velocity
    {
        get { return _bodyVelocity; }
        set { _bodyVelocity = value; }
    }

    public Vector3 GroundVelocity
    {
        get { return _bodyGroundVel; }
    }

    public Vector3 Gravity
    {
        get { return _bodyGravity; }
        set { _bodyGravity = value; }
    }

    /// <summary>
    /// Needs a tail, because _tail is dereferenced here without a null check.
    /// </summary>
    public float _pCollisionMass
    {
        get { return _bodyMass * _tail._pNodeCollisionMassMultiplier; }
    }

    public float StaticFriction
    {
        set { if (_rp != null) _rp._staticFriction = value; }
    }

    public float DynamicFriction
    {
        set { if (_rp != null) _rp._dynamicFriction = value; }
    }

    public Bounds NodeBounds
    {
        get { return _nodeBounds; }
        set { _nodeBounds = value; }
    }

    public float UpConstraintSpring
    {
        set { _upConstraintSpring = value; }
    }

    public float UpConstraintDamping
    {
        set { _upConstraintDamping = value; }
    }

    public float UpConstraintSpeed
    {
        set { _upConstraintSpeed = value; }
    }

    /// <summary>
    /// Creates the particle and the collider before OnAwake, so subclass setup can rely on both;
    /// the particle is allowed into the air and given a 0.01 ground tolerance.
    /// </summary>
    private void Awake()
    {
        _rp = new RollingParticle();
        if (_rp != null)
        {
            _rp.IsAirAllowed = true;
            _rp.OnGroundTolerance = 0.01f;
        }
        _collider = new Collider2d(this);

        OnAwake();
    }

    private void Start()
    {
        // The ground plane needs a tail, so this only has an effect if SetTail ran before Start;
        // RefreshTailParams sets the plane as well.
        InitGroundPlane();
        if (_collider != null)
            _collider.Initialise(ColliderShape.Sphere, Vector2.zero, Vector2.one, false);
    }

    /// <summary>
    /// Order matters: the fields are stored first because RefreshTailParams reads _tail and
    /// _nodeId, and InitPosition needs the anchor plus the refreshed length and angle.
    /// </summary>
    public void SetTail(MowerTail tail, int nodeId, IMowerTailNodeAnchor anchor)
    {
        _tail = tail;
        _nodeId = nodeId;
        _anchor = anchor;
        RefreshTailParams();
        InitPosition();
    }

    public void RefreshTailParams()
    {
        if (_tail == null) return;

        InitGroundPlane();

        _wantLength = _tail._nodeLength;
        // The first node (id 0) has its own angle limit; every other node shares _nodeMaxAngle.
        _maxAngle = _nodeId == 0 ? _tail._pFirstNodeMaxAngle : _tail._nodeMaxAngle;
        _posSmoothRate = _tail._nodePosSmoothRate;
        StaticFriction = _tail._nodeStaticFriction;
        DynamicFriction = _tail._nodeDynamicFriction;
        _upConstraintSpring = _tail._nodeUpConstraintSpring;
        _upConstraintDamping = _tail._nodeUpConstraintDamping;
        // Converts miles per hour to metres per second (1 mph = 0.44704 m/s).
        _upConstraintSpeed = _tail._nodeUpConstraintSpeedMph * 0.44704f;
        _bodyGravity = _tail.Gravity;

        // The box's base sits on the node origin, and the box extends forward along local z. For
        // height 1 and length 2, the centre is (0, 0.5, 1) and the size is (width, 1, 2).
        _nodeBounds = new Bounds(new Vector3(0.0f, 0.5f * _tail._nodeHeight, 0.5f * _tail._nodeLength),
                                 new Vector3(_tail._nodeWidth, _tail._nodeHeight, _tail._nodeLength));
        _collisionRadius = _tail._nodeCollisionRadius;

        OnRefreshTailParams();
    }

    private void InitGroundPlane()
    {
        if (_tail != null) _groundPlane = new Plane(Vector3.up, _tail.GroundHeight);
    }

    public void InitPosition()
    {
        // Places the node one anchor-forward vector behind the anchor. With dt 0 the constraint
        // below closes none of the gap, so this spot stands until the first update.
        _bodyPosition = _anchor.Position - _anchor.Forward;
        _bodyRotation = _anchor.Rotation;
        ConstrainToAnchor(0.0f);
        UpdateTransform();
    }

    public void ManualUpdate(float dt)
    {
        InternalUpdate(dt);
    }

    /// <summary>
    /// Physics runs first so the constraint corrects the integrated position and velocity, and the
    /// transform is written before the subclass hook sees the node.
    /// </summary>
    private void InternalUpdate(float dt)
    {
        UpdatePhysics(dt);
        ConstrainToAnchor(dt);
        UpdateTransform();
        OnUpdate(dt);
    }

    private void UpdatePhysics(float dt)
    {
        if (_rp != null)
        {
            // Ground, walls, friction, then integration.
            _rp.DoGroundCollision(_groundPlane, dt);
            _rp.DoWallCollision(_wallCollisionParams, dt, null);
            _rp.DoFriction(dt);
            _rp.IntegratePosition(dt, null);

            if (_tail != null)
            {
                // Reports the wall impulse per unit of mass to the tail on every step, including
                // when it is zero.
                float impulseMag = _rp.wallImpulse.magnitude;
                _tail.OnCollisionImpulse(impulseMag / _rp.Mass);
            }
        }
    }

    private void ConstrainToAnchor(float dt)
    {
        ConstrainToAnchor(_anchor, dt);
    }

    private void ConstrainToAnchor(IMowerTailNodeAnchor anchor, float dt)
    {
        ConstrainToAnchor(anchor.Position, anchor.Up, anchor.Forward, anchor.Velocity, dt);
    }

    /// <summary>
    /// Pulls the node to the wanted distance and angle from the anchor, both measured in the
    /// horizontal plane, then rebuilds its velocity and facing.
    /// </summary>
    private void ConstrainToAnchor(Vector3 anchorPos,
                                   Vector3 anchorUp,
                                   Vector3 anchorFwd,
                                   Vector3 anchorVel,
                                   float dt)
    {
        // Dropping y makes both limits horizontal, leaving height to the up spring. If the node is
        // straight above or below the anchor, Normalize leaves a zero vector, so the angle is 0
        // and no pull is made.
        Vector3 dir = anchorPos - _bodyPosition;
        dir.y = 0.0f;
        float dist = dir.magnitude;
        dir.Normalize();

        // Slides along dir so the horizontal gap becomes _wantLength: a gap of 3 with length 1
        // moves the target 2 toward the anchor, and a gap of 0.5 moves it 0.5 away.
        Vector3 want = _bodyPosition + (dist - _wantLength) * dir;
        // With unit vectors, the cross product dotted with anchorUp is the sine of the signed turn
        // from anchor forward to dir about anchorUp, so Asin yields radians in [-pi/2, pi/2].
        Vector3 side = Vector3.Cross(anchorFwd, dir);
        float angle = Vector3.Dot(side, anchorUp);
        angle = Mathf.Asin(angle);

        // Only the part beyond the limit is kept: with a limit of 0.5, an angle of 0.7 gives 0.2,
        // an angle of -0.6 gives -0.1, and anything inside the limit gives 0.
        float clippedAngle = 0.0f;
        if (angle > _maxAngle) clippedAngle = angle - _maxAngle;
        else if (angle < -_maxAngle) clippedAngle = angle + _maxAngle;
        if (clippedAngle != 0.0f)
        {
            // The target is rotated about anchorUp, around the anchor position, by minus the
            // excess angle.
            want -= anchorPos;
            want = MathHelper.RotateVector3(want, anchorUp, -clippedAngle);
            want += anchorPos;
        }

        // Turns the target into an offset and moves only part of it: rate 10 and dt 0.02 close 20%
        // of the gap, and a rate times dt of 1 or more closes it in one step.
        want -= _bodyPosition;
        float wantMag = want.magnitude;
        if (wantMag > 0.0f)
        {
            want *= 1.0f / wantMag;

            float smoothFac = _posSmoothRate * dt;
            if (smoothFac > 1.0f) smoothFac = 1.0f;
            wantMag *= smoothFac;

            want *= wantMag;
        }
        _bodyPosition += want;

        // Recomputed from the moved position so that velocity and facing use the final direction.
        dir = anchorPos - _bodyPosition;
        dir.y = 0.0f;
        dir.Normalize();

        // Along dir the node takes the anchor's speed; the rest of its velocity comes from
        // ClipVector3 of the current velocity against dir.
        float fwdSpeed = Vector3.Dot(anchorVel, dir);
        Vector3 newVel = MathHelper.ClipVector3(_bodyVelocity, dir) + fwdSpeed * dir;

        // After clipping, perp is dir turned a quarter-turn about the vertical. If the node's
        // sideways speed lags the anchor's on the clipped side, it is raised to match, so the node
        // keeps pace sideways.
        if (clippedAngle != 0.0f)
        {
            Vector3 perp = new Vector3(dir.z, 0.0f, -dir.x);
            float nodePerpSpeed = Vector3.Dot(newVel, perp);
            float anchorPerpSpeed = Vector3.Dot(anchorVel, perp);
            if (clippedAngle > 0.0f && nodePerpSpeed < anchorPerpSpeed ||
                clippedAngle < 0.0f && nodePerpSpeed > anchorPerpSpeed)
            {
                newVel += (anchorPerpSpeed - nodePerpSpeed) * perp;
            }
        }

        // Skipped at dt 0, as in InitPosition, to avoid dividing by zero; the previous value is
        // kept.
        if (dt > 0.0f)
            _constraintAccel = (newVel - _bodyVelocity) / dt;

        _bodyVelocity = newVel;

        // The node faces the anchor horizontally.
        _bodyForward = dir;

        ConstrainToAnchorUp(anchorPos, anchorUp, anchorFwd, anchorVel, dt);
    }

    /// <summary>
    /// Spring-damper along anchorUp, acting on height and vertical speed relative to the anchor:
    /// spring 10, offset 0.2, damping 2 and relative speed 0.5 give a force of -2 - 1 = -3.
    /// </summary>
    private void ConstrainToAnchorUp(Vector3 anchorPos,
                                     Vector3 anchorUp,
                                     Vector3 anchorFwd,
                                     Vector3 anchorVel,
                                     float dt)
    {
        float spring = Vector3.Dot(_bodyPosition - anchorPos, anchorUp);
        float damping = Vector3.Dot(_bodyVelocity - anchorVel, anchorUp);
        float force = -_upConstraintSpring * spring - _upConstraintDamping * damping;

        if (_rp != null)
        {
            float curSpeed = _rp.GroundVelocity.magnitude;
            // Below _upConstraintSpeed, the force is remapped by MathHelper.Lerp against the
            // current ground speed before it reaches the particle.
            if (curSpeed < _upConstraintSpeed)
                force = MathHelper.Lerp(0.0f, 0.0f, _upConstraintSpeed, force, curSpeed);
            
            _rp.ApplyForce(force * anchorUp, dt, true);
        }
    }

    private void UpdateTransform()
    {
        transform.position = _bodyPosition;
        transform.rotation = _bodyRotation;
    }

    /// <summary>
    /// Called by subclasses; the 2D shape takes the bounds' x and z centre as its offset and the
    /// collision radius on both axes.
    /// </summary>
    protected void RefreshCollider()
    {
        if (_collider != null)
        {
            Vector2 offset = new Vector2(_nodeBounds.center.x, _nodeBounds.center.z);
            Vector2 halfSize = new Vector2(_collisionRadius, _collisionRadius);
            _collider.Initialise(ColliderShape.Sphere, offset, halfSize, false);
        }

        OnRefreshCollider();
    }

    public void ApplyImpulse(Vector3 impulse, bool isUseMass = true)
    {
        if (_rp != null)
            _rp.ApplyImpulse(impulse, isUseMass);
    }

    /// <summary>
    /// Mirrors the body pose into collision space before contacts are tested and clears the
    /// previous pass's walls; it needs GardenInfo.Instance and _rp.
    /// </summary>
    private void OnBeginCollisionDetection()
    {
        _colliderTransform.Position = GardenInfo.Instance.SceneToCollisionPoint(_bodyPosition);
        _colliderTransform.Rotation = GardenInfo.Instance.SceneToCollisionRotation(_bodyRotation.eulerAngles);
        _colliderVelocity = GardenInfo.Instance.SceneToCollisionDirection(_bodyVelocity);

        _collider.OnOwnerPositionChanged(false);
        _rp.ResetWalls();
    }

    /// <summary>
    /// Only contacts with enabled, solid, static colliders become walls, converted back to scene
    /// space; other contacts add nothing.
    /// </summary>
    private void OnEndCollisionDetection(float dt)
    {
        Vector3 scenePosition;
        Vector3 sceneNormal;

        foreach (Contact2d contact in _collider.ContactList)
        {
            Collider2d other = contact.GetOtherCollider(_collider);
            if (other != null && other.IsEnabled && other.IsSolid && other.IsStatic)
            {
                scenePosition = GardenInfo.Instance.CollisionToScenePoint(contact.GetPosition(_collider));
                sceneNormal = GardenInfo.Instance.CollisionToSceneDirection(contact.GetNormal(_collider));
                _rp.AddWall(scenePosition, sceneNormal, 0.0f);
            }
        }
    }

    /// <summary>
    /// Green by default, blue when the particle is locked, red when it is slipping. Draws a line
    /// between points half a unit along the node's and anchor's up vectors, then the collider shape
    /// in scene space.
    /// </summary>
    public void DebugDraw()
    {
        Color colour = Color.green;
        if (_rp != null)
        {
            if (_rp.IsLocked)
                colour = Color.blue;
            else if (_rp.IsSlipping)
                colour = Color.red;
        }

        if (_anchor != null)
            Debug.DrawLine(_bodyPosition + 0.5f * _bodyUp, _anchor.Position + 0.5f * _anchor.Up, colour);

        if (_collider != null && GardenInfo.Instance != null)
            _collider.DebugRenderShape(GardenInfo.Instance.CollisionToScenePoint, colour);
    }

}
