using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Essentials;
using static System.Console;

namespace EvleVik.BLE.Utils
{
    /// <summary>
    /// Stores per-device passwords as one JSON blob under the "PasswordManager" preference; each
    /// value is the password followed by one digit for the auto-connect flag.
    /// </summary>
    public class PasswordManager
    {
        private readonly PasswordManagerData _passwordManagerData;

        public PasswordManager()
        {
            try
            {
                // A missing key yields an empty string, which deserializes to null and is replaced
                // by an empty store; corrupt JSON is logged and also replaced.
                var passwordManagerData = Preferences.Get("PasswordManager", string.Empty);
                _passwordManagerData = JsonConvert.DeserializeObject<PasswordManagerData>(passwordManagerData);
                _passwordManagerData = _passwordManagerData ?? new PasswordManagerData();
            }
            catch (Exception e)
            {
                WriteLine(e);
                _passwordManagerData = new PasswordManagerData();
            }
        }

        /// <summary>
        /// Returns null with autoConnect null for unknown identifiers. Example: stored "12341"
        /// gives password "1234" and autoConnect true.
        /// </summary>
        public virtual string Get(string identifier, out bool? autoConnect)
        {
            try
            {
                var packed = _passwordManagerData.Find(identifier);

                // A non-digit last character leaves autoConnect null while the password is still
                // returned without that character.
                autoConnect = !string.IsNullOrEmpty(packed) && int.TryParse(packed.Substring(packed.Length - 1, 1), out var c)
                    ? (bool?)(c != 0)
                    : null;

                return string.IsNullOrEmpty(packed) ? null : packed.Substring(0, packed.Length - 1);
            }
            catch (Exception e)
            {
                WriteLine($"{GetType().FullName}: {e}");
                autoConnect = null;
                return null;
            }
        }

        public virtual void Set(string identifier, string password, bool autoConnect)
        {
            // Example: password "1234" with autoConnect false is packed as "12340".
            var packed = $"{password}{(autoConnect ? 1 : 0)}";

            _passwordManagerData.Set(identifier, packed);
            var serialized = JsonConvert.SerializeObject(_passwordManagerData);

            // Every Set rewrites the whole store to preferences.
            Preferences.Set("PasswordManager", serialized);
        }
    }

    /// <summary>
    /// Kept as a list of pairs rather than a dictionary; identifiers are unique because Set
    /// replaces an existing entry in place.
    /// </summary>
    public class PasswordManagerData
    {
        private List<KeyValuePair<string, string>> _dataSet = new List<KeyValuePair<string, string>>();

        public virtual List<KeyValuePair<string, string>> DataSet
        {
            get => _dataSet;
            set => _dataSet = value;
        }

        private int? IndexOf(string identifier)
        {
            if (DataSet == null) return null;

            for (var i = 0; i < DataSet.Count; ++i)
            {
                // Ordinal, case-sensitive match; a null Key in the list would throw here.
                if (DataSet[i].Key.Equals(identifier))
                {
                    return i;
                }
            }
            return null;
        }

        public virtual string Find(string identifier)
        {
            var index = IndexOf(identifier);
            if (!index.HasValue)
            {
                // An empty string, not null, means "not found"; PasswordManager.Get relies on
                // IsNullOrEmpty for both.
                return string.Empty;
            }

            return DataSet[index.Value].Value;
        }

        public virtual void Set(string identifier, string value)
        {
            var newKeyValuePair = new KeyValuePair<string, string>(identifier, value);
            var index = IndexOf(identifier);

            if (index.HasValue)
            {
                DataSet[index.Value] = newKeyValuePair;
                return;
            }

            // JSON may set DataSet to null, so it is recreated before the first add.
            if (DataSet == null) DataSet = new List<KeyValuePair<string, string>>();
            DataSet.Add(newKeyValuePair);
        }


    }

    public class ScannerWatchdogException : Exception
    {
        public override string Message { get; } = "BLE Scanner watchdog timer expired.";
    }
}
