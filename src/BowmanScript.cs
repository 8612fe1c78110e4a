/*
 * Drives a 2D archer from input calls. moveInDirection, jump and pullBowInDirection set state that
 * FixedUpdate turns into forces on the Rigidbody2D. Update runs an area overlap under the feet
 * that sets touchingTheGround, picks a supporting arrow or platform and chooses the slow or normal
 * move force. A drag held through pullBowInDirection aims the pull arm, head and trajectory dots;
 * a zero position releases it, firing the held arrow and instantiating the next one. Short
 * cooldowns set through Invoke gate jumps and bow pulls, and the rope handler found in Start
 * changes how walking and jumping work while hanging.
 */
using UnityEngine;

public class BowmanScript : MonoBehaviour {

    /// <summary>
    /// setWalkAndLookDirection treats Previous as "keep the current facing" and leaves that body
    /// part's rotation and stored direction alone.
    /// </summary>
    public enum BodyDirection {
        BodyDirectionPrevious = -1,
        BodyDirectionLeft = 0,
        BodyDirectionRight = 1
    };

    public enum ArrowType {
	    ArrowTypeNormal
        , ArrowTypeAtract
        , ArrowTypeBomb
        , ArrowTypeRope
        , ArrowTypeFlame
    };

    public ArrowType arrowType;
    public Transform arrowPrefab;
    public Transform head;
    public SpriteRenderer bow_pull_arm;
    public SpriteRenderer bow_hold_arm;
    public Animator legsAnimator;
    public Animator handsAnimator;
    public Transform hands;
    public Transform upperBody;
    public Transform legs;
    private AudioSource[] _sounds;

    public GameObject trajectoryContainer;
    /// <summary>
    /// Dots placed along the predicted arrow path, each one trajectoryTimeDiff seconds further
    /// along than the one before.
    /// </summary>
    public Transform[] trajectoryPoints;
    /// <summary>
    /// Platform shown under the archer while he stands on a hit arrow; the ground check positions
    /// it at that arrow and parents it to the arrow's grandparent.
    /// </summary>
    public GameObject bowmanSupport;

    // public configurations
    public float jumpForce = 1000.0f;
    public float moveForce = 1000.0f;
    public float maxVelocity = 20.0f;
    public float trajectoryTimeDiff = 0.1f;

    // flags
    private bool _allowJump = true;
    private bool _allowBowPull = true;
    private bool _touchingTheGround;
    /// <summary>
    /// Horizontal force added every physics step while a running geared platform is underfoot;
    /// every ground check resets it to zero.
    /// </summary>
    private float _gearedPlatformSpeed;
    /// <summary>
    /// Arrow collider currently stood on, so the support is not rebuilt every frame for the same
    /// arrow.
    /// </summary>
    private Collider2D _sitedOnArrow;

    // private vars
    private Vector2 _jumpVector;
    /// <summary>
    /// Walking force; the ground check switches it between _normalMoveVector and the half-strength
    /// _slowMoveVector.
    /// </summary>
    private Vector2 _moveVector;
    /// <summary>
    /// Screen position where the current drag started; zero means no drag is in progress.
    /// </summary>
    private Vector2 _touchStartPosition = Vector2.zero;
    private Vector2 _slowMoveVector;
    private Vector2 _normalMoveVector;
    /// <summary>
    /// -1, 0 or 1 for left, stop and right; any other value is stored but gives no walking force.
    /// </summary>
    private int _moveDirection;
    /// <summary>
    /// Limits the rope swing impulse to one per change of direction; moveInDirection clears it.
    /// </summary>
    private bool _didApplyRopeImpulse;

    // arrow's vars
    private Transform _arrowTransform;
    private bool _bowIsLoaded;
    /// <summary>
    /// Pulls shorter than _minBowForce release without firing; longer pulls are clamped to
    /// _maxBowForce.
    /// </summary>
    private float _minBowForce = 2.0f;
    private float _maxBowForce = 120.0f;
    /// <summary>
    /// Clamped pull vector from the drag start to the current touch; zero when the bow is not
    /// drawn.
    /// </summary>
    private Vector2 _bowPullForce;

    // bowmans's vars
    private Transform _groundChecker;
    private int _groundMask;
    /// <summary>
    /// Overlap results buffer, so only the first ten colliders found under the feet are examined.
    /// </summary>
    private Collider2D[] _supportColliders = new Collider2D[10];
    /// <summary>
    /// Plus and minus half the ground checker box size, added to its position to form opposite
    /// corners of the overlap area.
    /// </summary>
    private Vector2 _groundCheckerCorner1;
    private Vector2 _groundCheckerCorner2;
    /// <summary>
    /// Overlap count from the previous check; a change detaches the archer from any moving platform
    /// parent.
    /// </summary>
    private int _previousCollidersCount;

    BodyDirection _currentLegsDirection = BodyDirection.BodyDirectionRight;
    BodyDirection _currentUpperBodyDirection = BodyDirection.BodyDirectionRight;

    /// <summary>
    /// The jump animation is updated only when the value actually changes. The hands animator is
    /// left alone while the bow is drawn, because the pull arm then replaces the hands.
    /// </summary>
    [HideInInspector] public bool touchingTheGround
    {
        get { return _touchingTheGround; }
        set {
            if (_touchingTheGround == value) {
                return;
            }

            _touchingTheGround = value;

            legsAnimator.SetBool("jump", !value);
            if (!bow_pull_arm.enabled) {
                handsAnimator.SetBool("jump", !value);
            }
        }
    }
    
    /// <summary>
    /// Factor applied to horizontal velocity each physics step while idle. It decays by the frame
    /// time down to zero, and once it is zero the archer stops at once.
    /// </summary>
    [HideInInspector] public float damperSpeed;
    [HideInInspector] public ArrowRopeHandler ropeHandler;

    private Rigidbody2D _rigidBody2D;

    /// <summary>
    /// Called by name through Invoke 0.1 s after a shot.
    /// </summary>
    private void allowBowPull()
    {
        _allowBowPull = true;
    }
	
    private void Start()
    {
        _rigidBody2D = GetComponent<Rigidbody2D>();
        _groundChecker =  transform.Find("groundChecker");
        // Ground, ArrowTail and Wall layers count as footing for the overlap check.
        _groundMask = (1 << LayerMask.NameToLayer("Ground"))
                        | (1 << LayerMask.NameToLayer("ArrowTail"))
                        | (1 << LayerMask.NameToLayer("Wall"))
        ;

        bow_pull_arm.enabled = false;
        bow_hold_arm.enabled = false;

        _jumpVector = Vector2.up * jumpForce;
        _slowMoveVector = Vector2.right * moveForce * 0.5f;
        _normalMoveVector = Vector2.right * moveForce;
        // Sets _moveVector to the normal force, so it has to run after the move vectors are
        // computed.
        disableArrowSupport();

        _touchingTheGround = true;
        _moveDirection = 0;
        trajectoryContainer.SetActive(false);

        // Instantiates the first arrow, hidden on the pull arm until a draw begins.
        reloadBow();

        // Registers this archer as the one CameraMoveScript follows.
        GameState.sharedInstance().bowman = this;
        _sounds = gameObject.GetComponents<AudioSource>();
        ropeHandler = gameObject.GetComponent<ArrowRopeHandler>();

        BoxCollider2D groundChecker = _groundChecker.GetComponent<BoxCollider2D>();
        // The box only supplies the size of the overlap area in Update, which is why its collider
        // is disabled right after.
        _groundCheckerCorner1 = groundChecker.size * 0.5f;
        _groundCheckerCorner2 = groundChecker.size * -0.5f;
        groundChecker.enabled = false;
    }

    private void Update ()
    {
        checkIfBowmanIsTouchingTheGround();
    }

    private void FixedUpdate ()
    {
        bool isRopedInTheAir = this.isRopedInTheAir();
        if (_moveDirection == 1 || _moveDirection == -1) {
            // Hanging from a tight rope: walking input becomes a single swing impulse instead of a
            // continuous force.
            if (isRopedInTheAir && ropeHandler.ropeIsTight) {
                bool aproximateToZero = Mathf.Abs(ropeHandler.ropeVector.x) < 0.3f;
                // The impulse fires only when pushing against the rope's side or when the rope is
                // nearly vertical (|x| < 0.3). It adds twice the move force plus the rope vector
                // scaled by -100.
                if (_moveDirection != ropeHandler.ropeDirection || aproximateToZero) {
                    if (!_didApplyRopeImpulse) {
                        _didApplyRopeImpulse = true;
                        Vector3 impulseVector = _moveVector * _moveDirection * 2;
                        impulseVector += ropeHandler.ropeVector * -100;
                        _rigidBody2D.AddForce( impulseVector);
                    }
                }
            } else {
                // Force first, then horizontal speed is clamped to maxVelocity with its sign set
                // to the move direction; e.g. vx -25 with direction 1 gives min(25, 20) = 20, so
                // +20.
                _rigidBody2D.AddForce(_moveVector * _moveDirection);
                Vector2 velocity = _rigidBody2D.velocity;
                velocity.x = Mathf.Min(Mathf.Abs(velocity.x), maxVelocity);
                velocity.x *= _moveDirection;
                _rigidBody2D.velocity = velocity;
            }
        } else if (!ropeHandler.ropeIsTight || touchingTheGround) {
            Vector2 limitedVelocity = _rigidBody2D.velocity;
            limitedVelocity.x *= damperSpeed;
            _rigidBody2D.velocity = limitedVelocity;
            if (damperSpeed > 0) {
                damperSpeed -= Time.deltaTime;
                damperSpeed = Mathf.Max(damperSpeed, 0);
            }
        }

        // Added on top of walking so a geared platform carries the archer along.
        if (_gearedPlatformSpeed != 0) {
            _rigidBody2D.AddForce(Vector2.right * _gearedPlatformSpeed);
        }
    }

    public void moveInDirection(int direction)
    {
        // A repeated direction returns early, so the animations and the rope impulse flag reset
        // only on a real change.
        if (direction == _moveDirection) {
            return;
        }

        _moveDirection = direction;
        _didApplyRopeImpulse = false;
        switch (direction)
        {
            // stop
            case 0:
                legsAnimator.SetBool("walk", false);
                if (!bow_pull_arm.enabled) {
                    handsAnimator.SetBool("walk", false);
                }
                break;
            case 1:
            {
                legsAnimator.SetBool("walk", true);
                if (!bow_pull_arm.enabled) {
                    handsAnimator.SetBool("walk", true);
                }
                
                BodyDirection upperBodyDirection = BodyDirection.BodyDirectionRight;
                // During a draw the aim is replayed: start minus pull recovers the touch position.
                // The upper body keeps facing the aim while the legs face the walk; e.g. a pull
                // with x -5 while walking right leaves the upper body facing left.
                if (!_bowPullForce.Equals(Vector2.zero) && bow_pull_arm.enabled) {
                    pullBowInDirection(_touchStartPosition - _bowPullForce);
                    if (_bowPullForce.x < 0.0f) {
                        upperBodyDirection = BodyDirection.BodyDirectionLeft;
                    }
                }

                setWalkAndLookDirection(upperBodyDirection, BodyDirection.BodyDirectionRight);
                break;
            }
            case -1:
            {
                legsAnimator.SetBool("walk", true);
                if (!bow_pull_arm.enabled) {
                    handsAnimator.SetBool("walk", true);
                }

                BodyDirection upperBodyDirection = BodyDirection.BodyDirectionLeft;
                if (!_bowPullForce.Equals(Vector2.zero) && bow_pull_arm.enabled) {
                    pullBowInDirection(_touchStartPosition - _bowPullForce);
                    if (_bowPullForce.x > 0.0f) {
                        upperBodyDirection = BodyDirection.BodyDirectionRight;
                    }
                }

                setWalkAndLookDirection(upperBodyDirection, BodyDirection.BodyDirectionLeft);
                break;
            }
            default:
                break;
        }
    }

    public void jump()
    {
        // While the jump cooldown runs, a second jump press breaks the rope instead of jumping;
        // in the air, only an archer on a rope jumps, so that a second press can untie him.
        if (!_allowJump) {
            untieRope();
            return;
        }

        if (!_touchingTheGround && !isRopedInTheAir()) {
            return;
        }

        _allowJump = false;
        _rigidBody2D.AddForce(_jumpVector);
        // The second AudioSource on the object plays on jumping and the first on firing, so both
        // must exist.
        _sounds[1].Play();
        // Reopens jumping after 0.4 s. Invoke finds the method by name, so renaming allowJump
        // breaks the cooldown.
        Invoke("allowJump", 0.4f);
    }

    private void allowJump()
    {
        _allowJump = true;
    }
    
    /// <summary>
    /// A zero position means release: the draw visuals are hidden, the arrow is fired, a new one is
    /// loaded on success and facing is restored from movement. Any other position updates the drag.
    /// Returns true only when an arrow left the bow.
    /// </summary>
    public bool pullBowInDirection(Vector2 touchPosition)
    {
        bool didFireBow = false;
        if (!_allowBowPull) {
            return false;
        }

        if (touchPosition.Equals(Vector2.zero)) {
            if (bow_pull_arm.enabled) {
                bow_pull_arm.enabled = false;
                bow_hold_arm.enabled = false;
                hands.gameObject.SetActive(true);
                trajectoryContainer.SetActive(false);
                // A release below the minimum pull returns false and keeps the same arrow loaded,
                // so reloadBow is skipped.
                didFireBow = fireBow();

                if (didFireBow) {
                    reloadBow();
                }

                // The upper body faces the walk direction again, or the legs' facing when standing
                // still.
                if (_moveDirection == 1) {
                    setWalkAndLookDirection(BodyDirection.BodyDirectionRight, BodyDirection.BodyDirectionPrevious);
                } else if (_moveDirection == -1) {
                    setWalkAndLookDirection(BodyDirection.BodyDirectionLeft, BodyDirection.BodyDirectionPrevious);
                } else {
                    setWalkAndLookDirection(_currentLegsDirection, BodyDirection.BodyDirectionPrevious);
                }

                setHeadRotation();
            }

            _bowPullForce = Vector2.zero;
            _touchStartPosition = Vector2.zero;
        } else {
            // The pull is start minus current, so dragging left of the start aims right.
            Vector2 bowPullForce = _touchStartPosition - touchPosition;
            BodyDirection bodyLookDirection = BodyDirection.BodyDirectionPrevious;
            // Facing follows the new pull only once an earlier call has stored a nonzero pull.
            if (!_bowPullForce.Equals(Vector2.zero)) {
                if (bowPullForce.x < 0.0f) {
                    bodyLookDirection = BodyDirection.BodyDirectionLeft;
                } else if (bowPullForce.x > 0.0f) {
                    bodyLookDirection = BodyDirection.BodyDirectionRight;
                }
            }

            // While moving, the legs keep following the walk; when standing still, the whole body
            // turns toward the aim.
            if (_moveDirection != 0) {
                setWalkAndLookDirection(bodyLookDirection, BodyDirection.BodyDirectionPrevious);
            } else {
                setWalkAndLookDirection(bodyLookDirection, bodyLookDirection);
            }
            
            _bowPullForce = bowPullForce;

            float magnitude = _bowPullForce.magnitude;
            // The clamp keeps the direction: a pull of (150, 0) becomes (120, 0).
            if (magnitude > _maxBowForce) {
                _bowPullForce.Normalize();
                _bowPullForce *= _maxBowForce;
            }

            // The first touch only records the start point and returns; the draw begins on a later
            // call with a different position.
            if (
                _bowPullForce.Equals(Vector2.zero)
                || _touchStartPosition.Equals(Vector2.zero)
                || _touchStartPosition.Equals(touchPosition)
            ) {
                _touchStartPosition = touchPosition;
                return false;
            }

            // On the first real pull the start moves to the current touch, the hands are swapped
            // for the two bow arms, and the hidden arrow is shown.
            if (!bow_pull_arm.enabled) {
                _touchStartPosition = touchPosition;
                trajectoryContainer.SetActive(true);
                bow_pull_arm.enabled = true;
                bow_hold_arm.enabled = true;
                hands.gameObject.SetActive(false);
                _arrowTransform.gameObject.SetActive(true);
            }
            
            setBowArmAngle();
            setHeadRotation();

            // Dot i sits at time trajectoryTimeDiff * (i + 1) on a parabola launched with a fifth
            // of the pull, offset from the container's world position; e.g. with 0.1 the first dot
            // is at t = 0.1 and the third at t = 0.3.
            Vector2 tempPullForce = _bowPullForce * 0.2f;
            Vector3 globalContainerPosition = trajectoryContainer.transform.position;
            for (int i = 0; i < trajectoryPoints.Length; ++i) {
                Transform point = trajectoryPoints[i];
                Vector3 pointPosition = plotTrajectoryAtTime(Vector2.zero, tempPullForce, trajectoryTimeDiff * (i + 1));
                point.position = globalContainerPosition + pointPosition;
            }
        }

        return didFireBow;
    }

    private void reloadBow()
    {
        // The loaded flag stops a second arrow being instantiated while one is held.
        if (_bowIsLoaded) {
            return;
        }

        _bowIsLoaded = true;
        bow_pull_arm.gameObject.transform.localEulerAngles = Vector3.zero;

        _arrowTransform = Instantiate(arrowPrefab);
        _arrowTransform.parent = bow_pull_arm.gameObject.transform;
        // The arrow sits at a fixed offset on the pull arm, so it follows the arm's aim angle
        // until fired.
        _arrowTransform.localPosition = new Vector3(0.17f, 0.05f, 0.0f);
        _arrowTransform.gameObject.SetActive(false);
        _arrowTransform.localEulerAngles = Vector3.zero;

        ArrowScript arrowScript = _arrowTransform.GetComponent<ArrowScript>();
        arrowScript.setType(arrowType);
    }

    private bool fireBow()
    {
        // Too weak a pull: the arrow is only hidden and stays loaded.
        if (_bowPullForce.magnitude < _minBowForce) {
            _arrowTransform.gameObject.SetActive(false);
            return false;
        }
        
        // The pull is scaled by 430 into a force; e.g. the maximum pull of 120 gives 51600.
        Vector2 finalForceVector = _bowPullForce * 430;
        BoxCollider2D boxCollider = _arrowTransform.GetComponent<BoxCollider2D>();
        boxCollider.enabled = true;

        ArrowScript arrowScript = _arrowTransform.GetComponent<ArrowScript>();
        arrowScript.fired = true;

        // Detached from the arm and made dynamic so physics takes over the arrow.
        _arrowTransform.parent = null;
        _arrowTransform.GetComponent<Rigidbody2D>().isKinematic = false;
        _arrowTransform.GetComponent<Rigidbody2D>().AddForce(finalForceVector);
        _arrowTransform.gameObject.SetActive(true);

        Vector3 arrowRotation = bow_pull_arm.transform.localEulerAngles;
        // if the upper body is looking to the left
        if (_currentUpperBodyDirection == BodyDirection.BodyDirectionLeft) {
            // The arm angle is local to an upper body turned 180 degrees around y, so it is
            // mirrored into world space: a 30 degree arm gives 150 degrees.
            arrowRotation.z = 180 - arrowRotation.z;
        }

        _arrowTransform.eulerAngles = arrowRotation;
        // Clearing the reference and the flag lets reloadBow create the next arrow.
        _arrowTransform = null;
        _bowIsLoaded = false;

        // Pulling stays blocked for 0.1 s after a shot.
        _allowBowPull = false;
        Invoke("allowBowPull", 0.1f);

        _sounds[0].Play();
        
        return true;
    }

    // calculate the position on the trajectory at the given time
    public Vector3 plotTrajectoryAtTime(Vector3 start, Vector3 startVelocity, float time)
    {
        // Projectile formula start + v*t + g*t*t/2, using the Physics.gravity setting.
        return start + startVelocity * time + Physics.gravity * time * time * 0.5f;
    }

    public void setArrowType(ArrowType type)
    {
        // With no arrow held, the request is dropped and arrowType keeps its old value.
        if (_arrowTransform == null) {
            return;
        }

        arrowType = type;
        ArrowScript arrowScript = _arrowTransform.GetComponent<ArrowScript>();
        arrowScript.setType(type);
    }

    public void untieRope()
    {
        ropeHandler.breakRope();
    }

    private void checkIfBowmanIsTouchingTheGround()
    {
        int lastCollidersCount = _previousCollidersCount;
        Vector2 groundCheckerPos = _groundChecker.position;
        Vector2 groundCheckerStart = groundCheckerPos + _groundCheckerCorner1;
        Vector2 groundCheckerEnd = groundCheckerPos + _groundCheckerCorner2;
        _previousCollidersCount = Physics2D.OverlapAreaNonAlloc(groundCheckerStart, groundCheckerEnd, _supportColliders, _groundMask);
        // Any change in the overlap count detaches the archer; a moving platform found below
        // re-parents him in the same pass.
        if (lastCollidersCount != _previousCollidersCount) {
            transform.parent = null;
        }

        Collider2D supportArrow = null;
        // Reset on every check, so the geared force lasts only while such a platform is underfoot.
        _gearedPlatformSpeed = 0;

        if (_previousCollidersCount == 0) {
            touchingTheGround = false;
            disableArrowSupport();
        } else if (_previousCollidersCount > 0) {
            touchingTheGround = true;
            bool supportingTheRope = false;
            for (int i = 0; i < _previousCollidersCount; ++i) {
                Collider2D otherCollider = _supportColliders[i];

                // Colliders on layers 8 or 20 count as arrows to stand on only within 50 degrees
                // of horizontal: z 200 gives 20 and is kept, while z 100 gives 100 and 80 and is
                // rejected. The highest such collider wins.
                if (otherCollider.gameObject.layer == 8 || otherCollider.gameObject.layer == 20) {
                    int angle = (int)otherCollider.transform.eulerAngles.z;
                    angle = Mathf.Abs(angle % 180);
                    float maxVariation = 50;
                    if (angle < maxVariation || 180 - angle < maxVariation) {
                        if (supportArrow == null || supportArrow.transform.position.y < otherCollider.transform.position.y) {
                            supportArrow = otherCollider;
                        }
                    }
                } else if (otherCollider.gameObject.CompareTag("MovingPlatform")) {
                    WallScript wallScript = otherCollider.gameObject.GetComponent<WallScript>();
                    // A plain platform carries the archer by parenting. A running geared platform
                    // instead pushes him with -gearSpeed * 100, with the sign flipped by
                    // changeDirection.
                    if (wallScript.type == WallScript.WallType.WallTypePlatform) {
                        transform.parent = otherCollider.transform;
                    } else if (wallScript.type == WallScript.WallType.WallTypeGearedPlatform && wallScript.startAnimationOnPlay) {
                        _gearedPlatformSpeed = -wallScript.gearSpeed * 100;
                        if (wallScript.changeDirection) {
                            _gearedPlatformSpeed *= -1;
                        }
                    }
                } else if (ropeHandler.getTargetRigidBody() == otherCollider.GetComponent<Rigidbody2D>() && ropeHandler.ropeIsTight) {
                    supportingTheRope = true;
                }
            }

            if (supportArrow != null) {
                // already sited in this collider
                if (supportArrow == _sitedOnArrow) {
                    return;
                }

                // The support collider belongs to a child of the arrow, so ArrowScript is looked
                // up on its parent.
                ArrowScript arrowS = supportArrow.transform.parent.gameObject.GetComponent<ArrowScript>();
                // arrow didn't hit a target, we need to wait until it hit a target
                if (arrowS == null || !arrowS.didHit) {
                    return;
                }

                // change the arrow to site on
                _sitedOnArrow = supportArrow;

                // Shows the support platform, marks the ladder tip as done and slows walking while
                // on the arrow.
                bowmanSupport.SetActive(true);
                UITipsScript tips = GameObject.FindGameObjectWithTag("GameController").GetComponent<TouchesScript>().uiTips;
                if (tips != null) {
                    tips.didLadder = true;
                }
                _moveVector = _slowMoveVector;
                bowmanSupport.transform.position = supportArrow.transform.position;

                // The rotation is folded toward horizontal: z between 90 and 300 loses 180, so 190
                // becomes 10.
                Vector3 arrowRotation = supportArrow.transform.eulerAngles;
                if (arrowRotation.z > 90 && arrowRotation.z < 300) {
                    arrowRotation.z -= 180;
                }

                bowmanSupport.transform.eulerAngles = arrowRotation;
                // Parented to the arrow's grandparent so the support moves with that object.
                bowmanSupport.transform.parent = supportArrow.transform.parent.parent;
            } else {
                // No arrow underfoot: the support is hidden and normal speed restored, unless the
                // archer stands on the rope's target.
                disableArrowSupport();
                if (supportingTheRope) {
                    _moveVector = _slowMoveVector;
                }
            }
        }
    }

    /// <summary>
    /// Also used by Start as the initial reset, which is where _moveVector first gets the normal
    /// force.
    /// </summary>
    private void disableArrowSupport()
    {
        bowmanSupport.SetActive(false);
        _sitedOnArrow = null;
        _moveVector = _normalMoveVector;
    }

    /// <summary>
    /// Turns each part by setting its y euler angle to 180 for left or 0 for right; Previous leaves
    /// that part and its stored direction unchanged.
    /// </summary>
    private void setWalkAndLookDirection(BodyDirection upperBodyDirection, BodyDirection legsDirection)
    {
        // set upper body direction
        if (upperBodyDirection != BodyDirection.BodyDirectionPrevious) {
            Vector3 angles = upperBody.eulerAngles;
            angles.y = (upperBodyDirection == BodyDirection.BodyDirectionLeft) ? 180 : 0;
            
            upperBody.eulerAngles = angles;
            _currentUpperBodyDirection = upperBodyDirection;
        }

        // set legs direction
        if (legsDirection != BodyDirection.BodyDirectionPrevious) {
            Vector3 angles = legs.eulerAngles;
            angles.y = (legsDirection == BodyDirection.BodyDirectionLeft) ? 180 : 0;

            legs.eulerAngles = angles;
            _currentLegsDirection = legsDirection;
        }
    }
    private void setBowArmAngle()
    {
        // Signed angle of the pull from +x, folded into the right half because the upper body's y
        // flip handles facing: 120 becomes 60, and -120 becomes 660, the same as -60.
        float angle = Vector2.Angle(_bowPullForce, Vector2.right);
        int multiplier = (_bowPullForce.y >= 0) ? 1 : -1;
        Vector3 eulerAngles = Vector3.zero;

        float zAngle = angle * multiplier;
        if (zAngle > 90.0f && zAngle <= 180.0f) {
            zAngle = 180.0f - zAngle;
        } else if (zAngle > -180.0f && zAngle <= -90.0f) {
            zAngle = 540.0f - zAngle;
        }
        eulerAngles.z = zAngle;

        bow_pull_arm.gameObject.transform.localEulerAngles = eulerAngles;
    }

    private void setHeadRotation()
    {
        if (!bow_pull_arm.enabled) {
            head.localEulerAngles = Vector3.zero;
        } else {
            Vector3 armAngle = bow_pull_arm.transform.localEulerAngles;
            // The head follows 60% of an upward arm angle. Downward angles, stored between 180 and
            // 360, move 60% of the way toward 360, so 300 becomes 336.
            if (armAngle.z < 180) {
                armAngle.z *= 0.6f;
            } else {
                armAngle.z += (360.0f - armAngle.z) * 0.6f;
            }

            head.localEulerAngles = armAngle;
        }
    }

    /// <summary>
    /// A rope counts as attached while the rope handler holds an arrow script; touching the ground
    /// overrides it.
    /// </summary>
    private bool isRopedInTheAir()
    {
        return ropeHandler.arrowScript != null && !_touchingTheGround;
    }
}
