// Stand-in for Unity Localization: string tables are read from <AssetFiles.Root>/Localization/<locale code>/<Table>.json
// (a flat JSON object entry -> text); LocalizedString, LocalizationSettings (selected locale, string database), Locale.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public TableReference(string tableCollectionName) => TableCollectionName = tableCollectionName;
        public string TableCollectionName { get; }
        public static implicit operator TableReference(string tableCollectionName) => new(tableCollectionName);
        public override string ToString() => TableCollectionName;
    }

    public struct TableEntryReference
    {
        public string Key { get; private set; }
        public static implicit operator TableEntryReference(string key) => new() { Key = key };
        public override string ToString() => Key;
    }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) => Code = code;
        public string Code { get; }
        public override string ToString() => Code;
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
        public static Locale CreateLocale(string code) => new() { Identifier = new LocaleIdentifier(code), name = code };
    }

    public abstract class LocalizedReference
    {
        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }
    }

    public class LocalizedString : LocalizedReference
    {
        public delegate void ChangeHandler(string value);
        private ChangeHandler mChangeHandler;

        public LocalizedString() { }

        public LocalizedString(TableReference tableReference, TableEntryReference tableEntryReference)
        {
            TableReference = tableReference;
            TableEntryReference = tableEntryReference;
        }

        public string GetLocalizedString() => LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference);

        public string GetLocalizedString(params object[] arguments) =>
            LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, arguments);

        /// <summary>Handlers get the string when they subscribe and again whenever the selected locale changes.</summary>
        public event ChangeHandler StringChanged
        {
            add
            {
                if (mChangeHandler == null) LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                mChangeHandler += value;
                value(GetLocalizedString());
            }
            remove
            {
                mChangeHandler -= value;
                if (mChangeHandler == null) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }

        private void OnLocaleChanged(Locale locale) => mChangeHandler?.Invoke(GetLocalizedString());
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        private static Locale s_SelectedLocale;
        public static event Action<Locale> SelectedLocaleChanged;
        public static LocalizedStringDatabase StringDatabase { get; set; } = new();

        /// <summary>Defaults to "en"; setting another locale notifies SelectedLocaleChanged.</summary>
        public static Locale SelectedLocale
        {
            // With no locale set, this stub makes an "en" locale; Unity picks the starting locale
            // through its startup locale selectors.
            get => s_SelectedLocale ??= Locale.CreateLocale("en");
            set
            {
                if (value == s_SelectedLocale) return;
                s_SelectedLocale = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, Dictionary<string, string>> mTables = new();
        private static readonly Regex Placeholder = new(@"\{([^{}:]+)(?::([^{}]*))?\}");

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference,
            TableEntryReference tableEntryReference, Locale locale = null)
        {
            var text = GetLocalizedString(tableReference, tableEntryReference, Array.Empty<object>(), locale);
            // The handle is already complete when it is returned; in Unity the table may still be
            // loading, so the result can arrive later.
            return new AsyncOperationHandle<string>(CompletedOperation.Run(() => text));
        }

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference,
            params object[] arguments) => GetLocalizedString(tableReference, tableEntryReference, arguments, null);

        /// <summary>Looks the entry up in the locale's table; with arguments, {0}-style indices and {name} keys of
        /// dictionary arguments are filled in (an optional ":format" is applied to formattable values).</summary>
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference,
            object[] arguments, Locale locale)
        {
            var table = tableReference.TableCollectionName;
            var key = tableEntryReference.Key;
            var entries = GetTable((locale ?? LocalizationSettings.SelectedLocale).Identifier.Code, table);
            if (entries == null || key == null || !entries.TryGetValue(key, out var text))
                return $"No translation found for '{key}' in {table}";
            if (arguments == null || arguments.Length == 0) return text;
            // Only {index} and {name} placeholders with an optional format are handled, and a
            // placeholder that no argument matches is left as written; Unity's Smart Strings also
            // cover plurals, conditions and nested selectors.
            return Placeholder.Replace(text, m =>
            {
                var selector = m.Groups[1].Value.Trim();
                object value = null;
                var found = int.TryParse(selector, out var index) && index >= 0 && index < arguments.Length;
                if (found) value = arguments[index];
                else
                    foreach (var arg in arguments)
                        if (arg is IDictionary dict && dict.Contains(selector)) { value = dict[selector]; found = true; break; }
                if (!found) return m.Value;
                return m.Groups[2].Success && value is IFormattable f
                    ? f.ToString(m.Groups[2].Value, CultureInfo.CurrentCulture)
                    : Convert.ToString(value, CultureInfo.CurrentCulture);
            });
        }

        private Dictionary<string, string> GetTable(string code, string table)
        {
            var path = Path.Combine(AssetFiles.Root, "Localization", code, table + ".json");
            // Each table file is read once and cached by path, a missing file as null, so a file
            // added later is not seen; Unity loads string tables as Addressables assets, not JSON
            // files.
            if (!mTables.TryGetValue(path, out var entries))
                mTables[path] = entries = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                    : null;
            return entries;
        }
    }
}
