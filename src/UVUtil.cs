using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small helpers shared by the game: a thread-safe random (the feeder's seed search runs off the main
/// thread), number conversion for the JSON and prefs values, formatting, and the device and native
/// bits (alerts, contact mail, device year class).
/// </summary>
public static class UVUtil
{
    static readonly System.Random random = new System.Random();
    static readonly object randomLock = new object();

    /// <summary>An int from min up to, not including, max, like Random.Range on ints.</summary>
    public static int RandomRange(int min, int max)
    {
        lock (randomLock)
        {
            return max <= min ? min : random.Next(min, max);
        }
    }

    /// <summary>Shuffles the list in place, every order equally likely.</summary>
    public static void Shuffle<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = RandomRange(0, i + 1);
            T swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }

    /// <summary>
    /// A JSON or prefs value as a long: numbers of any type (fractions rounded), numeric strings;
    /// null and empty text give 0.
    /// </summary>
    public static long ToLong(this object value)
    {
        if (value == null || value as string == "")
        {
            return 0;
        }
        if (value is string)
        {
            // Whole numbers (such as tick counts) are read exactly, others rounded.
            long whole;
            if (long.TryParse((string)value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out whole))
            {
                return whole;
            }
            return (long)Math.Round(double.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture));
        }
        return Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A JSON value as a double; null and empty text give 0.</summary>
    public static double ToDouble(object value)
    {
        if (value == null || value as string == "")
        {
            return 0;
        }
        return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Groups thousands with commas: 1234567 gives "1,234,567".</summary>
    public static string FormatInt(int value)
    {
        return value.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Stand-in for the device's native message box: with no native dialog here, the alert is written to the log.
    /// </summary>
    public static void ShowAlert(string title, string message, string button)
    {
        Debug.Log("Alert [" + title + "] " + message + " (" + button + ")");
    }

    /// <summary>Opens a mail to the support address from the local settings.</summary>
    public static void ContactUs()
    {
        string subject = Uri.EscapeDataString("Support");
        string body = Uri.EscapeDataString("\n\nDevice year: " + DeviceYear() + ", OS: " + Environment.OSVersion);
        Application.OpenURL("mailto:" + ServerData.instance.supportEmail + "?subject=" + subject + "&body=" + body);
    }

    static int deviceYear;

    /// <summary>
    /// The year a device like this one came out, from its cores and memory, the lower of the two;
    /// effects are cut on devices of 2012 and older.
    /// </summary>
    public static int DeviceYear()
    {
        if (deviceYear == 0)
        {
            int cores = Environment.ProcessorCount;
            int coresYear = cores <= 1 ? 2008 : cores <= 3 ? 2011 : cores <= 5 ? 2012 : 2016;
            long megabytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024);
            int memoryYear = megabytes <= 768 ? 2010 : megabytes <= 1024 ? 2012 : megabytes <= 2048 ? 2013 : megabytes <= 3072 ? 2014 : 2016;
            deviceYear = Mathf.Min(coresYear, memoryYear);
        }
        return deviceYear;
    }

    /// <summary>
    /// The screen pixels a UI rect covers: its corners taken to world space and through the camera
    /// (a null camera is an overlay canvas, where world space is screen space).
    /// </summary>
    public static Rect UIRectToScreenRect(RectTransform rectTransform, Camera cam)
    {
        Rect local = rectTransform.rect;
        Vector3 min = rectTransform.TransformPoint(new Vector3(local.x, local.y, 0));
        Vector3 max = rectTransform.TransformPoint(new Vector3(local.x + local.width, local.y + local.height, 0));
        if (cam != null)
        {
            min = cam.WorldToScreenPoint(min);
            max = cam.WorldToScreenPoint(max);
        }
        return new Rect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
    }
}
