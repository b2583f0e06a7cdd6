/*
 * Runs the HUD and the session flow of the driving scene. It spawns the player's selected car,
 * creates a pool of 400 race events in ObscuredPrefs once, and places the unpassed events in the
 * world and on the minimap. While a car exists, each FixedUpdate refreshes the health bar, FPS
 * text, name tags, minimap, dashboard, race info, GPS arrow and drift score. A race moves from
 * ShowRaceConfirmation to StartRace, which spawns bots and starts the race after a cinematic
 * intro, then to Finish, which pays rewards, and ends in EndRace or TyAgain. The events array
 * stays aligned with the marker children of map_events and far_events, where child 0 is the
 * template.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using Levels;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Random = UnityEngine.Random;

public class Gameplay_UI : MonoBehaviour
{
    /// <summary>
    /// Full-screen loading overlay. Race start, race end, teleport and scene loads turn it on, and
    /// close_loading or Teleport turns it off after a delay.
    /// </summary>
    public GameObject global_loading;
    /// <summary>
    /// Spinner inside the overlay, turned by -8 degrees on each FixedUpdate while the overlay is
    /// active in the hierarchy.
    /// </summary>
    public RectTransform global_loading_icon;

    public PhotoMode photoMode;
    public bool paused;
    public GameObject pause_menu;
    public GameObject game_menu;

    public ChatManager chatManager;

    //gearbox
    public GameObject gearbox_menu;
    public Text bank_text;

    //drift
    public bool drift_mode_global;
    /// <summary>
    /// Indicator shown while drift_mode_global is on. SetDriftMode and Start keep it in step with
    /// the saved "DriftMode" value.
    /// </summary>
    public GameObject drift_mode_button_led;

    //manual gearbox
    public GameObject manual_gearbox_button_led;

    //performanceUpgrade
    public GameObject[] NOS_Obj;

    //controls mode change
    public GameObject accelerometerModeControlsUI;  
    public GameObject arrowsModeControlsUI;
    public GameObject accelerometerModeButtonLed;

    //drift score
    public bool drifting;
    /// <summary>
    /// Points for the drift in progress. They grow by 0.13 times drift_combo on each FixedUpdate
    /// while drifting, and go to the bank when drift_timer runs out.
    /// </summary>
    public float drift_score;
    /// <summary>
    /// Multiplier from 1 to 50. It rises by one each time the drift angle swings from one side to
    /// the other, and goes back to 1 when a drift is banked.
    /// </summary>
    public int drift_combo;
    /// <summary>
    /// Grace timer set to 4 while drifting. It drops by 0.020 on each call once drifting stops, so
    /// banking waits 200 calls.
    /// </summary>
    public float drift_timer;
    public float combo_timer;
    /// <summary>
    /// Signed angle of the last sample beyond 25 degrees. A sign change against it counts as a
    /// direction switch for the combo.
    /// </summary>
    public float last_drift_angle;
    /// <summary>
    /// Set after a switch has raised the combo. While it is set, no more increments happen until
    /// the angle falls to 25 degrees or less or drifting stops.
    /// </summary>
    public bool combo_gained;
    public CanvasGroup drift_score_group;
    public Text drift_combo_text;
    public Text drift_score_text;
    public Image drift_combo_fill;
    public float total_drift_score;
    public int total_reward;

    //bots
    public bool spawn_bots;
    public Car car;
    /// <summary>
    /// Bot transforms indexed like the minimap bot markers. StartRace sizes the array to the spawn
    /// count minus one, and EndRace and TyAgain empty it.
    /// </summary>
    public Transform[] bots;

    //player car status
    public Transform health_bar;
    public Text health_text;
    public float hp;

    //gps
    public Transform gps_arrow;
    public Transform gps_target;

    //mod list
    public Mod_Manager mod_manager;
    /// <summary>
    /// Built-in car names loaded from Car_List. An index below cars.Length picks a prefab under
    /// Resources "Cars/"; a higher index refers to car_mods.
    /// </summary>
    public string[] cars;
    public List<string> car_mods = new List<string>();

    //map
    public Transform spawns;
    /// <summary>
    /// Index of the spawn child picked at random in Spawn_Cars. ResetCarPosition and the online and
    /// no-save spawn paths reuse it.
    /// </summary>
    public int player_spawn;

    //online
    public bool isOnline;

    //FPS
    float deltaTime;
    /// <summary>
    /// Accumulates 0.020 per FixedUpdate. The FPS text refreshes once the total exceeds 0.1, then
    /// the total goes back to zero.
    /// </summary>
    float delay;
    float fps;
    public Text fps_text;

    //drift mode
    public bool drift_mode;
    public bool free_ride;
    public bool deathmatch;
    public bool drag;
    public bool sprint;

    //random events
    public Transform events_poses;
    /// <summary>
    /// Live event objects in the order AddEvent created them. events[i] goes with child i + 1 under
    /// map_events and under far_events.
    /// </summary>
    public GameObject[] events;
    public GameObject event_prefab;
    public string[] events_types;
    /// <summary>
    /// MapEvent components found after ResetEvents. StartRandomEvent and GetNearestToPlayerMapEvent
    /// pick from them.
    /// </summary>
    private MapEvent[] mapEventsInstances;
    /// <summary>
    /// One MapEventUI per event marker, added in AddEvent and exposed through MapEventsUI.
    /// </summary>
    private readonly List<MapEventUI> mapEnevtsUI = new List<MapEventUI>();

    //minimap
    public float minimap_scale;
    public RectTransform minimap_map;
    public RectTransform map_pivot;
    public RectTransform map_player_pivot;
    public Transform map_events;
    public Transform far_events;
    public Transform map_race_checkpoints;
    public Transform race_checkpoints;
    public Transform map_bots;
    /// <summary>
    /// World distance up to which an event shows as a minimap marker. Beyond it the event shows as
    /// a direction arrow under far_events, unless the big map is open.
    /// </summary>
    public float far_distance;

    public MapEvent current_event;

    public List<MapEventUI> MapEventsUI => mapEnevtsUI;
    /// <summary>
    /// When true, MiniMap keeps the map still and moves the player marker. When false, the map
    /// moves and rotates around a fixed player marker.
    /// </summary>
    public bool BigMapMode { get; set; }

    //race mode
    public bool race_mode;
    public string race_type;
    public Race[] Races;
    public Race current_race;
    public Transform race_spawns;

    public GameObject race_mode_ui;
    public GameObject race_confirmation;
    public GameObject try_again_button;
    public GameObject ok_button;
    public GameObject try_again_button_pause;
    public GameObject restartEventButton;
    public GameObject finishEventButton;
    public GameObject reset_button;
    public Text lap_text;
    public Text place_text;
    public Text lap_time_text;
    public Text race_title;
    public Text total_time_text;
    public Text race_reward_text;

    [Header("DASH")]
    public RectTransform rpm_pointer;
    public float rpm;
    public float rpm_delta;
    public Text gear_text;
    public Text speed_text;

    //Player's names

    [Header("PLAYERS")]
    public GameObject[] players;
    public Transform players_names_list;

    //Level controller
    [Header("LEVELS")]

    [SerializeField] private GameLevelContorller gameLevelContorller;
    [SerializeField] private RacingResultWindow resultWindow;

    /// <summary>
    /// CanvasScaler factor read in Start. Players multiplies name-tag screen positions by it.
    /// </summary>
    private float scale_factor;

    /// <summary>
    /// Reward amount that DoubleReward adds to the bank a second time.
    /// </summary>
    private int currentRaceReward;

    /// <summary>
    /// Reward shown in the result window, kept so that GetDoubleReward can pass it on. DoubleReward
    /// sets it to zero.
    /// </summary>
    public int double_reward_amount;

    public GameObject engine_popup;

    /// <summary>
    /// Records whether the last finished race was lost. The result window paths use it to decide
    /// whether to show the engine popup.
    /// </summary>
    public bool race_losed;

    [Header("TUTORIAL")]
    [SerializeField] private TutorialManager tutorialManager;

    [Header("Sinematic")]
    [SerializeField] private SinematicCameraController sinematicCameraController;
    [SerializeField] private CarTraficSystem.TrafficController trafficController;

    [Header("Teleport")]
    [SerializeField] private GameObject teleportDialog;
    [SerializeField] private BigMapController bigMapController;
    [SerializeField] private FinishPlayerListController finishPlayerListController;

    /// <summary>
    /// World position of the event whose map marker was tapped. AcceptTeleport moves the car there.
    /// </summary>
    private Vector3 currentTeleportPosition;

    [SerializeField] private BossSystem bossSystem;

    [SerializeField] private Color bossEventColor;

    private LevelManager levelManager;

    /// <summary>
    /// Runs in Awake so that cars and car_mods are filled before Start spawns the car from them.
    /// </summary>
    void Awake()
    {
        Load_Cars();
    }

    /// <summary>
    /// Finds the scene's Car_List and takes its car names. Mod names from mod_manager are added
    /// only when a mod manager is assigned.
    /// </summary>
    void Load_Cars()
    {
        Car_List Car_List = FindObjectOfType<Car_List>();
        cars = Car_List.cars;
        if (mod_manager)
        {
            car_mods = mod_manager.car_list;
        }
    }

    /// <summary>
    /// Flips drift mode, saves it as 1 or 0 under "DriftMode", and pushes it to the LED and to both
    /// drift flags on the current car. Start reads the value back.
    /// </summary>
    public void SetDriftMode()
    {
        drift_mode_global = !drift_mode_global;

        if (drift_mode_global)
        {
            ObscuredPrefs.SetInt("DriftMode", 1);
        }
        else
        {
            ObscuredPrefs.SetInt("DriftMode", 0);
        }
        drift_mode_button_led.SetActive(drift_mode_global);
        car.drift_mode = drift_mode_global;
        car.drift_mode_active = drift_mode_global;
    }

    /// <summary>
    /// A stored value of 1 means manual shifting. Start turns this back into AutoGearBox as
    /// ManualGearbox == 0.
    /// </summary>
    public void SetManualGearbox()
    {
        car.AutoGearBox = !car.AutoGearBox;

        if (!car.AutoGearBox)
        {
            ObscuredPrefs.SetInt("ManualGearbox", 1);
        }
        else
        {
            ObscuredPrefs.SetInt("ManualGearbox", 0);
        }
        manual_gearbox_button_led.SetActive(!car.AutoGearBox);
    }

    /// <summary>
    /// Lets the car switch its own controls mode, then saves the resulting value and shows the
    /// matching control layout. Mode 1 is accelerometer and mode 0 is arrows.
    /// </summary>
    public void SetAccelerometerMode()
    {
        car.ChangeControlsMode();
        ObscuredPrefs.SetInt("ControlsMode", car.ControlsMode);

        accelerometerModeButtonLed.SetActive(car.ControlsMode == 1);
        SetControlsUI();
    }

    /// <summary>
    /// Shows exactly one control layout: arrows for mode 0, accelerometer for mode 1.
    /// </summary>
    private void SetControlsUI()
    {
        arrowsModeControlsUI.SetActive(car.ControlsMode == 0);
        accelerometerModeControlsUI.SetActive(car.ControlsMode == 1);
    }

    /// <summary>
    /// The order matters. The car spawns first so the saved gearbox and controls settings can be
    /// applied to it, and the event keys are created before ResetEvents reads them.
    /// </summary>
    void Start()
    {
        Resources.UnloadUnusedAssets();

        drift_combo = 1;
        drift_combo_fill.fillAmount = 0;
        // A missing key reads as 0, so drift mode starts off until the player turns it on.
        drift_mode_global = ObscuredPrefs.GetInt("DriftMode") == 1;
        drift_mode_button_led.SetActive(drift_mode_global);
        race_title.text = "";
        scale_factor = GetComponent<CanvasScaler>().scaleFactor;

        isOnline = PhotonNetwork.IsConnected;

        Spawn_Cars();

        // Creates the 400 event slots once, guarded by the "NewEvents" flag. Later runs reuse the
        // saved positions, rewards, colours, races and lap counts.
        if (ObscuredPrefs.GetInt("NewEvents") != 1)
        {
            // Event positions cycle through the children of events_poses. With 5 children, events
            // 0 to 4 use positions 0 to 4, event 5 wraps back to 0, and so on.
            int spotnumber = 0;
            for (int i = 0; i < 400; i++)
            {
                ObscuredPrefs.SetInt("Event" + i + "Pos", spotnumber);
                // Rewards rise by 30 per slot, plus 0, 50 or 100 at random. For slot 10, this
                // gives 800, 850 or 900.
                ObscuredPrefs.SetInt("Event" + i + "Reward", 500 + i * 30 + Random.Range(0, 3) * 50);
                // Hue is random, with saturation and value fixed at 1, so every marker colour is
                // fully saturated.
                ObscuredPrefs.SetColor("Event" + i + "Color", Random.ColorHSV(0, 1, 1, 1, 1, 1));
                ObscuredPrefs.SetInt("Event" + i + "Race", Random.Range(0, Races.Length));
                // The integer Random.Range excludes its upper bound, so each event gets 2, 3 or 4
                // laps.
                ObscuredPrefs.SetInt("Event" + i + "RaceLaps", Random.Range(2, 5));
                if (spotnumber < events_poses.childCount - 1)
                {
                    spotnumber++;
                }
                else
                {
                    spotnumber = 0;
                }
            }
            ObscuredPrefs.SetInt("NewEvents", 1);
        }

        if (car)
        {
            car.AutoGearBox = ObscuredPrefs.GetInt("ManualGearbox") == 0;
            manual_gearbox_button_led.SetActive(!car.AutoGearBox);
            car.ControlsMode = ObscuredPrefs.GetInt("ControlsMode");
            SetControlsUI();
            accelerometerModeButtonLed.SetActive(car.ControlsMode == 1);
        }

        ResetEvents();

        // The reset button is shown only when a level controller exists and no level is running.
        reset_button.SetActive(gameLevelContorller!=null && !gameLevelContorller.LevelIsOnNow);

        levelManager = FindObjectOfType<LevelManager>();
        TryStartTutorioal();
    }

    private void TryStartTutorioal()
    {
        tutorialManager.TryStartTutrorial();
    }

    public void DisableEvents()
    {
        foreach(var e in events)
        {
            e.SetActive(false);
        }
    }

    public void RestartRace()
    {
        TyAgain();
    }

    void Spawn_Cars()
    {
        player_spawn = Random.Range(0, spawns.childCount);

        SpawnCurrentCar();
    }

    /// <summary>
    /// Destroys the current event objects and their markers, then rebuilds from the saved slots. Up
    /// to CalculateUnlockedEventsCount unpassed events are added in slot order. Once that quota is
    /// used up, or is zero, and a boss race is pending, the next unpassed slot becomes a single
    /// boss event.
    /// </summary>
    public void ResetEvents()
    {
        if (events.Length != 0)
        {
            // Starts at child 1 because child 0 of map_events and far_events is the template that
            // AddEvent clones.
            for (int i = 1; i < map_events.childCount; i++)
            {
                Destroy(map_events.GetChild(i).gameObject);
                Destroy(far_events.GetChild(i).gameObject);
            }

            foreach (var e in events)
            {
                Destroy(e);
            }
            // Empties the array so that the AddEvent calls below rebuild it from scratch.
            events = new GameObject[0];
        }

        int activeEvents = 0;
        int canActiveEvents = CalculateUnlockedEventsCount();

        for (int i = 0; i < 400; i++)
        {
            // Example: with a quota of 3 and slots 0 and 2 already passed, slots 1, 3 and 4 become
            // events. Any later slot reaches the boss branch.
            if (canActiveEvents > 0 && activeEvents < canActiveEvents)
            {
                if (ObscuredPrefs.GetInt("Event" + i + "Passed") == 0)
                {
                    int race = ObscuredPrefs.GetInt("Event" + i + "Race");
                    int race_laps = ObscuredPrefs.GetInt("Event" + i + "RaceLaps");

                    int pos = ObscuredPrefs.GetInt("Event" + i + "Pos");
                    int reward = ObscuredPrefs.GetInt("Event" + i + "Reward");
                    string type = Races[race].race_type;
                    Color color = ObscuredPrefs.GetColor("Event" + i + "Color");

                    AddEvent(i, pos, color, type, reward, race, race_laps);
                    activeEvents++;
                }
            }
            else if (bossSystem.CurrentRaceIsBossRace)
            {
                if (ObscuredPrefs.GetInt("Event" + i + "Passed") == 0)
                {
                    int race = ObscuredPrefs.GetInt("Event" + i + "Race");
                    int race_laps = ObscuredPrefs.GetInt("Event" + i + "RaceLaps");

                    int pos = ObscuredPrefs.GetInt("Event" + i + "Pos");
                    int reward = ObscuredPrefs.GetInt("Event" + i + "Reward");
                    string type = "BOSS";
                    Color color = bossEventColor;

                    AddEvent(i, pos, color, type, reward, race, race_laps, false);
                    // Only one boss event is placed, so the loop stops after the first match.
                    break;
                }
            }
        }

        // Marker child i + 1 belongs to events[i], so every rebuilt event gets its near and far
        // markers switched on.
        for(int i=0;i<events.Length;i++)
        {
            map_events.GetChild(i + 1).gameObject.SetActive(true);
            far_events.GetChild(i + 1).gameObject.SetActive(true);
        }

        mapEventsInstances = FindObjectsOfType<MapEvent>();
    }

    /// <summary>
    /// The number of events shown at once comes from the boss system's available race count.
    /// </summary>
    private int CalculateUnlockedEventsCount()
    {
        return this.bossSystem.AvaibleRaces;
    }

    /// <summary>
    /// Deleting the saved pose first means the next SpawnCar also falls back to the spawn point.
    /// </summary>
    public void ResetCarPositionAndDeleteSave()
    {
        DeleteSavedCarPosition();
        ResetCarPosition();
    }

    private void DeleteSavedCarPosition()
    {
        ObscuredPrefs.DeleteKey("car_pos");
        ObscuredPrefs.DeleteKey("car_rot");
    }

    /// <summary>
    /// Clears both velocities so the car does not keep its old momentum at the spawn point.
    /// </summary>
    private void ResetCarPosition()
    {
        car.GetComponent<Rigidbody>().velocity = Vector3.zero;
        car.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        car.transform.position = spawns.GetChild(player_spawn).position;
        car.transform.rotation = spawns.GetChild(player_spawn).rotation;
    }

    /// <summary>
    /// Saves the pose when the app goes to the background, so an offline session can resume where
    /// the car was.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            SaveCarPosition();
        }
    }

    /// <summary>
    /// Saves only offline and outside levels. SpawnCar reads these keys back only in the same
    /// situation.
    /// </summary>
    public void SaveCarPosition()
    {
        if (!isOnline)
        {
            if(gameLevelContorller.LevelIsOnNow)
            {
                return;
            }
            ObscuredPrefs.SetVector3("car_pos", car.transform.position);
            ObscuredPrefs.SetQuaternion("car_rot", car.transform.rotation);
        }
    }

    /// <summary>
    /// Looks up the selected car's name under "CAR_" plus the selected index, and spawns the entry
    /// with that name. The loop checks built-in cars first, then mod names, where index cars.Length
    /// + k stands for car_mods[k].
    /// </summary>
    public void SpawnCurrentCar()
    {
        for (int i = 0; i < cars.Length + car_mods.Count; i++)
        {
            if (i < cars.Length)
            {
                if (ObscuredPrefs.GetString("CAR_" + ObscuredPrefs.GetInt("Car")) == cars[i])
                {
                    SpawnCar(i);
                }
            }
            else
            {
                print(ObscuredPrefs.GetString("CAR_" + ObscuredPrefs.GetInt("Car")));
                if (ObscuredPrefs.GetString("CAR_" + ObscuredPrefs.GetInt("Car")) == car_mods[i - cars.Length])
                {
                    SpawnCar(i);
                }
            }
        }
    }

    /// <summary>
    /// Replaces the current car. Offline free roam uses the saved pose if there is one, otherwise
    /// the spawn point. A running level uses the level's PlayerSpawn. Online play uses
    /// PhotonNetwork.Instantiate at the spawn point. For an index of cars.Length or more, none of
    /// these branches runs here.
    /// </summary>
    public void SpawnCar(int index)
    {
        if (car)
        {
            Destroy(car.gameObject);
        }
        bool mod = false;

        if (index >= cars.Length)
        {
            mod = true;
        }
        if (!mod)
        {
            if (!isOnline)
            {
                if (!gameLevelContorller.LevelIsOnNow)
                {
                    Vector3 position = ObscuredPrefs.HasKey("car_pos") ? ObscuredPrefs.GetVector3("car_pos") : spawns.GetChild(player_spawn).position;
                    Quaternion rotation = ObscuredPrefs.HasKey("car_rot") ? ObscuredPrefs.GetQuaternion("car_rot") : spawns.GetChild(player_spawn).rotation;
                    GameObject prefab = (GameObject)Instantiate(Resources.Load("Cars/" + cars[index]), position, rotation);
                    car = prefab.GetComponent<Car>();
                }
                else
                {
                    GameObject prefab = (GameObject)Instantiate(Resources.Load("Cars/" + cars[index]), gameLevelContorller.PlayerSpawn.position, gameLevelContorller.PlayerSpawn.rotation);
                    car = prefab.GetComponent<Car>();
                }
            }
            else
            {
                // The prefab path is given to Photon as a resource name, with 0 as the group
                // argument, so remote clients see the car too.
                GameObject prefab = (GameObject)PhotonNetwork.Instantiate("Cars/" + cars[index], spawns.GetChild(player_spawn).position, spawns.GetChild(player_spawn).rotation, 0);
                car = prefab.GetComponent<Car>();
            }
        }
        // The name becomes the key prefix for per-car settings, for example "CAR_3NOS_Power" for
        // the NOS check below.
        car.name = "CAR_" + ObscuredPrefs.GetInt("Car");
        car.drift_mode = drift_mode_global;
        car.drift_mode_active = drift_mode_global;
        car.game_manager = this;

        // NOS controls are shown only when the car has a NOS_Power value above zero.
        if (ObscuredPrefs.GetInt(car.name + "NOS_Power") > 0)
        {
            foreach (GameObject NOS in NOS_Obj)
            {
                NOS.SetActive(true);
            }
        }
        else
        {
            foreach (GameObject NOS in NOS_Obj)
            {
                NOS.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Spawns an AI opponent from a random built-in car, tagged "Bot" so that EndRace and TyAgain
    /// can find and destroy it. It waits until the race starts and follows the race path when one
    /// is given.
    /// </summary>
    void SpawnBot(Transform spawn,Transform path, int index)
    {
        int car_index = Random.Range(0, cars.Length);
        Car bot = ((GameObject)Instantiate(Resources.Load("Cars/" + cars[car_index]
            ), spawn.position, spawn.rotation)).GetComponent<Car>();
        bot.AI = true;
        bot.tag = "Bot";
        bot.aggressive_factor = Random.Range(0.2f, 0.5f);
        bot.WaitMode = true;
        // Bot power tracks the player's car. With SHP 300 and THP 50, the bot gets between 336 and
        // 402 after truncation.
        bot.SHP = (int)((car.SHP + car.THP) * Random.Range(0.96f, 1.15f));
        if (path)
        { 
            bot.ai_path = path;
        }
        
        this.bots [index] = bot.transform;
    }

    /// <summary>
    /// If the car is missing, it is picked up again by the "Player" tag. The HUD update methods run
    /// only while a car reference exists, because each of them reads from it.
    /// </summary>
    void FixedUpdate()
    {
        if (!car)
        {
            if (GameObject.FindGameObjectWithTag("Player"))
            {
                car = GameObject.FindGameObjectWithTag("Player").GetComponent<Car>();
            }
        }
        else
        {
            // Health is clamped to 0 to 100 for display. For example, 75 gives the text "75%" and
            // a bar scaled to 0.75 on x.
            hp = Mathf.Clamp(car.health, 0, 100);
            health_text.text = hp.ToString("F0") + "%";
            health_bar.localScale = new Vector3(hp / 100f, 1, 1);
            // A car that falls below y = -8 is sent back to its spawn point.
            if (car.transform.position.y < -8)
            {
                ResetCarPosition();
            }
        }

        if (delay > 0.1f)
        {
            fps_text.text = fps.ToString("F0") + " FPS";
            delay = 0;
        }
        else
        {
            delay += 0.020f;
        }

        if (global_loading.activeInHierarchy)
        {
            global_loading_icon.Rotate(0, 0, -8);
        }

        if (car)
        {
            Players();
            MiniMap();
            DASH();
            RaceInfo();
            GPS();
            DriftScore();
        }
    }


    /// <summary>
    /// Called once per FixedUpdate. While drifting, the timer stays at 4 and the score grows with
    /// the combo. After drifting stops, the timer runs down and the fill shrinks with it. When the
    /// timer reaches zero, score divided by 10 goes to the bank unless a level is running, and the
    /// run resets.
    /// </summary>
    public void DriftScore()
    {
        if (drifting)
        {
            drift_timer = 4;
            if (Mathf.Abs(car.drift_angle) > 25)
            {
                // Example: the last angle was +30 and now it is -30 while no combo is held, so the
                // combo goes from 1 to 2. It cannot rise again until the angle passes back through
                // 25 degrees.
                if (!combo_gained && car.drift_angle > 0 && last_drift_angle < 0)
                {
                    if (drift_combo < 50)
                    {
                        drift_combo++;
                    }
                    combo_gained = true;
                }
                if (!combo_gained && car.drift_angle < 0 && last_drift_angle > 0)
                {
                    if (drift_combo < 50)
                    {
                        drift_combo++;
                    }
                    combo_gained = true;
                }
                last_drift_angle = car.drift_angle;
            }
            else
            {
                combo_gained = false;
            }
            // With combo 3, each call adds 0.39 points, so 100 calls add 39 points.
            drift_score += 0.13f * drift_combo;
            drift_score_group.alpha = Mathf.Lerp(drift_score_group.alpha, 1, 0.15f);
            drift_combo_text.text = "X" + drift_combo;
            drift_score_text.text = ((int)drift_score).ToString("#,##0");
            drift_combo_fill.fillAmount = Mathf.Lerp(drift_combo_fill.fillAmount, 1, 0.2f);
            drift_score_group.transform.localScale = Vector3.Lerp(drift_score_group.transform.localScale, Vector3.one, 0.2f);
        }
        else
        {
            combo_gained = false;
            drift_score_group.transform.localScale = Vector3.Lerp(drift_score_group.transform.localScale, Vector3.one * 0.8f, 0.15f);
            if (drift_timer > 0)
            {
                drift_timer -= 0.020f;
                drift_combo_fill.fillAmount = Mathf.Lerp(drift_combo_fill.fillAmount, drift_timer / 4, 0.2f);
                drift_score_group.alpha = Mathf.Lerp(drift_score_group.alpha, 0.6f, 0.15f);
            }
            else
            {
                total_drift_score += drift_score;
                if (!gameLevelContorller.LevelIsOnNow)
                {
                    // Truncation drops the remainder. A score of 39 pays 3 coins, and any score
                    // under 10 pays nothing.
                    total_reward += (int)(drift_score / 10);
                    ObscuredPrefs.SetInt("Bank", ObscuredPrefs.GetInt("Bank") + (int)(drift_score / 10));
                    ObscuredPrefs.SetInt("TotalDriftScore", (int)total_drift_score);
                    ObscuredPrefs.SetInt("TotalReward", total_reward);
                }
                drift_combo = 1;
                drift_score = 0;
                drift_combo_fill.fillAmount = 0;
                drift_score_group.alpha = Mathf.Lerp(drift_score_group.alpha, 0, 0.15f);
                drifting = false;
            }
        }
    }

    /// <summary>
    /// Points the arrow at gps_target. During a race, it also advances the target checkpoint when
    /// the car gets close. The target's sibling index is compared with the last checkpoint index,
    /// so with 6 checkpoints, ids 0 to 4 trigger within 35 units and id 5, the finish, triggers
    /// within 10.
    /// </summary>
    public void GPS()
    {
        if (gps_target != null && current_race != null)
        {
            float gps_distance = Vector3.Distance(car.transform.position, gps_target.position);
            int gps_id = gps_target.GetSiblingIndex();

            if ((current_race.checkpoints.childCount - 1) > gps_id)
            {
                if (gps_distance < 35)
                {
                    if(gps_target.GetComponent<Checkpoint>())
                    {
                        gps_target.GetComponent<Checkpoint>().ActivateNextCheckPoint(car);
                    }
                }
            }
            else
            {
                if (gps_distance < 10)
                {
                    if (gps_target.GetComponent<Checkpoint>())
                    {
                        gps_target.GetComponent<Checkpoint>().ActivateNextCheckPoint(car);
                    }
                }
            }

            if (!gps_arrow.gameObject.activeInHierarchy)
            {
                gps_arrow.gameObject.SetActive(true);
            }
            if (gps_target != null)
                gps_arrow.LookAt(gps_target, Vector3.up);
            // Tilts the arrow by a fixed 10 degrees on x and clears roll, keeping only the yaw
            // from LookAt.
            gps_arrow.localEulerAngles = new Vector3(10, gps_arrow.localEulerAngles.y, 0);
        }
        else if (gps_target != null)
        {
            if (!gps_arrow.gameObject.activeInHierarchy)
            {
                gps_arrow.gameObject.SetActive(true);
            }
            gps_arrow.LookAt(gps_target, Vector3.up);
            gps_arrow.localEulerAngles = new Vector3(10, gps_arrow.localEulerAngles.y, 0);
        }
        else
        {
            if (gps_arrow.gameObject.activeInHierarchy)
            {
                gps_arrow.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Circuit races show laps as "lap/laps". Other types show progress, for example checkpoint 3
    /// of 7 checkpoint children gives 3 / 6 = 50%.
    /// </summary>
    public void RaceInfo()
    {
        if (race_mode)
        {
            if (current_race)
            {
                if (current_race.race_type == "Circuit")
                {
                    lap_text.text = car.lap + "/" + current_race.laps;
                }
                else
                {
                    lap_text.text = ((car.checkpoint / ((float)current_race.checkpoints.childCount - 1f)) * 100).ToString("F0") + "%";
                }
                lap_time_text.text = time_to_string(current_race.race_time);
                place_text.text = current_race.player_place + "/" + current_race.cars.Length;
            }
        }
    }

    /// <summary>
    /// Formats as minutes:seconds:milliseconds. Hours are not shown, and milliseconds can take
    /// three digits, so 75.5 seconds becomes "01:15:500".
    /// </summary>
    public string time_to_string(float val)
    {
        System.TimeSpan t = System.TimeSpan.FromSeconds(val);
        return string.Format("{0:D2}:{1:D2}:{2:D2}", t.Minutes, t.Seconds, t.Milliseconds);
    }

    /// <summary>
    /// Runs only in a Photon room. Name tag child i follows players[i]. Tags are shown only for
    /// players in front of the camera (angle under 90) and closer than 70 units. Tags with no
    /// matching player are hidden.
    /// </summary>
    public void Players()
    {
        if (PhotonNetwork.InRoom)
        {
            if (players != GameObject.FindGameObjectsWithTag("NetPlayer"))
            {
                players = GameObject.FindGameObjectsWithTag("NetPlayer");
            }
            if (players.Length > 0)
            {
                for (int i = 0; i < players_names_list.childCount; i++)
                {
                    if (i < players.Length)
                    {
                        if (Vector3.Angle(Camera.main.transform.forward, players[i].transform.position - Camera.main.transform.position) < 90)
                        {
                            Vector2 pos = Camera.main.WorldToScreenPoint(players[i].transform.position + Vector3.up * 0.95f);
                            // Screen coordinates are multiplied by the canvas scale factor before
                            // they are used as the tag's position.
                            players_names_list.GetChild(i).GetComponent<RectTransform>().position = pos * scale_factor;

                            float distance = Vector3.Distance(players[i].transform.position, Camera.main.transform.position);

                            // Scale is 1 - distance / 150, clamped to 0.5 to 1. For example, 30
                            // units gives 0.8.
                            players_names_list.GetChild(i).GetComponent<RectTransform>().localScale = new Vector3(Mathf.Clamp(1 - (distance / 150), 0.5f, 1), Mathf.Clamp(1 - (distance / 150), 0.5f, 1), Mathf.Clamp(1 - (distance / 150), 0.5f, 1));

                            players_names_list.GetChild(i).GetChild(0).GetComponent<Text>().text = players[i].GetComponent<Car>().player_name;
                            if (distance < 70)
                            {
                                players_names_list.GetChild(i).gameObject.SetActive(true);
                            }
                            else
                            {
                                players_names_list.GetChild(i).gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            players_names_list.GetChild(i).gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        players_names_list.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < players_names_list.childCount; i++)
                {
                    players_names_list.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
    }


    /// <summary>
    /// Needle and text dashboard. rpm follows the exhaust pitch, and the smoothing factor grows
    /// with the last gap so the needle catches up faster after sudden revs.
    /// </summary>
    public void DASH()
    {
        rpm = Mathf.Lerp(rpm, car.RevExhaustSound.pitch, 0.1f + Mathf.Abs(rpm_delta * 2));
        rpm_delta = car.RevExhaustSound.pitch - rpm;
        // Maps rpm onto the dial: 0 gives 141 degrees and 1 gives -24 degrees.
        rpm_pointer.localEulerAngles = new Vector3(0, 0, 141 - (rpm * 165));
        // Speed is multiplied by 1.6 and limited to 0 to 999 for display.
        speed_text.text = Mathf.Clamp(car.Speed * 1.6f, 0f, 999).ToString("F0");
        // Shows "N" while a shift is in progress, and also in neutral. Negative gears show "R".
        if (!car.Shifting)
        {
            if (car.gear > 0)
            {
                gear_text.text = car.gear.ToString();
            }
            else if (car.gear < 0)
            {
                gear_text.text = "R";
            }
            else
            {
                gear_text.text = "N";
            }
        }
        else
        {
            gear_text.text = "N";
        }
    }

    /// <summary>
    /// Moves the minimap so the player sits at the centre, or on the big map moves the player
    /// marker instead. Outside races, each live event gets a near marker when the big map is open
    /// or the event is within far_distance, and a direction arrow otherwise. Bot markers follow
    /// bots by index.
    /// </summary>
    public void MiniMap()
    {

        Vector2 pos = new Vector2(-car.transform.position.x * minimap_scale, -car.transform.position.z * minimap_scale);

        if (!BigMapMode)
        {
            // The small map turns with the camera yaw so that up on the map matches the camera's
            // view direction.
            map_pivot.localEulerAngles = new Vector3(0, 0, Camera.main.transform.eulerAngles.y);
            map_player_pivot.eulerAngles = new Vector3(0, 0, 0);
            map_player_pivot.anchoredPosition = new Vector3(0, 0, 0);
            minimap_map.anchoredPosition = pos;
        }
        else
        {
            minimap_map.anchoredPosition = new Vector2(0, 0);
            // On the fixed big map, the player marker turns by the map pivot angle minus the
            // camera yaw minus 90 degrees.
            map_player_pivot.localEulerAngles = new Vector3(0, 0, map_pivot.localEulerAngles.z - Camera.main.transform.eulerAngles.y - 90);
            map_player_pivot.anchoredPosition = -pos;
        }

        if (!race_mode)
        {
            for (int i = 0; i < events.Length; i++)
            {
                if (events[i].gameObject.activeInHierarchy)
                {
                    if (BigMapMode || Vector3.Distance(car.transform.position, events[i].transform.position) < far_distance)
                    {
                        RectTransform event_marker = map_events.GetChild(i + 1) as RectTransform;
                        event_marker.gameObject.SetActive(true);
                        event_marker.eulerAngles = new Vector3(0, 0, 0);
                        far_events.GetChild(i + 1).gameObject.SetActive(false);
                    }
                    else
                    {
                        map_events.GetChild(i + 1).gameObject.SetActive(false);
                        far_events.GetChild(i + 1).gameObject.SetActive(true);
                        // The far arrow turns by the signed horizontal angle between the camera's
                        // view direction and the direction to the event.
                        far_events.GetChild(i + 1).GetComponent<RectTransform>().localEulerAngles = new Vector3(0, 0, Vector3.SignedAngle(events[i].transform.position - Camera.main.transform.position, Camera.main.transform.forward, Vector3.up));
                    }

                }
                else
                {
                    map_events.GetChild(i + 1).gameObject.SetActive(false);
                    far_events.GetChild(i + 1).gameObject.SetActive(false);
                }
            }
        }


        // Bot markers beyond bots.Length, or for destroyed bots, are hidden.
        if (bots.Length != 0)
        {
            for (int i = 0; i < map_bots.childCount; i++)
            {
                if (i < bots.Length && bots[i] != null)
                {
                    Vector2 pos_ = new Vector2(-bots[i].position.x * minimap_scale, -bots[i].position.z * minimap_scale);
                    map_bots.GetChild(i).GetComponent<RectTransform>().anchoredPosition = pos_;
                    // The marker turns opposite to the bot's yaw, offset by 180 degrees, to match
                    // the mirrored axes of the map.
                    map_bots.GetChild(i).localEulerAngles = new Vector3(0, 0, -bots[i].eulerAngles.y + 180);
                    map_bots.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    map_bots.GetChild(i).gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the world event at the saved position and sets its race data. It clones the
    /// near and far templates (child 0) into new markers placed at the event's minimap position in
    /// the event colour. The near marker's tap action opens the teleport dialog for this event's
    /// position.
    /// </summary>
    public void AddEvent(int event_index, int pose, Color color, string type, int reward, int race, int laps, bool bossEvent = false)
    {
        GameObject temp = Instantiate(event_prefab, events_poses.GetChild(pose).position, events_poses.GetChild(pose).rotation);
        MapEvent ev = temp.GetComponent<MapEvent>();
        ev.event_type = type;
        ev.event_index = event_index;
        ev.reward = reward;
        ev.race = (Races[race]);
        ev.game_manager = this;
        ev.laps = laps;

        GameObject event_mini = Instantiate(map_events.GetChild(0).gameObject, map_events.GetChild(0).position, map_events.GetChild(0).rotation);
        // New markers become the last children, so their sibling index stays one higher than their
        // index in events.
        event_mini.transform.parent = map_events;
        event_mini.transform.localPosition = Vector3.zero;
        event_mini.transform.localScale = map_events.GetChild(0).localScale;
        event_mini.transform.localRotation = Quaternion.identity;
        MapEventUI mapUI = event_mini.GetComponent<MapEventUI>();
        mapUI.Initialize(type, () => { SetUpTeleport(temp.transform.position); }, bossEvent, bossEvent ? EventStyle.BossEvent : EventStyle.Default);
        mapEnevtsUI.Add(mapUI);
        Vector2 pos_ = new Vector2(-temp.transform.position.x * minimap_scale, -temp.transform.position.z * minimap_scale);
        event_mini.GetComponent<RectTransform>().anchoredPosition = pos_;
        event_mini.GetComponent<Image>().color = color;
        event_mini.gameObject.SetActive(true);


        GameObject event_mini_far = Instantiate(far_events.GetChild(0).gameObject, far_events.GetChild(0).position, far_events.GetChild(0).rotation);
        event_mini_far.transform.parent = far_events;
        event_mini_far.transform.localPosition = Vector3.zero;
        event_mini_far.transform.localScale = far_events.GetChild(0).localScale;
        event_mini_far.transform.localRotation = Quaternion.identity;
        event_mini_far.transform.GetChild(0).GetComponent<Image>().color = color;
        event_mini_far.gameObject.SetActive(true);

        // Each add appends to the events array, so events[i] follows add order like the markers.
        events = new List<GameObject>(events) { temp }.ToArray();
    }

    

    /// <summary>
    /// Shows the dialog and remembers where to go. AcceptTeleport then starts the move.
    /// </summary>
    public void SetUpTeleport(Vector3 teleportPosition)
    {
        ToggleTeleportDialog(true);
        currentTeleportPosition = teleportPosition;
    }

    public void ToggleTeleportDialog(bool toggle)
    {
        teleportDialog.SetActive(toggle);
    }

    public void AcceptTeleport()
    {
        TeleportCallback();
    }

    public void TeleportCallback()
    {
        StartCoroutine(Teleport());
    }

    /// <summary>
    /// Lifts the car 3 units above the target so it lands on the ground, closes the big map and the
    /// dialog, and keeps the loading overlay up for one second.
    /// </summary>
    IEnumerator Teleport()
    {
        global_loading.SetActive(true);
        car.transform.position = currentTeleportPosition + new Vector3(0, 3, 0);
        bigMapController.ToggleBigMap(false);
        ToggleTeleportDialog(false);
        yield return new WaitForSeconds(1f);
        global_loading.SetActive(false);
    }

    /// <summary>
    /// Stores the chosen race and event for StartRace. The event supplies the lap count and the
    /// reward.
    /// </summary>
    public void ShowRaceConfirmation(Race race, MapEvent evnt)
    {
        current_event = evnt;
        race_confirmation.SetActive(true);
        current_race = race;
    }

    public void CloseRaceConfirmation()
    {
        race_confirmation.SetActive(false);
        current_race = null;

    }
    /// <summary>
    /// Picks a random race and a random event instance. The lap count and the reward come from that
    /// event, not from the race.
    /// </summary>
    public void StartRandomEvent()
    {
        current_race = Races[Random.Range(0, Races.Length)];
        current_event = mapEventsInstances[Random.Range(0, mapEventsInstances.Length)];

        StartRace();
    }

    /// <summary>
    /// Returns the closest event instance by straight-line distance, or null if there are none.
    /// </summary>
    public MapEvent GetNearestToPlayerMapEvent()
    {
        Vector3 playerPosition = car.transform.position;
        MapEvent nearestMapEvnet = null;
        float nearestDistance = int.MaxValue;

        foreach (var mapEvent in mapEventsInstances)
        {
            float distance = Vector3.Distance(playerPosition, mapEvent.transform.position);
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearestMapEvnet = mapEvent;
            }
        }

        return nearestMapEvnet;
    }

    /// <summary>
    /// Clears the GPS target before starting, so the race's checkpoints take over guidance.
    /// </summary>
    public void StartRaceAd()
    {
        if(current_race)
        {
            gps_target = null;
            StartRace();
        }
    }

    /// <summary>
    /// Needs current_race and current_event. It hides the events, resets the race state and copies
    /// the event's laps. It spawns one bot per spawn point except the last, which takes the player.
    /// A boss race spawns one bot at spawn 0 and puts the player at spawn 1. After a 1.4 second
    /// delay the intro plays, and the race starts when the intro animation ends.
    /// </summary>
    public void StartRace()
    {
        if (current_race)
        {
            global_loading.SetActive(true);
            race_confirmation.SetActive(false);
            race_mode_ui.SetActive(true);
            race_mode = true;
            ok_button.SetActive(false);
            try_again_button.SetActive(false);
            reset_button.SetActive(false);
            total_time_text.text = "";
            race_reward_text.text = "";
            finishEventButton.SetActive(true);
            restartEventButton.SetActive(true);

            race_title.text = "GET READY!";
            foreach (GameObject e in events)
            {
                e.SetActive(false);
            }

            current_race.gameObject.SetActive(true);
            current_race.race_time = 0;
            current_race.started = false;
            current_race.finished = false;
            current_race.player_car = car;
            current_race.game_manager = this;
            current_race.checkpoint = 0;
            current_race.lap = 1;
            current_race.laps = current_event.laps;
            current_race.cars = new Car[0];


            race_spawns = current_race.spawn_points;
            race_type = current_race.race_type;
            race_checkpoints = current_race.checkpoints;


            // For example, 5 spawn children give 4 bots at spawns 0 to 3, and the player goes to
            // spawn 4.
            bots = new Transform[race_spawns.childCount - 1];

            if (!bossSystem.CurrentRaceIsBossRace)
            {
                for (int i = 0; i < race_spawns.childCount; i++)
                {
                    if (i < race_spawns.childCount - 1)
                    {
                        SpawnBot(race_spawns.GetChild(i), current_race.path, i);
                    }
                    else
                    {
                        MovePlayerCar(race_spawns.GetChild(i).position, race_spawns.GetChild(i).rotation);
                        car.WaitMode = true;
                    }
                }
            }
            else
            {
                SpawnBot(race_spawns.GetChild(0), current_race.path, 0);
                MovePlayerCar(race_spawns.GetChild(1).position, race_spawns.GetChild(1).rotation);
                car.WaitMode = true;
            }


            // Checkpoint markers are shown for as many checkpoints as the race has. Extra markers
            // are hidden.
            for (int i = 0; i < map_race_checkpoints.childCount; i++)
            {
                if (i < race_checkpoints.childCount)
                {
                    Vector2 pos_ = new Vector2(-race_checkpoints.GetChild(i).position.x * minimap_scale, -race_checkpoints.GetChild(i).position.z * minimap_scale);
                    map_race_checkpoints.GetChild(i).GetComponent<RectTransform>().anchoredPosition = pos_;
                    map_race_checkpoints.GetChild(i).gameObject.SetActive(true);
                }
                else
                {
                    map_race_checkpoints.GetChild(i).gameObject.SetActive(false);
                }
            }

            // Event markers are hidden for the whole race. ResetEvents turns them back on after
            // the race.
            for (int i = 0; i < events.Length; i++)
            {
                map_events.GetChild(i + 1).gameObject.SetActive(false);
                far_events.GetChild(i + 1).gameObject.SetActive(false);
            }

            float delay = 1.4f;

            // The race starts after the loading delay plus the length of the intro animation
            // (animation 1 for boss races, 0 otherwise), so the race does not start while the
            // intro is still playing.
            StartCoroutine(StartRaceWithDelay(delay + sinematicCameraController.GetAnimationTime(bossSystem.CurrentRaceIsBossRace ? 1 : 0)));
            StartCoroutine(StartSinematicIntro(delay));

            StartCoroutine(close_loading(delay));
            trafficController.ToggleTraffic(false);
        }
    }

    /// <summary>
    /// Shows only the marker at index and hides all the others.
    /// </summary>
    public void DeactivateMapCheckpoint(int index)
    {
        for (int i = 0; i < map_race_checkpoints.childCount; i++)
        {
            if (i == index)
            {
                map_race_checkpoints.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                map_race_checkpoints.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    public void ActivateMapCheckpoints()
    {
        for (int i = 0; i < map_race_checkpoints.childCount; i++)
        {
            if (i < race_checkpoints.childCount)
            {
                map_race_checkpoints.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                map_race_checkpoints.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Moves the car to the race spawn and clears its momentum.
    /// </summary>
    private void MovePlayerCar(Vector3 position, Quaternion rotation)
    {
        car.transform.position = position;
        car.transform.rotation = rotation;
        car.GetComponent<Rigidbody>().velocity = Vector3.zero;
        car.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
    }

    private IEnumerator StartSinematicIntro(float startDelayInS)
    {
        yield return new WaitForSeconds(startDelayInS);
        Transform trans = car.transform;
        // The intro camera starts 3.5 units to the car's left and 0.3 units up, looking along the
        // car's forward direction.
        var pos1 = trans.localPosition - trans.right * 3.5f + trans.up * 0.3f;
        var rot1 = Quaternion.LookRotation(trans.forward, Vector3.up);
        sinematicCameraController.StartAnimation(bossSystem.CurrentRaceIsBossRace ? 1 : 0, pos1, rot1);
    }

    private IEnumerator StartRaceWithDelay(float startDelay)
    {
        yield return new WaitForSeconds(startDelay);
        current_race.StartRace();
    }

    /// <summary>
    /// Place 1 marks the event as passed, pays the full reward, and gives a share of experience
    /// outside boss races. Any other place pays reward / 6, so 1000 pays 166. Both paths open the
    /// double-reward window with the amount paid. The finish list gets place - 1 as a zero-based
    /// index.
    /// </summary>
    public void Finish(int place, float time)
    {
        if (current_race)
        {
            if (current_event)
            {
                total_time_text.text = time_to_string(time);
                try_again_button_pause.SetActive(false);
                if (place == 1)
                {
                    race_losed = false;
                    race_title.text = "YOU WIN";
                    try_again_button.SetActive(false);
                    ok_button.transform.Find("Text").GetComponent<Text>().text = "CONTINUE";
                    ok_button.SetActive(true);
                    int event_index = current_event.event_index;
                    ObscuredPrefs.SetInt("Event" + event_index + "Passed", 1);
                    race_reward_text.text = "+ " + (current_event.reward).ToString("#,##0") + " C";
                    total_reward += current_event.reward;
                    ObscuredPrefs.SetInt("Bank", ObscuredPrefs.GetInt("Bank") + current_event.reward);
                    ObscuredPrefs.SetInt("TotalReward", 0);

                    if (levelManager != null && !bossSystem.CurrentRaceIsBossRace)
                    {
                        // Outside boss races, a win adds one seventh of the level's max_exp.
                        levelManager.AddExp(levelManager.max_exp / 7);
                    }
                    bossSystem.PlayerWonTheRace();
                    ShowDoubleRewardWindow(current_event.reward);
                }
                else
                {
                    race_losed = true;
                    race_title.text = "YOU LOSE";
                    try_again_button.SetActive(true);
                    race_reward_text.text = "";
                    ok_button.transform.Find("Text").GetComponent<Text>().text = "NO, THANK YOU";
                    ok_button.SetActive(true);
                    int lose_reward = current_event.reward / 6;

                    ObscuredPrefs.SetInt("Bank", ObscuredPrefs.GetInt("Bank") + lose_reward);
                    ObscuredPrefs.SetInt("TotalReward", 0);
                    ShowDoubleRewardWindow(lose_reward);
                }

                finishPlayerListController.FillList(current_race.cars, place - 1);
                finishPlayerListController.ToggleList(true);
                restartEventButton.SetActive(false);
                finishEventButton.SetActive(false);
            }
            reset_button.SetActive(true);
            trafficController.ToggleTraffic(true);
            trafficController.ToggleTraffic(true);
        }
    }

    public void BossPassed()
    {
        if (levelManager != null)
        {
            levelManager.LevelUp(1);
        }
    }

    /// <summary>
    /// Keeps the amount so that GetDoubleReward can pay it again later.
    /// </summary>
    private void ShowDoubleRewardWindow(int reward)
    {
        double_reward_amount = reward;
        resultWindow.Toggle(true);
        resultWindow.Initialize(reward);
    }

    public void GetDoubleReward()
    {
        TryDoubleReward(double_reward_amount);
    }

    public void CloseDoubleReward()
    {
        resultWindow.Toggle(false);

        if (race_losed)
        {
            ShowEnginePopup();
        }
    }

    private void TryDoubleReward(int reward)
    {
        currentRaceReward = reward;
        DoubleReward();
    }

    /// <summary>
    /// The amount was already paid in Finish, so adding it once more doubles it. For a reward of
    /// 800, the bank gets 800 twice and the text shows "+ 1,600 C".
    /// </summary>
    public void DoubleReward()
    {
        ObscuredPrefs.SetInt("Bank", ObscuredPrefs.GetInt("Bank") + currentRaceReward);
        race_reward_text.text = "+ " + ((currentRaceReward * 2)).ToString("#,##0") + " C";
        resultWindow.Toggle(false);
        double_reward_amount = 0;

        if (race_losed)
        {
            ShowEnginePopup();
        }
    }

    /// <summary>
    /// A counter cycles through 0, 1 and 2, and the popup shows only when it reads 0. It therefore
    /// appears on the first of every three calls.
    /// </summary>
    public void ShowEnginePopup()
    {
        if (ObscuredPrefs.GetInt("ENGINE_POPUP") == 0)
        {
            engine_popup.SetActive(true);
        }
        ObscuredPrefs.SetInt("ENGINE_POPUP", ObscuredPrefs.GetInt("ENGINE_POPUP") + 1);
        if (ObscuredPrefs.GetInt("ENGINE_POPUP") >= 3)
        {
            ObscuredPrefs.SetInt("ENGINE_POPUP", 0);
        }
    }

    public void EngineOK()
    {
        ObscuredPrefs.SetInt("PerformancePopup", 1);
        BackToMenu();
    }

    public void EngineNO()
    {
        engine_popup.SetActive(false);
    }

    public void Exit_Race()
    {
        EndRace();
    }

    /// <summary>
    /// Leaves race mode, releases the car's wait mode and brakes, hides the race markers and bot
    /// markers, and destroys cars tagged "Bot". After an event race, it calls ResetEvents so that
    /// passed events drop off the map.
    /// </summary>
    public void EndRace()
    {
        global_loading.SetActive(true);
        race_mode = false;
        race_mode_ui.SetActive(false);
        restartEventButton.SetActive(false);
        finishEventButton.SetActive(false);
        car.WaitMode = false;
        car.EBrakeValue = 0;
        car.BrakeValue = 0;
        current_race.gameObject.SetActive(false);
        total_time_text.text = "";
        race_title.text = "";
        bots = new Transform[0];
        for (int i = 0; i < map_race_checkpoints.childCount; i++)
        {
            map_race_checkpoints.GetChild(i).gameObject.SetActive(false);
        }
        for (int i = 0; i < map_bots.childCount; i++)
        {
            map_bots.GetChild(i).gameObject.SetActive(false);
        }
        if (current_race)
        {
            if (current_event)
            {
                ResetEvents();
                current_event = null;
            }
            
            for (int i = 0; i < current_race.cars.Length; i++)
            {
                if (current_race.cars[i].CompareTag("Bot"))
                {
                    Destroy(current_race.cars[i].gameObject);
                }
            }
            current_race.cars = new Car[0];
            current_race = null;
        }
        gps_target = null;
        StartCoroutine(close_loading(0.4f));
        trafficController.ToggleTraffic(true);
    }
    /// <summary>
    /// Clears the race the same way EndRace does, but keeps current_race and current_event, then
    /// calls StartRace again with the same settings.
    /// </summary>
    public void TyAgain()
    {
        if (current_race)
        {

            global_loading.SetActive(true);
            race_mode = false;
            race_mode_ui.SetActive(false);
            car.WaitMode = false;
            current_race.gameObject.SetActive(false);
            total_time_text.text = "";
            race_title.text = "";
            bots = new Transform[0];
            for (int i = 0; i < map_race_checkpoints.childCount; i++)
            {
                map_race_checkpoints.GetChild(i).gameObject.SetActive(false);
            }
            for (int i = 0; i < map_bots.childCount; i++)
            {
                map_bots.GetChild(i).gameObject.SetActive(false);
            }
            if (current_race)
            {
                for (int i = 0; i < current_race.cars.Length; i++)
                {
                    if (current_race.cars[i].CompareTag("Bot"))
                    {
                        Destroy(current_race.cars[i].gameObject);
                    }
                }
                current_race.cars = new Car[0];
            }
            StartCoroutine(close_loading(1.4f));
            StartRace();
        }
    }

    /// <summary>
    /// Hides the loading overlay after the given number of seconds.
    /// </summary>
    public IEnumerator close_loading(float time)
    {
        yield return new WaitForSeconds(time);

        global_loading.SetActive(false);
    }

    public void NosInput(bool input)
    {
        car.NOS_Input = input;
    }
    public void SetGas(float value)
    {
        car.ThrottleValue = value;
    }
    public void SetBrake(float value)
    {
        car.BrakeValue = value;
    }
    public void SetSteering(float value)
    {
        car.SteerValue = value;
    }
    public void SetEbrake(float value)
    {
        car.EBrakeValue = value;
    }
    /// <summary>
    /// An up-shift starts only while gear is below the length of the gears array.
    /// </summary>
    public void ShiftUp()
    {
        if (car.gear < car.gears.Length)
        {
            StartCoroutine(car.ShiftUp());
        }
    }
    public void ShiftDown()
    {
        StartCoroutine(car.ShiftDown());
    }

    public void Restart()
    {
        Application.LoadLevel(Application.loadedLevel);
    }

    /// <summary>
    /// Toggles the pause menu against the game HUD, and refreshes the bank balance shown in the
    /// menu.
    /// </summary>
    public void Pause()
    {
        paused = !paused;
        bank_text.text = ObscuredPrefs.GetInt("Bank").ToString("#,##0") + " C";
        pause_menu.SetActive(paused);
        game_menu.SetActive(!paused);
    }

    public void Continue()
    {
        paused = false;
        pause_menu.SetActive(paused);
        game_menu.SetActive(!paused);
    }

    public void BackToMenu()
    {
        if(chatManager)
        {
            chatManager.OnPlayerLeft();
        }

        global_loading.SetActive(true);
        // Waits for the coroutine so the loading overlay can appear before the scene change.
        StartCoroutine(LoadScene("menu"));
    }

    public void ReloadScene()
    {
        chatManager.OnPlayerLeft();
        global_loading.SetActive(true);
        StartCoroutine(LoadScene("open_city"));
    }

    /// <summary>
    /// Disconnects from Photon if connected, waits for unused assets to unload, then loads the
    /// scene asynchronously.
    /// </summary>
    IEnumerator LoadScene(string name)
    {
        yield return new WaitForSeconds(0.1F);
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
        }
        AsyncOperation unloader = Resources.UnloadUnusedAssets();
        while (!unloader.isDone)
        {
            yield return null;
        }
        Application.LoadLevelAsync(name);
    }

    private void Update()
    {
        // Smooths the unscaled frame time, moving 10% of the way to each new sample, so the FPS
        // readout does not jump from frame to frame.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        fps = 1.0f / deltaTime;

        // Escape first leaves photo mode, then closes the big map, and otherwise toggles the pause
        // menu.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!photoMode.isPhotoModeActive)
            {
                if(BigMapMode)
                {
                    bigMapController.ToggleBigMap(false);
                }
                else
                {
                    Pause();
                }
            }
            else
            {
                photoMode.ActivatePhotoMode(false);
            }
        }

        // M toggles the big map, except while the chat input field has focus.
        if (!chatManager.inputField.isFocused && Input.GetKeyDown(KeyCode.M))
        {
            if (!BigMapMode)
            {
                bigMapController.ToggleBigMap(true);
            }
            else
            {
                bigMapController.ToggleBigMap(false);
            }
        }
    }

}
