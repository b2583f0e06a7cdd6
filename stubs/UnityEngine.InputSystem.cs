// Stand-in for the Input System package's devices (UnityEngine.InputSystem): not the real package.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        private static int nextDeviceId = 1;

        public string name { get; }
        public int deviceId { get; }

        protected InputDevice(string name)
        {
            this.name = name;
            deviceId = nextDeviceId++;
        }
    }

    /// <summary>
    /// A gamepad is connected only while the env var GAME_GAMEPAD names one; its name is that value.
    /// The last motor speeds set are readable.
    /// </summary>
    public class Gamepad : InputDevice
    {
        private static Gamepad connected;

        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        private Gamepad(string name) : base(name)
        {
        }

        public static Gamepad current
        {
            get
            {
                string name = Environment.GetEnvironmentVariable("GAME_GAMEPAD");
                if (string.IsNullOrEmpty(name))
                {
                    connected = null;
                }
                else if (connected == null || connected.name != name)
                {
                    connected = new Gamepad(name);
                }
                return connected;
            }
        }

        public static IReadOnlyList<Gamepad> all
        {
            get
            {
                var pad = current;
                return pad == null ? Array.Empty<Gamepad>() : new[] { pad };
            }
        }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = Mathf.Clamp01(lowFrequency);
            highFrequencyMotorSpeed = Mathf.Clamp01(highFrequency);
        }
    }

    /// <summary>A player's input component; the connected gamepad, if any, is paired with it.</summary>
    public class PlayerInput : Behaviour
    {
        public IReadOnlyList<InputDevice> devices => Gamepad.all;
    }
}
