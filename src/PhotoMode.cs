/*
 * Free-fly photo camera: while isPhotoModeActive is set, Update sends each frame's input either to
 * keyboard and mouse control or, on mobile, to one of three touch modes (move, rotate, pinch zoom)
 * chosen by HandleMobileInput. ActivatePhotoMode switches between photo and driving by toggling
 * the car's Driveble flag, the main CAM script, the UI and the cursor lock, and it stores the
 * camera pose for a later reset. FixedUpdate finds the Player car by tag and pulls the Camera back
 * when it strays beyond maxDistanceToTarget. Positions from key, touch-move and pinch input are
 * dropped when CheckCollisions finds geometry nearby.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhotoMode : MonoBehaviour
{
    [Header("PC")]
    public float sensitivity = 1.8f;
    public float scrollSpeed = 55f;
    public float movementSpeed = 10f;
    public float boostedSpeed = 50f;
    public GameObject UIToHide;
    public GameObject exitButton;
    /// <summary>
    /// Set by ActivatePhotoMode and SkipTutorial; Update checks only this flag to decide whether to
    /// handle input.
    /// </summary>
    public bool isPhotoModeActive;
    public CAM mainCameraScript;
    public Transform cameraTransform;
    public LayerMask collisionMask;

    private Vector3 initialPosition;
    private Vector3 initialRotation;
    private float currentSpeed;
    private Vector3 deltaPosition;

    [Header("Mobile")]
    public Camera Camera;
    private Car car;
    private Transform target; //Камера следует за игроком
    public float maxDistanceToTarget; //Максимальная дистанция камеры
    private bool isMoving, isRotating, isZooming; //операции для мобилы
    private Vector3 positionVector; //направление камеры
    private Vector3 rotationVector; //вращение

    public GameObject tutorial_ui;

    /// <summary>
    /// Looks for the Player-tagged car every physics step until one is found, so ActivatePhotoMode,
    /// which uses car, can only work after that. The pull moves the Camera 1% of the remaining gap
    /// per step: 100 units away it moves 1 unit, then 0.99, easing in. It runs whether or not photo
    /// mode is active.
    /// </summary>
    void FixedUpdate()
    {
        if (car == null && GameObject.FindGameObjectWithTag("Player"))
        {
            car = GameObject.FindGameObjectWithTag("Player").GetComponent<Car>();
            target = car.transform;
        }
        //Если дистанция камеры до машины больше максимального, камера врубается и замедляется к цели
        if(car && Vector3.Distance(Camera.transform.position, car.transform.position) > maxDistanceToTarget)
            Camera.transform.position += (car.transform.position - Camera.transform.position) * 0.01f;
    }

    void Update()
    {
        if (isPhotoModeActive)
        {
            if (Application.isMobilePlatform)
            {
                // HandleMobileInput sets at most one of the three flags, so this else-if chain
                // runs only the mode it chose.
                HandleMobileInput();
                if (isMoving)
                    MoveByTouch();
                else if (isRotating)
                    RotateCameraBySwipe();
                else if (isZooming)
                    CameraZoom();
            }
            else
                HandlePCInput();
        }
    }

    /// <summary>
    /// Turning on records the pose that key B restores, stops the car from driving and hands the
    /// camera from the CAM script to this component. Turning off undoes each of those steps but
    /// does not move the camera back to the recorded pose.
    /// </summary>
    public void ActivatePhotoMode(bool active)
    {
        if (active)
        {
            initialPosition = cameraTransform.position;
            initialRotation = cameraTransform.eulerAngles;
            
            car.Driveble = false;
            exitButton.SetActive(true);
            ShowHideUI(false);
            mainCameraScript.enabled = false;
            isPhotoModeActive = true;
            // Hides and locks the cursor; HandlePCInput ignores all input while the cursor is
            // visible.
            SetCursorState(false);
        }
        else
        {
            SetCursorState(true);
            exitButton.SetActive(false);
            car.Driveble = true;
            ShowHideUI(true);
            mainCameraScript.enabled = true;
            isPhotoModeActive = false;
        }
    }

    /// <summary>
    /// Only hides the tutorial and sets the flag; the car, UI, CAM script and cursor are left as
    /// they are, so on PC, input stays ignored until something hides the cursor.
    /// </summary>
    public void SkipTutorial()
    {
        tutorial_ui.SetActive(false);
        isPhotoModeActive = true;
    }

    private void HandlePCInput()
    {
        if (Cursor.visible)
            return;

        Move();
        Rotate();
    }

    private void Move()
    {
        // Scroll moves along the camera's own forward axis, and it is applied before the collision
        // test at the end, so that test does not cover it.
        cameraTransform.Translate(Vector3.forward * Input.mouseScrollDelta.y * Time.deltaTime * scrollSpeed);

        // Keys add unit camera axes, so opposite keys cancel out and a diagonal pair gives a
        // vector about 1.41 long.
        deltaPosition = Vector3.zero;
        currentSpeed = movementSpeed;

        if (Input.GetKey(KeyCode.LeftShift))
        {
            currentSpeed = boostedSpeed;
        }

        if (Input.GetKey(KeyCode.W))
        {
            deltaPosition += cameraTransform.forward;
        }

        if (Input.GetKey(KeyCode.S))
        {
            deltaPosition -= cameraTransform.forward;
        }

        if (Input.GetKey(KeyCode.A))
        {
            deltaPosition -= cameraTransform.right;
        }

        if (Input.GetKey(KeyCode.D))
        {
            deltaPosition += cameraTransform.right;
        }

        if (Input.GetKey(KeyCode.Q))
        {
            deltaPosition += cameraTransform.up;
        }

        if (Input.GetKey(KeyCode.E))
        {
            deltaPosition -= cameraTransform.up; ;
        }

        // B restores the pose saved by ActivatePhotoMode; any move keys still held are then
        // applied from that pose below.
        if (Input.GetKey(KeyCode.B))
        {
            cameraTransform.position = initialPosition;
            cameraTransform.eulerAngles = initialRotation;
        }

        // Lerp clamps its factor to 1, so each frame moves deltaTime*currentSpeed of
        // deltaPosition, capped at the whole vector. At 60 fps with speed 10 that is about 0.17
        // units, or 10 units a second; with boost 50 at 30 fps the factor 1.67 is cut to 1, giving
        // 1 unit per frame.
        Vector3 newPosition = Vector3.Lerp(cameraTransform.position, cameraTransform.position + deltaPosition, Time.deltaTime * currentSpeed);
        if (!CheckCollisions(newPosition, 0.3f))
        {
            cameraTransform.position = newPosition;
        }
    }

    private void Rotate()
    {
        // Pitch turns about the camera's local right axis; yaw is then rebuilt from Euler angles
        // by adding to y, which turns about the world vertical. Both are scaled by sensitivity, so
        // 2 units of Mouse X at 1.8 give 3.6 degrees.
        cameraTransform.rotation *= Quaternion.AngleAxis(-Input.GetAxis("Mouse Y") * sensitivity, Vector3.right);
        cameraTransform.rotation = Quaternion.Euler(cameraTransform.eulerAngles.x, cameraTransform.eulerAngles.y + Input.GetAxis("Mouse X") * sensitivity, cameraTransform.eulerAngles.z);
    }

    private void SetCursorState(bool active)
    {
        Cursor.visible = active;
        Cursor.lockState = active ? CursorLockMode.None : CursorLockMode.Locked;
    }

    #region Mobile camera
    /// <summary>
    /// A single finger that has not moved yet starts move mode; once it moves, the mode switches to
    /// rotate and stays there for the rest of that touch. Exactly two fingers start zoom; three or
    /// more clear move and rotate without starting it.
    /// </summary>
    private void HandleMobileInput()
    {
        //определение режима работы камеры
        if (Input.touchCount == 1)
        {
            // Zoom and rotate block any change here, so after a pinch, lifting one finger keeps
            // isZooming set. CameraZoom then does nothing with one finger down until every finger
            // is lifted.
            if (!isZooming && !isRotating)
            {
                if (Input.GetTouch(0).phase != TouchPhase.Moved)
                {
                    isMoving = true;
                    isRotating = false;
                }
                else
                {
                    isMoving = false;
                    isRotating = true;
                }
            }
        }
        else
        {
            isMoving = false;
            isRotating = false;
            if (!isMoving && !isRotating && !isZooming && Input.touchCount == 2)
            {
                isZooming = true;
            }
        }
        //отпуск и остановка
        if (Input.touchCount == 0)
        {
            isMoving = false;
            isRotating = false;
            isZooming = false;
        }
    }
    //Слежение за пальцем
    public void MoveByTouch()
    {
        //координаты касания
        Vector2 touchPosition = Input.GetTouch(0).position;

        //определение положения пальца на экране
        //вверх
        if (touchPosition.y > Screen.height / 2f)
        {
            // The top or bottom half of the screen picks up or down; the side checks below run
            // later and override it.
            positionVector = new Vector3(0,1,0);
        }
        else
        {
            positionVector = new Vector3(0, -1, 0);
        }
        //вправо
        if (touchPosition.x > Screen.width / 1.2f)
        {
            // Screen.width / 1.2 is about 83% of the width, so on a 1200 px screen a touch with x
            // above 1000 moves right and one below 200 moves left.
            positionVector = new Vector3(1, 0, 0);
        }
        //влево
        if (touchPosition.x < Screen.width - Screen.width / 1.2f)
        {
            positionVector = new Vector3(-1, 0, 0);
        }
        
        // Each frame steps 0.05 units along world up or the camera's right axis, tested with a 0.5
        // ray length.
        Vector3 newPosition = Camera.transform.position + Vector3.up * positionVector.y / 20 + Camera.transform.right * positionVector.x / 20;
        if(!CheckCollisions(newPosition, 0.5f))
            cameraTransform.position = newPosition;
    }

    //Зум
    public void CameraZoom()
    {
        //зум при двух касаниях
        if (Input.touchCount == 2)
        {
            //Определение двух касаний
            Touch touchZero = Input.GetTouch(0);
            // Compares the pixel distance between the two fingers now and one frame earlier. The
            // change times 0.007 moves the camera along its forward axis, so fingers spreading by
            // 100 px move it 0.7 units forward and pinching moves it back.
            Touch touchOne = Input.GetTouch(1);

            //Определение позиций касаний на предыдущем кадре
            Vector2 prewTouchZero = touchZero.position - touchZero.deltaPosition;
            Vector2 prewTouchOne = touchOne.position - touchOne.deltaPosition;

            //Длительность касаний на предыдущем кадре
            float prewTouchDeltaMag = (prewTouchZero - prewTouchOne).magnitude;

            //Длительность касаний на этом кадре
            float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

            //Определение разницы в длительности касаний
            float deltaMagDif = touchDeltaMag - prewTouchDeltaMag;

            //Поддвигаем камеру к машине или отодвигаем
            Vector3 newPosition = Camera.transform.position + Camera.transform.forward * deltaMagDif * 0.007f;
            if(!CheckCollisions(newPosition, 0.5f))
                cameraTransform.position = newPosition;
        }
    }

    //вращение камеры при свайпе
    public void RotateCameraBySwipe()
    {
        //изменение положения при свайпе
        Vector2 deltaPosition = Input.GetTouch(0).deltaPosition * 8;
        // The swipe delta is multiplied by 8 and then divided by 100, which is 0.08 degrees per
        // pixel; horizontal swipes turn the yaw opposite to the finger.
        Camera.transform.localEulerAngles +=  new Vector3(0, -deltaPosition.x / 100,0);
        print(Camera.transform.localEulerAngles.x);
        // Upward finger motion raises x while it is at most 40 or at least 305; downward motion
        // lowers it while it is at least 310 or at most 45. Since x reads 0..360, this keeps pitch
        // near −50..+40 degrees, checked before each step is added.
        if (deltaPosition.y > 0)
        {
            if (Camera.transform.localEulerAngles.x  <= 40 || Camera.transform.localEulerAngles.x >= 305)
            {
                Camera.transform.localEulerAngles += new Vector3(deltaPosition.y / 100, 0f, 0f);
            }   
        }

        if (deltaPosition.y < 0)
        {
            if (Camera.transform.localEulerAngles.x >= 310 || Camera.transform.localEulerAngles.x <= 45)
            {
                Camera.transform.localEulerAngles += new Vector3(deltaPosition.y / 100, 0f, 0f);
            }
        }
    }
    #endregion

    /// <summary>
    /// Casts six rays of the given length along the world axes from the point, and any hit on
    /// collisionMask blocks the move; only those six directions are probed.
    /// </summary>
    public bool CheckCollisions(Vector3 position, float distance)
    {
        return Physics.Raycast(position, Vector3.back, distance, collisionMask) ||
            Physics.Raycast(position, Vector3.forward, distance, collisionMask) ||
                Physics.Raycast(position, Vector3.left, distance, collisionMask) ||
                    Physics.Raycast(position, Vector3.right, distance, collisionMask) ||
                        Physics.Raycast(position, Vector3.up, distance, collisionMask) ||
                            Physics.Raycast(position, Vector3.down, distance, collisionMask);
    }

    private void ShowHideUI(bool value)
    {
        UIToHide.SetActive(value);
    }
}
