// Stand-in for the platform part of Xamarin.Essentials on the phone the host plays: only the members
// this project calls. Preferences are kept in a file of the phone's storage; the dialer, launcher,
// maps app and e-mail app hand their address to the phone as a view intent would (Device.OpenUri).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private static readonly object Lock = new object();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "preferences.json");

        public static string Get(string key, string defaultValue)
        {
            lock (Lock)
            {
                return Load().TryGetValue(key, out string value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            Change(values => values[key] = value);
        }

        public static bool ContainsKey(string key)
        {
            lock (Lock)
            {
                return Load().ContainsKey(key);
            }
        }

        public static void Remove(string key)
        {
            Change(values => values.Remove(key));
        }

        private static void Change(Action<Dictionary<string, string>> change)
        {
            lock (Lock)
            {
                var values = Load();
                change(values);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        private static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                : new Dictionary<string, string>();
        }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            return OpenAsync(new Uri(uri));
        }

        public static Task OpenAsync(Uri uri)
        {
            Xamarin.Forms.Device.OpenUri(uri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Launcher.OpenAsync("tel:" + number);
        }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location)
        {
            return Launcher.OpenAsync(FormattableString.Invariant($"geo:{location.Latitude},{location.Longitude}"));
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            return Launcher.OpenAsync("mailto:" + string.Join(",", message.To ?? new List<string>()));
        }
    }
}
