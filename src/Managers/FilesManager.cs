/*
 * Persists the key map, user settings, refresh token and post, comment and message templates as
 * files, and caches every loaded or stored value in memory by its identifier. Load reads a file
 * only on a cache miss and creates missing settings or templates from defaults. Store updates the
 * cache and writes the file while file-change events are switched off. A file system watcher
 * reacts to outside edits to a watched file: it drops that cached entry, reloads it and passes the
 * new value to every monitor registered for that identifier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using reddit_for_blind.Enums;
using reddit_for_blind.Interfaces;
using reddit_for_blind.Interfaces.Managers;
using reddit_for_blind.Models;
using Newtonsoft.Json;
using reddit_for_blind.Storage;

namespace reddit_for_blind.Managers
{
    public class FilesManager : IPersistenceManager
    { 
        /// <summary>
        /// Watches the user configuration folder and its subfolders. Store switches its events off
        /// during its own writes.
        /// </summary>
        private FileSystemWatcher watcher { get; set; }
        /// <summary>
        /// Holds the last loaded or stored value for each identifier as object. Load casts it back
        /// to the requested type, so the type asked for must match what was put in.
        /// </summary>
        private Dictionary<PersistedID, object> Cache { get; set; } = new Dictionary<PersistedID, object>();
        /// <summary>
        /// Registered monitors for each identifier, kept as object because each list holds
        /// IPersistedMonitor with a different type argument. FileChanged casts them back according
        /// to the identifier.
        /// </summary>
        private Dictionary<PersistedID, List<object>> watchers { get; set; } = new Dictionary<PersistedID, List<object>>();


        public FilesManager()
        {
            watcher = new FileSystemWatcher(RedditAppConstants.UserConfigBasePath);
            watcher.IncludeSubdirectories = true;
            watcher.Changed += FileChanged;
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Updating some value must be done when the FileChanged event is fired.
        /// 
        /// The double loops here are because files are written asynchronously,
        /// so when the event "FileChanged" is fired, the file is not actually up to date. We need to
        /// retry until we can read the file.
        /// </summary>
        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            // Up to 5 attempts, 500 ms apart, so a file still being written gets about 2 seconds
            // to become readable and whole. If every attempt fails, listeners are not told and
            // the cache entry stays removed until the next Load.
            for (int x = 0; x < 5; x++)
                try
                {
                    //This ensures that the path is normalized before comparing it.
                    var eventPath = Path.GetFullPath(e.FullPath);
                    // Every identifier's path is compared with the changed file, ignoring case,
                    // and only identifiers with at least one registered monitor are reloaded.
                    foreach(PersistedID id in Enum.GetValues(typeof(PersistedID)))
                        if(eventPath.Equals(Path.GetFullPath(GetPath(id)), StringComparison.InvariantCultureIgnoreCase)
                            && watchers.ContainsKey(id)
                            && watchers[id].Any())
                        {
                            switch(id)
                            {
                                case PersistedID.KeyMap:
                                    {
                                        // Dropping the cache entry makes Load read the file again
                                        // instead of returning the stale value.
                                        Cache.Remove(id);
                                        var file = Load<KeyMap>(id);
                                        // The monitors are copied into a new list before
                                        // notifying. A monitor registered with a different type
                                        // argument fails this cast with InvalidCastException,
                                        // which the retry filter does not catch.
                                        watchers[id].Cast<IPersistedMonitor<KeyMap>>().ToList().ForEach(m => m.FileUpdated(id, file));
                                        break;
                                    }
                                case PersistedID.UserSettings:
                                    {
                                        Cache.Remove(id);
                                        var file = Load<UserSettings>(id);
                                        watchers[id].Cast<IPersistedMonitor<UserSettings>>().ToList().ForEach(m => m.FileUpdated(id, file));
                                        break;
                                    }
                                case PersistedID.PostTemplate1:
                                case PersistedID.PostTemplate2:
                                case PersistedID.PostTemplate3:
                                case PersistedID.PostTemplate4:
                                case PersistedID.PostTemplate5:
                                case PersistedID.CommentTemplate1:
                                case PersistedID.CommentTemplate2:
                                case PersistedID.CommentTemplate3:
                                case PersistedID.CommentTemplate4:
                                case PersistedID.CommentTemplate5:
                                case PersistedID.MessageTemplate1:
                                case PersistedID.MessageTemplate2:
                                case PersistedID.MessageTemplate3:
                                case PersistedID.MessageTemplate4:
                                case PersistedID.MessageTemplate5:
                                    {
                                        Cache.Remove(id);
                                        var file = Load<string>(id);
                                        watchers[id].Cast<IPersistedMonitor<string>>().ToList().ForEach(m => m.FileUpdated(id, file));
                                        break;
                                    }

                                default:
                                    // Inside the switch, continue moves on to the next identifier,
                                    // so identifiers not listed above, such as the refresh token,
                                    // are never reloaded here.
                                    continue;
                            }
                        }
                  // Reached once every identifier has been checked without an exception; this ends
                  // the retry loop after the first successful pass.
                  break;

                }
                catch (Exception ex) when (ex is IOException || ex is JsonException || ex is ArgumentException)
                {
                    //A race condition _can_ exist here. Retrying is about as solid as it gets until a better way is found.
                    Thread.Sleep(500);
                   // Only IOException, JsonException and ArgumentException reach this retry, and
                   // any other exception ends the handler at once. A failure part-way through
                   // repeats the whole pass, so monitors already notified in that pass are
                   // notified again.
                   continue;
                }
        }
        /// <summary>
        /// Empties the cache and reads every identifier back into it in enum order, so later Load
        /// calls are served from memory. Missing settings and templates are created along the way.
        /// </summary>
        public void LoadAllFiles()
        {
            //We need to dump the cache first.
            Cache.Clear();
            foreach (PersistedID id in ((PersistedID[])Enum.GetValues(typeof(PersistedID))))
                try
                {
                    // Casting to object always succeeds, so only reading or parsing can fail here.
                    // The value is still cached with its real type.
                    Load<object>(id);  //Needs to be casted to something.
                }
                catch (Exception)
                {
                    //We don't want to crash if the refresh token couldn't be found; continue to load the others.
                    if (id == PersistedID.RefreshToken)
                        continue; //Refresh Token isn't a necessity at startup.

                    // A failure for any other identifier stops the loop and reaches the caller,
                    // and the identifiers after it are left unloaded.
                    throw;
                }
        }

        /// <summary>
        /// Maps an identifier to its file. The key map, token and settings sit directly in the user
        /// configuration folder, and templates sit in the templates folder under a name from
        /// GetTemplateFileName. Any identifier not handled here throws NotSupportedException.
        /// </summary>
        public static string GetPath(PersistedID id)
        {
            var path = RedditAppConstants.UserConfigBasePath;
            var templatePath = RedditAppConstants.TemplatesBasePath;
            switch (id)
            {
                case PersistedID.KeyMap:
                    {
                        return Path.Combine(path, "KeyMap.txt");
                    }
                case PersistedID.RefreshToken:
                    {
                        return Path.Combine(path, "Token.rt");
                    }
                case PersistedID.UserSettings:
                    {
                        return Path.Combine(path, "UserSettings.txt");
                    }
                case PersistedID.PostTemplate1:
                case PersistedID.PostTemplate2:
                case PersistedID.PostTemplate3:
                case PersistedID.PostTemplate4:
                case PersistedID.PostTemplate5:
                case PersistedID.CommentTemplate1:
                case PersistedID.CommentTemplate2:
                case PersistedID.CommentTemplate3:
                case PersistedID.CommentTemplate4:
                case PersistedID.CommentTemplate5:
                case PersistedID.MessageTemplate1:
                case PersistedID.MessageTemplate2:
                case PersistedID.MessageTemplate3:
                case PersistedID.MessageTemplate4:
                case PersistedID.MessageTemplate5:
                    {
                        return Path.Combine(templatePath, GetTemplateFileName(id));
                    }
                default:
                    throw new NotSupportedException($"Didn't add the path for {id}");
            }
        }

        public static string GetTemplateFileName(PersistedID id)
        {
            // The enum member's name plus .txt: CommentTemplate2 gives CommentTemplate2.txt. Load
            // uses the same name to pick the embedded default template.
            return id.ToString() + ".txt";
        }


        /// <summary>
        /// Loads a persisted value.
        /// </summary>
        /// <typeparam name="T">UserSettings, KeyMap or String</typeparam>
        public T Load<T>(PersistedID persistedID)
        {
            //If it's in the cache return it.
            if(Exists(persistedID))
            {
                // A cache hit skips the disk entirely. The cast throws InvalidCastException if T
                // does not match the stored type, for example Load<string> on UserSettings.
                return (T)Cache[persistedID];
            }

            object value = null;
            var path = GetPath(persistedID);
            switch (persistedID)
            {
                case PersistedID.RefreshToken:
                    // The token has no default, so a missing file makes File.ReadAllText throw to
                    // the caller and nothing is cached.
                    value = File.ReadAllText(path);
                    break;

                case PersistedID.UserSettings:
                    {
                        //If it doesn't exist, we create it with some defaults.

                        if (!File.Exists(path))
                        {
                            //We need to create the settings.
                            Store(PersistedID.UserSettings, new UserSettings());
                        }

                        // The file is read back even right after it was created, so the cached
                        // value ends up being the deserialized copy rather than the object passed
                        // to Store.
                        value = JsonConvert.DeserializeObject<UserSettings>(File.ReadAllText(path), JsonSettings);
                        break;
                    }

                case PersistedID.KeyMap:
                    // Parsing is left to KeyMapLoader, and whatever it returns is cached as is.
                    value = new KeyMapLoader().LoadFromPath(path);
                    break;

                case PersistedID.PostTemplate1:
                case PersistedID.PostTemplate2:
                case PersistedID.PostTemplate3:
                case PersistedID.PostTemplate4:
                case PersistedID.PostTemplate5:
                case PersistedID.CommentTemplate1:
                case PersistedID.CommentTemplate2:
                case PersistedID.CommentTemplate3:
                case PersistedID.CommentTemplate4:
                case PersistedID.CommentTemplate5:
                case PersistedID.MessageTemplate1:
                case PersistedID.MessageTemplate2:
                case PersistedID.MessageTemplate3:
                case PersistedID.MessageTemplate4:
                case PersistedID.MessageTemplate5:
                    {
                        //If it doesn't exist, we create it with some defaults.

                        if (!File.Exists(path) || string.IsNullOrWhiteSpace(File.ReadAllText(path)))
                        {
                            // FileMode.Create also truncates an existing blank template before the
                            // default is copied in.
                            using (var file = new FileStream(path, FileMode.Create))
                            {
                                // GetManifestResourceStream with a type prefixes the resource name
                                // with that type's namespace. The default is therefore looked up
                                // under RedditAppConstants' namespace, followed by
                                // Storage.Defaults.Templates and the template file name.
                                typeof(RedditAppConstants).Assembly.GetManifestResourceStream(
                                        typeof(RedditAppConstants),
                                        $"Storage.Defaults.Templates.{GetTemplateFileName(persistedID)}")
                                    .CopyTo(file);
                                file.Flush();
                                file.Close();
                            }
                        }
                        // The template text is read from disk whether it was just written or was
                        // already there.
                        value = File.ReadAllText(path);
                        break;
                    }

                default:
                    throw new NotSupportedException($"Load not supported for {persistedID}");
            }

            //If it's not in the cache, we add it.
            if (Exists(persistedID))
                Cache[persistedID] = value;
            else
                Cache.Add(persistedID, value);

            // T must be string for templates and the token, UserSettings for settings and KeyMap
            // for the key map, or this cast throws after the value has already been cached.
            return (T) value;
        }

        /// <summary>
        /// Monitors are appended without a duplicate check, so a monitor registered twice is
        /// notified twice for each change. T must match the type that FileChanged casts to for this
        /// identifier.
        /// </summary>
        public void RegisterOnUpdate<T>(PersistedID toTrack, IPersistedMonitor<T> watcher)
        {
            if(!watchers.ContainsKey(toTrack))
                watchers.Add(toTrack, new List<object>());

            watchers[toTrack].Add(watcher);
        }

        /// <summary>
        /// Updates the cache first and then writes the file in a format chosen by identifier.
        /// Events stay off for the whole write so the watcher does not treat this process's own
        /// write as an outside edit and reload it.
        /// </summary>
        public void Store<T>(PersistedID persistedID, T value)
        {
            //Ignore our updates
            watcher.EnableRaisingEvents = false;

            //Adding/updating to the cache
            if (Exists(persistedID))
                Cache[persistedID] = value;
            else
                Cache.Add(persistedID, value);

            //Saving to disk
            switch (persistedID)
            {
                // Identifiers not listed in this switch are only cached, never written.
                case PersistedID.RefreshToken:
                    File.WriteAllText(GetPath(persistedID), value as string);
                    break;

                case PersistedID.UserSettings:
                    // A value already given as a string is written unchanged, so raw JSON text can
                    // be stored; anything else is serialized as indented JSON.
                    var file = (value as string) ?? JsonConvert.SerializeObject(value, JsonSettings);
                    File.WriteAllText(GetPath(persistedID), file);
                    break;

                case PersistedID.KeyMap:
                    // Writing the key map format is left to KeyMapStorer.
                    new KeyMapStorer().StoreToPath(GetPath(persistedID), value as KeyMap);
                    break;

                case PersistedID.PostTemplate1:
                case PersistedID.PostTemplate2:
                case PersistedID.PostTemplate3:
                case PersistedID.PostTemplate4:
                case PersistedID.PostTemplate5:
                case PersistedID.CommentTemplate1:
                case PersistedID.CommentTemplate2:
                case PersistedID.CommentTemplate3:
                case PersistedID.CommentTemplate4:
                case PersistedID.CommentTemplate5:
                case PersistedID.MessageTemplate1:
                case PersistedID.MessageTemplate2:
                case PersistedID.MessageTemplate3:
                case PersistedID.MessageTemplate4:
                case PersistedID.MessageTemplate5:
                    File.WriteAllText(GetPath(persistedID), value as string);
                    break;

            }
            //Enable notifications again
            watcher.EnableRaisingEvents = true;
        }


        /// <summary>
        /// List.Remove drops only the first matching registration, and an identifier that was never
        /// registered is ignored.
        /// </summary>
        public void UnRegisterOnUpdate<T>(PersistedID toTrack, IPersistedMonitor<T> watcher)
        {
            if (watchers.ContainsKey(toTrack))
                watchers[toTrack].Remove(watcher);
        }
        /// <summary>
        /// Checks the cache only, not the disk, so it is false for any identifier before its first
        /// Load or Store.
        /// </summary>
        public bool Exists(PersistedID persistedID)
        {
            return Cache.ContainsKey(persistedID);
        }

        /// <summary>
        /// Shared by settings reads and writes. Indented formatting only affects the JSON that is
        /// written.
        /// </summary>
        static JsonSerializerSettings JsonSettings = new JsonSerializerSettings() { Formatting = Formatting.Indented };

    }
}
