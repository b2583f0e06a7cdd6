// The host's part: builds the "open_city" scene in code, as the editor's scene file would hold it.
using System.Collections.Generic;
using CarTraficSystem;
using Levels;
using Patterns;
using UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using B = Example.Build;

namespace Example
{
    /// <summary>
    /// Builds the playable open-city scene entirely in code and returns nothing: Build creates one
    /// inactive root, then adds the world, camera, car list, mod manager and a canvas whose
    /// Gameplay_UI is filled field by field as each panel, button and controller is made. Small
    /// helpers (Point, Pedal, Clip) make single pieces, while BuildProps, BuildModManager,
    /// BuildLevelUI, BuildRace and BuildTraffic return sub-systems that Build later hands to the
    /// Gameplay_UI, races or level controller. Many objects point at each other (the UI, photo
    /// mode, cinematic rig, big map and finish list all share the HUD, camera and map pivot), so a
    /// reference can only be assigned once its target has been created. The event and sky-car
    /// prefabs are cached in static fields under Prefabs.Holder and reused on later Build calls.
    /// </summary>
    public static class OpenCityScene
    {
        /// <summary>
        /// Cached event prefab; EventPrefab reuses it only while it is still a child of
        /// Prefabs.Holder, otherwise it builds a new one.
        /// </summary>
        static GameObject eventPrefab;
        /// <summary>
        /// Cached sky car prefab, reused by SkyCarPrefab under the same Prefabs.Holder parent check
        /// as eventPrefab.
        /// </summary>
        static GameObject skyCarPrefab;

        /// <summary>
        /// Builds the scene under a root that stays inactive until every field is set, so Awake sees them.
        /// </summary>
        public static void Build()
        {
            GameObject root = new GameObject("OpenCity");
            root.SetActive(false);
            // Every object below is parented under r, so one SetActive on the root at the end
            // switches the whole scene on at once.
            Transform r = root.transform;

            // World: ground, sky, props, a free-walk body.
            BoxCollider ground = B.Add<BoxCollider>("Ground", r);
            // A 4000 by 4000 slab, 1 unit thick.
            ground.size = new Vector3(4000, 1, 4000);
            // Centred half a unit down so its top face lies at y = 0; spawn points placed at y = 1
            // then start one unit above the ground.
            ground.transform.position = new Vector3(0, -0.5f, 0);
            // The sky object sits 500 units up, above everything else in the scene.
            B.Add<CustomSky>("Sky", r).transform.position = new Vector3(0, 500, 0);
            BuildProps(r);
            // The free-walk body starts at (60, 1, -60), away from the spawn row and event places
            // near the origin.
            GameObject fps = B.Obj("FPSPlayer", r, typeof(Rigidbody), typeof(BoxCollider));
            fps.transform.position = new Vector3(60, 1, -60);
            FPS_Controller fpsController = fps.AddComponent<FPS_Controller>();
            // The controller's cam is an empty child of the body, so the view moves with the
            // Rigidbody.
            fpsController.cam = B.Obj("FPSHead", fps.transform).transform;
            fpsController.rb = fps.GetComponent<Rigidbody>();
            fpsController.max_speed = 5;

            // Camera.main with the follow camera.
            GameObject camObj = B.Obj("Main Camera", r, typeof(Camera), typeof(AudioListener));
            // This tag is what makes Camera.main return this camera.
            camObj.tag = "MainCamera";
            camObj.transform.position = new Vector3(0, 3, -8);
            Camera camera = camObj.GetComponent<Camera>();
            // This CAM instance is shared later by photo mode and the cinematic rig, which both
            // take it over while active.
            CAM cam = camObj.AddComponent<CAM>();

            Car_List carList = B.Add<Car_List>("Car_List", r);
            carList.cars = Prefabs.CarNames;
            // The icon array is sized from the car names so index i of cars_icons always belongs
            // to car i; an empty CarNames gives two empty arrays.
            carList.cars_icons = new Sprite[carList.cars.Length];
            for (int i = 0; i < carList.cars.Length; i++)
                carList.cars_icons[i] = B.Sprite(carList.cars[i]);
            // Built before the canvas because ui.mod_manager is assigned from it near the end of
            // Build.
            Mod_Manager modManager = BuildModManager(r);

            // The canvas with Gameplay_UI; fields are filled below.
            GameObject canvas = B.Obj("GameplayUI", r, typeof(Canvas), typeof(CanvasScaler));
            Transform c = canvas.transform;
            // Gameplay_UI sits on the canvas itself; nearly every object built below is written
            // into one of its fields.
            Gameplay_UI ui = canvas.AddComponent<Gameplay_UI>();

            // Created hidden, like every panel below passed false.
            GameObject loading = B.Panel("GlobalLoading", c, false);
            ui.global_loading = loading;
            ui.global_loading_icon = B.Obj("LoadingIcon", loading.transform).GetComponent<RectTransform>();

            // HUD (the game menu hidden by pause, photo mode and the cinematic).
            GameObject hud = B.Panel("HUD", c, true);
            Transform h = hud.transform;
            // The HUD panel is the object that pause, photo mode and the cinematic hide and show
            // as a whole.
            ui.game_menu = hud;
            ui.speed_text = B.Text("Speed", h, "0");
            ui.gear_text = B.Text("Gear", h, "N");
            ui.rpm_pointer = B.Obj("RevNeedle", h).GetComponent<RectTransform>();
            ui.health_text = B.Text("Health", h);
            ui.health_bar = B.Obj("HealthBar", h).transform;
            ui.fps_text = B.Text("FPS", h);
            ui.race_title = B.Text("RaceTitle", h);
            ui.gps_arrow = B.Panel("GPSArrow", h, false).transform;
            // The combo and points texts are children of this group, so its single alpha hides or
            // shows all three together.
            CanvasGroup driftGroup = B.Add<CanvasGroup>("DriftScore", h);
            // Starts fully transparent.
            driftGroup.alpha = 0;
            ui.drift_score_group = driftGroup;
            ui.drift_combo_text = B.Text("DriftCombo", driftGroup.transform);
            ui.drift_score_text = B.Text("DriftPoints", driftGroup.transform);
            ui.drift_combo_fill = B.Add<Image>("DriftComboFill", driftGroup.transform);

            // Method groups like ui.Pause are bound straight as the button's click listener.
            B.Button("Pause", h, ui.Pause);
            // Each LED is a hidden panel parented inside its own button, so it moves with the
            // button.
            ui.drift_mode_button_led = B.Panel("DriftModeLed", B.Button("DriftMode", h, ui.SetDriftMode).transform, false);
            ui.manual_gearbox_button_led = B.Panel("ManualGearboxLed", B.Button("ManualGearbox", h, ui.SetManualGearbox).transform, false);
            ui.accelerometerModeButtonLed = B.Panel("AccelerometerLed", B.Button("AccelerometerMode", h, ui.SetAccelerometerMode).transform, false);
            ui.reset_button = B.Button("ResetCar", h, ui.ResetCarPositionAndDeleteSave).gameObject;
            ui.accelerometerModeControlsUI = B.Panel("AccelerometerControls", h, true);
            GameObject arrows = B.Panel("ArrowsControls", h, true);
            ui.arrowsModeControlsUI = arrows;
            // Gas, brake and handbrake sliders run 0 to 1.
            Pedal("Gas", arrows.transform, 0, ui.SetGas);
            Pedal("Brake", arrows.transform, 0, ui.SetBrake);
            Pedal("Ebrake", arrows.transform, 0, ui.SetEbrake);
            // Steering runs -1 to 1, so its centre value 0 means straight ahead.
            Pedal("Steering", arrows.transform, -1, ui.SetSteering);
            GameObject gearbox = B.Panel("GearboxMenu", h, true);
            ui.gearbox_menu = gearbox;
            B.Button("ShiftUp", gearbox.transform, ui.ShiftUp);
            B.Button("ShiftDown", gearbox.transform, ui.ShiftDown);
            // The two NOS buttons call the same method with true and false, e.g. a press of NosOn
            // calls ui.NosInput(true).
            GameObject nosOn = B.Button("NosOn", h, () => ui.NosInput(true)).gameObject;
            GameObject nosOff = B.Button("NosOff", h, () => ui.NosInput(false)).gameObject;
            NOSIndicator nosIndicator = B.Add<NOSIndicator>("NOSIndicator", h);
            // The indicator is given the UI instance so it can read from it; nosValueImage below
            // is the fill it draws into.
            B.Set(nosIndicator, "gameplayUi", ui);
            B.Set(nosIndicator, "nosValueImage", B.Add<Image>("NOSFill", nosIndicator.transform));
            // Both NOS buttons and the indicator are grouped so the UI can switch them on and off
            // together.
            ui.NOS_Obj = new[] { nosOn, nosOff, nosIndicator.gameObject };

            // Race HUD: lap, place, times, and the finish buttons.
            GameObject raceUI = B.Panel("RaceUI", h, false);
            Transform ru = raceUI.transform;
            ui.race_mode_ui = raceUI;
            ui.lap_text = B.Text("Lap", ru);
            ui.place_text = B.Text("Place", ru);
            ui.lap_time_text = B.Text("LapTime", ru);
            ui.total_time_text = B.Text("TotalTime", ru);
            ui.race_reward_text = B.Text("RaceReward", ru);

            // Minimap: mask, map pivot, map (events, checkpoints, bots), player marker; far markers.
            Image mapMask = B.Add<Image>("MapMask", h);
            GameObject minimap = B.Panel("Minimap", mapMask.transform, true);
            RectTransform minimapParent = B.Obj("MinimapParent", minimap.transform).GetComponent<RectTransform>();
            // The map pivot is the piece the big map controller moves between minimapParent and
            // bigmapParent.
            RectTransform mapPivot = B.Obj("MapPivot", minimapParent).GetComponent<RectTransform>();
            RectTransform map = B.Obj("Map", mapPivot).GetComponent<RectTransform>();
            map.localEulerAngles = new Vector3(0, 0, 180); // turned so (-x, -z) marker places agree with the map's move
            ui.map_pivot = mapPivot;
            ui.minimap_map = map;
            // The player pivot is a sibling of the map under the same pivot, not a child of the
            // rotated map.
            ui.map_player_pivot = B.Obj("PlayerPivot", mapPivot).GetComponent<RectTransform>();
            // Minimap scale and far distance are plain numbers handed to the UI: 0.5 and 150.
            ui.minimap_scale = 0.5f;
            ui.far_distance = 150;
            ui.map_events = B.Obj("MapEvents", map).transform;
            // A single hidden template marker with an Image, kept under map_events.
            GameObject marker = B.Obj("EventMarker", ui.map_events, typeof(Image));
            marker.SetActive(false);
            MapEventUI markerUI = marker.AddComponent<MapEventUI>();
            B.Set(markerUI, "raceTypeText", B.Text("RaceType", marker.transform));
            Button eventButton = B.Add<Button>("EventButton", marker.transform);
            // Added to the button's own object, next to the Button it belongs with.
            eventButton.gameObject.AddComponent<IgnoreUiRaycastWhenInactive>();
            B.Set(markerUI, "mapEventBtn", eventButton);
            ui.map_race_checkpoints = B.Obj("MapCheckpoints", map).transform;
            // Eight hidden checkpoint markers; each race below has four checkpoints, so this
            // leaves spare markers.
            for (int i = 0; i < 8; i++)
                B.Panel("MapCheckpoint" + i, ui.map_race_checkpoints, false).AddComponent<Image>();
            ui.map_bots = B.Obj("MapBots", map).transform;
            // Four hidden bot markers.
            for (int i = 0; i < 4; i++)
                B.Panel("MapBot" + i, ui.map_bots, false).AddComponent<Image>();
            ui.far_events = B.Obj("FarEvents", minimap.transform).transform;
            // Far markers sit under the minimap, not under the rotated map, so the 180 degree turn
            // does not apply to them.
            GameObject farMarker = B.Panel("FarEventMarker", ui.far_events, false);
            B.Add<Image>("Arrow", farMarker.transform);

            // Name tags of other players (online).
            ui.players = new GameObject[0];
            ui.players_names_list = B.Obj("PlayersNames", h).transform;
            for (int i = 0; i < 4; i++)
                B.Text("Name", B.Panel("PlayerTag" + i, ui.players_names_list, false).transform);

            // Pause menu.
            GameObject pause = B.Panel("PauseMenu", c, false);
            Transform p = pause.transform;
            ui.pause_menu = pause;
            B.Text("PauseTitle", p, "PAUSED");
            ui.bank_text = B.Text("Bank", p);
            B.Button("Continue", p, ui.Continue);
            B.Button("BackToMenu", p, ui.BackToMenu);
            B.Button("ReloadScene", p, ui.ReloadScene);
            B.Button("Restart", p, ui.Restart);
            // TyAgain is the UI method name as it stands; both try-again buttons call it.
            ui.try_again_button_pause = B.Button("TryAgainPause", p, ui.TyAgain).gameObject;
            ui.restartEventButton = B.Button("RestartEvent", p, ui.RestartRace).gameObject;
            ui.finishEventButton = B.Button("FinishEvent", p, ui.Exit_Race).gameObject;
            ui.restartEventButton.SetActive(false); // shown by StartRace
            // Hidden along with the restart button; both end up in the UI fields above.
            ui.finishEventButton.SetActive(false);

            // Race confirmation at an event.
            GameObject confirm = B.Panel("RaceConfirmation", c, false);
            ui.race_confirmation = confirm;
            B.Text("RaceConfirmationTitle", confirm.transform, "START RACE?");
            B.Button("StartRace", confirm.transform, ui.StartRace);
            B.Button("StartRaceAd", confirm.transform, ui.StartRaceAd);
            B.Button("CloseRaceConfirmation", confirm.transform, ui.CloseRaceConfirmation);
            // The random event button goes on the HUD h, not inside the confirmation panel.
            B.Button("RandomEvent", h, ui.StartRandomEvent);

            // Finish list, double reward window, engine popup, teleport dialog.
            FinishPlayerListController finishList = B.Add<FinishPlayerListController>("FinishPlayerList", c);
            GameObject list = B.Panel("List", finishList.transform, false);
            B.Text("FinishListTitle", list.transform, "RESULTS");
            // Four cells, the same count as the name tags and level spawns.
            FinishListCell[] cells = new FinishListCell[4];
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = B.Add<FinishListCell>("Cell" + i, list.transform);
                B.Set(cells[i], "playerName", B.Text("PlayerName", cells[i].transform));
                B.Set(cells[i], "carName", B.Text("CarName", cells[i].transform));
                // Place texts are pre-filled 1 to 4 from the loop index, e.g. cell 0 shows "1".
                B.Set(cells[i], "place", B.Text("Place", cells[i].transform, (i + 1).ToString()));
            }
            B.Set(finishList, "gameplayUi", ui);
            B.Set(finishList, "defaultCellColor", Color.white);
            // The player's own row is tinted yellow (1, 0.9, 0); other rows are white.
            B.Set(finishList, "playerCellColor", new Color(1, 0.9f, 0));
            B.Set(finishList, "cells", cells);
            B.Set(finishList, "list", list);
            B.Set(finishList, "names", Assets.Names);
            // The OK button lives in the race HUD; it hides the finish list before ending the
            // race, in that order.
            ui.ok_button = B.Button("RaceOK", ru, () => { finishList.ToggleList(false); ui.EndRace(); }).gameObject;
            B.Text("Text", ui.ok_button.transform, "OK");
            // Try again also closes the list first, then calls the same TyAgain as the pause menu.
            ui.try_again_button = B.Button("TryAgain", ru, () => { finishList.ToggleList(false); ui.TyAgain(); }).gameObject;

            RacingResultWindow result = B.Add<RacingResultWindow>("RacingResultWindow", c);
            // The double reward window starts hidden.
            result.gameObject.SetActive(false);
            B.Text("DoubleRewardTitle", result.transform, "DOUBLE YOUR REWARD?");
            B.Set(result, "reward", B.Text("Reward", result.transform));
            B.Set(result, "doubleReward", B.Text("DoubleReward", result.transform));
            // The close button is both stored as okBtn and wired to ui.CloseDoubleReward.
            B.Set(result, "okBtn", B.Button("CloseDoubleReward", result.transform, ui.CloseDoubleReward));
            // The accept button is only wired to its click handler and kept in no field.
            B.Button("GetDoubleReward", result.transform, ui.GetDoubleReward);

            GameObject engine = B.Panel("EnginePopup", c, false);
            ui.engine_popup = engine;
            B.Text("EnginePopupTitle", engine.transform, "UPGRADE YOUR ENGINE?");
            B.Button("EngineOK", engine.transform, ui.EngineOK);
            GameObject engineNo = B.Button("EngineNO", engine.transform, ui.EngineNO).gameObject;
            // The timer sits on the popup itself and is given the NO button and a value of 2
            // seconds.
            EnableTimer enableTimer = engine.AddComponent<EnableTimer>();
            B.Set(enableTimer, "enableTimeInSeconds", 2);
            B.Set(enableTimer, "objectToEnable", engineNo);

            // Kept in a local and handed to the UI as teleportDialog at the end of Build.
            GameObject teleport = B.Panel("TeleportDialog", c, false);
            B.Text("TeleportTitle", teleport.transform, "TELEPORT TO THE EVENT?");
            B.Button("AcceptTeleport", teleport.transform, ui.AcceptTeleport);
            // Cancel closes through the UI's toggle with false rather than hiding the panel
            // directly.
            B.Button("CancelTeleport", teleport.transform, () => ui.ToggleTeleportDialog(false));

            // Big map with pinch zoom; the map pivot moves into it.
            GameObject bigmap = B.Panel("BigMap", c, false);
            B.Text("BigMapTitle", bigmap.transform, "MAP");
            // The scroll view's content is the big map parent, so dragging moves whatever the
            // pivot holds while it sits there.
            ScrollRect scroll = B.Add<ScrollRect>("BigMapScroll", bigmap.transform);
            RectTransform bigmapParent = B.Obj("BigMapParent", scroll.transform).GetComponent<RectTransform>();
            scroll.content = bigmapParent;
            BigMapController bigMap = B.Add<BigMapController>("BigMapController", c);
            B.Set(bigMap, "gameplayUi", ui);
            // The controller gets the minimap's mask image plus two mask sprites to swap between.
            B.Set(bigMap, "mapMaskImage", mapMask);
            B.Set(bigMap, "minimapMask", B.Sprite("MinimapMask"));
            B.Set(bigMap, "bigmapMask", B.Sprite("BigmapMask"));
            B.Set(bigMap, "minimap", minimap);
            B.Set(bigMap, "bigmap", bigmap);
            B.Set(bigMap, "mapRectTransform", mapPivot);
            B.Set(bigMap, "minimapParent", minimapParent);
            B.Set(bigMap, "bigmapParent", bigmapParent);
            // Map scale runs from 1 (normal) up to 3 (maximum), with a speed multiplier of 1.
            B.Set(bigMap, "maxMapScale", 3f);
            B.Set(bigMap, "normalMapScale", 1f);
            B.Set(bigMap, "scaleSpeedMultiplier", 1f);
            B.Set(bigMap, "scrollRect", scroll);
            // The open button is on the HUD; the close button is inside the big map panel, so each
            // view offers the way to the other.
            B.Button("OpenMap", h, () => bigMap.ToggleBigMap(true));
            B.Button("CloseMap", bigmap.transform, () => bigMap.ToggleBigMap(false));

            // Photo mode: free camera; its exit button and tutorial sit outside the hidden HUD.
            PhotoMode photo = B.Add<PhotoMode>("PhotoModeController", r);
            photo.UIToHide = hud;
            photo.mainCameraScript = cam;
            photo.cameraTransform = camObj.transform;
            photo.Camera = camera;
            // The free camera may move up to 60 units from its target.
            photo.maxDistanceToTarget = 60;
            photo.collisionMask = 1; // the Default layer, where the city's colliders are
            // The exit button starts hidden and turns photo mode off when clicked.
            photo.exitButton = B.Button("ExitPhotoMode", c, () => photo.ActivatePhotoMode(false)).gameObject;
            B.Text("PhotoModeLabel", photo.exitButton.transform, "PHOTO MODE");
            photo.exitButton.SetActive(false);
            // The tutorial panel is created visible and has a skip button bound to
            // photo.SkipTutorial.
            photo.tutorial_ui = B.Panel("PhotoTutorial", c, true);
            B.Button("SkipPhotoTutorial", photo.tutorial_ui.transform, photo.SkipTutorial);
            // The button that enters photo mode sits on the HUD that photo mode hides.
            B.Button("PhotoMode", h, () => photo.ActivatePhotoMode(true));

            // Chat (it switches itself off outside a room).
            GameObject chat = B.Obj("Chat", c, typeof(Photon.Pun.PhotonView));
            ChatManager chatManager = chat.AddComponent<ChatManager>();
            chatManager.chatLog = B.Text("ChatLog", chat.transform);
            chatManager.inputField = B.Add<InputField>("ChatInput", chat.transform);
            GameObject send = B.Button("Send", chat.transform, chatManager.Send).gameObject;
            chatManager.hide_button = B.Button("HideChat", chat.transform, chatManager.ShowHideChat).GetComponent<RectTransform>();
            // The hide button itself is left out of this list, so it stays visible to show the
            // chat again.
            chatManager.objectsToHide = new[] { chatManager.chatLog.gameObject, chatManager.inputField.gameObject, send };

            // Tutorial popup shown the first time.
            TutorialManager tutorial = B.Add<TutorialManager>("TutorialManager", r);
            // The tutorial popup is a hidden panel on the canvas, stored in the manager's tutorial
            // field.
            tutorial.tutorial = B.Panel("Tutorial", c, false);
            B.Text("TutorialText", tutorial.tutorial.transform, "TUTORIAL");
            // Closing only deactivates the panel; it calls nothing on the manager.
            B.Button("CloseTutorial", tutorial.tutorial.transform, () => tutorial.tutorial.SetActive(false));

            // Cinematic camera rig: the camera is parented to it while its Animator plays.
            GameObject rig = B.Obj("SinematicCamera", r, typeof(Animator));
            // The Animator is switched off at build time.
            rig.GetComponent<Animator>().enabled = false;
            SinematicCameraController sinematic = rig.AddComponent<SinematicCameraController>();
            B.Set(sinematic, "cameraTransform", camObj.transform);
            B.Set(sinematic, "gameUI", hud);
            B.Set(sinematic, "cameraController", cam);
            B.Set(sinematic, "camAnimator", rig.GetComponent<Animator>());
            // Two named clips with their lengths: RaceIntro for 2 seconds and BossIntro for 3
            // seconds.
            B.Set(sinematic, "animationInformations", new[] { Clip("RaceIntro", 2f), Clip("BossIntro", 3f) });

            // Bosses and levels.
            BossSystem boss = B.Add<BossSystem>("BossSystem", r);
            B.Set(boss, "gameplayUi", ui);
            GameLevelContorller levelController = B.Add<GameLevelContorller>("GameLevelController", r);
            // The level UI is built before the controller's fields are set, since the controller
            // stores it as gameLevelUi.
            GameLevelUI levelUI = BuildLevelUI(c, levelController);
            Transform levelSpawns = B.Obj("LevelSpawns", r).transform;
            Transform[] levelSpawnPoints = new Transform[4];
            for (int i = 0; i < levelSpawnPoints.Length; i++)
                levelSpawnPoints[i] = Point("LevelSpawn" + i, levelSpawns, new Vector3(-100 - 40 * i, 1, -150), 0);
            B.Set(levelController, "gameLevelUi", levelUI);
            B.Set(levelController, "gameplayUi", ui);
            B.Set(levelController, "levelsSo", Assets.Levels);
            B.Set(levelController, "spawns", levelSpawnPoints);
            // The level controller shares the same cinematic rig that the UI gets later.
            B.Set(levelController, "sinematicCameraController", sinematic);

            // Player spawns, event places, races.
            ui.spawns = B.Obj("Spawns", r).transform;
            for (int i = 0; i < 3; i++)
                Point("Spawn" + i, ui.spawns, new Vector3(-30 + 30 * i, 1, 0), 0);
            ui.events_poses = B.Obj("EventPoses", r).transform;
            // Eight event places: three near the origin, four at the corners of a 400 square, one
            // far ahead at z = 400.
            Vector3[] poses =
            {
                new Vector3(-30, 0, 60), new Vector3(0, 0, 60), new Vector3(30, 0, 60), new Vector3(-200, 0, 200),
                new Vector3(200, 0, 200), new Vector3(-200, 0, -200), new Vector3(200, 0, -200), new Vector3(0, 0, 400)
            };
            for (int i = 0; i < poses.Length; i++)
                Point("EventPose" + i, ui.events_poses, poses[i], 0);
            // No live events at build time; the UI is given the prefab, places and type names to
            // make them from.
            ui.events = new GameObject[0];
            ui.event_prefab = EventPrefab();
            // The two type strings match the race_type values passed to BuildRace below.
            ui.events_types = new[] { "Sprint", "Circuit" };
            Transform races = B.Obj("Races", r).transform;
            // Sprint checkpoints run straight along x = 100 from z = 80 to 320; the circuit
            // checkpoints form a 120-unit square around x = -300, z = 60.
            ui.Races = new[]
            {
                BuildRace("SprintRace", "Sprint", races, ui,
                    new[] { new Vector3(95, 1, 0), new Vector3(105, 1, 0), new Vector3(95, 1, -10), new Vector3(105, 1, -10) },
                    new[] { new Vector3(100, 0, 80), new Vector3(100, 0, 160), new Vector3(100, 0, 240), new Vector3(100, 0, 320) }),
                BuildRace("CircuitRace", "Circuit", races, ui,
                    new[] { new Vector3(-365, 1, -10), new Vector3(-355, 1, -10), new Vector3(-365, 1, -20), new Vector3(-355, 1, -20) },
                    new[] { new Vector3(-360, 0, 120), new Vector3(-240, 0, 120), new Vector3(-240, 0, 0), new Vector3(-360, 0, 0) })
            };
            ui.bots = new Transform[0];
            // Passed by name like the other non-public UI fields below.
            B.Set(ui, "bossEventColor", Color.red);

            // Traffic: paths of connected points, the pool, the point finder around the camera.
            TrafficController traffic = BuildTraffic(r, camera);
            SkyTraffic sky = B.Add<SkyTraffic>("SkyTraffic", r);
            // One flying car prefab, a density of 4, and an empty list of live cars.
            sky.trafficDensity = 4;
            sky.prefabs = new[] { SkyCarPrefab() };
            sky.trafficCars = new SkyCar[0];

            // The remaining cross-links are set only now, after every object they point to exists.
            ui.photoMode = photo;
            ui.chatManager = chatManager;
            ui.mod_manager = modManager;
            ui.car_mods = new List<string>();
            B.Set(ui, "gameLevelContorller", levelController);
            B.Set(ui, "resultWindow", result);
            B.Set(ui, "tutorialManager", tutorial);
            B.Set(ui, "sinematicCameraController", sinematic);
            B.Set(ui, "trafficController", traffic);
            B.Set(ui, "teleportDialog", teleport);
            B.Set(ui, "bigMapController", bigMap);
            B.Set(ui, "finishPlayerListController", finishList);
            B.Set(ui, "bossSystem", boss);

            // Turned on last, so every field above is in place before any component on the root
            // starts up.
            root.SetActive(true);
        }

        /// <summary>
        /// Makes an empty marker at a world position facing yaw degrees around the vertical axis;
        /// every caller in this file passes yaw 0. The position is set after parenting and is in
        /// world space, so the parent's transform does not shift it.
        /// </summary>
        static Transform Point(string name, Transform parent, Vector3 position, float yaw)
        {
            Transform t = B.Obj(name, parent).transform;
            t.position = position;
            t.rotation = Quaternion.Euler(0, yaw, 0);
            return t;
        }

        // An on-screen pedal or wheel: a slider whose value goes to the Gameplay_UI setter.
        static void Pedal(string name, Transform parent, float min, UnityEngine.Events.UnityAction<float> setter)
        {
            Slider s = B.Add<Slider>(name, parent);
            s.minValue = min;
            s.maxValue = 1;
            s.onValueChanged.AddListener(setter);
        }

        /// <summary>
        /// Makes one cinematic clip entry holding an animation name and its length in seconds.
        /// </summary>
        static AnimationInformation Clip(string name, float seconds)
        {
            AnimationInformation a = new AnimationInformation();
            B.Set(a, "animationName", name);
            B.Set(a, "animationTime", seconds);
            return a;
        }

        /// <summary>
        /// A parent with an empty mesh holds two lamp props; the combine component is added only
        /// after both children exist.
        /// </summary>
        static void BuildProps(Transform r)
        {
            GameObject props = B.Obj("CityProps", r, typeof(MeshFilter), typeof(MeshRenderer));
            props.GetComponent<MeshFilter>().sharedMesh = new Mesh();
            for (int i = 0; i < 2; i++)
            {
                GameObject prop = B.Obj("Lamp" + i, props.transform, typeof(MeshFilter), typeof(MeshRenderer));
                // Each lamp mesh has just two vertices, at the ground and 4 units up, and no
                // triangles.
                prop.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(0, 4, 0) } };
                // Lamps stand at x = -12 and x = 12, both at z = 30.
                prop.transform.position = new Vector3(-12 + 24 * i, 0, 30);
            }
            props.AddComponent<Mesh_Combine>();
        }

        /// <summary>
        /// Sets up one mod car prefab with one matching Car_Info entry; the mod and car name lists
        /// and the default materials start empty but not null.
        /// </summary>
        static Mod_Manager BuildModManager(Transform r)
        {
            Mod_Manager mods = B.Add<Mod_Manager>("Mod_Manager", r);
            mods.mods = new List<GameObject> { Prefabs.ModCar };
            mods.mod_list = new List<string>();
            mods.car_list = new List<string>();
            mods.car_info = new List<Mod_Manager.Car_Info>
            {
                new Mod_Manager.Car_Info { mod_active = true, name = "ModCar", scale = 1, frontZ = 0.1f, rearZ = -0.1f, parts = new[] { "Front Bumper", "Spoiler" } }
            };
            mods.default_materials = new Material[0];
            return mods;
        }

        /// <summary>
        /// Builds the level HUD and the win, lose and tutorial popups under one GameLevelUI on the
        /// canvas, and links it back to the controller it serves.
        /// </summary>
        static GameLevelUI BuildLevelUI(Transform c, GameLevelContorller controller)
        {
            GameLevelUI levelUI = B.Add<GameLevelUI>("GameLevelUI", c);
            Transform l = levelUI.transform;
            // Only the level HUD starts visible; the three popups are created hidden.
            GameObject hud = B.Panel("LevelHUD", l, true);
            B.Set(levelUI, "levelUI", hud);
            B.Set(levelUI, "levelContorller", controller);
            B.Set(levelUI, "pointsText", B.Text("LevelPoints", hud.transform));
            B.Set(levelUI, "levelText", B.Text("LevelNumber", hud.transform));
            B.Set(levelUI, "timeText", B.Text("LevelTime", hud.transform));
            B.Set(levelUI, "titleText", B.Text("LevelTitle", hud.transform));
            B.Set(levelUI, "restartLevelButton", B.Button("RestartLevel", hud.transform, levelUI.RestartLevelBtnClickHandler).gameObject);
            GameObject win = B.Panel("LevelWinPopup", l, false);
            B.Set(levelUI, "winPopup", win);
            B.Text("LevelWinTitle", win.transform, "LEVEL COMPLETE");
            B.Set(levelUI, "coinsRewardText", B.Text("LevelCoins", win.transform));
            GameObject prize = B.Panel("SpecialPrize", win.transform, true);
            B.Set(levelUI, "specialPrize", prize);
            B.Set(levelUI, "specialPrizeImage", B.Add<Image>("SpecialPrizeImage", prize.transform));
            B.Set(levelUI, "specialPrizeText", B.Text("SpecialPrizeName", prize.transform));
            // The win and lose popups both use OkBtnClickHandler for their OK button.
            B.Button("LevelOK", win.transform, levelUI.OkBtnClickHandler);
            GameObject lose = B.Panel("LevelLosePopup", l, false);
            B.Set(levelUI, "losePopup", lose);
            B.Text("LevelLoseTitle", lose.transform, "LEVEL FAILED");
            B.Button("LevelLoseOK", lose.transform, levelUI.OkBtnClickHandler);
            // The lose popup and the HUD both restart through RestartLevelBtnClickHandler.
            B.Button("LevelRestart", lose.transform, levelUI.RestartLevelBtnClickHandler);
            GameObject tutorial = B.Panel("LevelTutorial", l, false);
            B.Set(levelUI, "tutorialPopup", tutorial);
            B.Text("LevelTutorialText", tutorial.transform, "SCORE DRIFT POINTS BEFORE THE TIME RUNS OUT");
            // Closing the tutorial goes through the TutorialPopupActive property rather than
            // hiding the panel directly.
            B.Button("LevelTutorialOK", tutorial.transform, () => levelUI.TutorialPopupActive = false);
            return levelUI;
        }

        // A race (inactive until started): spawn points (the last is the player's), checkpoints, AI path.
        static Race BuildRace(string name, string type, Transform parent, Gameplay_UI ui, Vector3[] spawns, Vector3[] checkpoints)
        {
            // Each race hangs under the shared "Races" parent and links back to the Gameplay_UI as
            // game_manager.
            Race race = B.Add<Race>(name, parent);
            race.gameObject.SetActive(false);
            race.race_type = type;
            race.game_manager = ui;
            // No cars at build time.
            race.cars = new Car[0];
            race.spawn_points = B.Obj("SpawnPoints", race.transform).transform;
            for (int i = 0; i < spawns.Length; i++)
                Point("RaceSpawn" + i, race.spawn_points, spawns[i], 0);
            race.checkpoints = B.Obj("Checkpoints", race.transform).transform;
            race.path = B.Obj("AIPath", race.transform).transform;
            for (int i = 0; i < checkpoints.Length; i++)
            {
                // Each checkpoint is both a trigger box and the position of the AI waypoint with
                // the same index, so both lists always have the same length.
                Transform cp = Point("Checkpoint" + i, race.checkpoints, checkpoints[i], 0);
                BoxCollider trigger = cp.gameObject.AddComponent<BoxCollider>();
                trigger.isTrigger = true;
                // The trigger is 30 wide, 6 high and 30 deep around the checkpoint position.
                trigger.size = new Vector3(30, 6, 30);
                // The Checkpoint gets a reference to its own race.
                cp.gameObject.AddComponent<Checkpoint>().race = race;
                Point("Waypoint" + i, race.path, checkpoints[i], 0);
            }
            return race;
        }

        /// <summary>
        /// Builds one closed traffic loop, a car pool, the traffic controller and a trigger sphere
        /// that follows the camera, and returns the controller.
        /// </summary>
        static TrafficController BuildTraffic(Transform r, Camera camera)
        {
            GameObject paths = B.Obj("TrafficPaths", r);
            Path path = B.Add<Path>("Loop", paths.transform);
            // Eight points on a 240-unit square centred on the origin: four corners and four edge
            // midpoints.
            Vector3[] corners =
            {
                new Vector3(-120, 0, -120), new Vector3(-120, 0, 0), new Vector3(-120, 0, 120), new Vector3(0, 0, 120),
                new Vector3(120, 0, 120), new Vector3(120, 0, 0), new Vector3(120, 0, -120), new Vector3(0, 0, -120)
            };
            PathPoint[] points = new PathPoint[corners.Length];
            for (int i = 0; i < corners.Length; i++)
            {
                // The modulo wraps the last point to the first, e.g. i = 7 looks from (0, 0, -120)
                // toward (-120, 0, -120), so it faces -x.
                Vector3 next = corners[(i + 1) % corners.Length];
                GameObject go = B.Obj("PathPoint" + i, path.transform);
                go.transform.position = corners[i];
                // Each point faces the next one in the loop.
                go.transform.rotation = Quaternion.LookRotation(next - corners[i], Vector3.up);
                SphereCollider area = go.AddComponent<SphereCollider>();
                area.isTrigger = true;
                area.radius = 2;
                points[i] = go.AddComponent<PathPoint>();
                // The detector's renderer is the one handed to the point for its visibility check.
                GameObject detector = B.Obj("Detector", go.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(SphereCollider));
                detector.GetComponent<MeshFilter>().sharedMesh = new Mesh();
                detector.GetComponent<SphereCollider>().isTrigger = true;
                detector.GetComponent<SphereCollider>().radius = 1;
                B.Set(points[i], "pathSystemEvents", Assets.PathSystemEvents);
                B.Set(points[i], "toCheckVisibleMeshRenderer", detector.GetComponent<MeshRenderer>());
                // Only even indices allow spawning: points 0, 2, 4 and 6, the four corners of the
                // square.
                B.Set(points[i], "allowSpawnInPoint", i % 2 == 0);
            }
            // Links are set in a second pass because each point needs the next point, which does
            // not exist yet inside the first loop; links run one way only, from each point to the
            // next.
            for (int i = 0; i < points.Length; i++)
                B.Set(points[i], "connectedPoints", new[] { points[(i + 1) % points.Length] });
            B.Set(path, "pathPoints", points);
            GizmoPathVizualizer gizmos = paths.AddComponent<GizmoPathVizualizer>();
            B.Set(gizmos, "pathColor", new Color(0, 1, 0));
            B.Set(gizmos, "directionColor", new Color(0, 0, 1));
            B.Set(gizmos, "pathsToVisualize", new[] { path });
            // The checker is placed on the first point and reads that point's renderer, so it must
            // come after the loop that set it.
            ConcreteCameraVisibleChecker checker = points[0].gameObject.AddComponent<ConcreteCameraVisibleChecker>();
            checker.enabled = false; // a debugging aid that prints every frame; enable it to see the check
            B.Set(checker, "camera", camera);
            B.Set(checker, "renderer", points[0].ToCheckVisibleMeshRenderer);

            TrafficCarsPool pool = B.Add<TrafficCarsPool>("TrafficCarsPool", r);
            RandomPooledObject entry = new RandomPooledObject();
            B.Set(entry, "probability", 1f);
            B.Set(entry, "prefab", Prefabs.TrafficCar.GetComponent<TrafficCar>());
            // Eight cars to start with, a single prefab chosen with probability 1, and willGrow
            // set to true.
            B.Set(pool, "amount", 8);
            B.Set(pool, "pooledObjects", new List<RandomPooledObject> { entry });
            B.Set(pool, "willGrow", true);

            TrafficController traffic = B.Add<TrafficController>("TrafficController", r);
            B.Set(traffic, "playerCamera", camera);
            B.Set(traffic, "pathSystemEvents", Assets.PathSystemEvents);
            B.Set(traffic, "trafficCarsPool", pool);
            // At most 10 cars on the map and a spawn radius of 40.
            B.Set(traffic, "maxCarsCountInMap", 10);
            B.Set(traffic, "allowSpawnRadius", 40f);
            B.Set(traffic, "trafficPaths", paths);

            // A kinematic Rigidbody is needed for trigger events with the path point colliders,
            // which have no Rigidbody of their own.
            GameObject finder = B.Obj("Pathfinder", r, typeof(Rigidbody), typeof(SphereCollider));
            finder.GetComponent<Rigidbody>().isKinematic = true;
            finder.GetComponent<SphereCollider>().isTrigger = true;
            // Radius 150 covers the whole loop (at most about 170 units from the origin) only when
            // the camera is near the centre.
            finder.GetComponent<SphereCollider>().radius = 150;
            Pathfinder pathfinder = finder.AddComponent<Pathfinder>();
            B.Set(pathfinder, "trafficController", traffic);
            // The sphere is given the camera as its target, so it tracks the view rather than the
            // car.
            B.Set(pathfinder, "targetTransform", camera.transform);
            return traffic;
        }

        // The map event prefab: tagged "Events", a trigger the player drives into, a sign with two labels.
        static GameObject EventPrefab()
        {
            // Reuse the cached prefab only while it is still under Prefabs.Holder; otherwise build
            // a new one.
            if (eventPrefab != null && eventPrefab.transform.parent == Prefabs.Holder)
                return eventPrefab;
            eventPrefab = B.Obj("MapEvent", Prefabs.Holder, typeof(BoxCollider));
            // Unity throws when assigning a tag that is not defined in the project's tag list.
            eventPrefab.tag = "Events";
            BoxCollider trigger = eventPrefab.GetComponent<BoxCollider>();
            trigger.isTrigger = true;
            // The trigger is 12 wide, 6 high and 12 deep.
            trigger.size = new Vector3(12, 6, 12);
            MapEvent ev = eventPrefab.AddComponent<MapEvent>();
            ev.billboard = B.Obj("Billboard", eventPrefab.transform).transform;
            // The sign sits 4 units above the trigger, holding the title and info text meshes.
            ev.billboard.localPosition = new Vector3(0, 4, 0);
            ev.title = B.Add<TextMesh>("EventTitle", ev.billboard);
            ev.info = B.Add<TextMesh>("EventInfo", ev.billboard);
            return eventPrefab;
        }

        // A flying car: the root moves, the visual (unparented at Start) follows it.
        static GameObject SkyCarPrefab()
        {
            // Reuse the cached prefab only while it is still under Prefabs.Holder.
            if (skyCarPrefab != null && skyCarPrefab.transform.parent == Prefabs.Holder)
                return skyCarPrefab;
            // The NavMeshAgent comes with the root object and is stored on SkyCar as navMeshAgent.
            skyCarPrefab = B.Obj("SkyCar", Prefabs.Holder, typeof(NavMeshAgent));
            SkyCar skyCar = skyCarPrefab.AddComponent<SkyCar>();
            skyCar.navMeshAgent = skyCarPrefab.GetComponent<NavMeshAgent>();
            GameObject visual = B.Obj("Visual", skyCarPrefab.transform, typeof(MeshFilter), typeof(MeshRenderer));
            // The visual gets a single material named "Body".
            visual.GetComponent<MeshRenderer>().materials = new[] { new Material { name = "Body" } };
            skyCar.visual = visual.transform;
            skyCar.meshRenderer = visual.GetComponent<MeshRenderer>();
            return skyCarPrefab;
        }
    }
}
