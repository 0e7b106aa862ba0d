// Stand-in for Mono.Android (not served here): the shared preferences store, kept in memory and saved as <DataFolder>/shared_prefs/<name>.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Android.Content;

namespace Android.App
{
    sealed class SharedPreferences : ISharedPreferences
    {
        static readonly object registryGate = new object();
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();

        readonly object gate = new object();
        readonly string file;
        readonly Dictionary<string, string> values;

        SharedPreferences(string file)
        {
            this.file = file;
            values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        internal static SharedPreferences Get(string name)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
                throw new ArgumentException("File name must not be empty or contain a path separator.", nameof(name));
            string file = Path.Combine(Application.DataFolder, "shared_prefs", name + ".json");
            lock (registryGate)
            {
                if (!open.TryGetValue(file, out SharedPreferences preferences))
                {
                    preferences = new SharedPreferences(file);
                    open.Add(file, preferences);
                }
                return preferences;
            }
        }

        // The data folder changed: later reads load from the files again.
        internal static void Forget()
        {
            lock (registryGate)
                open.Clear();
        }

        public string GetString(string key, string defValue)
        {
            lock (gate)
                return values.TryGetValue(key, out string value) ? value : defValue;
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Write(Dictionary<string, string> changes)
        {
            lock (gate)
            {
                foreach (KeyValuePair<string, string> change in changes)
                {
                    if (change.Value == null)
                        values.Remove(change.Key);
                    else
                        values[change.Key] = change.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                string temporary = file + ".tmp";
                // Values are kept as indented JSON, whereas Android keeps the same data as XML in
                // shared_prefs/<name>.xml.
                File.WriteAllText(temporary, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temporary, file, true);
            }
        }

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            public Editor(SharedPreferences owner)
            {
                this.owner = owner;
            }

            // A null value removes the key, as on Android.
            public ISharedPreferencesEditor PutString(string key, string value)
            {
                lock (changes)
                    changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                lock (changes)
                    changes[key] = null;
                return this;
            }

            public bool Commit()
            {
                Dictionary<string, string> pending;
                lock (changes)
                {
                    pending = new Dictionary<string, string>(changes);
                    changes.Clear();
                }
                owner.Write(pending);
                // Android's commit returns false when the write fails; here a failed write throws
                // out of Write, so true is the only result.
                return true;
            }

            /// <summary>
            /// Writes the file before returning, whereas Android's apply updates memory at once and
            /// writes the file in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}
