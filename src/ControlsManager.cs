/*
 * Keeps the driving key bindings in ObscuredPrefs and loads them into a Car.Keys instance. On
 * first start, marked by the New_Controls_Keys0 flag, default bindings are written once. Every
 * start then parses the stored names into KeyCode values, while gas, brake, handbrake and steering
 * can instead be flagged as axis input. The class also tracks the current gamepad and runs timed
 * rumble on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class ControlsManager : MonoBehaviour
{
    private PlayerInput _playerInput;

    public Gamepad gamepad;

    public Car.Keys keys;

    private List<string> target_keys = new List<string>();

    void Start()
    {
        _playerInput = GetComponent<PlayerInput>();
        keys = new Car.Keys();
        // Any value but 1, including an unset flag, triggers the defaults; setting the flag right
        // after them keeps later rebindings.
        if (ObscuredPrefs.GetInt("New_Controls_Keys0") != 1)
        {
            SetDefaultKeys();
            ObscuredPrefs.SetInt("New_Controls_Keys0", 1);
        }
        LoadKeys();
        // Logs the name of each connected gamepad.
        foreach (Gamepad gamepad in Gamepad.all)
        {
            print(gamepad.name);
        }
    }

    public void SetDefaultKeys()
    {
        // Stored strings must be KeyCode member names, since LoadKeys parses them with Enum.Parse;
        // an axis flag of 0 means the action uses a key.
        ObscuredPrefs.SetString("KEY_gas", "UpArrow");
        ObscuredPrefs.SetInt("KEY_gas_axis", 0);

        ObscuredPrefs.SetString("KEY_brake", "DownArrow");
        ObscuredPrefs.SetInt("KEY_brake_axis", 0);

        ObscuredPrefs.SetString("KEY_handbrake", "Space");
        ObscuredPrefs.SetInt("KEY_handbrake_axis", 0);

        ObscuredPrefs.SetString("KEY_right", "RightArrow");
        ObscuredPrefs.SetString("KEY_left", "LeftArrow");

        ObscuredPrefs.SetString("KEY_shift_up", "A");

        ObscuredPrefs.SetString("KEY_shift_down", "Z");

        ObscuredPrefs.SetString("KEY_change_gearbox", "G");

        ObscuredPrefs.SetString("KEY_change_view", "C");

        ObscuredPrefs.SetString("KEY_open_map", "M");

        ObscuredPrefs.SetString("KEY_nitrous", "X");
    }

    public void LoadKeys()
    {

        // An axis flag of 0 selects the key: a stored name is parsed into a KeyCode, and an empty
        // one leaves the current key unchanged. Any other flag value marks the action as
        // axis-driven and ignores the key name. Enum.Parse throws on a name that is not a KeyCode
        // member.
        if (ObscuredPrefs.GetInt("KEY_gas_axis") == 0)
        {
            if (ObscuredPrefs.GetString("KEY_gas").Length > 0)
            {
                keys.Gas1_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_gas"));
            }
            keys.Gas1_Axis = false;
        }
        else
        {
            keys.Gas1_Axis = true;
        }

        if (ObscuredPrefs.GetInt("KEY_brake_axis") == 0)
        {
            if (ObscuredPrefs.GetString("KEY_brake").Length > 0)
            {
                keys.Brake1_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_brake"));
            }
            keys.Brake1_Axis = false;
        }
        else
        {
            keys.Brake1_Axis = true;
        }

        if (ObscuredPrefs.GetInt("KEY_handbrake_axis") == 0)
        {
            if (ObscuredPrefs.GetString("KEY_handbrake").Length > 0)
            {
                keys.Handbrake1_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_handbrake"));
            }
            keys.Handbrake1_Axis = false;
        }
        else
        {
            keys.Handbrake1_Axis = true;
        }

        // Steering has no axis flags. If either stored name contains Axis, both directions switch
        // to axis input together; otherwise both are parsed as keys.
        if (!ObscuredPrefs.GetString("KEY_right").Contains("Axis") &&
            !ObscuredPrefs.GetString("KEY_left").Contains("Axis"))
        {

            if (ObscuredPrefs.GetString("KEY_right").Length > 0)
            {
                keys.Right1_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_right"));
            }

            if (ObscuredPrefs.GetString("KEY_left").Length > 0)
            {
                keys.Left1_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_left"));
            }

            keys.Right1_Axis = false;
            keys.Left1_Axis = false;
        }
        else
        {
            keys.Right1_Axis = true;
            keys.Left1_Axis = true;
        }

        // The remaining actions are key-only, and each non-empty stored name replaces the matching
        // key.
        if (ObscuredPrefs.GetString("KEY_shift_up").Length > 0)
        {
            keys.Shift_Up_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_shift_up"));
        }

        if (ObscuredPrefs.GetString("KEY_shift_down").Length > 0)
        {
            keys.Shift_Down_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_shift_down"));
        }

        if (ObscuredPrefs.GetString("KEY_change_gearbox").Length > 0)
        {
            keys.Change_Gearbox_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_change_gearbox"));
        }

        if (ObscuredPrefs.GetString("KEY_change_view").Length > 0)
        {
            keys.Change_View_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_change_view"));
        }

        if (ObscuredPrefs.GetString("KEY_open_map").Length > 0)
        {
            keys.Open_Map_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_open_map"));
        }

        if (ObscuredPrefs.GetString("KEY_nitrous").Length > 0)
        {
            keys.Nitrous_Key = (KeyCode)System.Enum.Parse(typeof(KeyCode), ObscuredPrefs.GetString("KEY_nitrous"));
        }
    }

    void Update()
    {
        // Refreshed each frame, and null while no gamepad is connected.
        gamepad = Gamepad.current;
    }

    //haptics
    public void RumbleGamepad(float t)
    {
        if (Gamepad.current != null)
        {
            // Input System motor speeds run from 0 to 1 with the low-frequency motor first, so
            // this drives the high-frequency motor harder.
            Gamepad.current.SetMotorSpeeds(0.25f, 0.75f);
            StartCoroutine(StopRumble(t));
        }
    }

    IEnumerator StopRumble(float t)
    {
        // The pad set rumbling is kept, so it is the one stopped even if another became current
        // or none is during the wait.
        Gamepad pad = Gamepad.current;
        yield return new WaitForSeconds(t);
        pad.SetMotorSpeeds(0f, 0f);
    }

    private Gamepad GetGamepad()
    {
        // Returns the first connected gamepad whose device id matches a device paired with the
        // PlayerInput, or null. The inner break leaves only the device loop, so the null check
        // ends the outer one.
        Gamepad gamepad = null;
        foreach (var xboxGamepad in Gamepad.all)
        {
            foreach (var inputDevice in _playerInput.devices)
            {
                if (inputDevice.deviceId == xboxGamepad.deviceId)
                {
                    gamepad = xboxGamepad;
                    break;
                }
            }
            if (gamepad != null)
            {
                break;
            }
        }

        return gamepad;
    }

}
