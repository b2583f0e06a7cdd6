/*
 * Extension helpers that format a second count as clock-style text, turn a DateTime into whole
 * seconds, and find how many months ahead a birthday's month lies.
 */
using System;
using System.Text;
using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// Days and hours appear only when nonzero, while minutes and seconds are always padded to two
    /// digits; for example, 3725 becomes "1 hours 02:05".
    /// </summary>
    public static string IntSeconndsToTimeString(this int seconds)
    {
        var timeSpan = TimeSpan.FromSeconds(seconds);
            
        var sb = new StringBuilder();

        if (timeSpan.Days > 0)
        {
            sb.Append(timeSpan.Days + " day ");
        }
        
        if (timeSpan.Hours > 0)
        {
            sb.Append(timeSpan.Hours + " hours ");
        }
        
        if (timeSpan.Minutes < 10)
        {
            sb.Append("0" + timeSpan.Minutes + ":");
        }
        else
        {
            sb.Append(timeSpan.Minutes + ":");
        }
            
        if (timeSpan.Seconds < 10)
        {
            sb.Append("0" + timeSpan.Seconds);
        }
        else
        {
            sb.Append(timeSpan.Seconds);
        }

        return sb.ToString();
    }

    public static long TimeInSeconds(this DateTime dateTime)
    {
        return dateTime.Ticks / TimeSpan.TicksPerSecond;
    }

    /// <summary>
    /// Wraps the month difference into 0..11 and ignores the day; for example, a date in March and
    /// a January birthday give 1 - 3 = -2, plus 12 = 10.
    /// </summary>
    public static int DateTimeMonth(this DateTime dt, DateTime birthday)
    {
        int month = birthday.Month - dt.Month;
        
        if (month < 0)
        {
            month += 12;
        }
        
        return month;
    }
}
