/*
 * Drives the player each frame from PlayerInputActions. A fresh press of GetMenu toggles pause,
 * and movement goes through CharacterController.SimpleMove. A grab casts rays and connects
 * _GrabJoint to the body hit, and the player turns toward the mouse or stick direction. The input
 * actions are created in Awake and enabled only while the component is enabled. Walking into a
 * non-kinematic Rigidbody pushes it sideways, and a child Grabber forwards trigger events to the
 * OnChildTrigger methods.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
    public float _Speed = 20f;
    private AudioSource _AudioSource;
    private CharacterController _CharacterController;
    private PlayerInputActions _Input;

    public Camera _MainCamera;
    public float _SprintSpeed;
    public Collider _GrabCollider;
    public Joint _GrabJoint;

    private Vector2 _MovementInput;

    /// <summary>
    /// Built from the Grabbable layer in Awake; both grab raycasts hit only colliders on it.
    /// </summary>
    private LayerMask _InteractionMask;

    private bool _CanGrab;
    /// <summary>
    /// Set when Fire reaches 1 and cleared when it returns to 0, so each press grabs once and each
    /// release drops once.
    /// </summary>
    private bool GrabButtonDown = false;
    private bool _GrabButtonHeld;

    /// <summary>
    /// True while GetMenu is held, so holding it toggles pause only once.
    /// </summary>
    private bool PauseIsPressed = false;
    private bool PauseButtonState = false;

    /// <summary>
    /// Flipped on each new press; true freezes time and shows GameController's pause menu.
    /// </summary>
    private bool IsPaused = false;

    // Sounds

    public AudioClip _PickUpSound;
    public AudioClip _DropSound;
    private void Awake()
    {
        _CharacterController = GetComponent<CharacterController>();
        _AudioSource = GetComponent<AudioSource>();
        _Input = new PlayerInputActions();
        _InteractionMask = LayerMask.GetMask("Grabbable");

    }


    /// <summary>
    /// Counts an axis value as pressed only above 0.99, e.g. 1 counts as pressed and 0.5 does not.
    /// </summary>
    private bool InputFloatToBool(float input)
    {
        if(input > 0.99f)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    void Update()
    {
        if(InputFloatToBool(_Input.Player.GetMenu.ReadValue<float>()) && !PauseIsPressed)
        {
            PauseIsPressed = true;
            IsPaused = !IsPaused;

            if (IsPaused)
            {
                Time.timeScale = 0f;
                FindObjectOfType<GameController>().PauseMenu.SetActive(true);
            }
            else
            {
                Time.timeScale = 1f;
                FindObjectOfType<GameController>().PauseMenu.SetActive(false);
            }
        }else if (!InputFloatToBool(_Input.Player.GetMenu.ReadValue<float>()))
        {
            // Re-arms the toggle once GetMenu is released.
            PauseIsPressed = false;
        }



        // Read the movement input from the action
        _MovementInput = _Input.Player.Move.ReadValue<Vector2>();

        // Calculate the movement direction
        Vector3 movement = new Vector3(_MovementInput.x, 0, _MovementInput.y) * _Speed;
        // SimpleMove takes a speed in units per second and applies gravity itself, so full input
        // moves at _Speed, 20 by default.
        _CharacterController.SimpleMove(movement);

        //Origins of the raycasts
        Vector3 grabOrigin = transform.position + new Vector3(0, -.5f, 0);
        // The second ray starts 1.5 units along the player's local x and half a unit down, then
        // points along local -y.
        Vector3 grabOrigin2 = transform.TransformPoint(new Vector3(1.5f, -.5f, 0));

        //Show the rays when debug is on
        Debug.DrawRay(grabOrigin, transform.right, Color.red, 0.01f);
        Debug.DrawRay(grabOrigin2, -transform.up, Color.red, 0.01f);

        // The pick-up sound plays on every new press, whether or not a ray hits.
        if (_Input.Player.Fire.ReadValue<float>() == 1 && !GrabButtonDown)
        {
            _AudioSource.PlayOneShot(_PickUpSound);
            GrabButtonDown = true;

            RaycastHit hit;
            Ray ray = new Ray(grabOrigin, transform.right);

            Ray ray2 = new Ray(grabOrigin2, -transform.up);
            // Both rays reach 3 units; the forward ray wins, and the downward ray is tried only
            // when it misses.
            if (Physics.Raycast(ray, out hit, 3, _InteractionMask))
            {
                AttachItem(hit);
            }
            else if (Physics.Raycast(ray2, out hit, 3, _InteractionMask))
            {
                AttachItem(hit);
            }

        }
        // Values between 0 and 1 neither grab nor release; a release clears the joint and plays
        // the drop sound even if nothing was held.
        if (_Input.Player.Fire.ReadValue<float>() == 0 && GrabButtonDown)
        {
            DetachItem();
            GrabButtonDown = false;
        }

        if (_Input.Player.Look.activeControl != null)
        {
            // A pointer position becomes a direction from the player's screen point, e.g. the
            // mouse straight above the player gives 90 degrees and a yaw of -90.
            if (_Input.Player.Look.activeControl.name == "position")
            {
                Vector3 mousePosOnScreen = _Input.Player.Look.ReadValue<Vector2>();
                mousePosOnScreen.z = Vector3.Distance(_MainCamera.gameObject.transform.position, transform.position);

                //Calculate the direction of the mouse from the character position on screen.
                Vector3 playerPosOnScreen = Camera.main.WorldToScreenPoint(transform.position);
                mousePosOnScreen.x -= playerPosOnScreen.x;
                mousePosOnScreen.y -= playerPosOnScreen.y;

                float angle = Mathf.Atan2(mousePosOnScreen.y, mousePosOnScreen.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(new Vector3(0, -angle, 0));
            }
            else
            {
                // Other controls, such as a stick, give the direction directly and use the same
                // angle-to-yaw mapping.
                Vector2 direction = _Input.Player.Look.ReadValue<Vector2>();
                float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.Euler(0, -angle, 0);
                Debug.Log("Spin");
            }
        }
    }

   

    private void AttachItem(RaycastHit hit)
    {
        _GrabJoint.connectedBody = hit.rigidbody;
        _GrabJoint.anchor = _GrabJoint.transform.InverseTransformPoint(hit.point); //Put the anchor where the grab collider is first collided at. 
    }
    private void DetachItem()
    {
        _GrabJoint.connectedBody = null;
        _AudioSource.PlayOneShot(_DropSound);
    }

    /// <summary>
    /// Replaces the hit body's velocity with the flattened move direction times half of _Speed,
    /// e.g. up to 10 units per second at the default 20.
    /// </summary>
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Get the Rigidbody component of the object that was hit
        Rigidbody rb = hit.collider.attachedRigidbody;

        // If there's no Rigidbody, or it's kinematic, ignore it
        if (rb == null || rb.isKinematic)
        {
            return;
        }

        // Hits whose movement points mostly downward, as when standing on a body, do not push it.
        if (hit.moveDirection.y < -0.3) return;

        // Calculate the push direction
        Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);

        // Set the velocity of the Rigidbody to the push direction times our movement speed
        rb.velocity = pushDir * (_Speed * 0.5f);
    }

    public void OnChildTriggerEnter(Collider collider)
    {

    }
    public void OnChildTriggerExit(Collider collider)
    {

    }
    public void OnChildTriggerStay(Collider collider)
    {
        if (collider.CompareTag("Grabbable"))
        {
        }
    }

    /// <summary>
    /// The reads in Update only return values while the actions are enabled; Awake has created them
    /// before this runs.
    /// </summary>
    private void OnEnable()
    {
        // Enable the input
        _Input.Enable();
    }

    private void OnDisable()
    {
        // Disable the input
        _Input.Disable();
    }
}
