// Stand-in for the character motor script package the game used (CharacterMotor and its
// CharacterMotorMovement), written from its callers: IMController and IMC set
// movement.desiredMovementDirection (world space, length up to 1) and the max speeds every frame and
// read grounded and groundNormal. Each frame the motor moves the CharacterController at the max speed
// for the direction (forward, sideways or backwards in the character's own frame) and lets it fall
// with gravity until it stands on something.
using UnityEngine;

[System.Serializable]
public class CharacterMotorMovement
{
    public float maxForwardSpeed = 3f;
    public float maxSidewaysSpeed = 3f;
    public float maxBackwardsSpeed = 3f;
    public Vector3 desiredMovementDirection;
}

[RequireComponent(typeof(CharacterController))]
public class CharacterMotor : MonoBehaviour
{
    public CharacterMotorMovement movement = new CharacterMotorMovement();
    public bool grounded;
    public Vector3 groundNormal = Vector3.up;

    CharacterController controller;
    float fallSpeed;

    void Awake() { controller = GetComponent<CharacterController>(); }

    void Update()
    {
        Vector3 dir = movement.desiredMovementDirection;
        if (dir.sqrMagnitude > 1f) dir.Normalize();

        // The speed along the direction: forward or backwards speed for its part along the
        // character's z axis, the sideways speed for its part along x.
        Vector3 local = transform.InverseTransformDirection(dir);
        float along = local.z >= 0f ? movement.maxForwardSpeed : movement.maxBackwardsSpeed;
        float flat = new Vector2(local.x, local.z).magnitude;
        float speed = flat > 1e-6f ? new Vector2(local.x * movement.maxSidewaysSpeed, local.z * along).magnitude / flat : along;
        Vector3 velocity = dir * speed;

        fallSpeed += Physics.gravity.y * Time.deltaTime;
        velocity.y += fallSpeed;

        groundNormal = Vector3.up;
        grounded = (controller.Move(velocity * Time.deltaTime) & CollisionFlags.Below) != 0;
        if (grounded) fallSpeed = 0f;
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (hit.normal.y > 0.5f) groundNormal = hit.normal;
    }
}
