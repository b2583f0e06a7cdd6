/*
 * Drives one traffic car through its two front WheelColliders. Each physics step, unless a hard
 * collision has marked it dead, it casts two forward sensor rays. If either ray hits a collider
 * tagged PlayerCollider, it honks, steers away and uses double motor torque. Otherwise it steers
 * toward its target transform and chooses drive or brake torque. A trigger that sees another car
 * ahead sets a one-step brake flag. ResetCar revives a reused car and repaints it.
 */
using UnityEngine;
using System.Collections;

namespace CarTraficSystem
{
    public class TrafficCar : MonoBehaviour
    {
        [Header("if don't need to change the color then rendere = null")]
        [SerializeField] private MeshRenderer vehicalMeshRenderer;
        [SerializeField] private int bodyMaterialIndex;

        [Header("Parameters")]
        [SerializeField] private Rigidbody rigidbody;
        [SerializeField] private VisibleChecker visibleChecker;

        [SerializeField] private float maxMotorTorque;
        [SerializeField] private float maxBreakTorque;
        [SerializeField] private float maxVelocity;
        [SerializeField] private float maxRotateVelocity;
        [SerializeField] private float maxWheelAngle;

        [SerializeField] private float brakingDistance;
        [SerializeField] private float wheelRotationSpeed;

        [SerializeField] private AudioSource beepAudioSource;
        [SerializeField] private float beepDuration;

        [SerializeField] private float deadCollisionForce;

        [Header("Wheels")]
        [SerializeField] private TrafficCarWheel rfWheel;

        [SerializeField] private TrafficCarWheel lfWheel;
        [Header("Sensors")]
        [SerializeField] private Transform rightSensor;

        [SerializeField] private Transform leftSensor;
        [SerializeField] private float sensorLength;
        [SerializeField] private LayerMask sensorsLayer;

        /// <summary>
        /// Set from outside, by the traffic controller when the car reaches a point. While it is
        /// null, the car keeps its steering and brakes.
        /// </summary>
        private Transform targetTransform;
        private float currentMotorTorque;
        private float currentBrakeTorque;

        /// <summary>
        /// Filled by TargetThePath and read by CalculateTorques in the same step, so that order
        /// matters.
        /// </summary>
        private Vector3 reletiveVectorToTarget;

        private bool brake;

        private bool playerOnTheRight;
        private bool playerOnTheLeft;

        private bool beep;

        private bool carIsDead;

        public VisibleChecker VisibleChecker { get => visibleChecker; }
        public Transform TargetTransform { get => targetTransform; set => targetTransform = value; }

        private void FixedUpdate ()
        {
            if (carIsDead == false)
                DriveCycle();
        }

        [ContextMenu("test")]
        public void ResetCar ()
        {
            carIsDead = false;

            if (vehicalMeshRenderer != null)
            {
                // Any hue and saturation, with brightness limited to 0.7–1 so the car is never
                // dark.
                Color color = Random.ColorHSV(0, 1, 0, 1, 0.7f, 1);

                // Renderer.materials returns this renderer's own material instances, so the shared
                // body material asset is left untouched.
                vehicalMeshRenderer.materials[bodyMaterialIndex].SetColor ("_Color", color);
            }
        }

        private void DriveCycle ()
        {
            if (CheckSensorsAndPlayerPosition ())
            {
                Beep();
                DodgePath();
                CalculateDodgeTorque();
            }
            else
            {
                TargetThePath();
                CalculateTorques();
            }

            ApplyTorques ();
            // Clearing the flag means braking for a car ahead lasts only while OnTriggerStay keeps
            // setting it each step.
            brake = false;
        }

        private bool CheckSensorsAndPlayerPosition ()
        {
            Debug.DrawRay(leftSensor.position, leftSensor.forward * sensorLength, Color.red);
            Debug.DrawRay(rightSensor.position, rightSensor.forward * sensorLength, Color.red);

            playerOnTheRight = CheckSensor(rightSensor);
            playerOnTheLeft = CheckSensor(leftSensor);

            return (playerOnTheRight || playerOnTheLeft);
        }

        private void DodgePath ()
        {

            // The right sensor is checked first, so when both sensors hit, the car steers by
            // -maxWheelAngle.
            if (playerOnTheRight)
            {
                RotateWheels(-maxWheelAngle);
                return;
            }

            if (playerOnTheLeft)
            {
                RotateWheels(maxWheelAngle);
                return;
            }
        }

        private void CalculateDodgeTorque ()
        {
            // Twice the normal torque with no brake, and no maxVelocity cap, so the car pulls away
            // from the player.
            currentMotorTorque = maxMotorTorque * 2;
            currentBrakeTorque = 0;
        }

        private bool CheckSensor (Transform sensorTransform)
        {
            // Only the first hit on sensorsLayer within sensorLength counts, so another collider
            // in front of the player hides it.
            if (Physics.Raycast(sensorTransform.position, sensorTransform.forward, out var hit, sensorLength, sensorsLayer))
                if (hit.collider.CompareTag("PlayerCollider"))
                    return true;
            return false;
        }

        private void TargetThePath ()
        {
            if (targetTransform == null)
                return;

            reletiveVectorToTarget = transform.InverseTransformPoint(targetTransform.position);

            // The angle scales with the sideways share of the target offset. For example, a local
            // offset of (3, 0, 4) has magnitude 5, giving 0.6 × maxWheelAngle, which is 18° right
            // when the maximum is 30°. A target straight ahead or behind gives 0°.
            float newAngle = reletiveVectorToTarget.x / reletiveVectorToTarget.magnitude * maxWheelAngle;
            RotateWheels(newAngle);
        }

        private void CalculateTorques ()
        {

            if (targetTransform == null)
            {
                SetupBrakeTorque();
                return;
            }

            float currentSpeed = rigidbody.velocity.magnitude;

            // Brakes on a car ahead, or when closer than brakingDistance to the target while
            // faster than maxRotateVelocity, to slow down for the turn.
            if (brake || (reletiveVectorToTarget.magnitude < brakingDistance && currentSpeed > maxRotateVelocity))
            {
                SetupBrakeTorque();
                return;
            }

            // At or above maxVelocity the car coasts with no motor torque rather than braking.
            currentMotorTorque = rigidbody.velocity.magnitude >= maxVelocity ? 0 : maxMotorTorque;
            currentBrakeTorque = 0;

        }

        private void SetupBrakeTorque ()
        {
            currentBrakeTorque = maxBreakTorque;
            currentMotorTorque = 0;
        }

        private void ApplyTorques ()
        {
            rfWheel.Wheel.motorTorque = currentMotorTorque;
            lfWheel.Wheel.motorTorque = currentMotorTorque;
            rfWheel.Wheel.brakeTorque = currentBrakeTorque;
            lfWheel.Wheel.brakeTorque = currentBrakeTorque;
        }

        private void RotateWheels(float newAngle)
        {
            // The steer angle eases toward the goal by a fraction wheelRotationSpeed × step each
            // call. For example, with a speed of 5 and a 0.02 s step, it closes 10% of the
            // remaining gap. The right wheel's angle is the one read, since both wheels are kept
            // equal.
            float angle = Mathf.LerpAngle (rfWheel.Wheel.steerAngle, newAngle, wheelRotationSpeed * Time.deltaTime);
            rfWheel.Wheel.steerAngle = angle;
            lfWheel.Wheel.steerAngle = angle;
        }

        private void Beep ()
        {
            // The flag stays set for beepDuration, so repeated detections start only one honk per
            // period.
            if (beep)
                return;
            StartCoroutine(BeepEnumerator());
        }

        private IEnumerator BeepEnumerator ()
        {
            beep = true;
            beepAudioSource.Play();
            yield return new WaitForSeconds(beepDuration);
            beep = false;
        }

        private void OnTriggerStay (Collider other)
        {

            var carComponent = other.GetComponent<TrafficCar>();
            Transform otherParentTransform = other.transform.parent;
            var carComponentInParent = otherParentTransform != null ? otherParentTransform.GetComponent<Car>() : null;

            if (carComponent != null || carComponentInParent != null)
            {
                Transform otherTransform = carComponent != null ? carComponent.transform : carComponentInParent.transform;

                // Positive local z means the other car is in front of this one; cars beside or
                // behind never trigger braking.
                if (transform.InverseTransformPoint(otherTransform.position).z > 0)
                    brake = true;
            }
        }
        
        private void OnCollisionEnter (Collision other)
        {
            // Impulse over the fixed step gives the average contact force. For example, 600 N·s /
            // 0.02 s = 30000 N, which is then compared with deadCollisionForce.
            if (other.impulse.magnitude / Time.fixedDeltaTime >= deadCollisionForce)
            {
                carIsDead = true;
                OnDead();
            }
        }

        /// <summary>
        /// Full brake is applied once. FixedUpdate then skips DriveCycle, so these torques stay in
        /// place until ResetCar clears carIsDead.
        /// </summary>
        private void OnDead ()
        {
            currentMotorTorque = 0;
            currentBrakeTorque = maxBreakTorque;
            ApplyTorques();
        }
    }
}
