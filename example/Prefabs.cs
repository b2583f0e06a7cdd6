// The host's part: the prefab templates the scenes load from Resources or instantiate (cars, traffic car, effects).
using CarTraficSystem;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Holds the shared templates as static fields; Register fills them all in one pass, and the
    /// scenes and Car read them afterwards, so nothing here is usable before Register has run.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>Inactive root "Prefabs" (DontDestroyOnLoad) holding every template.</summary>
        public static Transform Holder;
        /// <summary>The car prefabs' names ("Cars/<name>" in Resources), cheapest first.</summary>
        public static string[] CarNames = { "Hatchback", "Roadster" };
        /// <summary>
        /// Parallel to CarNames: Cars[i] is the template built for CarNames[i].
        /// </summary>
        public static GameObject[] Cars;
        public static GameObject Smoke, CrashFx, BoomFx, LiveryCanvas, Bullet, ImpactFx, ModCar;
        public static Vinyls Vinyls;
        public static TrafficCar TrafficCar;

        /// <summary>Builds the templates once (again after EngineLoop.Reset destroyed the holder) and registers the cars.</summary>
        public static void Register()
        {
            // Unity's overloaded == reports a destroyed holder as null, so a reset leads to a full
            // rebuild; while the holder lives, a second call keeps the existing templates.
            if (Holder != null)
                return;
            Holder = new GameObject("Prefabs").transform;
            // Every template is parented under this inactive root, so none of them runs in the
            // scene; copies made from a template whose own active flag is set come out active.
            Holder.gameObject.SetActive(false);
            Object.DontDestroyOnLoad(Holder.gameObject);

            // The build order matters: MakeBullet reads ImpactFx, and MakeCar reads Bullet,
            // LiveryCanvas, Vinyls, Smoke, CrashFx and BoomFx, so these must all exist before the
            // cars are made.
            Smoke = Effect("Smoke", false);
            CrashFx = Effect("CrashFx", true);
            BoomFx = Effect("BoomFx", true);
            ImpactFx = Effect("Impact", true);
            // Build.Set gives the impact effect's Impact component its single "impact" clip
            // through the member named "sounds".
            Build.Set(ImpactFx.AddComponent<Impact>(), "sounds", new[] { Clip("impact") });
            Bullet = MakeBullet();
            LiveryCanvas = MakeLiveryCanvas();
            Vinyls = MakeVinyls();
            TrafficCar = MakeTrafficCar();
            ModCar = MakeModCar();

            // Cars is sized from CarNames but filled by hand with one MakeCar call per index, so
            // adding a name also needs a matching call here.
            Cars = new GameObject[CarNames.Length];
            // The cheaper car has 12000 price, 160 SHP, no turbo and five descending gear ratios;
            // the Roadster has 45000, 320, a turbo and six.
            Cars[0] = MakeCar(CarNames[0], 12000, 160, 1f, false, new[] { 3.1f, 2.1f, 1.55f, 1.2f, 0.98f });
            Cars[1] = MakeCar(CarNames[1], 45000, 320, 1f, true, new[] { 2.9f, 2.0f, 1.5f, 1.2f, 1.0f, 0.85f });
            // Each template is registered under "Cars/" plus its name, the same path Menu passes
            // to Resources.Load.
            for (int i = 0; i < Cars.Length; i++)
                Resources.Register("Cars/" + CarNames[i], Cars[i]);
        }

        /// <summary>
        /// A null parent puts the object straight under Holder; pos is a local position.
        /// </summary>
        static GameObject Obj(string name, Transform parent, Vector3 pos)
        {
            GameObject go = Build.Obj(name, parent ?? Holder);
            go.transform.localPosition = pos;
            return go;
        }

        static Material Mat(string name)
        {
            return new Material { name = name };
        }

        /// <summary>A blank mesh with the named materials, as the art would be.</summary>
        static MeshRenderer Mesh(string name, Transform parent, Vector3 pos, params string[] materials)
        {
            GameObject go = Obj(name, parent, pos);
            go.AddComponent<MeshFilter>().mesh = new UnityEngine.Mesh();
            MeshRenderer r = go.AddComponent<MeshRenderer>();
            Material[] mats = new Material[materials.Length];
            for (int i = 0; i < mats.Length; i++)
                mats[i] = Mat(materials[i]);
            r.sharedMaterials = mats;
            return r;
        }

        /// <summary>A mesh whose vertices are the corners of a box (for bounds and damage-mark uvs).</summary>
        static void SetBox(MeshRenderer r, Vector3 center, Vector3 size)
        {
            Vector3[] v = new Vector3[8];
            Vector2[] uv = new Vector2[8];
            for (int i = 0; i < 8; i++)
            {
                // Bit 0 of i picks the x side, bit 1 the y side and bit 2 the z side. For the car
                // body (center (0,0.75,0), size (1.8,1.1,4.1)), i=0 gives (-0.9,0.2,-2.05) and i=7
                // gives (0.9,1.3,2.05).
                v[i] = center + Vector3.Scale(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f), size);
                // The uv depends only on the x and z bits, so each top corner shares its uv with
                // the corner below it. For example, i=5 gets (0.75,0.75).
                uv[i] = new Vector2((i & 1) * 0.5f + 0.25f, ((i >> 2) & 1) * 0.5f + 0.25f);
            }
            // Reads back the mesh that Mesh assigned; only vertices and uvs are set, and no
            // triangles.
            UnityEngine.Mesh m = r.GetComponent<MeshFilter>().mesh;
            m.vertices = v;
            m.uv = uv;
        }

        static AudioClip Clip(string name)
        {
            return new AudioClip { name = name };
        }

        static AudioSource Sound(string name, Transform parent)
        {
            // Each sound sits on its own child object at the parent's origin.
            return Obj(name, parent, Vector3.zero).AddComponent<AudioSource>();
        }

        static GameObject Effect(string name, bool withSound)
        {
            GameObject go = Obj(name, null, Vector3.zero);
            go.AddComponent<ParticleSystem>();
            // Smoke is the only effect built without an AudioSource.
            if (withSound)
                go.AddComponent<AudioSource>();
            return go;
        }

        static GameObject MakeBullet()
        {
            GameObject go = Obj("Bullet", null, Vector3.zero);
            go.tag = "Bullet";
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.mass = 2;
            // With gravity off and mass 2, the bullet keeps to the line it is fired along.
            body.useGravity = false;
            go.AddComponent<SphereCollider>().radius = 0.25f;
            Bullet bullet = go.AddComponent<Bullet>();
            bullet.damage = 40;
            // Reads ImpactFx, so Register must build the effects before this runs.
            bullet.impact_fx = ImpactFx.GetComponent<ParticleSystem>();
            return go;
        }

        /// <summary>Canvas (with damage, vinyls, color) drawn by Camera into the car's livery texture.</summary>
        static GameObject MakeLiveryCanvas()
        {
            GameObject root = Obj("LiveryCanvas", null, Vector3.zero);
            Canvas canvas = Build.Add<Canvas>("Canvas", root.transform);
            Camera cam = Build.Add<Camera>("Camera", root.transform);
            // The camera renders the 1024×1024 canvas at plane distance 1.
            canvas.renderMode = RenderMode.ScreenSpaceCamera;
            canvas.worldCamera = cam;
            canvas.planeDistance = 1;
            canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(1024, 1024);
            // The damage layer starts hidden.
            Build.Add<Image>("damage", canvas.transform).gameObject.SetActive(false);
            Build.Obj("vinyls", canvas.transform);
            Build.Add<Image>("color", canvas.transform);
            return root;
        }

        static Vinyls MakeVinyls()
        {
            Vinyls v = Build.Add<Vinyls>("Vinyls", Holder);
            // The number is how many sprites of each group are made, e.g. three shapes and two
            // emojis.
            v.shapes = Build.Sprites("shape", 3);
            v.numbers = Build.Sprites("number", 3);
            v.logos = Build.Sprites("logo", 3);
            v.patterns = Build.Sprites("pattern", 2);
            v.other = Build.Sprites("other", 2);
            v.emojis = Build.Sprites("emoji", 2);
            return v;
        }


        /// <summary>A player/bot car: the hierarchy Car.Awake and SetUpCar look up and the fields the Inspector sets.</summary>
        static GameObject MakeCar(string name, int price, int shp, float driveTrain, bool turbo, float[] gears)
        {
            // The one radius is shared by the wheel placement height, every WheelCollider and
            // Factory_Radius.
            const float radius = 0.35f;
            GameObject root = Obj(name, null, Vector3.zero);
            root.tag = "Player";
            Transform t = root.transform;
            Rigidbody body = root.AddComponent<Rigidbody>();
            body.mass = 1200;
            PhotonView view = root.AddComponent<PhotonView>();

            foreach (string w in new[] { "FL", "FR", "RL", "RR" })
            {
                // A name ending in L goes left (x -0.8) and one starting with F goes front (z
                // 1.3). For example, "RL" lands at (-0.8, 0.35, -1.25), with its hub one radius
                // above the root.
                Transform mount = Obj(w, t, new Vector3(w.EndsWith("L") ? -0.8f : 0.8f, radius, w.StartsWith("F") ? 1.3f : -1.25f)).transform;
                GameObject col = Obj("Collider", mount, Vector3.zero);
                col.AddComponent<WheelCollider>().radius = radius;
                col.AddComponent<WheelSkidmarks>();
                Transform visible = Obj("Wheel", mount, Vector3.zero).transform;
                // Each visible wheel gets three rims, Rim0 to Rim2, all with Rim and Tyre
                // materials.
                for (int r = 0; r < 3; r++)
                    Mesh("Rim" + r, visible, Vector3.zero, "Rim", "Tyre");
                // Wheel is added after the mount's Collider and Wheel children exist.
                mount.gameObject.AddComponent<Wheel>();
            }
            Obj("shadow", t, Vector3.zero);
            GameObject box = Obj("Collider", t, new Vector3(0, 0.55f, 0));
            box.tag = "PlayerCollider";
            BoxCollider boxCollider = box.AddComponent<BoxCollider>();
            boxCollider.size = new Vector3(1.8f, 1.1f, 4.1f);
            Transform camPhysics = Obj("CAM_Physics", t, Vector3.zero).transform;
            Obj("CAM", camPhysics, new Vector3(0, 1.1f, 0)).tag = "CAM";
            foreach (string s in new[] { "EngineSound", "ExhaustSound", "Shift_Up_Sound", "Shift_Down_Sound", "BOV", "TurboWhistle" })
                Sound(s, t);

            Transform model = Obj("Model", t, Vector3.zero).transform;
            SetBox(Mesh("Body", model, Vector3.zero, "Body", "Glass"), new Vector3(0, 0.75f, 0), new Vector3(1.8f, 1.1f, 4.1f));
            Mesh("Neon", model, Vector3.zero, "Neon");
            // The tail renderer is the one listed in brakes_meshes; BrakeGlow starts inactive and
            // is assigned to car.Brakes.
            MeshRenderer tail = Mesh("Tail", model, new Vector3(0, 0.8f, -2f), "brakes");
            GameObject brakeGlow = Obj("BrakeGlow", model, new Vector3(0, 0.8f, -2.05f));
            brakeGlow.SetActive(false);
            Transform exhaust = Obj("Exhaust", model, new Vector3(0.5f, 0.3f, -2.1f)).transform;
            ParticleSystem backfire = Obj("Backfire", exhaust, Vector3.zero).AddComponent<ParticleSystem>();
            Obj("Flame", backfire.transform, Vector3.zero).AddComponent<ParticleSystem>();
            // The bool after the variant list gives one wide-body flag per variant (only Fenders
            // has them). The last argument puts "pos" exhaust markers on the rear bumper's
            // variants.
            Transform[] parts =
            {
                Part("Front Bumper", model, 600, new[] { "Stock", "Sport", "Race" }, null, false),
                Part("Rear Bumper", model, 500, new[] { "Stock", "Sport" }, null, true),
                Part("Spoiler", model, 400, new[] { "None", "Lip", "Wing" }, null, false),
                Part("Fenders", model, 900, new[] { "Stock", "Wide" }, new[] { false, true }, false),
            };
            // LOD hangs off the root, not off Model, so it falls outside what MeshDamage.Model
            // covers.
            Mesh("LOD", t, Vector3.zero, "Body");

            GameObject guns = Obj("Guns", t, new Vector3(0, 1.2f, 0));
            Gun gun = Build.Add<Gun>("Gun", guns.transform);
            gun.player = t;
            gun.bullet = Bullet;
            // The bullet spawns 2.7 ahead of the gun, just past the muzzle flash at 2.6.
            gun.bullet_spawn = Obj("BulletSpawn", gun.transform, new Vector3(0, 0.1f, 2.7f)).transform;
            gun.fire_fx = Obj("Fire", gun.transform, new Vector3(0, 0.1f, 2.6f)).AddComponent<ParticleSystem>();
            gun.roll_barrel = Obj("Barrel", gun.transform, Vector3.zero).transform;
            gun.fire_dalay = 0.2f;
            GameObject agent = Obj("NavAgent", t, Vector3.zero);
            agent.AddComponent<NavMeshAgent>();
            // The NavMeshAgent starts on an inactive child.
            agent.SetActive(false);
            GameObject deadFx = Obj("DeadFx", t, new Vector3(0, 1, 0));
            deadFx.AddComponent<ParticleSystem>();
            deadFx.SetActive(false);

            // Car and MeshDamage are added only after every child they are handed exists. Because
            // the root sits under the inactive holder, Awake waits until a copy becomes active.
            Car car = root.AddComponent<Car>();
            root.AddComponent<MeshDamage>().Model = model;
            car.Car_Model = name;
            car.price = price;
            car.car_icon = Build.Sprite(name + "_icon");
            car.SHP = shp;
            car.MaxRPM = 7000;
            car.DriveTrain = driveTrain;
            car.Turbo = turbo;
            car.gears = gears;
            // Power rises from 0.4 to a peak of 1 at key 0.9, then falls to 0.85 at 1.3.
            car.HP = new AnimationCurve(new Keyframe(0, 0.4f), new Keyframe(0.5f, 0.8f), new Keyframe(0.9f, 1f), new Keyframe(1.3f, 0.85f));
            car.slip_curve = new AnimationCurve(new Keyframe(0, 1f), new Keyframe(0.3f, 0.75f), new Keyframe(1f, 0.45f));
            car.Factory_Rim = 0;
            car.Factory_Radius = radius;
            car.Factory_Camber = 0;
            car.Factory_Spacer = 0;
            car.Factory_Color = new Color(0.8f, 0.8f, 0.8f);
            car.Max_NOS_Amount = 3;
            car.customize_parts = parts;
            // The bindings the Inspector holds until ControlsManager hands over the saved ones.
            car.keys = new Car.Keys
            {
                Gas1_Key = KeyCode.UpArrow, Brake1_Key = KeyCode.DownArrow, Handbrake1_Key = KeyCode.Space,
                Right1_Key = KeyCode.RightArrow, Left1_Key = KeyCode.LeftArrow, Shift_Up_Key = KeyCode.A,
                Shift_Down_Key = KeyCode.Z, Change_Gearbox_Key = KeyCode.G, Change_View_Key = KeyCode.C,
                Open_Map_Key = KeyCode.M, Nitrous_Key = KeyCode.X
            };
            car.photonView = view;
            car.Model = model;
            car.shadow = t.Find("shadow").gameObject;
            car.livery_canvas_prefab = LiveryCanvas;
            car.vinyl_manager = Vinyls;
            car.smoke = Smoke;
            car.crash_fx = CrashFx;
            car.boom_fx = BoomFx;
            car.dead_fx = deadFx.GetComponent<ParticleSystem>();
            car.gun = gun;
            car.guns = guns;
            car.NavAgent = agent.GetComponent<NavMeshAgent>();
            car.ai_driver = Obj("AI_Driver", t, Vector3.zero).transform;
            // The sensors sit at ±0.8 sideways and 2.15 ahead, just beyond the collider's front
            // face at 2.05 (half of 4.1).
            car.right_sensor = Obj("RightSensor", t, new Vector3(0.8f, 0.5f, 2.15f)).transform;
            car.left_sensor = Obj("LeftSensor", t, new Vector3(-0.8f, 0.5f, 2.15f)).transform;
            car.Brakes = brakeGlow;
            car.brakes_meshes = new[] { tail };
            car.brakes_low = 0.2f;
            car.brakes_high = 2f;
            car.Backfire = backfire;
            // The backfire sound is parented to the exhaust, where the backfire particles are; the
            // other sounds sit on the root.
            car.BackfireSound = Sound("BackfireSound", exhaust);
            car.FullBoostSound = Sound("FullBoost", t);
            car.FullBoostBOVSound = Sound("FullBoostBOV", t);
            car.RumbleSound = Sound("Rumble", t);
            return root;
        }

        /// <summary>A customisable part: Part_Info and one child per variant (the rear bumper's with a "pos" exhaust marker).</summary>
        static Transform Part(string name, Transform model, int price, string[] variants, bool[] wide, bool exhaustPos)
        {
            Transform part = Obj(name, model, Vector3.zero).transform;
            Part_Info info = part.gameObject.AddComponent<Part_Info>();
            info.price = price;
            // Only parts given wide flags affect the wheels; both axles are then marked wide-body,
            // and part_wide holds one flag per variant.
            if (wide != null)
            {
                info.wheel_affects = true;
                info.front_wide_body = true;
                info.rear_wide_body = true;
                info.part_wide = wide;
            }
            for (int i = 0; i < variants.Length; i++)
            {
                // Each variant is a child mesh named after the variant, in list order.
                Transform v = Mesh(variants[i], part, Vector3.zero, "Body").transform;
                if (exhaustPos)
                    Obj("pos", v, new Vector3(i == 0 ? 0.5f : -0.5f, 0.3f, -2.1f));
            }
            return part;
        }

        /// <summary>A road traffic car: body box collider, a trigger ahead (OnTriggerStay brakes), front wheels it steers and drives, sensors.</summary>
        static TrafficCar MakeTrafficCar()
        {
            const float radius = 0.35f;
            GameObject root = Obj("TrafficCar", null, Vector3.zero);
            Transform t = root.transform;
            Rigidbody body = root.AddComponent<Rigidbody>();
            body.mass = 1000;
            BoxCollider box = root.AddComponent<BoxCollider>();
            box.size = new Vector3(1.8f, 1.3f, 4.2f);
            box.center = new Vector3(0, 0.85f, 0);
            // The trigger spans z 2.1 to 7.1, starting exactly at the body's front face (half of
            // 4.2), so it only touches what lies ahead of the car.
            BoxCollider ahead = Obj("BrakeZone", t, new Vector3(0, 0.85f, 4.6f)).AddComponent<BoxCollider>();
            ahead.isTrigger = true;
            ahead.size = new Vector3(1.6f, 1f, 5f);
            MeshRenderer bodyMesh = Mesh("Body", t, Vector3.zero, "Body", "Glass");
            // The body mesh box copies the collider's center and size.
            SetBox(bodyMesh, box.center, box.size);
            VisibleChecker visible = bodyMesh.gameObject.AddComponent<VisibleChecker>();
            TrafficCarWheel[] wheels = new TrafficCarWheel[4];
            string[] names = { "FL", "FR", "RL", "RR" };
            for (int i = 0; i < 4; i++)
            {
                // Front wheels sit at z 1.35 and rear wheels at -1.3; left or right is chosen as
                // in MakeCar.
                GameObject w = Obj(names[i], t, new Vector3(names[i].EndsWith("L") ? -0.8f : 0.8f, radius, names[i].StartsWith("F") ? 1.35f : -1.3f));
                w.AddComponent<WheelCollider>().radius = radius;
                wheels[i] = w.AddComponent<TrafficCarWheel>();
                // Build.Set fills the members named by string, so these names must match
                // TrafficCarWheel's as written.
                Build.Set(wheels[i], "wheel", w.GetComponent<WheelCollider>());
                // The visible wheel mesh is a sibling under the root placed at the wheel's local
                // position, not a child of the collider object.
                Build.Set(wheels[i], "wheelBodyTransform", Mesh("Mesh", t, w.transform.localPosition, "Rim", "Tyre").transform);
            }
            Transform right = Obj("RightSensor", t, new Vector3(0.8f, 0.6f, 1.9f)).transform;
            // The sensors are yawed 45° outward, right positive and left negative.
            right.localEulerAngles = new Vector3(0, 45, 0);
            Transform left = Obj("LeftSensor", t, new Vector3(-0.8f, 0.6f, 1.9f)).transform;
            left.localEulerAngles = new Vector3(0, -45, 0);

            TrafficCar car = root.AddComponent<TrafficCar>();
            Build.Set(car, "vehicalMeshRenderer", bodyMesh);
            // Index 0 is the "Body" material, because Mesh keeps the order the material names are
            // given in.
            Build.Set(car, "bodyMaterialIndex", 0);
            Build.Set(car, "rigidbody", body);
            Build.Set(car, "visibleChecker", visible);
            Build.Set(car, "maxMotorTorque", 700f);
            Build.Set(car, "maxBreakTorque", 3000f);
            Build.Set(car, "maxVelocity", 12f);
            Build.Set(car, "maxRotateVelocity", 6f);
            Build.Set(car, "maxWheelAngle", 35f);
            Build.Set(car, "brakingDistance", 8f);
            Build.Set(car, "wheelRotationSpeed", 5f);
            Build.Set(car, "beepAudioSource", root.AddComponent<AudioSource>());
            Build.Set(car, "beepDuration", 1f);
            Build.Set(car, "deadCollisionForce", 200000f);
            // Entries 0 and 1 are FL and FR, from the order of the names array.
            Build.Set(car, "lfWheel", wheels[0]);
            Build.Set(car, "rfWheel", wheels[1]);
            Build.Set(car, "rightSensor", right);
            Build.Set(car, "leftSensor", left);
            Build.Set(car, "sensorLength", 4f);
            // A mask of -1 sets every bit, so every layer counts.
            Build.Set(car, "sensorsLayer", (LayerMask)(-1));
            return car;
        }

        /// <summary>A mod entry for Mod_Manager.mods: child 0 is the model Car.SetUpMod copies, with named parts.</summary>
        static GameObject MakeModCar()
        {
            // The Model object is the mod's only child, so it is child 0.
            GameObject mod = Obj("ModCar", null, Vector3.zero);
            Transform model = Obj("Model", mod.transform, Vector3.zero).transform;
            Mesh("Body", model, Vector3.zero, "Body");
            foreach (string part in new[] { "Front Bumper", "Spoiler" })
            {
                Transform p = Obj(part, model, Vector3.zero).transform;
                Mesh("Stock", p, Vector3.zero, "Body");
                Mesh("Sport", p, Vector3.zero, "Body");
            }
            return mod;
        }
    }
}
