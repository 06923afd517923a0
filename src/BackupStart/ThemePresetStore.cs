/*
 * Keeps user theme presets next to four built-in ones and stores the user presets, with the active
 * preset id, in one JSON file written through a temporary file. Load must run first. It reads the
 * file, or, when there is no file, turns a non-default previous theme into a preset and saves it.
 * Create, Update, Rename, Delete, Import and SaveActive change the in-memory list or
 * ActivePresetId and then rewrite the whole file through Save. Built-ins are rebuilt on each All
 * call, are never written and cannot be changed. Ids and names of user presets are kept unique,
 * ignoring case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace BackupStart {
    internal sealed class ThemePresetStore {
        /// <summary>
        /// This is the id of the built-in default preset; Load and Delete fall back to it.
        /// </summary>
        public const string StandardId = "builtin-allador-standard";

        private readonly string _path;
        /// <summary>
        /// The length limit is raised to 4,194,304 characters for both reading and writing.
        /// </summary>
        private readonly JavaScriptSerializer _serializer = new JavaScriptSerializer { MaxJsonLength = 4194304 };
        /// <summary>
        /// This holds user presets only; built-ins are never added, so Save writes just this list.
        /// </summary>
        private readonly List<ThemePreset> _userPresets = new List<ThemePreset>();

        /// <summary>
        /// Null means no valid preset is active. Save writes null as an empty string, and Load maps
        /// an empty id back to null.
        /// </summary>
        public string ActivePresetId { get; set; }

        /// <summary>
        /// Load sets this when the file could not be used or a migration could not be saved; Load
        /// and every Save clear it.
        /// </summary>
        public string LoadWarning { get; private set; }

        public ThemePresetStore(string path) {
            if (string.IsNullOrWhiteSpace(path)) {
                throw new ArgumentException("path");
            }
            // The path is resolved once, so a later change of the working directory does not move
            // the file.
            _path = Path.GetFullPath(path);
        }

        /// <summary>
        /// State is rebuilt from scratch. With no file and no non-default previous theme, there are
        /// no user presets, the standard preset is active and nothing is written.
        /// </summary>
        public void Load(Dictionary<string, string> previousTheme) {
            _userPresets.Clear();
            LoadWarning = null;
            ActivePresetId = StandardId;
            if (File.Exists(_path)) {
                try {
                    Dictionary<string, object> root = _serializer.DeserializeObject(File.ReadAllText(_path, Encoding.UTF8)) as Dictionary<string, object>;
                    // A file whose top level is not an object, or whose format tag differs, is
                    // rejected as a whole instead of being partly read.
                    if (root == null || GetString(root, "format") != "allador-theme-presets") {
                        throw new ThemePresetException(L.T("Die Theme-Preset-Datei ist ungültig.", "The theme preset file is invalid."));
                    }
                    string activeId = GetString(root, "active_preset_id");
                    object presetsValue;
                    object[] presets;
                    // A missing or non-array presets entry simply leaves the list empty.
                    if (root.TryGetValue("presets", out presetsValue) && (presets = presetsValue as object[]) != null) {
                        foreach (object item in presets) {
                            ThemePreset preset = ParsePreset(item as Dictionary<string, object>);
                            // Unusable entries are skipped one by one. An entry whose id repeats
                            // an earlier user preset, or whose name matches any preset so far
                            // (built-in names such as Dark included), is dropped, so the first one
                            // wins.
                            if (preset != null
                                && !_userPresets.Any(p => string.Equals(p.Id, preset.Id, StringComparison.OrdinalIgnoreCase))
                                && !NameExists(preset.Name, null)) {
                                _userPresets.Add(preset);
                            }
                        }
                    }
                    // An empty, missing or unknown active id leaves ActivePresetId null instead of
                    // falling back to StandardId.
                    ActivePresetId = string.IsNullOrWhiteSpace(activeId) || Find(activeId) == null ? null : activeId;
                } catch (ThemePresetException ex) {
                    LoadWarning = ex.Message;
                    _userPresets.Clear();
                    ActivePresetId = null;
                } catch (Exception ex) {
                    // I/O and access errors, and the exception types the serializer raises for
                    // malformed or oversized JSON, become a warning; any other exception
                    // propagates.
                    if (!(ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException || ex is ArgumentException)) {
                        throw;
                    }
                    LoadWarning = L.T("Die Theme-Preset-Datei konnte nicht gelesen werden: ", "The theme preset file could not be read: ") + ex.Message;
                    _userPresets.Clear();
                    ActivePresetId = null;
                }
            } else if (previousTheme != null && previousTheme.Count > 0) {
                // Migration runs only when no preset file exists yet.
                ThemePalette palette = ThemePalette.FromValues(previousTheme);
                // A previous theme equal to the defaults in every color is not migrated, so no
                // redundant preset is created.
                if (!SamePalette(palette, ThemePalette.Defaults())) {
                    ThemePreset migrated = new ThemePreset {
                        Id = NewId(),
                        Name = L.T("Bisheriges benutzerdefiniertes Theme", "Previous custom theme"),
                        Palette = palette,
                        IsBuiltIn = false
                    };
                    _userPresets.Add(migrated);
                    ActivePresetId = migrated.Id;
                    // The migrated preset stays in memory and active even if this save fails; the
                    // next successful Save writes it.
                    try {
                        Save();
                    } catch (Exception ex) {
                        if (!(ex is IOException || ex is UnauthorizedAccessException)) {
                            throw;
                        }
                        LoadWarning = L.T("Das bisherige Theme wurde übernommen, konnte aber noch nicht als Preset-Datei gespeichert werden.", "The previous theme was migrated but could not yet be saved as a preset file.");
                    }
                }
            }
        }

        /// <summary>
        /// Built-ins come first in a new list on each call. Changing the returned list does not
        /// affect the store, but the user preset objects in it are the stored ones.
        /// </summary>
        public List<ThemePreset> All() {
            List<ThemePreset> result = BuiltIns();
            result.AddRange(_userPresets);
            return result;
        }

        /// <summary>
        /// Built-ins and user presets are both searched, ignoring case; an unknown or null id
        /// returns null.
        /// </summary>
        public ThemePreset Find(string id) {
            return All().FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        public ThemePreset Create(string name, ThemePalette palette) {
            // Name validation and the duplicate check run before anything changes, so a rejected
            // name leaves the store untouched.
            string validName = ValidateName(name);
            if (NameExists(validName, null)) {
                throw new ThemePresetException(L.T("Ein Preset mit diesem Namen existiert bereits.", "A preset with this name already exists."));
            }
            ThemePreset preset = new ThemePreset { Id = NewId(), Name = validName, Palette = CorrectedClone(palette), IsBuiltIn = false };
            _userPresets.Add(preset);
            ActivePresetId = preset.Id;
            Save();
            return preset;
        }

        public void Update(string id, ThemePalette palette) {
            // Only user presets are searched, so a built-in id, and an unknown id too, gets the
            // built-in error message.
            ThemePreset preset = FindUser(id);
            if (preset == null) {
                throw new ThemePresetException(L.T("Eingebaute Presets können nicht überschrieben werden.", "Built-in presets cannot be overwritten."));
            }
            preset.Palette = CorrectedClone(palette);
            ActivePresetId = preset.Id;
            Save();
        }

        public void Rename(string id, string name) {
            ThemePreset preset = FindUser(id);
            if (preset == null) {
                throw new ThemePresetException(L.T("Eingebaute Presets können nicht umbenannt werden.", "Built-in presets cannot be renamed."));
            }
            string validName = ValidateName(name);
            // The preset's own id is excluded, so a rename that only changes letter case is
            // allowed.
            if (NameExists(validName, preset.Id)) {
                throw new ThemePresetException(L.T("Ein Preset mit diesem Namen existiert bereits.", "A preset with this name already exists."));
            }
            preset.Name = validName;
            Save();
        }

        public void Delete(string id) {
            ThemePreset preset = FindUser(id);
            if (preset == null) {
                throw new ThemePresetException(L.T("Eingebaute Presets können nicht gelöscht werden.", "Built-in presets cannot be deleted."));
            }
            _userPresets.Remove(preset);
            // Deleting the active preset falls back to the standard preset instead of leaving none
            // active.
            if (string.Equals(ActivePresetId, id, StringComparison.OrdinalIgnoreCase)) {
                ActivePresetId = StandardId;
            }
            Save();
        }

        public void SaveActive(string id) {
            // Built-in ids are accepted; an unknown id is stored as null.
            ActivePresetId = Find(id) == null ? null : id;
            Save();
        }

        public void Export(string id, string path) {
            ThemePreset preset = Find(id);
            if (preset == null) {
                throw new ThemePresetException(L.T("Bitte zuerst ein Preset auswählen.", "Please select a preset first."));
            }
            Dictionary<string, object> data = PresetObject(preset);
            // The single-preset format tag differs from the store file's tag, so Import rejects a
            // store file and Load rejects an exported preset.
            data["format"] = "allador-theme-preset";
            data["version"] = 1;
            AtomicWrite(path, _serializer.Serialize(data));
        }

        public ThemePreset Import(string path) {
            try {
                Dictionary<string, object> data = _serializer.DeserializeObject(File.ReadAllText(path, Encoding.UTF8)) as Dictionary<string, object>;
                if (data == null || GetString(data, "format") != "allador-theme-preset") {
                    throw new ThemePresetException(L.T("Die Datei ist kein gültiges Allador Theme-Preset.", "The file is not a valid Allador theme preset."));
                }
                ThemePreset preset = ParsePreset(data);
                if (preset == null) {
                    throw new ThemePresetException(L.T("Das Theme-Preset enthält ungültige Daten.", "The theme preset contains invalid data."));
                }
                // The file's id is replaced, so an import cannot collide with or overwrite an
                // existing preset; a clashing name is renamed, not rejected.
                preset.Id = NewId();
                preset.Name = UniqueImportName(preset.Name);
                preset.IsBuiltIn = false;
                _userPresets.Add(preset);
                ActivePresetId = preset.Id;
                Save();
                return preset;
            } catch (ThemePresetException) {
                throw;
            } catch (Exception ex) {
                // These are the same error types Load tolerates. Wrapping them means callers only
                // need to catch ThemePresetException.
                if (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException || ex is ArgumentException) {
                    throw new ThemePresetException(L.T("Das Preset konnte nicht importiert werden: ", "The preset could not be imported: ") + ex.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Only user presets are written; built-ins come from code and never appear in the file.
        /// </summary>
        public void Save() {
            LoadWarning = null;
            Dictionary<string, object> root = new Dictionary<string, object>();
            root["format"] = "allador-theme-presets";
            root["version"] = 1;
            root["active_preset_id"] = ActivePresetId ?? "";
            root["presets"] = _userPresets.Select(PresetObject).ToArray();
            AtomicWrite(_path, _serializer.Serialize(root));
        }

        private ThemePreset FindUser(string id) {
            return _userPresets.FirstOrDefault(p => string.Equals(p.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns null if the name is blank, the colors object is missing, or any palette key
        /// lacks a #RRGGBB value; extra color keys are ignored. Example: "#abc123" is kept as
        /// "#ABC123", while "#abc" rejects the whole preset. A name that is too long or holds
        /// control characters makes ValidateName throw, and Load then treats the whole file as
        /// invalid.
        /// </summary>
        private ThemePreset ParsePreset(Dictionary<string, object> source) {
            if (source == null) {
                return null;
            }
            string id = GetString(source, "id");
            string name = GetString(source, "name");
            object colorsValue;
            Dictionary<string, object> colors;
            if (string.IsNullOrWhiteSpace(name) || !source.TryGetValue("colors", out colorsValue) || (colors = colorsValue as Dictionary<string, object>) == null) {
                return null;
            }
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string key in ThemePalette.Keys) {
                object value;
                string color = null;
                if (!colors.TryGetValue(key, out value) || (color = value as string) == null || !Regex.IsMatch(color, "^#[0-9A-Fa-f]{6}$")) {
                    return null;
                }
                values[key] = color.ToUpperInvariant();
            }
            return new ThemePreset {
                Id = string.IsNullOrWhiteSpace(id) ? NewId() : id,
                Name = ValidateName(name),
                IsBuiltIn = false,
                Palette = ThemePalette.FromValues(values)
            };
        }

        private static Dictionary<string, object> PresetObject(ThemePreset preset) {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["id"] = preset.Id;
            data["name"] = preset.Name;
            data["colors"] = preset.Palette.ToValues();
            return data;
        }

        /// <summary>
        /// exceptId lets Rename skip the preset being renamed. Names are compared ignoring case
        /// under the current culture, ids ignoring case ordinally.
        /// </summary>
        private bool NameExists(string name, string exceptId) {
            return All().Any(p => !string.Equals(p.Id, exceptId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(p.Name, name, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Example: importing "Dark" tries "Dark (Import)", then "Dark (Import 2)", and so on up to
        /// "Dark (Import 999)". After that a random six-character hex suffix is appended.
        /// </summary>
        private string UniqueImportName(string source) {
            if (!NameExists(source, null)) {
                return source;
            }
            for (int i = 1; i < 1000; i++) {
                string candidate = source + (i == 1 ? L.T(" (Import)", " (Import)") : " (Import " + i + ")");
                if (!NameExists(candidate, null)) {
                    return candidate;
                }
            }
            return source + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
        }

        private static string ValidateName(string value) {
            string name = (value ?? "").Trim();
            // Length is checked after trimming, so "  Ocean  " passes and is stored as "Ocean".
            if (name.Length == 0 || name.Length > 50 || name.Any(char.IsControl)) {
                throw new ThemePresetException(L.T("Der Presetname muss 1 bis 50 gültige Zeichen enthalten.", "The preset name must contain 1 to 50 valid characters."));
            }
            return name;
        }

        /// <summary>
        /// A null palette falls back to the defaults. EnsureAccessible is applied to the copy,
        /// never to the caller's palette, and its corrections list is not used here.
        /// </summary>
        private static ThemePalette CorrectedClone(ThemePalette palette) {
            ThemePalette clone = (palette ?? ThemePalette.Defaults()).Clone();
            List<string> corrections;
            clone.EnsureAccessible(out corrections);
            return clone;
        }

        private static string NewId() {
            return "user-" + Guid.NewGuid().ToString("N");
        }

        private static string GetString(Dictionary<string, object> source, string key) {
            object value;
            if (!source.TryGetValue(key, out value)) {
                return null;
            }
            return value as string;
        }

        private static bool SamePalette(ThemePalette a, ThemePalette b) {
            // Every palette key is compared by ARGB value.
            return ThemePalette.Keys.All(key => a.Get(key).ToArgb() == b.Get(key).ToArgb());
        }

        /// <summary>
        /// New objects are built on each call, so changes made to a returned built-in never last.
        /// </summary>
        private static List<ThemePreset> BuiltIns() {
            return new List<ThemePreset> {
                new ThemePreset { Id = StandardId, Name = "Allador Standard", IsBuiltIn = true, Palette = ThemePalette.Defaults() },
                BuiltIn("builtin-dark", "Dark", new[] { "#101416", "#171D20", "#1B2225", "#263034", "#F3F7F7", "#B8C2C3", "#45BEB4", "#000000", "#FF8E8E" }),
                BuiltIn("builtin-light", "Light", new[] { "#F3F6F6", "#E4ECEC", "#FFFFFF", "#D9E4E4", "#182021", "#4D5E60", "#006C67", "#FFFFFF", "#A40000" }),
                BuiltIn("builtin-high-contrast", "High Contrast", new[] { "#000000", "#000000", "#080808", "#161616", "#FFFFFF", "#D0D0D0", "#00FFFF", "#000000", "#FF8EB6" })
            };
        }

        /// <summary>
        /// values must follow the order of ThemePalette.Keys and have at least one entry per key;
        /// each built-in here supplies nine.
        /// </summary>
        private static ThemePreset BuiltIn(string id, string name, string[] values) {
            Dictionary<string, string> colors = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < ThemePalette.Keys.Length; i++) {
                colors[ThemePalette.Keys[i]] = values[i];
            }
            return new ThemePreset { Id = id, Name = name, IsBuiltIn = true, Palette = ThemePalette.FromValues(colors) };
        }

        /// <summary>
        /// The content is written to "path.tmp" first and then swapped in, so the target holds
        /// either the old or the new content. File.Replace needs an existing target, so the first
        /// write uses Move instead.
        /// </summary>
        private static void AtomicWrite(string path, string content) {
            string target = Path.GetFullPath(path);
            string temp = target + ".tmp";
            try {
                // The file is written as UTF-8 without a byte order mark.
                File.WriteAllText(temp, content, new UTF8Encoding(false));
                if (File.Exists(target)) {
                    string backup = target + ".bak";
                    try {
                        // The last argument ignores metadata merge errors. The ".bak" copy of the
                        // old file is deleted right afterwards, so no backup remains.
                        File.Replace(temp, target, backup, true);
                    } finally {
                        if (File.Exists(backup)) {
                            File.Delete(backup);
                        }
                    }
                } else {
                    File.Move(temp, target);
                }
            } finally {
                // A leftover temp file from a failed write or replace is removed here. Errors in
                // this cleanup are swallowed, so they cannot replace the exception already in
                // flight.
                if (File.Exists(temp)) {
                    try {
                        File.Delete(temp);
                    } catch {
                    }
                }
            }
        }
    }
}
