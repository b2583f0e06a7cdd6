/*
 * Runs one car end to end: Awake finds its wheel colliders, sounds and effects by child path, and
 * Start builds its look from saved ObscuredPrefs, from a Mod_Manager entry, or from a received
 * car_data. Each FixedUpdate turns input into engine state, drive power, steering, brakes and
 * per-wheel friction. The input comes from the keyboard or mobile, from a NavMeshAgent chase AI,
 * or from a waypoint-following AI. RevEngineSound.pitch is used as the engine-speed state, and
 * MaxRPM/7000 is the pitch of the rev limiter. With Photon, the owner streams pose, steering,
 * wheel rpm and pitch, and other clients smooth toward them in Online. The appearance is sent once
 * as JSON through RPCs to current players and to each player who joins later. SetUpCar must run
 * Create_Livery and SetBodyMeshes before any colour call, and carData must exist before the Set*
 * loaders write into it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using CodeStage.AntiCheat.ObscuredTypes;

public class Car : MonoBehaviourPunCallbacks, IPunObservable
{
    /// <summary>
    /// Rev limit in rpm. SetPower recomputes it from StockRPM plus tuning, and every limiter check
    /// compares engine pitch to MaxRPM / 7000, so 7000 maps to pitch 1.0 and 7700 maps to 1.1.
    /// </summary>
    public int MaxRPM = 7000;
    /// <summary>
    /// Seconds ShiftUp keeps the clutch in before it changes gear. ShiftDown waits a quarter of
    /// this.
    /// </summary>
    public float ShiftTime = 0.05f;
    /// <summary>
    /// Largest front-wheel steer angle in degrees. Every steering path clamps to plus or minus this
    /// value.
    /// </summary>
    public int SteerLock = 40;
    /// <summary>
    /// When false, FixedUpdate gives no drive torque, silences the engine, holds 400 brake torque
    /// on each wheel and zeroes the inputs. Kill clears it.
    /// </summary>
    public bool Driveble = true;
    /// <summary>
    /// Receives the drifting flag each physics step while the local player drives.
    /// </summary>
    public Gameplay_UI game_manager;
    /// <summary>
    /// Key bindings. Awake replaces them with the ControlsManager copy when one exists in the
    /// scene.
    /// </summary>
    public Keys keys;
    /// <summary>
    /// Online measures remote cars against this transform to switch them between Model and LOD.
    /// </summary>
    public Transform mainCam;

    /// <summary>
    /// When true, Start only applies carData if it is set, and SetUpCar skips loading saved
    /// settings.
    /// </summary>
    public bool carPreview = false;
    /// <summary>
    /// Appearance snapshot filled by the Set* loaders while saved settings load. SendCarData
    /// serializes it for other players.
    /// </summary>
    public car_data carData;

    public string player_name;
    /// <summary>
    /// When true, Start builds the body from the Mod_Manager entry at mod_index instead of the
    /// child named Model.
    /// </summary>
    public bool MOD_CAR = false;
    public int mod_index;
    public Vinyls vinyl_manager;
    /// <summary>
    /// Filled by LoadVinyls and then handed to carData.vinyls.
    /// </summary>
    vinyl_data[] vinyls_data;

    /// <summary>
    /// Added to the mirrored x position in AddVinyl.
    /// </summary>
    public float uv_X_offset;
    public Sprite car_icon;
    public string Car_Model;
    public bool isPriceInVideoViews = false;
    public bool isPriceInRealMoney = false;
    public string priceInRealMoney;
    public string carModelToIAP;
    /// <summary>
    /// SetUpMod gives each customizable part one fifth of this value, divided by the part count.
    /// </summary>
    public int price;
    public bool AI = false;
    public bool LaunchControl = false;
    public bool RaceMode = false;
    public bool WaitMode = false;
    /// <summary>
    /// 0 or 1, flipped by ChangeControlsMode. On mobile, 1 enables tilt steering.
    /// </summary>
    public int ControlsMode = 0;
    /// <summary>
    /// Path AI: widens the radius at which a waypoint counts as reached and raises the speed
    /// allowed before braking.
    /// </summary>
    public float aggressive_factor = 0;
    public bool circuit_race = false;
    public bool drift_race = false;
    public bool sprint_race = false;
    public bool drag_race = false;
    public bool deathmatch_race = false;
    public int checkpoint;
    public int lap;

    /// <summary>
    /// The Factory_* values are written to prefs the first time a car name is set up, as its
    /// starting wheels.
    /// </summary>
    public int current_wheels;
    public int Factory_Rim;
    public float Factory_Radius;
    public float Factory_Camber;
    public float Factory_Spacer;
    public Color Factory_Color;
    /// <summary>
    /// Each entry is a part slot whose children are alternative variants. SetPart enables exactly
    /// the chosen child. Entries can be null when a mod names a part the model lacks.
    /// </summary>
    public Transform[] customize_parts;

    /// <summary>
    /// networkPosition and networkRotation are written by OnPhotonSerializeView on non-owners and
    /// are approached gradually in Online.
    /// </summary>
    [SerializeField] public Vector3 networkPosition;
    public Quaternion networkRotation;
    /// <summary>
    /// Received front and rear wheel rpm, used only to spin the visual wheels of remote cars.
    /// </summary>
    public float front_rpm;
    public float rear_rpm;

    public PhotonView photonView;
    /// <summary>
    /// Set in SetUpCar. Offline, isMine is forced true, so all physics and input code runs.
    /// </summary>
    public bool isOnline;
    public bool isMine;
    public Transform player_local;
    /// <summary>
    /// Engine pitch received from the owner. Online eases RevEngineSound toward it.
    /// </summary>
    float target_engine_pitch;
    public GameObject wheel_asset;
    /// <summary>
    /// Full body and low-detail body. Online shows one or the other for remote cars by camera
    /// distance.
    /// </summary>
    public Transform Model, LOD;
    public GameObject shadow;
    /// <summary>
    /// Rebuilt by SetBodyMeshes. The colour, neon, occlusion and mesh-collider methods walk this
    /// list.
    /// </summary>
    public List<MeshRenderer> body_meshes;
    public MeshRenderer[] brakes_meshes;
    /// <summary>
    /// Emission multipliers for brake materials, applied when braking starts and stops.
    /// </summary>
    public float brakes_low, brakes_high;
    /// <summary>
    /// Remembers whether brake emission is already set, so materials change only when braking
    /// starts or stops.
    /// </summary>
    public bool braked = false;

    public GameObject livery_canvas_prefab;
    public Canvas livery_canvas;
    public Camera livery_cam;
    public RenderTexture render_texture_temp;
    /// <summary>
    /// Target of the livery camera and texture of every Body material. OnDestroy releases it.
    /// </summary>
    public RenderTexture render_texture;
    /// <summary>
    /// Set to 1000 in Awake. FixedUpdate calls Kill once it reaches 0 or below while the car is
    /// alive.
    /// </summary>
    public float health = 0;
    public bool dead;
    /// <summary>
    /// drift_mode is a standing setting. drift_mode_active is the live state: the handbrake or low
    /// speed switches it on, and FixedUpdate switches it off once the handbrake kick fades and the
    /// slide angle is small, unless drift_mode is set.
    /// </summary>
    public bool drift_mode;
    public bool drift_mode_active;
    public bool Turbo;

    /// <summary>
    /// The chase AI unparents this agent and uses it as a moving aim point. ai_driver looks at the
    /// agent or at the next waypoint, and its local yaw becomes the steering input.
    /// </summary>
    public NavMeshAgent NavAgent;
    public Transform target_enemy;
    public Transform ai_driver;
    public Transform ai_path;
    public Transform ai_path_target;
    /// <summary>
    /// Index into ai_path's children of the waypoint being driven to.
    /// </summary>
    public int path_target_index;
    /// <summary>
    /// Random offset of up to 2 units on x and z, added to each waypoint so the aim point varies.
    /// </summary>
    public Vector3 ai_path_offset;
    /// <summary>
    /// Sensors cast 2-unit rays. A hit on a collider without a Rigidbody makes the chase AI back
    /// up.
    /// </summary>
    public Transform right_sensor;
    public Transform left_sensor;
    public bool target_selected;
    /// <summary>
    /// Snapshot of all cars taken when an AI car is set up.
    /// </summary>
    Car[] cars_targets;
    /// <summary>
    /// Chase AI back-up timer. Setting it to 1 and subtracting 0.02 per step gives 50 steps of
    /// reversing.
    /// </summary>
    public float turn_timer;

    public Gun gun;
    public GameObject guns;
    public GameObject crash_fx;
    public GameObject boom_fx;
    public ParticleSystem dead_fx;

    /// <summary>
    /// The WheelCollider and the visual wheel of each corner are siblings under one corner object
    /// that also carries the Wheel component.
    /// </summary>
    public WheelCollider FL, FR, RL, RR;
    public Transform FLWheel, FRWheel, RLWheel, RRWheel;
    /// <summary>
    /// Power curve, evaluated at engine pitch when WHP is computed.
    /// </summary>
    public AnimationCurve HP;
    /// <summary>
    /// MaxRPM as set before upgrades, captured in Awake so SetPower can recompute from it.
    /// </summary>
    public int StockRPM = 0;
    /// <summary>
    /// SHP is base power and THP is tuning power from prefs. WHP is the drive power computed each
    /// step, and it is multiplied by 14 into wheel motor torque.
    /// </summary>
    public int SHP;
    public int THP;
    public float WHP;
    /// <summary>
    /// Sampled at |drift_angle| / 90 to scale rear side grip.
    /// </summary>
    public AnimationCurve slip_curve;
    /// <summary>
    /// Rigidbody speed in m/s times 2.4. Every speed threshold in this class uses this scaled
    /// value.
    /// </summary>
    public float Speed;
    /// <summary>
    /// Average absolute rpm of the driven axle, front when DriveTrain &lt; 0.5, otherwise rear.
    /// </summary>
    public float rpm;

    /// <summary>
    /// Gear ratios. Forward gear n uses gears[n - 1], reverse (gear -1) uses gears[0], and gear 0
    /// is neutral. Higher values give more power and a lower top speed.
    /// </summary>
    [Range(0, 6f)]
    public float[] gears;
    public int gear;
    /// <summary>
    /// Torque split from 0 (all front) to 1 (all rear). Front wheels get 1 - DriveTrain and rear
    /// wheels get DriveTrain.
    /// </summary>
    public float DriveTrain;

    /// <summary>
    /// Throttle, brake, handbrake and clutch run from 0 to 1. SteerValue runs from -1 to 1, but
    /// chase AI can push it past 1.
    /// </summary>
    public float ThrottleValue;
    public float BrakeValue;
    public float EBrakeValue = 0f;
    public float SteerValue = 0f;
    public float ClutchValue = 0f;
    /// <summary>
    /// Set to 1 on the first step after the handbrake is released, then decays. While above 0 it
    /// lowers rear grip, so a released handbrake still breaks traction briefly.
    /// </summary>
    public float ebrake_kick;
    public bool ebrake_kicked;
    /// <summary>
    /// Every grip term is divided by 1 + Snow.
    /// </summary>
    public float Snow = 0;
    /// <summary>
    /// grip_increase / 70. SetFriction clamps it to ±1 and scales stiffness by 1 + grip / 2.
    /// </summary>
    public float front_grip;
    public float rear_grip;
    public bool inGarage;
    public bool AutoClutch;
    /// <summary>
    /// Body velocity in car space: x is sideways and z is forward.
    /// </summary>
    Vector3 localVel;

    /// <summary>
    /// Sideways speed over (1 + |forward speed|) times 40, clamped to ±90. For x = 5 and z = 9 it
    /// is 5 / 10 × 40 = 20.
    /// </summary>
    public float drift_angle;
    public bool AutoGearBox;
    public Transform Cam;
    /// <summary>
    /// Resting local position of the camera, captured in Awake. The chase camera eases back toward
    /// it.
    /// </summary>
    Vector3 CamTargetPos;
    float cam_angle;
    public bool FreeView;

    public Rigidbody carRigidBody;
    public AudioSource RevEngineSound;
    public AudioSource RevExhaustSound;
    public AudioSource TurboSound;
    public AudioSource FullBoostSound;
    public AudioSource BOVSound;
    public AudioSource FullBoostBOVSound;
    public AudioSource BackfireSound;
    public AudioSource RumbleSound;
    public AudioSource ShiftUpSound;
    public AudioSource ShiftDownSound;
    /// <summary>
    /// Reset whenever throttle is applied, so the blow-off plays at most once per throttle lift.
    /// </summary>
    bool BOV_played;
    bool BF_played;

    public GameObject Brakes;
    public ParticleSystem Backfire;

    /// <summary>
    /// Nitrous charge in units drained at 0.02 per step. A full 3 lasts 150 steps.
    /// </summary>
    public float NOS_Amount;
    public float NOS_Power;
    public bool NOS_Active;
    public bool NOS_Input;
    public bool NOS_installed;
    public float Max_NOS_Amount = 3;
    public float turbo_bar;

    /// <summary>
    /// True while a shift coroutine runs. It pauses the automatic gearbox and changes engine and
    /// turbo behaviour.
    /// </summary>
    public bool Shifting;
    /// <summary>
    /// Pitch removed per step while the engine bounces off the limiter.
    /// </summary>
    public float limiter_delay = 0.15f;
    public float exhaust_agressive;
    public ParticleSystem antilag_fx;
    public AudioSource antilag_sound;

    public GameObject smoke;

    /// <summary>
    /// Upgrade levels read from prefs by SetSpecs.
    /// </summary>
    public int brake_power = 0;
    public int grip_increase = 0;
    public int weight_reduce = 0;
    public float stock_mass;

    /// <summary>
    /// Most recent vinyl and its mirror from AddVinyl. Menu edits them in edit mode.
    /// </summary>
    public RectTransform current_vinyl;
    public RectTransform mirrored_vinyl;
    /// <summary>
    /// Livery canvas width times plane distance. Vinyl and damage positions in 0..1 are multiplied
    /// by it.
    /// </summary>
    public float size;

    WheelHit hitR;
    WheelHit hitL;

    /// <summary>
    /// Serializable with JsonUtility and sent to other players as the car's full appearance.
    /// </summary>
    [System.Serializable]
    public class car_data
    {
        public Data_Converter.ColorData body_color;
        public Data_Converter.ColorData chameleon_color;
        public Data_Converter.ColorData neon_color;
        public part_index[] body_parts;
        public wheels_settings wheels_data;
        public vinyl_data[] vinyls;
    }

    /// <summary>
    /// A part slot name and the index of its active variant.
    /// </summary>
    [System.Serializable]
    public class part_index
    {
        public string part_name;
        public int index;
    }

    /// <summary>
    /// Front and rear wheel tuning. Only the front rim index and front colour are stored, and
    /// receivers apply them to all four wheels.
    /// </summary>
    [System.Serializable]
    public class wheels_settings
    {
        public Data_Converter.ColorData wheels_color;
        public float front_camber;
        public float front_spacer;
        public float front_height;
        public float front_radius;
        public float rear_camber;
        public float rear_spacer;
        public float rear_height;
        public float rear_radius;
        public int wheels_index;
    }

    /// <summary>
    /// v_category uses the numbers LoadVinyls assigns: 0, 2, 3, 4 and 5. v_mirrored of 1 adds a
    /// mirrored copy.
    /// </summary>
    [System.Serializable]
    public class vinyl_data
    {
        public int v_index;
        public int v_category;
        public Vector2 v_pos;
        public float v_scale;
        public float v_rot;
        public int v_mirrored;
        public Data_Converter.ColorData v_color;
    }

    /// <summary>
    /// When an *_Axis flag is set, PC_Control reads the Input axis whose name is stored in prefs
    /// under "KEY_" plus the action name, instead of the KeyCode.
    /// </summary>
    [System.Serializable]
    public class Keys
    {
        public string[] target_keys = new string[] { "gas", "brake", "handbrake", "right", "left", "shift_up", "shift_down", "change_gearbox", "change_view", "open_map", "nitrous" };
        public KeyCode Gas1_Key;
        public KeyCode Brake1_Key;
        public KeyCode Handbrake1_Key;
        public KeyCode Right1_Key;
        public KeyCode Left1_Key;
        public KeyCode Shift_Up_Key;
        public KeyCode Shift_Down_Key;
        public KeyCode Change_Gearbox_Key;
        public KeyCode Change_View_Key;
        public KeyCode Launch_Control_Key;
        public KeyCode Headlights_Key;
        public KeyCode Open_Map_Key;
        public KeyCode Nitrous_Key;
        public bool Gas1_Axis;
        public bool Brake1_Axis;
        public bool Handbrake1_Axis;
        public bool Right1_Axis;
        public bool Left1_Axis;
        public bool steering_wheel_active;
    }

    /// <summary>
    /// Caches components by fixed child paths, so any missing child makes Find return null and the
    /// next call throw. Runs before Start, so SetUpCar can rely on every reference set here.
    /// </summary>
    private void Awake()
    {
        mainCam = Camera.main.transform;
        StockRPM = MaxRPM;
        carRigidBody = GetComponent<Rigidbody>();
        stock_mass = carRigidBody.mass;
        FL = transform.Find("FL/Collider").GetComponent<WheelCollider>();
        FR = transform.Find("FR/Collider").GetComponent<WheelCollider>();
        RL = transform.Find("RL/Collider").GetComponent<WheelCollider>();
        RR = transform.Find("RR/Collider").GetComponent<WheelCollider>();
        FLWheel = transform.Find("FL/Wheel");
        FRWheel = transform.Find("FR/Wheel");
        RLWheel = transform.Find("RL/Wheel");
        RRWheel = transform.Find("RR/Wheel");
        shadow = transform.Find("shadow").gameObject;
        // Lowers the centre of mass to 0.44 below the origin. AI cars replace this in SetUpCar.
        carRigidBody.centerOfMass = new Vector3(0, -0.44f, 0.1f);
        // Moves the body collider up 0.2 each time Awake runs on an instance.
        transform.Find("Collider").localPosition += new Vector3(0, 0.2f, 0);
        Cam = transform.Find("CAM_Physics/CAM");
        CamTargetPos = Cam.localPosition;
        // Anti-lag effects are optional, and ShotAntiLag checks for the sound before use.
        if (transform.Find("Antilag"))
        {
            antilag_fx = transform.Find("Antilag").GetComponent<ParticleSystem>();
            antilag_sound = antilag_fx.GetComponent<AudioSource>();
        }
        RevEngineSound = transform.Find("EngineSound").GetComponent<AudioSource>();
        RevExhaustSound = transform.Find("ExhaustSound").GetComponent<AudioSource>();
        ShiftUpSound = transform.Find("Shift_Up_Sound").GetComponent<AudioSource>();
        ShiftDownSound = transform.Find("Shift_Down_Sound").GetComponent<AudioSource>();
        BOVSound = transform.Find("BOV").GetComponent<AudioSource>();
        TurboSound = transform.Find("TurboWhistle").GetComponent<AudioSource>();
        // The whistle starts silent in pitch and is eased upward by FixedUpdate.
        TurboSound.pitch = 0f;
        RevEngineSound.minDistance = 3f;
        // A smoke clone is placed under each wheel collider, 0.1 below it. The front clones are
        // switched off and the rear clones stay active.
        GameObject s1 = (GameObject)Instantiate(smoke, FL.transform.position, Quaternion.identity);
        s1.transform.parent = FL.transform;
        s1.transform.localPosition += new Vector3(0, -0.1f, 0);
        s1.name = "smoke";
        s1.SetActive(false);
        GameObject s2 = (GameObject)Instantiate(smoke, FR.transform.position, Quaternion.identity);
        s2.transform.parent = FR.transform;
        s2.name = "smoke";
        s2.SetActive(false);
        s2.transform.localPosition += new Vector3(0, -0.1f, 0);
        GameObject s3 = (GameObject)Instantiate(smoke, RL.transform.position, Quaternion.identity);
        s3.transform.parent = RL.transform;
        s3.name = "smoke";
        s3.transform.localPosition += new Vector3(0, -0.1f, 0);
        GameObject s4 = (GameObject)Instantiate(smoke, RR.transform.position, Quaternion.identity);
        s4.transform.parent = RR.transform;
        s4.name = "smoke";
        s4.transform.localPosition += new Vector3(0, -0.1f, 0);
        AutoClutch = true;
        AutoGearBox = true;
        EBrakeValue = 0f;
        ClutchValue = 0f;
        // The car starts in gear 0, so this first shift engages gear 1 after ShiftTime, if the car
        // is drivable.
        StartCoroutine(ShiftUp());
        health = 1000;
        if(FindObjectOfType<ControlsManager>())
            keys = FindObjectOfType<ControlsManager>().keys;
    }

    private void Start()
    {
        // Preview cars only get received or assigned appearance data. Normal cars choose the mod
        // path or the built-in model.
        if (!carPreview)
        {
            if (!MOD_CAR)
                SetUpCar();
            else
                SetUpMod();
        }
        else if (carData != null)
            car_data_apply(carData);
    }
    /// <summary>
    /// Copies the mod's first child in as Model, shifts the four wheel rest positions by clamped
    /// mod offsets, and collects the named part slots before running the normal SetUpCar. An
    /// out-of-range mod_index gets an empty Model instead.
    /// </summary>
    public void SetUpMod()
    {
        Mod_Manager mod_manager = FindObjectOfType<Mod_Manager>();
        if (mod_index < mod_manager.mods.Count)
        {
            Model = Instantiate(mod_manager.mods[mod_index].transform.GetChild(0).gameObject).transform;
            Model.name = "Model";
            Model.parent = transform;
            Model.localPosition = Vector3.zero;
            Model.localRotation = mod_manager.mods[mod_index].transform.GetChild(0).localRotation;
            Model.localScale = mod_manager.mods[mod_index].transform.localScale;
            Model.gameObject.SetActive(true);
            // Each offset is clamped to ±1, so a mod can move wheels by at most one unit per axis.
            // A frontbase of 1.5 becomes 1.
            float front_z = Mathf.Clamp(mod_manager.car_info[mod_index].frontZ, -1, 1), rear_z = Mathf.Clamp(mod_manager.car_info[mod_index].rearZ, -1, 1);
            float front_base = Mathf.Clamp(mod_manager.car_info[mod_index].frontbase, -1, 1), rear_base = Mathf.Clamp(mod_manager.car_info[mod_index].rearbase, -1, 1);
            float front_y = Mathf.Clamp(mod_manager.car_info[mod_index].frontY, -1, 1), rear_y = Mathf.Clamp(mod_manager.car_info[mod_index].rearY, -1, 1);
            // Base offsets are negative on the left and positive on the right, so a positive base
            // widens both sides evenly.
            FL.transform.parent.GetComponent<Wheel>().default_pos += new Vector3(-front_base, front_y, front_z);
            FR.transform.parent.GetComponent<Wheel>().default_pos += new Vector3(front_base, front_y, front_z);
            RL.transform.parent.GetComponent<Wheel>().default_pos += new Vector3(-rear_base, rear_y, rear_z);
            RR.transform.parent.GetComponent<Wheel>().default_pos += new Vector3(rear_base, rear_y, rear_z);
            string[] my_parts = mod_manager.car_info[mod_index].parts;
            customize_parts = new Transform[my_parts.Length];
            // Each listed part name is matched against Model's direct children. Names with no
            // match leave a null slot.
            for (int i = 0; i < my_parts.Length; i++)
                for (int j = 0; j < Model.childCount; j++)
                    if (Model.GetChild(j).name == my_parts[i])
                    {
                        customize_parts[i] = Model.GetChild(j);
                        customize_parts[i].gameObject.AddComponent<Part_Info>();
                        // For price 10000 and 5 slots, each part gets 10000 / 5 / 5 = 400.
                        customize_parts[i].GetComponent<Part_Info>().price = (int)(price / 5f / customize_parts.Length);
                    }
        }
        else
        {
            // An empty Model lets SetBodyMeshes and the other Model users run without mod content.
            Model = new GameObject("Model").transform;
            Model.parent = transform;
            Model.localPosition = Vector3.zero;
        }
        SetUpCar();
    }
    /// <summary>
    /// Can run more than once, first from Start and again from car_data_apply. Create_Livery
    /// returns early on the second run, and the other steps redo their work.
    /// </summary>
    public void SetUpCar()
    {
        if (!Model)
            Model = transform.Find("Model");
        LOD = transform.Find("LOD");
        // AI cars drop the player camera and skidmarks and get a lower centre of mass. Their
        // NavMeshAgent is unparented so it can move on its own as an aim point.
        if (AI)
        {
            Cam.gameObject.SetActive(false);
            FL.GetComponent<WheelSkidmarks>().enabled = false;
            FR.GetComponent<WheelSkidmarks>().enabled = false;
            RL.GetComponent<WheelSkidmarks>().enabled = false;
            RR.GetComponent<WheelSkidmarks>().enabled = false;
            NavAgent.gameObject.SetActive(true);
            NavAgent.transform.parent = null;
            carRigidBody.centerOfMass = new Vector3(0, -0.45f, 0);
            cars_targets = FindObjectsOfType<Car>();
        }
        // The livery must exist and body_meshes must be filled before any body colour or neon call
        // below.
        Create_Livery();
        SetBodyMeshes();
        if (drift_mode)
            drift_mode_active = true;

        isOnline = PhotonNetwork.IsConnected;
        if (isOnline)
            isMine = photonView.IsMine;
        else
            isMine = true;

        // Remote copies show no camera, are tagged NetPlayer and have their collider off. The
        // kinematic body lets Online move them directly from network data.
        if (!isMine)
        {
            Cam.gameObject.SetActive(false);
            FL.GetComponent<WheelSkidmarks>().enabled = false;
            FR.GetComponent<WheelSkidmarks>().enabled = false;
            RL.GetComponent<WheelSkidmarks>().enabled = false;
            RR.GetComponent<WheelSkidmarks>().enabled = false;
            gameObject.tag = "NetPlayer";
            if (GameObject.FindGameObjectWithTag("Player"))
                player_local = GameObject.FindGameObjectWithTag("Player").transform;
            transform.Find("Collider").gameObject.SetActive(false);
            carRigidBody.isKinematic = true;
        }
        else if (!carPreview)
        {
            // A fresh snapshot that the loaders below fill before it is sent.
            carData = new car_data();
            var this_name = gameObject.name;
            // First setup for this car name writes factory wheels, white body, grey chameleon and
            // a blue neon, then marks the name so this runs once per name.
            if (ObscuredPrefs.GetInt(this_name + "NewCar") != 1)
            {
                ObscuredPrefs.SetInt(this_name + "FrontWheel", Factory_Rim);
                Vector3 color = new Vector3(Factory_Color.r, Factory_Color.g, Factory_Color.b);
                ObscuredPrefs.SetVector3(this_name + "FrontWheelColor", color);
                ObscuredPrefs.SetFloat(this_name + "FrontRadius", Factory_Radius);
                ObscuredPrefs.SetFloat(this_name + "FrontCamber", Factory_Camber);
                ObscuredPrefs.SetFloat(this_name + "FrontSpacer", Factory_Spacer);
                ObscuredPrefs.SetInt(this_name + "RearWheel", Factory_Rim);
                color = new Vector3(Factory_Color.r, Factory_Color.g, Factory_Color.b);
                ObscuredPrefs.SetVector3(this_name + "RearWheelColor", color);
                ObscuredPrefs.SetFloat(this_name + "RearRadius", Factory_Radius);
                ObscuredPrefs.SetFloat(this_name + "RearCamber", Factory_Camber);
                ObscuredPrefs.SetFloat(this_name + "RearSpacer", Factory_Spacer);
                ObscuredPrefs.SetInt(this_name + "Wheel" + Factory_Rim + "Owned", 1);
                ObscuredPrefs.SetVector3(this_name + "BodyColor", new Vector3(1, 1, 1));
                ObscuredPrefs.SetVector3(this_name + "BodyColorChameleon", new Vector3(0.5f, 0.5f, 0.5f));
                ObscuredPrefs.SetVector3(this_name + "NeonColor", new Vector3(0f, 0.4f, 1f));
                ObscuredPrefs.SetInt(this_name + "NewCar", 1);
            }
            // Player cars load every saved setting into the model and into carData. AI cars only
            // get a random body colour.
            if (!AI)
            {
                SetSavedColors();
                SetSavedNeonColor();
                SetPower();
                SetSpecs();
                SetAllParts();
                SetMyWheels();
                LoadVinyls();
                // Sends the loaded appearance to players already in the room. OnPlayerEnteredRoom
                // covers later arrivals.
                if (isOnline)
                    SendCarData(RpcTarget.Others, null);
            }
            else
                SetBodyColor(new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f)), new Color(0.5f, 0.5f, 0.5f));
        }
        // Both branches deactivate the guns object, so it starts hidden whatever Driveble is.
        if (Driveble)
        {
            guns.gameObject.SetActive(false);
        }
        else
            guns.gameObject.SetActive(false);
    }

    /// <summary>
    /// Adds 5 rpm per THP point to the limit, capped at 2000. THP 150 gives 7000 + 750 = 7750, and
    /// THP 500 stops at 9000. Nitrous counts as installed when its saved power is above 0, and the
    /// charge is refilled to 3.
    /// </summary>
    public void SetPower()
    {
        THP = ObscuredPrefs.GetInt(gameObject.name + "PowerIncrease");
        MaxRPM = StockRPM + System.Math.Min(Mathf.Clamp(THP * 5, 0, 2000), 2000);
        NOS_Power = ObscuredPrefs.GetInt(gameObject.name + "NOS_Power");
        NOS_Amount = 3;
        NOS_installed = ObscuredPrefs.GetInt(gameObject.name + "NOS_Power") > 0;
    }

    /// <summary>
    /// Grip bonus is level / 70, so 35 gives 0.5, which raises stiffness by 25%. Mass drops by
    /// level / 300 of stock, so 60 gives 80% of stock mass.
    /// </summary>
    public void SetSpecs()
    {
        brake_power = ObscuredPrefs.GetInt(gameObject.name + "BrakePower");
        grip_increase = ObscuredPrefs.GetInt(gameObject.name + "GripIncrease");
        weight_reduce = ObscuredPrefs.GetInt(gameObject.name + "WeightReduce");
        front_grip = grip_increase / 70.0f;
        rear_grip = grip_increase / 70.0f;
        carRigidBody.mass = stock_mass * (1 - weight_reduce / 300.0f);
    }

    /// <summary>
    /// Each car gets its own canvas and camera rendering into a private texture that body materials
    /// use as livery. It is placed 200 units below the origin, away from the scene. Computer cars
    /// use 1024 instead of 2048 to save memory. It is made once: a later SetUpCar, as received car
    /// data runs it, draws on the same livery.
    /// </summary>
    void Create_Livery()
    {
        // A second call keeps the existing canvas, so marks and vinyls already drawn stay.
        if (livery_canvas)
            return;
        int res = 2048;
        if (AI)
            res = 1024;
        render_texture = new RenderTexture(res, res, 0, RenderTextureFormat.Default);
        GameObject livery_l = Instantiate(livery_canvas_prefab, Vector3.zero + Vector3.up * -200, Quaternion.identity);
        livery_canvas = livery_l.transform.Find("Canvas").GetComponent<Canvas>();
        livery_cam = livery_l.transform.Find("Camera").GetComponent<Camera>();
        livery_cam.targetTexture = render_texture;
        // Vinyl and damage positions are fractions of the canvas, scaled by this to anchored
        // positions.
        size = livery_canvas.GetComponent<RectTransform>().sizeDelta.x * livery_canvas.planeDistance;
    }

    /// <summary>
    /// Clones the canvas's damage template at pos × size, at scale 2. The camera is switched on and
    /// scheduled off, so the mark is drawn into the livery once and then kept.
    /// </summary>
    public void Create_Damage_Mark(Vector2 pos)
    {
        livery_canvas.gameObject.SetActive(true);
        livery_cam.gameObject.SetActive(true);
        GameObject instance = (GameObject)Instantiate(livery_canvas.transform.Find("damage").gameObject, Vector3.zero, Quaternion.identity);
        instance.transform.parent = livery_canvas.transform;
        instance.transform.localScale = new Vector3(2, 2, 2);
        instance.transform.localPosition = Vector3.zero;
        instance.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x * size, pos.y * size, 0);
        instance.gameObject.SetActive(true);
        StartCoroutine(disable_livery_cam());
    }

    /// <summary>
    /// Scans vinyl slots 0 to 99 twice: first to count the slots whose category string is
    /// non-empty, then to load them. Empty slots may sit between used ones, and the data array is
    /// packed without gaps.
    /// </summary>
    public void LoadVinyls()
    {
        int vinyl_count = 0;
        for (int i = 0; i < 100; i++)
            if (ObscuredPrefs.GetString(gameObject.name + "VinylCategory" + i).Length > 0) vinyl_count++;

        if(vinyl_count > 0)
        {
            livery_canvas.gameObject.SetActive(true);
            livery_cam.gameObject.SetActive(true);
            vinyls_data = new vinyl_data[vinyl_count];
            int n = 0;
            for (int i = 0; i < 100; i++)
            {
                if (ObscuredPrefs.GetString(gameObject.name + "VinylCategory" + i).Length > 0)
                {
                    int vinyl = (ObscuredPrefs.GetInt(gameObject.name + "VinylIndex" + i));
                    string vinyl_category = ObscuredPrefs.GetString(gameObject.name + "VinylCategory" + i);
                    Vector2 pos = ObscuredPrefs.GetVector2(gameObject.name + "VinylPos" + i);
                    float scale = ObscuredPrefs.GetFloat(gameObject.name + "VinylScale" + i);
                    float rot = ObscuredPrefs.GetFloat(gameObject.name + "VinylRot" + i);
                    int mirror = ObscuredPrefs.GetInt(gameObject.name + "VinylMirrored" + i);
                    Vector3 clr = ObscuredPrefs.GetVector3(gameObject.name + "VinylColor" + i);
                    Color color = new Color(clr.x, clr.y, clr.z, 1);
                    // Maps saved category names to numbers. An unknown name stays 0, the shapes
                    // list.
                    int v_c = 0;
                    if (vinyl_category == "shapes") v_c = 0;
                    if (vinyl_category == "logos") v_c = 2;
                    if (vinyl_category == "patterns") v_c = 3;
                    if (vinyl_category == "other") v_c = 4;
                    if (vinyl_category == "emojis") v_c = 5;
                    // edit_mode is false here, so each mirror copy is parented to its original
                    // vinyl.
                    AddVinyl(vinyl, v_c, pos, rot, scale, color, mirror, false);
                    vinyls_data[n] = new vinyl_data();
                    vinyls_data[n].v_index = vinyl;
                    vinyls_data[n].v_category = v_c;
                    vinyls_data[n].v_pos = pos;
                    vinyls_data[n].v_rot = rot;
                    vinyls_data[n].v_scale = scale;
                    vinyls_data[n].v_mirrored = mirror;
                    vinyls_data[n++].v_color = Data_Converter.Encode(color);
                }
            }
            // Only set when at least one vinyl exists. The camera is turned off shortly after,
            // leaving the vinyls baked into the texture.
            carData.vinyls = vinyls_data;
            StartCoroutine(disable_livery_cam());
        }
    }

    /// <summary>
    /// True only for an existing list and an index inside it.
    /// </summary>
    private static bool VinylIndexInRange(IList<Sprite> sprites, int index)
    {
        return sprites != null && index >= 0 && index < sprites.Count;
    }

    /// <summary>
    /// Returns without drawing when the index is outside the chosen category's sprite list. A
    /// category number outside 0 and 2 to 5 passes the check and the clone keeps the template's
    /// sprite. Otherwise it clones the damage template under the vinyls node and sets position,
    /// rotation, scale, sprite and colour.
    /// </summary>
    public void AddVinyl(int vinyl, int vinyl_category, Vector2 pos, float rotation, float scale, Color color, int mirror, bool edit_mode)
    {
        if ((vinyl_category == 0 && !VinylIndexInRange(vinyl_manager.shapes, vinyl)) ||
            (vinyl_category == 2 && !VinylIndexInRange(vinyl_manager.logos, vinyl)) ||
            (vinyl_category == 3 && !VinylIndexInRange(vinyl_manager.patterns, vinyl)) ||
            (vinyl_category == 4 && !VinylIndexInRange(vinyl_manager.other, vinyl)) ||
            (vinyl_category == 5 && !VinylIndexInRange(vinyl_manager.emojis, vinyl)))
            return;
        GameObject instance = (GameObject)Instantiate(livery_canvas.transform.Find("damage").gameObject, Vector3.zero, Quaternion.identity);
        instance.name = "Vinyl" + vinyl;
        instance.transform.parent = livery_canvas.transform.Find("vinyls");
        // Saved scale is divided by 4, so a scale of 2 gives 0.5.
        instance.transform.localScale = new Vector3(scale / 4, scale / 4, 1);
        instance.transform.localPosition = Vector3.zero;
        instance.GetComponent<RectTransform>().anchoredPosition = new Vector3(pos.x * size, pos.y * size, 0);
        instance.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, rotation);
        if (vinyl_category == 0) instance.GetComponent<Image>().sprite = vinyl_manager.shapes[vinyl];
        if (vinyl_category == 2) instance.GetComponent<Image>().sprite = vinyl_manager.logos[vinyl];
        if (vinyl_category == 3) instance.GetComponent<Image>().sprite = vinyl_manager.patterns[vinyl];
        if (vinyl_category == 4) instance.GetComponent<Image>().sprite = vinyl_manager.other[vinyl];
        if (vinyl_category == 5) instance.GetComponent<Image>().sprite = vinyl_manager.emojis[vinyl];
        instance.GetComponent<Image>().color = color;
        instance.gameObject.SetActive(true);
        // Cleared first so a mirror from an earlier call is never passed on.
        mirrored_vinyl = null;
        if (mirror == 1)
        {
            mirrored_vinyl = Instantiate(instance).GetComponent<RectTransform>();
            mirrored_vinyl.name = "Vinyl" + vinyl + "Mirror";
            mirrored_vinyl.transform.parent = livery_canvas.transform.Find("vinyls");
            // A negative x scale flips the image. x is reflected as 1 - pos.x + uv_X_offset, so
            // pos.x 0.3 with offset 0 lands at 0.7. Rotation is negated to match the flip.
            mirrored_vinyl.transform.localScale = new Vector3(-scale / 4, scale / 4, 1);
            mirrored_vinyl.transform.localPosition = Vector3.zero;
            float r_x = 1 - pos.x + uv_X_offset;
            mirrored_vinyl.GetComponent<RectTransform>().anchoredPosition = new Vector3(r_x * size, pos.y * size, 0);
            mirrored_vinyl.GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, -rotation);
        }
        current_vinyl = instance.GetComponent<RectTransform>();
        // Edit mode leaves the camera running and gives Menu the new RectTransforms to manipulate.
        // Outside edit mode the mirror is parented to the original, keeping its world placement
        // but moving and being removed with it.
        if (edit_mode)
        {
            livery_canvas.gameObject.SetActive(true);
            livery_cam.gameObject.SetActive(true);
            FindObjectOfType<Menu>().car_vinyl = current_vinyl;
            if (mirrored_vinyl)
                FindObjectOfType<Menu>().car_vinyl_mirrored = mirrored_vinyl;

            FindObjectOfType<Menu>().ResetVinylColor();
        }
        else if (mirror == 1)
        {
            mirrored_vinyl.transform.parent = current_vinyl.transform;
        }
    }

    /// <summary>
    /// Waits 0.1 s so the livery camera renders at least once into the texture. Then the canvas and
    /// camera are switched off, and the texture keeps the last image.
    /// </summary>
    public IEnumerator disable_livery_cam()
    {
        yield return new WaitForSeconds(0.1f);
        livery_canvas.gameObject.SetActive(false);
        livery_cam.gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaves the livery live until disable_livery_cam runs.
    /// </summary>
    public void enable_livery_cam()
    {
        livery_canvas.gameObject.SetActive(true);
        livery_cam.gameObject.SetActive(true);
    }

    /// <summary>
    /// The livery canvas root is a separate scene object and is destroyed with the car, and so is
    /// its render texture.
    /// </summary>
    void OnDestroy()
    {
        if (livery_canvas)
            Destroy(livery_canvas.transform.parent.gameObject);
        Destroy(render_texture);
    }

    /// <summary>
    /// Rebuilds the list from the LOD renderer and from renderers up to three levels under Model.
    /// Renderers deeper than that are not included.
    /// </summary>
    void SetBodyMeshes()
    {
        body_meshes = new List<MeshRenderer>();
        if (LOD.GetComponent<MeshRenderer>())
            body_meshes.Add(LOD.GetComponent<MeshRenderer>());
        for (int i = 0; i < Model.childCount; i++)
        {
            if (Model.GetChild(i).GetComponent<MeshRenderer>())
                body_meshes.Add(Model.GetChild(i).GetComponent<MeshRenderer>());
            if (Model.GetChild(i).childCount > 0)
            {
                for (int j = 0; j < Model.GetChild(i).childCount; j++)
                {
                    if (Model.GetChild(i).GetChild(j).GetComponent<MeshRenderer>())
                        body_meshes.Add(Model.GetChild(i).GetChild(j).GetComponent<MeshRenderer>());
                    if (Model.GetChild(i).GetChild(j).childCount > 0)
                    {
                        for (int k = 0; k < Model.GetChild(i).GetChild(j).childCount; k++)
                        {
                            if (Model.GetChild(i).GetChild(j).GetChild(k).GetComponent<MeshRenderer>())
                                body_meshes.Add(Model.GetChild(i).GetChild(j).GetChild(k).GetComponent<MeshRenderer>());
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes the car kinematic, switches off the box collider and adds a MeshCollider to each body
    /// mesh except the LOD. RemoveMeshColliders undoes exactly this, so the two are used as a pair.
    /// </summary>
    public void CreateMeshColliders()
    {
        carRigidBody.isKinematic = true;
        transform.Find("Collider").gameObject.SetActive(false);
        for (int i = 0; i < body_meshes.Count; i++)
            if (body_meshes[i] != LOD.GetComponent<MeshRenderer>())
                body_meshes[i].gameObject.AddComponent<MeshCollider>();
    }

    public void RemoveMeshColliders()
    {
        carRigidBody.isKinematic = false;
        transform.Find("Collider").gameObject.SetActive(true);
        for (int i = 0; i < body_meshes.Count; i++)
            if (body_meshes[i] != LOD.GetComponent<MeshRenderer>())
                Destroy(body_meshes[i].gameObject.GetComponent<MeshCollider>());
    }

    /// <summary>
    /// Needs carData to exist. Colours are both applied and recorded for sending.
    /// </summary>
    public void SetSavedColors()
    {
        Vector3 body_clr = ObscuredPrefs.GetVector3(gameObject.name + "BodyColor");
        Color body_c = new Color(body_clr.x, body_clr.y, body_clr.z);
        Vector3 cham_clr = ObscuredPrefs.GetVector3(gameObject.name + "BodyColorChameleon");
        Color ch_c = new Color(cham_clr.x, cham_clr.y, cham_clr.z);
        SetBodyColor(body_c, ch_c);
        carData.body_color = Data_Converter.Encode(body_c);
        carData.chameleon_color = Data_Converter.Encode(ch_c);
    }

    public void SetSavedNeonColor()
    {
        Vector3 clr_v = ObscuredPrefs.GetVector3(gameObject.name + "NeonColor");
        Color color = new Color(clr_v.x, clr_v.y, clr_v.z);
        SetBodyNeon(color);
        carData.neon_color = Data_Converter.Encode(color);
    }

    /// <summary>
    /// Body colour goes onto the livery canvas's color image and is baked into the texture. Body
    /// materials get white as the main colour, the chameleon colour and the livery texture. Reading
    /// renderer.materials gives each renderer its own material instances, so only this car changes.
    /// </summary>
    public void SetBodyColor(Color color, Color chameleon)
    {
        livery_canvas.gameObject.SetActive(true);
        livery_cam.gameObject.SetActive(true);
        livery_canvas.transform.Find("color").GetComponent<Image>().color = color;
        for (int i = 0; i < body_meshes.Count; i++)
            for (int j = 0; j < body_meshes[i].materials.Length; j++)
                if (body_meshes[i].materials[j].name.Contains("Body"))
                {
                    body_meshes[i].materials[j].SetColor("MainColor", Color.white);
                    body_meshes[i].materials[j].SetColor("Chameleon", chameleon);
                    body_meshes[i].materials[j].SetTexture("Livery", render_texture);
                }
        StartCoroutine(disable_livery_cam());
    }

    /// <summary>
    /// Multiplies the colour by 3, so the default (0, 0.4, 1) becomes (0, 1.2, 3), brighter than
    /// the 0..1 range.
    /// </summary>
    public void SetBodyNeon(Color color)
    {
        for (int i = 0; i < body_meshes.Count; i++)
            for (int j = 0; j < body_meshes[i].materials.Length; j++)
                if (body_meshes[i].materials[j].name.Contains("Neon"))
                    body_meshes[i].materials[j].SetColor("NeonColor", color * 3f);
        StartCoroutine(disable_livery_cam());
    }

    /// <summary>
    /// Kill calls this with 1.
    /// </summary>
    public void SetBodyOcclusion(float intensity)
    {
        for (int i = 0; i < body_meshes.Count; i++)
            for (int j = 0; j < body_meshes[i].materials.Length; j++)
                if (body_meshes[i].materials[j].name.Contains("Body"))
                    body_meshes[i].materials[j].SetFloat("_OcclusionStrength", intensity);
    }

    /// <summary>
    /// Reads each slot's variant from prefs under car name plus part name. A missing key reads as
    /// 0, the first variant. Null slots stay null in body_parts, and car_data_apply skips them.
    /// </summary>
    public void SetAllParts()
    {
        part_index[] body_parts = new part_index[customize_parts.Length];
        for (int i = 0; i < customize_parts.Length; i++)
            if (customize_parts[i])
            {
                string part_name = customize_parts[i].name;
                int index = ObscuredPrefs.GetInt(gameObject.name + customize_parts[i].name);
                SetPart(part_name, index);
                body_parts[i] = new part_index();
                body_parts[i].part_name = part_name;
                body_parts[i].index = index;
            }
        carData.body_parts = body_parts;
    }

    /// <summary>
    /// Activates the child at index and deactivates the others, so an index past the last child
    /// hides every variant. Parts flagged as affecting the wheels set the wide-body flag per axle
    /// from the chosen variant, then every wheel reloads its saved adjustment.
    /// </summary>
    public void SetPart(string name, int index)
    {
        for (int i = 0; i < customize_parts.Length; i++)
            if (customize_parts[i] && customize_parts[i].name == name)
            {
                Part_Info info = customize_parts[i].GetComponent<Part_Info>();
                for (int j = 0; j < customize_parts[i].childCount; j++)
                {
                    if (j == index)
                    {
                        customize_parts[i].GetChild(j).gameObject.SetActive(true);

                        if (info.wheel_affects)
                        {
                            if (info.front_wide_body)
                            {
                                if (info.part_wide[j])
                                {
                                    FL.transform.parent.GetComponent<Wheel>().wide_body = true;
                                    FR.transform.parent.GetComponent<Wheel>().wide_body = true;
                                }
                                else
                                {
                                    FL.transform.parent.GetComponent<Wheel>().wide_body = false;
                                    FR.transform.parent.GetComponent<Wheel>().wide_body = false;
                                }
                            }
                            if (info.rear_wide_body)
                            {
                                if (info.part_wide[j])
                                {
                                    RL.transform.parent.GetComponent<Wheel>().wide_body = true;
                                    RR.transform.parent.GetComponent<Wheel>().wide_body = true;
                                }
                                else
                                {
                                    RL.transform.parent.GetComponent<Wheel>().wide_body = false;
                                    RR.transform.parent.GetComponent<Wheel>().wide_body = false;
                                }
                            }
                            FL.transform.parent.GetComponent<Wheel>().LoadSavedAdjust();
                            FR.transform.parent.GetComponent<Wheel>().LoadSavedAdjust();
                            RL.transform.parent.GetComponent<Wheel>().LoadSavedAdjust();
                            RR.transform.parent.GetComponent<Wheel>().LoadSavedAdjust();

                        }
                        // Rear bumper variants may carry a pos marker, and the exhaust is moved
                        // onto it.
                        if (name == "Rear Bumper")
                            if (customize_parts[i].GetChild(j).Find("pos"))
                                Model.Find("Exhaust").transform.position = customize_parts[i].GetChild(j).Find("pos").position;
                    }
                    else
                        customize_parts[i].GetChild(j).gameObject.SetActive(false);
                }
            }
    }

    /// <summary>
    /// Rims go first, then colours, then saved adjustments, then the network snapshot. Colour
    /// vectors are limited to length 3, so (3, 3, 3), of length 5.2, is scaled to about (1.73,
    /// 1.73, 1.73).
    /// </summary>
    public void SetMyWheels()
    {
        SetFrontWheels(ObscuredPrefs.GetInt(gameObject.name + "FrontWheel"));
        SetRearWheels(ObscuredPrefs.GetInt(gameObject.name + "RearWheel"));
        SetFrontWheelsColor(Vector3.ClampMagnitude(ObscuredPrefs.GetVector3(gameObject.name + "FrontWheelColor"), 3));
        SetRearWheelsColor(Vector3.ClampMagnitude(ObscuredPrefs.GetVector3(gameObject.name + "RearWheelColor"), 3));
        LoadWheelsAdjust();
        SetWheelData();
    }

    /// <summary>
    /// Reads the saved wheel settings again into carData.wheels_data. Only the front colour and
    /// front rim are included.
    /// </summary>
    public void SetWheelData()
    {
        wheels_settings w = new wheels_settings();
        Vector3 clr_v = ObscuredPrefs.GetVector3(gameObject.name + "FrontWheelColor");
        Color color = new Color(clr_v.x, clr_v.y, clr_v.z);
        w.wheels_color = Data_Converter.Encode(color);
        w.wheels_index = ObscuredPrefs.GetInt(gameObject.name + "FrontWheel");
        w.front_camber = ObscuredPrefs.GetFloat(gameObject.name + "FrontCamber");
        w.front_height = ObscuredPrefs.GetFloat(gameObject.name + "FrontHeight");
        w.front_radius = ObscuredPrefs.GetFloat(gameObject.name + "FrontRadius");
        w.front_spacer = ObscuredPrefs.GetFloat(gameObject.name + "FrontSpacer");
        w.rear_camber = ObscuredPrefs.GetFloat(gameObject.name + "RearCamber");
        w.rear_height = ObscuredPrefs.GetFloat(gameObject.name + "RearHeight");
        w.rear_radius = ObscuredPrefs.GetFloat(gameObject.name + "RearRadius");
        w.rear_spacer = ObscuredPrefs.GetFloat(gameObject.name + "RearSpacer");
        carData.wheels_data = w;
    }

    /// <summary>
    /// The Wheel component sits on each collider's parent. These helpers apply one rim or colour to
    /// an axle pair.
    /// </summary>
    public void SetFrontWheels(int index)
    {
        FL.transform.parent.GetComponent<Wheel>().SetRim(index);
        FR.transform.parent.GetComponent<Wheel>().SetRim(index);
    }
    public void SetRearWheels(int index)
    {
        RL.transform.parent.GetComponent<Wheel>().SetRim(index);
        RR.transform.parent.GetComponent<Wheel>().SetRim(index);
    }
    public void SetFrontWheelsColor(Vector3 clr)
    {
        FL.transform.parent.GetComponent<Wheel>().LoadColor(clr);
        FR.transform.parent.GetComponent<Wheel>().LoadColor(clr);
    }
    public void SetRearWheelsColor(Vector3 clr)
    {
        RL.transform.parent.GetComponent<Wheel>().LoadColor(clr);
        RR.transform.parent.GetComponent<Wheel>().LoadColor(clr);
    }
    /// <summary>
    /// Every wheel reloads its own saved radius, camber, height and spacer.
    /// </summary>
    public void LoadWheelsAdjust()
    {
        FL.transform.parent.GetComponent<Wheel>().LoadSavedAdjust();
        FR.transform.parent.GetComponent<Wheel>().LoadSavedAdjust();
        RL.transform.parent.GetComponent<Wheel>().LoadSavedAdjust();
        RR.transform.parent.GetComponent<Wheel>().LoadSavedAdjust();
    }

    /// <summary>
    /// Computes shared motion values first, then, for the owner only, updates engine state, power,
    /// brakes, steering, input or AI, gearbox, visual wheels and friction. Online then runs for
    /// every car.
    /// </summary>
    void FixedUpdate()
    {
        // Scaled speed: 10 m/s gives 24.
        Speed = carRigidBody.velocity.magnitude * 2.4f;
        localVel = transform.InverseTransformDirection(carRigidBody.velocity);
        drift_angle = Mathf.Clamp((localVel.x / (1 + Mathf.Abs(localVel.z))) * 40, -90, 90);
        if (isMine)
        {
            if (AI)
            {
                // AI bodies are hidden while behind the main camera (viewport z ≤ 0). A dead car's
                // smoke is hidden and shown with the body.
                if (Camera.main.WorldToViewportPoint(transform.position).z > 0)
                {
                    if (!Model.gameObject.activeInHierarchy)
                    {
                        if (dead)
                            dead_fx.gameObject.SetActive(true);
                        Model.gameObject.SetActive(true);
                    }
                }
                else if (Model.gameObject.activeInHierarchy)
                {
                    if (dead)
                        dead_fx.gameObject.SetActive(false);
                    Model.gameObject.SetActive(false);
                }
            }

            if (Driveble)
            {
                // Engine-side speed comes from the driven axle's average wheel rpm.
                if (DriveTrain < 0.5f)
                    rpm = (System.Math.Abs(FL.rpm) + System.Math.Abs(FR.rpm)) / 2;
                else
                    rpm = (System.Math.Abs(RL.rpm) + System.Math.Abs(RR.rpm)) / 2;

                // In neutral, throttle rolls the body about its forward axis, so revving rocks the
                // car.
                if (gear == 0)
                    carRigidBody.AddTorque(transform.forward * ThrottleValue * -1000, ForceMode.Force);
            }

            if (Driveble)
            {
                // The turbo whistle's volume and pitch ease toward values set by throttle and
                // engine pitch, and fall off when throttle is released or during a shift.
                if (Turbo)
                {
                    if (ThrottleValue > 0.01f && !Shifting)
                    {
                        TurboSound.volume = Mathf.Lerp(TurboSound.volume, (0.2f + ThrottleValue / 1.2f) * Mathf.Clamp(RevEngineSound.pitch - 0.3f, 0.05f, 0.85f), 0.1f);
                        TurboSound.pitch = Mathf.Lerp(TurboSound.pitch, (RevEngineSound.pitch) * 2.2f, 0.04f);
                        if (BOVSound.volume > 0)
                            BOVSound.volume = Mathf.Lerp(BOVSound.volume, 0, 0.1f);
                    }
                    else
                    {
                        TurboSound.volume = Mathf.Lerp(TurboSound.volume, 0.01f, 0.08f);
                        TurboSound.pitch = Mathf.Lerp(TurboSound.pitch, RevEngineSound.pitch * 0.4f, 0.012f);
                    }
                    FullBoostSound.pitch = 0.7f + TurboSound.pitch * 0.3f;
                    // Full-boost sound rises only with throttle, an engaged clutch, whistle volume
                    // above 0.16 and engine pitch above 0.45. Otherwise it fades.
                    if (ThrottleValue > 0 && ClutchValue < 0.1f)
                    {
                        if (TurboSound.volume > 0.16f)
                        {
                            if (RevEngineSound.pitch > 0.45)
                                FullBoostSound.volume = Mathf.Lerp(FullBoostSound.volume, 0.5f, 0.04f);
                            else
                                FullBoostSound.volume = Mathf.Lerp(FullBoostSound.volume, 0, 0.2f);
                        }
                        else
                            FullBoostSound.volume = Mathf.Lerp(FullBoostSound.volume, 0, 0.2f);
                    }
                    else
                        FullBoostSound.volume = Mathf.Lerp(FullBoostSound.volume, 0, 0.2f);
                    // Lifting the throttle fires the blow-off once. Pressing it re-arms both
                    // effects.
                    if (ThrottleValue > 0)
                    {
                        BOV_played = false;
                        BF_played = false;
                    }
                    else
                    {
                        BOV();
                    }
                }
                else
                    TurboSound.volume = 0;
            }

            // At pitch 1 and full throttle the volume is 1 × 0.5 × 2.5 = 1.25, clamped to 0.1..2.
            if (Driveble)
                RevEngineSound.volume = Mathf.Clamp(RevEngineSound.pitch * 0.5f * (0.5f + ThrottleValue * 2), 0.1f, 2f);
            else
                RevEngineSound.volume = 0f;
            // Engine model in a forward gear: pitch is the engine's speed, and the limiter pitch
            // is MaxRPM / 7000.
            if (Driveble)
            {
                if (gear > 0)
                {
                    if (!Shifting)
                    {
                        // Below the limiter, a slipping clutch draws the pitch toward a value
                        // derived from wheel rpm and gear ratio.
                        if (RevEngineSound.pitch < MaxRPM / 7000.0f)
                        {
                            if (ClutchValue > 0)
                            {
                                if (ClutchValue < 0.98f)
                                {
                                    // Target pitch is (1 - clutch) × (1 + rpm/9) / (145 / ratio).
                                    // With clutch 0.5, rpm 900 and ratio 3 it is 0.5 × 101 / 48.3
                                    // ≈ 1.04, clamped to 0.1..limit + 0.15, and pitch moves 8%
                                    // toward it.
                                    RevEngineSound.pitch = Mathf.Lerp(RevEngineSound.pitch, Mathf.Clamp((1 - ClutchValue) * ((1 + rpm / 9) / (145 / gears[gear - 1])), 0.1f, MaxRPM / 7000.0f + 0.15f), 0.08f);
                                    // The random 0.96 to 1.1 factor makes the point where the
                                    // engine bounces off the limiter vary a little.
                                    if (RevEngineSound.pitch < MaxRPM / 7000.0f * Random.Range(0.96f, 1.1f))
                                        RevEngineSound.pitch += ThrottleValue / 22.0f * ClutchValue * 2.3f;
                                    else
                                    {
                                        RevEngineSound.volume = 0.3f;
                                        RevEngineSound.pitch -= (0.05f * Random.Range(0.8f, 1.8f));
                                        if (Random.Range(0, 3) == 2 && RevEngineSound.pitch > 0.7f)
                                            ShotBackFire();
                                        ShotAntiLag();
                                    }
                                }
                                else
                                {
                                    // With the clutch almost fully in, the engine revs freely from
                                    // throttle alone.
                                    if (RevEngineSound.pitch < MaxRPM / 7000.0f)
                                    {
                                        if (ThrottleValue > 0.1f)
                                            RevEngineSound.pitch += ThrottleValue / 22.0f * 0.5f;
                                        else if (RevEngineSound.pitch > 0.1f)
                                            RevEngineSound.pitch -= 0.01f;
                                    }
                                    else
                                    {
                                        RevEngineSound.volume = 0.3f;
                                        RevEngineSound.pitch -= 0.1f;
                                        if (Random.Range(0, 3) == 2 && RevEngineSound.pitch > 0.7f)
                                            ShotBackFire();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // At or above the limiter pitch, the engine bounces back by
                            // limiter_delay each step.
                            RevEngineSound.volume = 0.3f;
                            RevEngineSound.pitch -= limiter_delay;
                            FL.brakeTorque = (1 - DriveTrain) * 2000;
                            FR.brakeTorque = (1 - DriveTrain) * 2000;
                            RL.brakeTorque = DriveTrain * 2000;
                            RR.brakeTorque = DriveTrain * 2000;
                        }
                    }
                    else
                    {
                        // During a shift the pitch falls 0.013 per step. Backfires are more likely
                        // with launch control, at 1 in 8 instead of 1 in 30.
                        if (RevEngineSound.pitch > 0.15)
                        {
                            RevEngineSound.volume = 0.3f;
                            RevEngineSound.pitch -= 0.013f;
                            if (LaunchControl)
                            {
                                if (Random.Range(0, 8) == 4 && RevEngineSound.pitch > 0.7f)
                                    ShotBackFire();
                            }
                            else
                            {
                                if (Random.Range(0, 30) == 15 && RevEngineSound.pitch > 0.7f)
                                    ShotBackFire();
                            }
                        }
                    }
                    // Nitrous raises pitch a little each step and emits blue-tinted exhaust
                    // flames.
                    if (NOS_Active && ThrottleValue > 0)
                    {
                        RevEngineSound.pitch += 0.01f;
                        Color c = new Color(0.4f, 0.4f, 1f, 0.2f);
                        Backfire.startColor = c;
                        Backfire.transform.GetChild(0).GetComponent<ParticleSystem>().startColor = c;
                        Backfire.Emit(1);
                        Backfire.transform.GetChild(0).GetComponent<ParticleSystem>().Emit(1);
                    }
                    // The clutch re-engages geometrically. In first gear below speed 10 the factor
                    // is 0.2, so 1 becomes 0.8 then 0.64. Otherwise the factor is 0.4.
                    if (gear == 1)
                    {
                        if (Speed < 10)
                            ClutchValue = Mathf.Lerp(ClutchValue, 0, 0.2f);
                        else
                            ClutchValue = Mathf.Lerp(ClutchValue, 0, 0.4f);
                    }
                    else
                        ClutchValue = Mathf.Lerp(ClutchValue, 0, 0.4f);
                    // The kick is armed on the first step with the handbrake released, so
                    // ebrake_kicked keeps it from re-arming until the handbrake is pulled again.
                    if (ebrake_kick > 0)
                        ebrake_kick -= 0.01f;
                    if (EBrakeValue == 0)
                    {
                        if (!ebrake_kicked)
                        {
                            ebrake_kick = 1;
                            ebrake_kicked = true;
                        }
                    }
                    else
                        ebrake_kicked = false;

                    // Power is given only while wheel rpm is below the gear's top: with ratio 3
                    // and MaxRPM 7000 the limit is 150 / 3 = 50, so rpm must stay under 490. Above
                    // that, WHP is -30 as engine braking.
                    if (gear >= 0)
                        if (1 + rpm / 10 < 150 / gears[gear - 1] * (MaxRPM / 7000.0f))
                        {
                            if (gear == 1)
                            {
                                // First gear under speed 20 uses a launch formula. With SHP 200,
                                // THP 0, clutch 0 and full throttle it gives 200 × 2 / 2 = 200 at
                                // rest and 200 × 1.25 / 2 = 125 at speed 15.
                                if (Speed > 20)
                                {
                                    if (!NOS_Active)
                                        WHP = (1 - ClutchValue) * ThrottleValue * (SHP + THP) * (1 + FullBoostSound.volume / 4) * (0.1f + gears[gear - 1] / 6) * HP.Evaluate(RevEngineSound.pitch);
                                    else
                                        WHP = (1 - ClutchValue) * ThrottleValue * (SHP + THP + NOS_Power * 1.5f) * (1 + FullBoostSound.volume / 4) * (0.1f + gears[gear - 1] / 6) * HP.Evaluate(RevEngineSound.pitch);
                                }
                                else
                                    WHP = (SHP + THP) * (1f + 1.0f / (1f + Speed / 5)) * (1 - ClutchValue) * ThrottleValue / 2;
                            }
                            else
                            {
                                // Power = engaged clutch × throttle × total power × boost bonus ×
                                // gear factor × curve. With 300 power, boost volume 0.4 (×1.1),
                                // ratio 1.5 (0.1 + 0.25) and curve 0.9: 300 × 1.1 × 0.35 × 0.9 ≈
                                // 104. Nitrous adds 1.5 × NOS_Power.
                                if (!NOS_Active)
                                    WHP = (1 - ClutchValue) * ThrottleValue * (SHP + THP) * (1 + FullBoostSound.volume / 4) * (0.1f + gears[gear - 1] / 6) * HP.Evaluate(RevEngineSound.pitch);
                                else
                                    WHP = (1 - ClutchValue) * ThrottleValue * (SHP + THP + NOS_Power * 1.5f) * (1 + FullBoostSound.volume / 4) * (0.1f + gears[gear - 1] / 6) * HP.Evaluate(RevEngineSound.pitch);
                            }
                        }
                        else if (gear != 0)
                            WHP = -30;
                }
                else if (gear == -1)
                {
                    // Reverse gives negative power from throttle with a manual gearbox and from
                    // the brake pedal with the automatic, using the first gear's ratio.
                    if (1 + rpm / 10 < 150 / gears[0] * (MaxRPM / 7000.0f))
                    {
                        if (!AutoGearBox)
                            WHP = -ThrottleValue * (SHP + THP) * (0.1f + gears[0] / 6) * HP.Evaluate(RevEngineSound.pitch);
                        else
                            WHP = -BrakeValue * (SHP + THP) * (0.1f + gears[0] / 6) * HP.Evaluate(RevEngineSound.pitch);
                    }
                    else
                        WHP = -30;
                    // In reverse the pitch follows wheel rpm the same way as forward gears, and
                    // the limiter bounces it back.
                    RevEngineSound.pitch = Mathf.Lerp(RevEngineSound.pitch, Mathf.Clamp((1 - ClutchValue) * ((1 + rpm / 9) / (145 / gears[0])), 0.1f, MaxRPM / 7000.0f + 0.01f), 0.2f);
                    if (RevEngineSound.pitch < MaxRPM / 7000.0f)
                        RevEngineSound.pitch += ThrottleValue / 19.0f * ClutchValue * 4.4f;
                    else
                    {
                        RevEngineSound.volume = 0.3f;
                        RevExhaustSound.volume = 0.3f;
                        RevEngineSound.pitch -= limiter_delay;
                        if (Random.Range(0, 3) == 2 && RevEngineSound.pitch > 0.7f)
                            ShotBackFire();
                    }
                }
                else
                {
                    // Neutral: no drive power, and pitch rises with throttle and decays slowly.
                    WHP = 0;
                    if (!LaunchControl)
                    {
                        if (RevEngineSound.pitch < MaxRPM / 7000.0f)
                        {
                            if (RevEngineSound.pitch > 0.1f)
                            {
                                // Above speed 20 without the handbrake, the pitch only decays, by
                                // 0.006 per step.
                                if (Speed < 20)
                                    RevEngineSound.pitch += ThrottleValue / 30.0f - 0.005f;
                                else if (EBrakeValue < 0.1f)
                                    RevEngineSound.pitch += -0.006f;
                                else
                                    RevEngineSound.pitch += ThrottleValue / 30.0f - 0.005f;
                            }
                            else
                                RevEngineSound.pitch += ThrottleValue / 30.0f;
                        }
                        else
                        {
                            RevEngineSound.volume = 0.3f;
                            RevExhaustSound.volume = 0.3f;
                            RevEngineSound.pitch -= limiter_delay;
                            // Hitting the limiter in neutral gives the body a roll impulse.
                            carRigidBody.AddTorque(transform.forward * 200f, ForceMode.Impulse);
                            if (Random.Range(0, 3) == 2 && RevEngineSound.pitch > 0.7f)
                                ShotBackFire();
                        }
                    }
                    else
                    {
                        // Launch control holds the free-revving pitch at 0.75 instead of the
                        // normal limiter.
                        if (RevEngineSound.pitch < 0.75f)
                        {
                            if (RevEngineSound.pitch > 0.1f)
                                RevEngineSound.pitch += ThrottleValue / 30.0f - 0.005f;
                            else
                                RevEngineSound.pitch += ThrottleValue / 30.0f;
                        }
                        else
                        {
                            RevEngineSound.volume = 0.3f;
                            RevExhaustSound.volume = 0.3f;
                            RevEngineSound.pitch -= limiter_delay;
                            carRigidBody.AddTorque(transform.forward * 200f, ForceMode.Impulse);
                            if (Random.Range(0, 3) == 2)
                                ShotBackFire();
                        }
                    }
                }
                // Overrun backfires happen at high pitch with throttle closed: 1 in 40 steps below
                // 300 SHP, 1 in 20 above.
                if (ThrottleValue < 0.01f && RevEngineSound.pitch > 0.6f)
                {
                    if (SHP < 300)
                    {
                        if (Random.Range(0, 40) == 20)
                            ShotBackFire();
                    }
                    else if (Random.Range(0, 20) == 10)
                        ShotBackFire();
                }
                if (!Shifting)
                    RevExhaustSound.volume = Mathf.Lerp(RevExhaustSound.volume, Mathf.Clamp(RevEngineSound.pitch * 0.3f * (1 + ThrottleValue), 0.15f, 2f), 0.18f);
                else
                    RevExhaustSound.volume = Mathf.Lerp(RevExhaustSound.volume, 0.2f, 0.15f);
                RevExhaustSound.pitch = RevEngineSound.pitch;
                // The engine source itself is kept stopped. Its pitch and volume serve as engine
                // state and feed the exhaust source, which is the one heard.
                if (RevEngineSound.isPlaying)
                    RevEngineSound.Stop();
                // Brake emission materials switch only on the step braking starts or stops.
                Brakes.SetActive(BrakeValue > 0);
                if (BrakeValue > 0)
                {
                    if (!braked)
                    {
                        for (int i = 0; i < brakes_meshes.Length; i++)
                            for (int j = 0; j < brakes_meshes[i].materials.Length; j++)
                                if (brakes_meshes[i].materials[j].name.Contains("brakes"))
                                    brakes_meshes[i].materials[j].SetColor("_EmissionColor", Color.white * brakes_high);
                        braked = true;
                    }
                }
                else
                {
                    if (braked)
                    {
                        for (int i = 0; i < brakes_meshes.Length; i++)
                            for (int j = 0; j < brakes_meshes[i].materials.Length; j++)
                                if (brakes_meshes[i].materials[j].name.Contains("brakes"))
                                    brakes_meshes[i].materials[j].SetColor("_EmissionColor", Color.white * brakes_low);
                        braked = false;
                    }
                }
                // While rolling forward faster than 2 m/s, braking adds a rearward force of 600 ×
                // brake × (1 + brake_power / 200). Brake level 100 gives 900.
                if (localVel.z > 2)
                {
                    carRigidBody.AddForce(transform.forward * -(600 * BrakeValue * (1 + brake_power / 200f)));
                }
                // Player steering eases toward SteerValue × SteerLock divided by a speed term. At
                // speed 0 full lock is 40°. At speed 70 with rear drive it is 40 / (1 + 2 × 1.01)
                // ≈ 13°.
                if (!AI)
                {
                    if (gear >= 0)
                    {
                        if (!RaceMode)
                        {
                            if (!drift_mode_active)
                            {
                                if (Speed < 25)
                                {
                                    // Below speed 25, a counter-steer term proportional to
                                    // sideways speed is added so the front follows a slide.
                                    FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, SteerValue * SteerLock / (1f + Speed / 35 * (0.01f + DriveTrain)) + (localVel.x / (1 + localVel.z / 25)) * 4.5f, 0.13f), -SteerLock, SteerLock);
                                    FR.steerAngle = Mathf.Clamp(Mathf.Lerp(FR.steerAngle, SteerValue * SteerLock / (1f + Speed / 35 * (0.01f + DriveTrain)) + (localVel.x / (1 + localVel.z / 25)) * 4.5f, 0.13f), -SteerLock, SteerLock);

                                }
                                else
                                {
                                    FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, SteerValue * SteerLock / (1f + Speed / 45 * (0.01f + DriveTrain)), 0.13f), -SteerLock, SteerLock);
                                    FR.steerAngle = Mathf.Clamp(Mathf.Lerp(FR.steerAngle, SteerValue * SteerLock / (1f + Speed / 45 * (0.01f + DriveTrain)), 0.13f), -SteerLock, SteerLock);
                                }
                            }
                            else
                            {
                                // While drifting, counter-steer is added at every speed, with
                                // factor 3.8.
                                FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, SteerValue * SteerLock / (1f + Speed / 45 * (0.01f + DriveTrain)) + (localVel.x / (1 + localVel.z / 25)) * 3.8f, 0.13f), -SteerLock, SteerLock);
                                FR.steerAngle = Mathf.Clamp(Mathf.Lerp(FR.steerAngle, SteerValue * SteerLock / (1f + Speed / 45 * (0.01f + DriveTrain)) + (localVel.x / (1 + localVel.z / 25)) * 3.8f, 0.13f), -SteerLock, SteerLock);
                            }
                        }
                        else
                        {
                            // Race mode uses a simpler speed reduction and a slower 9% ease, with
                            // no counter-steer.
                            FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, SteerValue * SteerLock / (1f + Speed / 35), 0.09f), -SteerLock, SteerLock);
                            FR.steerAngle = Mathf.Clamp(Mathf.Lerp(FR.steerAngle, SteerValue * SteerLock / (1f + Speed / 35), 0.09f), -SteerLock, SteerLock);
                        }
                    }
                    else
                    {
                        // In reverse, steering has no counter-steer and a slower ease.
                        FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, SteerValue * SteerLock / (1f + Speed / 45), 0.09f), -SteerLock, SteerLock);
                        FR.steerAngle = Mathf.Clamp(Mathf.Lerp(FR.steerAngle, SteerValue * SteerLock / (1f + Speed / 45), 0.09f), -SteerLock, SteerLock);
                    }
                }
                else
                {
                    // AI cars steer at full lock regardless of speed, and both fronts share one
                    // angle.
                    FL.steerAngle = Mathf.Clamp(Mathf.Lerp(FL.steerAngle, SteerValue * SteerLock, 0.15f), -SteerLock, SteerLock);
                    FR.steerAngle = FL.steerAngle;
                }
                // Top speed per gear: once speed reaches 110 / ratio while moving forward, a large
                // rearward force holds the car there. Ratio 1.1 caps at 100.
                if (gear > 0 && Speed >= 110 / gears[gear - 1])
                    if (localVel.z > 0.1f)
                        carRigidBody.AddForce(transform.forward * -20000f);
                if (gear == 1)
                {
                    if (Speed < 10)
                        ClutchValue = Mathf.Lerp(ClutchValue, 0, 0.2f);
                    else
                        ClutchValue = Mathf.Lerp(ClutchValue, 0, 0.4f);
                }
                else
                    ClutchValue = Mathf.Lerp(ClutchValue, 0, 0.4f);
                // The handbrake switches drifting on. Without drift_mode, drifting switches off
                // once the kick has decayed below 0.1 and the slide angle is under 8°.
                if (EBrakeValue == 0 && !ebrake_kicked)
                {
                    ebrake_kick = 1;
                    ebrake_kicked = true;
                }
                else if (!drift_mode && drift_mode_active && ebrake_kick < 0.1f && Mathf.Abs(drift_angle) < 8)
                    drift_mode_active = false;
                if (!drift_mode && EBrakeValue > 0)
                    drift_mode_active = true;
                if (EBrakeValue > 0)
                    ebrake_kicked = false;
                // Together with the 0.01 decay above, the kick falls by 0.05 per step while
                // positive, so it lasts about 20 steps.
                if (ebrake_kick > 0)
                    ebrake_kick -= 0.04f;
                // Forward gears send WHP × 14 to the axles by DriveTrain. WHP 100 on rear drive
                // gives 1400 per rear wheel, and a 0.5 split gives 700 per wheel. Coasting forward
                // nearly straight applies -100 as engine drag.
                if (gear > 0)
                    if (ThrottleValue > 0)
                    {
                        // Load pulls the pitch down: WHP 2000 lowers it by 0.01 per step.
                        if (!Shifting)
                            RevEngineSound.pitch -= 0.01f * (WHP / 2000);
                        FL.motorTorque = WHP * (1 - DriveTrain) * 14;
                        FR.motorTorque = WHP * (1 - DriveTrain) * 14;
                        RL.motorTorque = WHP * DriveTrain * 14;
                        RR.motorTorque = WHP * DriveTrain * 14;
                    }
                    else if (localVel.z > 0.1f && Mathf.Abs(drift_angle) < 10)
                    {
                        if (!Shifting)
                            RevEngineSound.pitch += 0.008f;
                        FL.motorTorque = -100 * (1 - DriveTrain);
                        FR.motorTorque = -100 * (1 - DriveTrain);
                        RL.motorTorque = -100 * DriveTrain;
                        RR.motorTorque = -100 * DriveTrain;
                    }
                    else
                    {
                        FL.motorTorque = 0;
                        FR.motorTorque = 0;
                        RL.motorTorque = 0;
                        RR.motorTorque = 0;
                    }
                else if (localVel.z > -15)
                {
                    // Reverse and neutral apply WHP until the car is backing faster than 15 m/s.
                    FL.motorTorque = WHP * (1 - DriveTrain) * 14;
                    FR.motorTorque = WHP * (1 - DriveTrain) * 14;
                    RL.motorTorque = WHP * DriveTrain * 14;
                    RR.motorTorque = WHP * DriveTrain * 14;
                }
                else
                {
                    FL.motorTorque = 0;
                    FR.motorTorque = 0;
                    RL.motorTorque = 0;
                    RR.motorTorque = 0;
                }
                // Manual gearbox: brakes act normally and the handbrake adds 18000 on the rear.
                // Automatic: while moving forward the brakes act normally and reverse becomes
                // first gear. When stopped or rolling back, the brake pedal selects reverse,
                // because the reverse branch uses BrakeValue as power, and throttle selects first.
                if (!AutoGearBox)
                {
                    FL.brakeTorque = BrakeValue * 2200 * (1 + brake_power / 200f);
                    FR.brakeTorque = BrakeValue * 2200 * (1 + brake_power / 200f);
                    RL.brakeTorque = BrakeValue * 1000 + EBrakeValue * 18000 * (1 + brake_power / 200f);
                    RR.brakeTorque = BrakeValue * 1000 + EBrakeValue * 18000 * (1 + brake_power / 200f);
                }
                else
                {
                    if (localVel.z > 0.1f)
                    {
                        FL.brakeTorque = BrakeValue * 2200 * (1 + brake_power / 200f);
                        FR.brakeTorque = BrakeValue * 2200 * (1 + brake_power / 200f);
                        RL.brakeTorque = BrakeValue * 1000 + EBrakeValue * 18000 * (1 + brake_power / 200f);
                        RR.brakeTorque = BrakeValue * 1000 + EBrakeValue * 18000 * (1 + brake_power / 200f);
                        if (gear < 0)
                            gear = 1;
                    }
                    else
                    {
                        FL.brakeTorque = 0;
                        FR.brakeTorque = 0;
                        RL.brakeTorque = 0 + EBrakeValue * 18000;
                        RR.brakeTorque = 0 + EBrakeValue * 18000;
                        if (ThrottleValue == 0)
                        {
                            if (BrakeValue > 0)
                                gear = -1;
                        }
                        else
                            gear = 1;
                    }
                }
                if (Driveble)
                {
                    if (!AI)
                    {
                        // Player input is read after the physics above, so it takes effect on the
                        // next step.
                        if (Application.isMobilePlatform)
                            Mobile_Control();
                        else
                            PC_Control();
                        // The drifting flag needs both rear wheels on the ground, some slip, speed
                        // of at least 15, a forward gear, and sideways slip above 0.45 on both
                        // rear wheels.
                        if (drift_mode_active)
                        {
                            if (RR.GetGroundHit(out hitR) && RL.GetGroundHit(out hitL))
                            {
                                if (Mathf.Abs(hitL.sidewaysSlip) > 0.4f || Mathf.Abs(hitR.sidewaysSlip) > 0.4f || Mathf.Abs(hitL.forwardSlip) > 0.5f || Mathf.Abs(hitR.forwardSlip) > 0.5f)
                                    if (Speed >= 15)
                                    {
                                        if (gear > 0)
                                            if (Mathf.Abs(hitL.sidewaysSlip) > 0.45f && Mathf.Abs(hitR.sidewaysSlip) > 0.45f)
                                                game_manager.drifting = true;
                                            else
                                                game_manager.drifting = false;
                                        else
                                            game_manager.drifting = false;
                                    }
                                    else
                                        game_manager.drifting = false;
                            }
                            else
                                game_manager.drifting = false;
                        }
                        else
                            game_manager.drifting = false;
                        // The gun fires while an 80-unit ray from 3 units ahead of the car hits a
                        // PlayerCollider whose parent is another living Car.
                        if (deathmatch_race)
                        {
                            Ray ray = new Ray(transform.position + transform.forward * 3, transform.forward);
                            RaycastHit[] hits = Physics.RaycastAll(ray, 80);
                            gun.shooting = false;
                            foreach (RaycastHit r in hits)
                                if (r.collider.CompareTag("PlayerCollider"))
                                    if (r.collider.transform.parent != transform)
                                        if (!r.collider.transform.parent.GetComponent<Car>().dead)
                                            gun.shooting = true;
                        }
                    }
                    else
                    {
                        // Chase AI without a path: drive toward the agent following the chosen
                        // enemy.
                        if (!ai_path)
                        {
                            if (target_enemy)
                            {
                                // The agent runs ahead only while within 40 + Speed/5 of the car
                                // and stops otherwise, so it acts as an aim point that waits for
                                // the car.
                                NavAgent.SetDestination(target_enemy.position);
                                if (Vector3.Distance(NavAgent.transform.position, transform.position) < 40 + Speed / 5)
                                    NavAgent.speed = 10000f;
                                else
                                    NavAgent.speed = 0;
                                ai_driver.LookAt(NavAgent.transform, Vector3.up);
                                // localEulerAngles.y runs 0–360 relative to the car. 0–90 is
                                // ahead-right and steers right in proportion; 270–360 is
                                // ahead-left. The 90–270 range means the target is behind:
                                // steering is reversed and must_back_up marks that the car must back
                                // up. For example, 45 degrees gives 0.5, doubled below to 1.
                                float angle_1 = (ai_driver.localEulerAngles.y);
                                // Each step starts at full throttle, and the checks below override
                                // it.
                                ThrottleValue = 1;
                                BrakeValue = 0;
                                EBrakeValue = 0;
                                bool must_back_up = false;
                                if (angle_1 > 180)
                                {
                                    if (angle_1 > 270)
                                        SteerValue = -1f * ((360 - angle_1) / 90);
                                    else
                                    {
                                        SteerValue = (1f * ((angle_1 - 180) / 90));
                                        SteerValue = -SteerValue;
                                        must_back_up = true;
                                    }
                                }
                                else if (angle_1 > 90)
                                {
                                    // A target between 90° and 180° is behind on the right. At
                                    // 135° this gives 0.5, negated to -0.5, then doubled below to
                                    // -1, and the car is set to back up.
                                    SteerValue = -1f * ((90 - angle_1) / 90);
                                    SteerValue = -SteerValue;
                                    must_back_up = true;
                                }
                                else
                                    SteerValue = 1f * ((angle_1 - 0) / 90);
                                SteerValue *= 2;
                                // While the back-up timer runs, the car brakes (which reverses
                                // when stopped with the automatic) with steering reversed and
                                // doubled.
                                if (turn_timer > 0)
                                {
                                    turn_timer -= 0.02f;
                                    ThrottleValue = 0;
                                    BrakeValue = 1;
                                    SteerValue = -SteerValue * 2;
                                }
                                else
                                {
                                    // A side sensor touching anything without a Rigidbody starts a
                                    // full back-up period.
                                    Ray ray2_r = new Ray(right_sensor.position, right_sensor.forward);
                                    RaycastHit[] hits_r = Physics.RaycastAll(ray2_r, 2f);
                                    foreach (RaycastHit r in hits_r)
                                        if (!r.collider.GetComponent<Rigidbody>())
                                        {
                                            must_back_up = true;
                                            turn_timer = 1;
                                        }

                                    Ray ray2_l = new Ray(left_sensor.position, left_sensor.forward);
                                    RaycastHit[] hits_l = Physics.RaycastAll(ray2_l, 2f);
                                    foreach (RaycastHit r in hits_l)
                                        if (!r.collider.GetComponent<Rigidbody>())
                                        {
                                            must_back_up = true;
                                            turn_timer = 1;
                                        }
                                    // Backing up reverses the steering and uses the brake, which
                                    // the automatic turns into reverse once stopped.
                                    if (must_back_up)
                                    {
                                        SteerValue = -SteerValue;
                                        ThrottleValue = 0;
                                        BrakeValue = 1;
                                    }
                                }

                                Ray ray = new Ray(transform.position + transform.forward * 3, transform.forward);
                                RaycastHit[] hits = Physics.RaycastAll(ray, 80);
                                gun.shooting = false;
                                foreach (RaycastHit r in hits)
                                    if (r.collider.CompareTag("PlayerCollider"))
                                        if (r.collider.transform.parent != transform)
                                            if (!r.collider.transform.parent.GetComponent<Car>().dead)
                                                gun.shooting = true;
                                // A dead target is dropped, and the next step chooses again.
                                if (target_enemy.GetComponent<Car>().dead)
                                    target_enemy = null;
                            }
                            else
                            {
                                // Without a target the car waits on the handbrake and picks a
                                // random car. A pick of itself or of a dead car is cleared and
                                // retried next step. With no living rivals, target_selected stops
                                // the search.
                                ThrottleValue = 0;
                                BrakeValue = 0;
                                EBrakeValue = 1;
                                if (!target_selected)
                                {
                                    Car[] cars = FindObjectsOfType<Car>();
                                    int other_cars_count = 0;
                                    for (int i = 0; i < cars.Length; i++)
                                        if (cars[i].transform != transform && !cars[i].dead)
                                            other_cars_count++;
                                    if (other_cars_count > 0)
                                    {
                                        target_enemy = cars[Random.Range(0, cars.Length)].transform;
                                        if (target_enemy == transform)
                                            target_enemy = null;
                                        if (target_enemy)
                                            if (target_enemy.GetComponent<Car>().dead)
                                                target_enemy = null;
                                    }
                                    else
                                        target_selected = true;
                                    // Moves the agent back onto the car so chasing a new target
                                    // starts from here.
                                    NavAgent.transform.position = transform.position;
                                }
                            }
                        }
                        else
                        {
                            // Path AI drives through ai_path's children in order. The first step
                            // only looks up the current waypoint.
                            if (!ai_path_target)
                                ai_path_target = ai_path.GetChild(path_target_index);
                            else
                            {
                                ai_driver.LookAt(ai_path_target.position + ai_path_offset, Vector3.up);
                                float angle_1 = (ai_driver.localEulerAngles.y);
                                ThrottleValue = 1;
                                BrakeValue = 0;
                                EBrakeValue = 0;
                                // A waypoint behind the car gives full lock with throttle off.
                                if (angle_1 > 180)
                                {
                                    if (angle_1 > 270)
                                        SteerValue = -1f * ((360 - angle_1) / 90);
                                    else
                                    {
                                        SteerValue = 1f;
                                        ThrottleValue = 0;
                                    }
                                }
                                else if (angle_1 > 90)
                                {
                                    SteerValue = -1f;
                                    ThrottleValue = 0;
                                }
                                else
                                    SteerValue = 1f * ((angle_1 - 0) / 90);
                                // Above speed 20 the body is also turned directly by twice the
                                // steer value in degrees each step.
                                if (Speed > 20)
                                    transform.Rotate(transform.up * SteerValue * 2);
                                float distance = Vector3.Distance(transform.position, ai_path_target.position);
                                // Reach radius is 10 + Speed/9 + aggressive × 25. Speed 90 with
                                // aggressiveness 0.4 gives 30 units.
                                if (distance < 10 + Speed / 9 + aggressive_factor * 25)
                                {
                                    // At the last waypoint, circuit races wrap to the first, and
                                    // other races hold the handbrake.
                                    if (path_target_index < ai_path.childCount - 1)
                                        path_target_index++;
                                    else
                                    {
                                        if (circuit_race)
                                            path_target_index = 0;
                                        else
                                        {
                                            ThrottleValue = 0;
                                            BrakeValue = 0;
                                            EBrakeValue = 1;
                                        }
                                    }
                                    ai_path_offset = new Vector3(Random.Range(-2f, 2f), 0, Random.Range(-2f, 2f));
                                    ai_path_target = ai_path.GetChild(path_target_index);
                                }
                                // Brakes when Speed / 1.2 / (1 + aggressive) exceeds 10 +
                                // distance. At speed 120 and aggressiveness 0 that is 100, so it
                                // brakes within 90 units of the waypoint.
                                if ((Speed / 1.2f / (1 + aggressive_factor)) > 10 + distance)
                                {
                                    ThrottleValue = 0;
                                    BrakeValue = 1;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A car that cannot drive has its inputs zeroed and the handbrake held.
                    ThrottleValue = 0;
                    BrakeValue = 0;
                    EBrakeValue = 1;
                    SteerValue = 0;
                }
                if (!AI)
                {
                    FreeView = Input.GetMouseButton(1);
                    // The camera moves forward with speed and slide: speed 120 and drift 24 give z
                    // = -0.16 + 1 + 0.1 = 0.94.
                    Cam.transform.localPosition = Vector3.Lerp(Cam.transform.localPosition, new Vector3(CamTargetPos.x, CamTargetPos.y, -0.16f + Speed / 120 + Mathf.Abs(drift_angle / 240)), 0.06f);
                    // Without free look, camera yaw follows the slide, with a limit per mode. In
                    // reverse above speed 6 it swings toward 180° to look back. Holding the right
                    // mouse button gives mouse yaw instead.
                    if (!FreeView)
                    {
                        if (gear != -1)
                        {
                            if (RaceMode)
                            {
                                cam_angle = Mathf.Lerp(cam_angle, ((localVel.x / (1 + Mathf.Abs(localVel.z))) * -30), 0.15f);
                                Cam.transform.localEulerAngles = new Vector3(0, Mathf.Clamp(cam_angle, -8, 8), 0);
                            }
                            else if (drift_mode_active)
                            {
                                cam_angle = Mathf.Lerp(cam_angle, ((localVel.x / (1 + Mathf.Abs(localVel.z))) * 40), 0.15f);
                                Cam.transform.localEulerAngles = new Vector3(0, Mathf.Clamp(cam_angle, -40, 40), 0);
                            }
                            else
                            {
                                cam_angle = Mathf.Lerp(cam_angle, ((localVel.x / (1 + Mathf.Abs(localVel.z))) * 15), 0.15f);
                                Cam.transform.localEulerAngles = new Vector3(0, Mathf.Clamp(cam_angle, -15, 15), 0);
                            }
                        }
                        else if (Speed > 6)
                        {
                            Cam.transform.localEulerAngles = new Vector3(0, Mathf.Lerp(Cam.transform.localEulerAngles.y, 180, 0.05f), 0);
                            Cam.transform.localPosition = Vector3.Lerp(Cam.transform.localPosition, CamTargetPos, 0.06f);
                        }
                        else
                        {
                            Cam.transform.localEulerAngles = new Vector3(0, 0, 0);
                            Cam.transform.localPosition = Vector3.Lerp(Cam.transform.localPosition, CamTargetPos, 0.06f);
                        }
                    }
                    else
                        Cam.transform.localEulerAngles += new Vector3(0, Input.GetAxis("Mouse X") * 2.2f, 0);
                }
            }

            // Automatic shifts are skipped mid-shift so coroutines do not overlap. Upshift above
            // pitch MaxRPM/7200 and speed 50/ratio, and downshift below that pitch / 1.7 and speed
            // 45/ratio. At MaxRPM 7200 and ratio 2 that means upshifting above pitch 1.0 and speed
            // 25.
            if (!WaitMode)
            {
                if (AutoGearBox && !Shifting)
                {
                    if (!drift_mode_active)
                    {
                        if (gear > 0)
                        {
                            if (RevEngineSound.pitch > MaxRPM / 7200.0f && Speed > 50 / gears[gear - 1])
                                StartCoroutine(ShiftUp());
                            if (gear > 1 && RevEngineSound.pitch < MaxRPM / 7200.0f / 1.7f && Speed < 45 / gears[gear - 1])
                                StartCoroutine(ShiftDown());
                        }
                    }
                    else
                    {
                        // While drifting, gears are held to higher speeds, 70 and 55 per ratio.
                        if (gear > 0)
                        {
                            if (RevEngineSound.pitch > MaxRPM / 7200.0f && Speed > 70 / gears[gear - 1])
                                StartCoroutine(ShiftUp());
                            if (gear > 1 && RevEngineSound.pitch < MaxRPM / 7200.0f / 1.7f && Speed < 55 / gears[gear - 1])
                                StartCoroutine(ShiftDown());
                        }
                    }
                }
            }
            else
            {
                // Wait mode holds the car on the handbrake in neutral.
                EBrakeValue = 1;
                gear = 0;
            }

            // Visual spin is rpm / 60 × 360 degrees per second. At 600 rpm that is 3600°/s, or 72°
            // per 0.02 s step.
            FLWheel.Rotate(((FL.rpm / 60) * 360) * Time.deltaTime, 0, 0);
            FLWheel.localEulerAngles = new Vector3(FLWheel.localEulerAngles.x, FL.steerAngle - FLWheel.localEulerAngles.z, FLWheel.localEulerAngles.z);

            FRWheel.Rotate(((FR.rpm / 60) * 360) * Time.deltaTime, 0, 0);
            FRWheel.localEulerAngles = new Vector3(FRWheel.localEulerAngles.x, FR.steerAngle - FRWheel.localEulerAngles.z, FRWheel.localEulerAngles.z);

            RLWheel.Rotate(((RL.rpm / 60) * 360) * Time.deltaTime, 0, 0);

            RRWheel.Rotate(((RR.rpm / 60) * 360) * Time.deltaTime, 0, 0);

            // Only the position of each visual wheel comes from the collider. Its rotation is set
            // above.
            ApplyLocalPositionToVisuals(FL);
            ApplyLocalPositionToVisuals(FR);
            ApplyLocalPositionToVisuals(RL);
            ApplyLocalPositionToVisuals(RR);
            if (Driveble)
            {
                SetFriction(FL);
                SetFriction(FR);
                SetFriction(RL);
                SetFriction(RR);
                // Player cars get low angular drag below speed 20 so they rotate easily, rising
                // smoothly toward 1 above it. AI cars always ease toward 1.
                if (!AI)
                {
                    if (Speed > 20)
                        carRigidBody.angularDrag = Mathf.Lerp(carRigidBody.angularDrag, 1, 0.02f);
                    else
                        carRigidBody.angularDrag = 0.2f;
                }
                else
                    carRigidBody.angularDrag = Mathf.Lerp(carRigidBody.angularDrag, 1, 0.02f);
                // Runs once per death, because Kill sets dead.
                if (!dead && health <= 0)
                    Kill();
                // With all four wheels airborne and slow rotation, steering input rolls the body.
                if (!FL.isGrounded && !FR.isGrounded && !RL.isGrounded && !RR.isGrounded)
                    if (carRigidBody.angularVelocity.magnitude < 3)
                        carRigidBody.AddTorque(transform.forward * 100f * -SteerValue, ForceMode.Impulse);
            }
            else
            {
                // A car that cannot drive keeps 400 brake torque on every wheel and gets no drive
                // torque.
                FL.motorTorque = 0;
                FR.motorTorque = 0;
                RL.motorTorque = 0;
                RR.motorTorque = 0;
                FL.brakeTorque = 400;
                FR.brakeTorque = 400;
                RL.brakeTorque = 400;
                RR.brakeTorque = 400;
            }
        }

        // Runs for every car, and does nothing for the owner's own car.
        Online();
    }

    /// <summary>
    /// Marks the car dead, throws it with a random tilt, an upward impulse and a spin, and shows
    /// wreck effects. Only the owner's online copy sends Kill_RPC, so remote copies running Kill do
    /// not send it back.
    /// </summary>
    public void Kill()
    {
        dead = true;
        Driveble = false;
        gun.shooting = false;
        dead_fx.gameObject.SetActive(true);
        GameObject boom = Instantiate(boom_fx, transform.position, Quaternion.identity);
        transform.Rotate(Random.Range(-45, 45), Random.Range(-45, 45), Random.Range(-45, 45));
        carRigidBody.AddForce(transform.up * 11000f, ForceMode.Impulse);
        carRigidBody.AddTorque(transform.forward * 1200 * Random.Range(0f, 1f) + transform.right * 1200 * Random.Range(0f, 1f), ForceMode.Impulse);
        SetBodyOcclusion(1);
        Destroy(boom, 3);
        NavAgent.gameObject.SetActive(false);
        if (isOnline)
            if (isMine)
                photonView.RPC("Kill_RPC", RpcTarget.Others);
    }

    /// <summary>
    /// Plays once per throttle lift, and only with the whistle pitch above 0.3. Volume is four
    /// times the whistle volume, a full-boost variant plays above pitch 0.9, and 4 in 10 calls also
    /// backfire.
    /// </summary>
    public void BOV()
    {
        if (!BOV_played && TurboSound.pitch > 0.3f)
        {
            if (RevEngineSound.pitch > 0.9f)
            {
                FullBoostBOVSound.volume = TurboSound.volume * 4;
                FullBoostBOVSound.Play();
            }
            BOVSound.volume = TurboSound.volume * 4;
            BOVSound.Play();
            if (RevEngineSound.pitch > 0.3f && Random.Range(0, 10) > 5)
                ShotBackFire();
            BOV_played = true;
        }
    }
    /// <summary>
    /// Starts the rumble only if it is not already playing, so repeated calls do not restart it.
    /// </summary>
    public void PlayRumble()
    {
        if(!RumbleSound.isPlaying)
            RumbleSound.Play();
    }
    public void StopRumble()
    {
        RumbleSound.Stop();
    }
    /// <summary>
    /// Flame alpha depends on state: 1 while shifting below pitch 0.9, 0.1 otherwise below 0.9, and
    /// 0.8 at high pitch. Each shot also dips the engine's pitch and volume.
    /// </summary>
    public void ShotBackFire()
    {
        Color c = Color.clear;
        if (RevEngineSound.pitch < 0.9f)
        {
            if (Shifting)
                c = new Color(1, 1, 1, 1);
            else
                c = new Color(1, 1, 1, 0.1f);
        }
        else
            c = new Color(1, 1, 1, 0.8f);
        Backfire.startColor = c;
        Backfire.transform.GetChild(0).GetComponent<ParticleSystem>().startColor = c;
        BackfireSound.volume = Random.Range(0.95f, 1f);
        BackfireSound.minDistance = 3f;
        RevEngineSound.volume = 0.1f;
        RevEngineSound.pitch -= 0.01f;
        BackfireSound.pitch = Random.Range(0.9f, 1.3f);
        BackfireSound.Play();
        Backfire.Emit(1);
        Backfire.transform.GetChild(0).GetComponent<ParticleSystem>().Emit(1);

    }

    /// <summary>
    /// Does nothing on cars without an anti-lag effect.
    /// </summary>
    public void ShotAntiLag()
    {
        if (antilag_sound)
        {
            antilag_sound.volume = Random.Range(0.95f, 1f);
            antilag_sound.minDistance = 5f;
            antilag_sound.pitch = Random.Range(0.9f, 1.1f) * 3.6f;
            antilag_sound.Play();
            antilag_fx.Emit(1);
        }
    }

    /// <summary>
    /// Disengages the clutch, pitches the body with an impulse, cuts the turbo with an optional
    /// blow-off, and waits ShiftTime. Then it raises the gear up to gears.Length, the highest index
    /// gears[gear - 1] allows, and releases the clutch partly or fully by pitch. Does nothing while
    /// the car cannot drive.
    /// </summary>
    public IEnumerator ShiftUp()
    {
        if (Driveble)
        {
            ClutchValue = 1;
            Shifting = true;
            TurboSound.pitch = RevEngineSound.pitch * 0.7f;
            if (Driveble)
                ShiftUpSound.volume = 0.5f + RevEngineSound.pitch * 0.2f;
            carRigidBody.AddTorque(transform.right * 100, ForceMode.Impulse);
            if (Turbo)
            {
                if (TurboSound.pitch > 0.3f && RevEngineSound.pitch > 0.3f)
                {
                    BOVSound.volume = TurboSound.pitch * 1.6f;
                    BOVSound.Play();
                    BOV_played = true;
                }
                if (RevEngineSound.pitch > 0.5f && Random.Range(0, 30) == 15)
                {
                    Backfire.Emit(1);
                    Backfire.transform.GetChild(0).GetComponent<ParticleSystem>().Emit(1);
                    BackfireSound.volume = RevEngineSound.volume;
                    BackfireSound.Play();
                }
                TurboSound.volume = 0;
            }
            RevEngineSound.volume = 0.4f;
            yield return new WaitForSeconds(ShiftTime);
            if (gear < gears.Length)
                gear++;
            // At high pitch the clutch restarts at 0.2, so power returns almost at once. Otherwise
            // it starts fully in and eases out.
            if (RevEngineSound.pitch > 0.7f)
                ClutchValue = 0.2f;
            else
                ClutchValue = 1;
            carRigidBody.AddTorque(transform.right * -100, ForceMode.Impulse);
            Shifting = false;
        }
    }

    /// <summary>
    /// Like ShiftUp with a quarter of the wait. It lowers the gear down to -1, so from neutral it
    /// selects reverse.
    /// </summary>
    public IEnumerator ShiftDown()
    {
        if (Driveble)
        {
            ClutchValue = 1;
            Shifting = true;
            ShiftDownSound.volume = 0.4f + RevEngineSound.pitch * 0.2f;
            carRigidBody.AddTorque(transform.right * -100, ForceMode.Impulse);
            yield return new WaitForSeconds(ShiftTime / 4);
            if (RevEngineSound.pitch > 0.7f && Random.Range(0, 30) == 15)
            {
                Backfire.Emit(1);
                Backfire.transform.GetChild(0).GetComponent<ParticleSystem>().Emit(1);
                BackfireSound.volume = RevEngineSound.volume;
                BackfireSound.Play();
            }
            if (gear > -1)
                gear--;
            ClutchValue = 1;
            RevEngineSound.volume = 0.3f;
            carRigidBody.AddTorque(transform.right * 100, ForceMode.Impulse);
            Shifting = false;
        }
    }

    public void ChangeControlsMode()
    {
        // XOR flips 0 and 1.
        ControlsMode ^= 1;
    }

    /// <summary>
    /// In mode 1 the device's tilt steers, where 0.69 of x tilt gives full lock. Nitrous is handled
    /// here for mobile.
    /// </summary>
    public void Mobile_Control()
    {
        if (Driveble)
        {
            if (ControlsMode == 1)
                SteerValue = Mathf.Clamp(Input.acceleration.x * 1.45f, -1, 1);
        }
        UpdateNOS();
    }

    /// <summary>
    /// Nitrous burns 0.02 per step while the button and throttle are held. Otherwise it refills by
    /// 0.01 above speed 50 and 0.003 while sliding past 15°, capped at Max_NOS_Amount. Once empty
    /// it stays inactive until refilled, up to 3.
    /// </summary>
    void UpdateNOS()
    {
        if (NOS_Amount > 0)
        {
            if (NOS_Input)
            {
                if (ThrottleValue > 0)
                {
                    NOS_Active = true;
                    NOS_Amount -= 0.02f;
                }
            }
            else
            {
                NOS_Active = false;
                if (Speed > 50)
                {
                    if (NOS_Amount < Max_NOS_Amount)
                        NOS_Amount += 0.01f;
                    else
                        NOS_Amount = Max_NOS_Amount;
                }
                if (Mathf.Abs(drift_angle) > 15)
                {
                    if (NOS_Amount < Max_NOS_Amount)
                        NOS_Amount += 0.003f;
                    else
                        NOS_Amount = Max_NOS_Amount;
                }
            }
        }
        else
        {
            NOS_Active = false;
            if (!NOS_Input)
            {
                if (Speed > 50 && NOS_Amount < 3)
                    NOS_Amount += 0.01f;
                if (Mathf.Abs(drift_angle) > 15 && NOS_Amount < 3)
                    NOS_Amount += 0.003f;
            }
        }
    }

    /// <summary>
    /// Nitrous here works only when installed and refills more slowly above speed 50 (0.003 per
    /// step). The pedals, handbrake and steering then read either a bound axis or a key.
    /// </summary>
    public void PC_Control()
    {
        if (NOS_installed)
        {
            if (NOS_Amount > 0)
            {
                if (NOS_Input)
                {
                    if (ThrottleValue > 0)
                    {
                        NOS_Active = true;
                        NOS_Amount -= 0.02f;
                    }
                }
                else
                {
                    NOS_Active = false;
                    if (Speed > 50)
                    {
                        if (NOS_Amount < Max_NOS_Amount)
                            NOS_Amount += 0.003f;
                        else
                            NOS_Amount = Max_NOS_Amount;
                    }
                    if (Mathf.Abs(drift_angle) > 15)
                    {
                        if (NOS_Amount < Max_NOS_Amount)
                            NOS_Amount += 0.003f;
                        else
                            NOS_Amount = Max_NOS_Amount;
                    }
                }
            }
            else
            {
                if (!NOS_Input)
                {
                    NOS_Active = false;
                    if (Speed > 50 && NOS_Amount < 3)
                        NOS_Amount += 0.003f;
                    if (Mathf.Abs(drift_angle) > 15 && NOS_Amount < 3)
                        NOS_Amount += 0.003f;
                }
                else
                    NOS_Active = false;
            }
        }
        // Axis inputs use axis names stored in prefs. A steering-wheel pedal rests at 1 and is
        // mapped by (1 - a) / 2: -1 gives full, 0 gives half and 1 gives none.
        if (keys.Gas1_Axis)
        {
            if (Mathf.Abs(Input.GetAxis(ObscuredPrefs.GetString("KEY_gas"))) == 0)
                ThrottleValue = 0;
            else if (Input.GetAxis(ObscuredPrefs.GetString("KEY_gas")) != 0)
            {
                if (!keys.steering_wheel_active)
                {
                    print(Input.GetAxis(ObscuredPrefs.GetString("KEY_gas")));
                    ThrottleValue = Mathf.Clamp(Input.GetAxis(ObscuredPrefs.GetString("KEY_gas")), 0, 1);
                }
                else
                    ThrottleValue = Mathf.Clamp((1 + Input.GetAxis(ObscuredPrefs.GetString("KEY_gas")) * -1) / 2, 0, 1);
            }
            else
                ThrottleValue = 0;
        }
        else if (Input.GetKey(keys.Gas1_Key))
            ThrottleValue = 1;
        else
            ThrottleValue = 0;

        if (keys.Brake1_Axis)
        {
            if (Mathf.Abs(Input.GetAxis(ObscuredPrefs.GetString("KEY_brake"))) == 0)
                BrakeValue = 0;
            else if (Input.GetAxis(ObscuredPrefs.GetString("KEY_brake")) != 0)
            {
                if (!keys.steering_wheel_active)
                    BrakeValue = Mathf.Clamp(Input.GetAxis(ObscuredPrefs.GetString("KEY_brake")), 0, 1);
                else
                    BrakeValue = Mathf.Clamp((1 + Input.GetAxis(ObscuredPrefs.GetString("KEY_brake")) * -1) / 2, 0, 1);
            }
            else
                BrakeValue = 0;
        }
        else if (Input.GetKey(keys.Brake1_Key))
            BrakeValue = 1;
        else
            BrakeValue = 0;
        // The handbrake also fully disengages the clutch.
        if (keys.Handbrake1_Axis)
        {
            if (Mathf.Abs(Input.GetAxis(ObscuredPrefs.GetString("KEY_handbrake"))) > 0)
            {
                ClutchValue = 1;
                EBrakeValue = 1;
            }
            else
                EBrakeValue = 0;
        }
        else if (Input.GetKey(keys.Handbrake1_Key))
        {
            ClutchValue = 1;
            EBrakeValue = 1;
        }
        else
            EBrakeValue = 0;
        // A bound steering axis supplies a signed value directly. With keys, right takes priority
        // over left.
        if (keys.Right1_Axis)
        {
            if (Mathf.Abs(Input.GetAxis(ObscuredPrefs.GetString("KEY_right"))) > 0)
                SteerValue = Input.GetAxis(ObscuredPrefs.GetString("KEY_right"));
            else
                SteerValue = 0;
        }
        else if (Input.GetKey(keys.Right1_Key))
            SteerValue = 1;
        else if (Input.GetKey(keys.Left1_Key))
            SteerValue = -1;
        else
            SteerValue = 0;
        if (Input.GetKey(keys.Nitrous_Key))
            NOS_Input = true;
        else
            NOS_Input = false;
    }
    /// <summary>
    /// Shift keys are read in Update, which runs every frame, so single key presses are caught. Up
    /// and down are limited to gears.Length and -1.
    /// </summary>
    private void Update()
    {
        if (!AI)
            if (isMine)
            {
                if (!AutoGearBox)
                {
                    if (Input.GetKeyDown(keys.Shift_Up_Key))
                        if (gear < gears.Length)
                            StartCoroutine(ShiftUp());
                    if (Input.GetKeyDown(keys.Shift_Down_Key))
                        if (gear > -1)
                            StartCoroutine(ShiftDown());
                }
                if (Input.GetKeyDown(keys.Change_Gearbox_Key))
                    AutoGearBox = !AutoGearBox;
            }
    }

    /// <summary>
    /// Moves the sibling visual wheel to the collider's suspended position.
    /// </summary>
    private void ApplyLocalPositionToVisuals(WheelCollider collider)
    {
        Transform visualWheel = collider.transform.parent.transform.Find("Wheel");
        Vector3 position;
        Quaternion rotation;
        collider.GetWorldPose(out position, out rotation);
        visualWheel.transform.position = position;
    }



    /// <summary>
    /// Resets both friction curves, then sets stiffness only when the wheel touches ground, so
    /// airborne wheels keep their previous stiffness. Rear grip falls with sideways speed, forward
    /// slip, snow, the handbrake kick and drift angle. Front grip falls with sideways speed and
    /// forward slip.
    /// </summary>
    void SetFriction(WheelCollider wheel)
    {
        WheelHit hit;
        wheel.GetGroundHit(out hit);
        WheelFrictionCurve sideways = wheel.sidewaysFriction;
        WheelFrictionCurve forward = wheel.forwardFriction;
        wheel.mass = 120;
        forward.extremumSlip = 0.7f;
        forward.extremumValue = 0.8f;
        forward.asymptoteSlip = 1f;
        forward.asymptoteValue = 1;
        sideways.extremumSlip = 0.95f;
        sideways.extremumValue = 0.9f;
        sideways.asymptoteSlip = 1f;
        sideways.asymptoteValue = 1;
        if (hit.collider != null)
        {
            if(wheel != FL && wheel != FR)
            {
                // Rear side grip on a straight line (x 0, z 20), with no slip, snow, kick or grip
                // bonus, is 1 / 1.2 ≈ 0.83 before the throttle and speed factors below.
                if (EBrakeValue == 0)
                {
                    if (drift_mode_active)
                        sideways.stiffness = ((1 / (1 + Mathf.Abs(Mathf.Clamp(localVel.x / 2, -Mathf.Abs(localVel.z) / 2.8f, Mathf.Abs(localVel.z)) / 2.8f) / (1 + Mathf.Abs(localVel.z)) * 0.9f)) / (0.2f + (1 + Mathf.Abs(hit.forwardSlip * 1.7f))) / (1 + Snow) / (1 + ebrake_kick * 1)) * (1 + Mathf.Clamp(rear_grip, -1, 1) / 2);
                    else
                        sideways.stiffness = ((1 / (1 + Mathf.Abs(Mathf.Clamp(localVel.x / 2, -Mathf.Abs(localVel.z) / 2.8f, Mathf.Abs(localVel.z)) / 2.8f) / (1 + Mathf.Abs(localVel.z)) * 0.9f)) / (0.2f + (1 + Mathf.Abs(hit.forwardSlip * 0.5f))) / (1 + Snow) / (1 + ebrake_kick * 1)) * (1 + Mathf.Clamp(rear_grip, -1, 1) / 2);

                    // On throttle the curve factor shrinks with more throttle, near straight it is
                    // 4.1, and in a slide it is a flat 2.
                    if (ThrottleValue > 0.1f)
                        sideways.stiffness *= slip_curve.Evaluate(Mathf.Abs(drift_angle) / 90) * (3.5f / (1 + ThrottleValue / 2.9f));
                    else if(Mathf.Abs(drift_angle) < 12)
                        sideways.stiffness *= slip_curve.Evaluate(Mathf.Abs(drift_angle) / 90) * 4.1f;
                    else
                        sideways.stiffness *= 2;
                    if (!AI)
                    {

                        // Player cars below speed 20 lose rear grip with throttle and are put in
                        // drift mode.
                        if (Speed < 20)
                        {
                            sideways.stiffness *= 0.85f / (1 + ThrottleValue * 1.5f);
                            drift_mode_active = true;
                        }
                    }
                    else
                        sideways.stiffness *= 1.5f;
                    // Outside drift, rear grip grows with speed: speed 48 multiplies it by 3.4.
                    if (!drift_mode_active)
                        sideways.stiffness *= 1 + Speed / 20;
                }
                else
                    sideways.stiffness = 0.1f / (1 + Snow);
            }
            else
            {
                // Front side grip with no sideways speed or slip is 3 / 1.2 = 2.5. A 0.5 grip
                // bonus makes it 3.125, and outside drift it is scaled by 0.8 + Speed/100.
                sideways.stiffness = ((3 / (1 + Mathf.Abs(Mathf.Clamp(localVel.x, -Mathf.Abs(localVel.z), Mathf.Abs(localVel.z)) / 6) / (1 + Mathf.Abs(localVel.z)) * 3f)) / (0.2f + (1 + Mathf.Abs(hit.forwardSlip * 1.1f))) / (1 + Snow)) * (1 + Mathf.Clamp(front_grip, -1, 1) / 2);
                if(gear < 0)
                {
                    sideways.stiffness /= 2.5f;
                }
                if (!drift_mode_active)
                {
                    if (AI)
                        sideways.stiffness *= 0.7f + Speed / 100;
                    else
                        sideways.stiffness *= 0.8f + Speed / 100;
                }
            }
            if (wheel != FL && wheel != FR)
            {
                if (drift_mode_active)
                    forward.stiffness = 3.3f / (1 + Mathf.Abs(hit.sidewaysSlip * 1.2f)) / (1 + Snow) / (1 + ebrake_kick * 2) * (1 + Mathf.Clamp(rear_grip, -1, 1) / 2);
                else
                    forward.stiffness = 2.9f / (1 + Snow) / (1 + ebrake_kick * 2) * (1 + Mathf.Clamp(rear_grip, -1, 1) / 2);
                // The rear loses a little forward grip when x / (1 + |z|) × 90 reaches 140, which
                // means sideways speed above about 1.56 × (1 + |z|).
                if (Mathf.Abs((localVel.x / (1 + Mathf.Abs(localVel.z))) * 90) >= 140)
                    forward.stiffness /= 1.1f;
                if(!drift_mode_active)
                    forward.stiffness *= 1.1f + Speed / 100;
            }
            else
                forward.stiffness = 2.9f;
            wheel.forwardFriction = forward;
            wheel.sidewaysFriction = sideways;
        }
    }

    /// <summary>
    /// Spawns a crash effect at the first contact for impacts above force 1 while speed is above 3.
    /// The effect is removed after 2 s.
    /// </summary>
    public void OnCollisionEnter(Collision col)
    {
        if (Speed > 3f)
        {
            if (col.impactForceSum.magnitude > 1f)
            {
                Destroy(Instantiate(crash_fx, col.contacts[0].point, Quaternion.identity), 2f);
            }
        }
    }

    /// <summary>
    /// The owner writes position, rotation, steer angle, front rpm, rear rpm and engine pitch.
    /// Receivers read them back in the same order, so both sides must change together. The received
    /// position is pushed ahead by this body's velocity times the message's age.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if(stream.IsWriting)
        {
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            stream.SendNext(FL.steerAngle);
            stream.SendNext(FL.rpm);
            stream.SendNext(RL.rpm);
            stream.SendNext(RevEngineSound.pitch);
        }
        else
        {
            networkPosition = (Vector3)stream.ReceiveNext();
            networkRotation = (Quaternion)stream.ReceiveNext();
            float steer_angle = (float)stream.ReceiveNext();
            front_rpm = (float)stream.ReceiveNext();
            rear_rpm = (float)stream.ReceiveNext();
            target_engine_pitch = (float)stream.ReceiveNext();
            FL.steerAngle = steer_angle;
            FR.steerAngle = steer_angle;
            float latency = Mathf.Abs((float)(PhotonNetwork.Time - info.timestamp));
            networkPosition += carRigidBody.velocity * latency;
        }
    }

    public void Online()
    {
        // Remote copies jump to the network position when more than 15 units off. Otherwise they
        // move 10% of the gap per step and turn 15%, and take the owner's engine pitch with the
        // exhaust muted.
        if (!isMine)
        {
            if (Vector3.Distance(transform.position, networkPosition) > 15f)
                transform.position = networkPosition;
            transform.position = Vector3.Lerp(transform.position, networkPosition, 0.1f);
            transform.rotation = Quaternion.Lerp(transform.rotation, networkRotation, 0.15f);
            RevEngineSound.pitch = Mathf.Lerp(RevEngineSound.pitch, target_engine_pitch, 0.15f);
            RevEngineSound.volume = RevEngineSound.pitch / 2;
            RevExhaustSound.volume = 0;
            // Within 40 units of the camera the full model shows with spinning wheels, and beyond
            // that only the LOD.
            if (Vector3.Distance(mainCam.position, transform.position) < 40)
            {
                if (!Model.gameObject.activeInHierarchy)
                {
                    Model.gameObject.SetActive(true);
                    LOD.gameObject.SetActive(false);
                }
                FLWheel.Rotate(((front_rpm / 60) * 360) * Time.deltaTime, 0, 0);
                FLWheel.localEulerAngles = new Vector3(FLWheel.localEulerAngles.x, FL.steerAngle - FLWheel.localEulerAngles.z, FLWheel.localEulerAngles.z);

                FRWheel.Rotate(((front_rpm / 60) * 360) * Time.deltaTime, 0, 0);
                FRWheel.localEulerAngles = new Vector3(FRWheel.localEulerAngles.x, FR.steerAngle - FRWheel.localEulerAngles.z, FRWheel.localEulerAngles.z);

                RLWheel.Rotate(((rear_rpm / 60) * 360) * Time.deltaTime, 0, 0);

                RRWheel.Rotate(((rear_rpm / 60) * 360) * Time.deltaTime, 0, 0);
            }
            else
            {
                if (Model.gameObject.activeInHierarchy)
                {
                    Model.gameObject.SetActive(false);
                    LOD.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Only the owner of a drivable car sends, and only to the new player.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (isMine && Driveble)
            SendCarData(RpcTarget.Others, newPlayer);
    }

    public override void OnPlayerLeftRoom(Player newPlayer)
    {
    }

    /// <summary>
    /// Sends nothing until carData exists. The snapshot goes as UTF-8 JSON bytes followed by the
    /// saved player name, to one player when given and otherwise to the RpcTarget group.
    /// </summary>
    public void SendCarData(RpcTarget target, Player player_target)
    {
        if (carData != null)
        {
            string name = ObscuredPrefs.GetString("PlayerName");
            string data_to_send = JsonUtility.ToJson(carData);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data_to_send);
            if (player_target != null)
            {
                photonView.RPC("Send_Car_Data_RPC", player_target, bytes);
                photonView.RPC("Send_Player_Name_RPC", player_target, name);
            }
            else
            {
                photonView.RPC("Send_Car_Data_RPC", target, bytes);
                photonView.RPC("Send_Player_Name_RPC", target, name);
            }
        }
    }
    public void RecieveCarData(string json)
    {
        car_data data_received = JsonUtility.FromJson<car_data>(json);
        car_data_apply(data_received);
    }

    /// <summary>
    /// Receivers mark the car dead and run the same wreck sequence. isMine is false here, so Kill
    /// does not send the RPC again.
    /// </summary>
    [PunRPC]
    public void Kill_RPC()
    {
        health = 0;
        dead = true;
        Kill();
    }

    [PunRPC]
    public void Send_Player_Name_RPC(string name)
    {
        player_name = name;
    }

    /// <summary>
    /// Turns the received bytes back into JSON and applies them.
    /// </summary>
    [PunRPC]
    public void Send_Car_Data_RPC(byte[] bytes)
    {
        string json = System.Text.Encoding.UTF8.GetString(bytes);
        RecieveCarData(json);
    }

    /// <summary>
    /// Re-runs SetUpCar, which keeps the existing livery and rebuilds body_meshes, then applies
    /// parts, one rim to all four wheels, per-axle adjustments, colours, neon and up to 100 vinyls.
    /// Null parts and vinyls are skipped. Vinyls are added to those already on the canvas.
    /// </summary>
    public void car_data_apply(car_data data)
    {
        SetUpCar();
        if (data.body_parts.Length > 0)
            for (int i = 0; i < data.body_parts.Length; i++)
            {
                if (data.body_parts[i] != null)
                    SetPart(data.body_parts[i].part_name, data.body_parts[i].index);
            }
        FL.transform.parent.GetComponent<Wheel>().SetRim(data.wheels_data.wheels_index);
        FR.transform.parent.GetComponent<Wheel>().SetRim(data.wheels_data.wheels_index);
        RL.transform.parent.GetComponent<Wheel>().SetRim(data.wheels_data.wheels_index);
        RR.transform.parent.GetComponent<Wheel>().SetRim(data.wheels_data.wheels_index);
        FL.transform.parent.GetComponent<Wheel>().LoadAdjust(data.wheels_data.front_radius, data.wheels_data.front_camber, data.wheels_data.front_height, data.wheels_data.front_spacer);
        FR.transform.parent.GetComponent<Wheel>().LoadAdjust(data.wheels_data.front_radius, data.wheels_data.front_camber, data.wheels_data.front_height, data.wheels_data.front_spacer);
        RL.transform.parent.GetComponent<Wheel>().LoadAdjust(data.wheels_data.rear_radius, data.wheels_data.rear_camber, data.wheels_data.rear_height, data.wheels_data.rear_spacer);
        RR.transform.parent.GetComponent<Wheel>().LoadAdjust(data.wheels_data.rear_radius, data.wheels_data.rear_camber, data.wheels_data.rear_height, data.wheels_data.rear_spacer);
        Color c = Data_Converter.Decode(data.wheels_data.wheels_color);
        Vector3 clr = new Vector3(c.r, c.g, c.b);
        FL.transform.parent.GetComponent<Wheel>().LoadColor(clr);
        FR.transform.parent.GetComponent<Wheel>().LoadColor(clr);
        RL.transform.parent.GetComponent<Wheel>().LoadColor(clr);
        RR.transform.parent.GetComponent<Wheel>().LoadColor(clr);
        SetBodyColor(Data_Converter.Decode(data.body_color), Data_Converter.Decode(data.chameleon_color));
        SetBodyNeon(Data_Converter.Decode(data.neon_color));
        if (data.vinyls.Length > 0)
        {
            livery_canvas.gameObject.SetActive(true);
            livery_cam.gameObject.SetActive(true);
            int vinyl_count = Mathf.Min(data.vinyls.Length, 100);
            for (int i = 0; i < vinyl_count; i++)
            {
                vinyl_data v = data.vinyls[i];
                if (v == null)
                    continue;
                AddVinyl(v.v_index, v.v_category, v.v_pos, v.v_rot, v.v_scale, Data_Converter.Decode(v.v_color), v.v_mirrored, false);
            }
            StartCoroutine(disable_livery_cam());
        }
    }

}
