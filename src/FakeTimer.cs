/*
 * Unity component that shows a recurring daily countdown in a UI text, refreshed once a second by
 * a coroutine started in Start. The deadline is stored in obscured player prefs as whole seconds
 * from local DateTime.Now ticks, so it survives restarts, and it is moved a day past the current
 * time whenever the current time passes it.
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class FakeTimer : MonoBehaviour
{
    [SerializeField] private Text timerText;
    
    private const string TIME_MARK = "fakeTimerTimeMark";
    private const int SECONDS_IN_DAY = 86400;
    /// <summary>
    /// Reads 0 when nothing is stored, so the first loop pass always sets a fresh mark.
    /// </summary>
    private static long TimeMark
    {
        get => ObscuredPrefs.GetLong(TIME_MARK, 0);
        set => ObscuredPrefs.SetLong(TIME_MARK, value);
    }

    private void Start()
    {
        StartCoroutine(Timer());
    }

    private IEnumerator Timer()
    {
        while (true)
        {
            if (NowTimeInSeconds() - TimeMark > 0)
            {
                TimeMark = NowTimeInSeconds() + SECONDS_IN_DAY;
            }

            TimeSpan timeLeft = TimeSpan.FromSeconds(SECONDS_IN_DAY + TimeMark - NowTimeInSeconds());
            
            // Days and hours are written even when they are zero, unlike in the shared formatting
            // extension.
            timerText.text = timeLeft.Days + " day " + timeLeft.Hours + " hours ";
            if (timeLeft.Minutes < 10)
            {
                timerText.text += "0" + timeLeft.Minutes + ":";
            }
            else
            {
                timerText.text += timeLeft.Minutes + ":";
            }
            
            if (timeLeft.Seconds < 10)
            {
                timerText.text += "0" + timeLeft.Seconds;
            }
            else
            {
                timerText.text += timeLeft.Seconds;
            }

            yield return new WaitForSeconds(1);
        }
    }
    
    public static long NowTimeInSeconds()
    {
        return DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
    }
}
