/*
 * Stand-ins for outside code that is not on this machine (not their makers' code):
 * the ad service's types are empty (the ad service is not rebuilt), UnbiasedTime reads the
 * machine's clock, and ObscuredPrefs keeps its values in one plain JSON file under
 * Application.persistentDataPath.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
    }
}

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }
}

public class UnbiasedTime
{
    public static UnbiasedTime Instance { get; } = new UnbiasedTime();

    public DateTime Now() => DateTime.Now;
}

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public static class ObscuredPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "ObscuredPrefs.json");

        private static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        private static void Write(string key, string value)
        {
            var values = Read();
            values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        private static string Read(string key) => Read().TryGetValue(key, out string value) ? value : null;

        public static bool HasKey(string key) => Read(key) != null;

        public static void SetString(string key, string value) => Write(key, value);
        public static void SetInt(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Write(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetBool(string key, bool value) => Write(key, value ? "1" : "0");

        public static string GetString(string key) => Read(key) ?? "";
        public static int GetInt(string key) => int.Parse(Read(key) ?? "0", CultureInfo.InvariantCulture);
        public static float GetFloat(string key) => float.Parse(Read(key) ?? "0", CultureInfo.InvariantCulture);
        public static bool GetBool(string key) => Read(key) == "1";
    }
}
