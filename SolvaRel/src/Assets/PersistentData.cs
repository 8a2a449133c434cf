using static SolvaRel.Utility.Throw;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace SolvaRel.Assets
{
    /// <summary>
    /// Represents a persistent data object.
    /// 
    /// Retains data load and save logic and keep the data fully operational in memory after the IO operations.
    /// </summary>
    /// <typeparam name="T">The type of persistent data.</typeparam>
    public class PersistentData<T>
    {
        /// <summary>
        /// Initializes a new persistent data.
        /// </summary>
        /// <param name="path">The path to the data file.</param>
        /// <param name="formatter">The data file formatter.</param>
        /// <param name="value">The data value.</param>
        public PersistentData(string path, IFormatter formatter, T value)
        {
            // No argument is checked; a null path or formatter fails only when Load or Save runs,
            // and with AbsorbException set that failure goes to the absorb handler.
            this.Path = path;
            this.Formatter = formatter;
            this.Value = value;
        }

        /// <summary>
        /// Initializes a new persistent data.
        /// </summary>
        /// <param name="path">The path to the data file.</param>
        /// <param name="formatter">The data file formatter.</param>
        public PersistentData(string path = null, IFormatter formatter = null)
            : this(path, formatter, default(T))
        { }

        /// <summary>
        /// Loads the data using the data formatter over the file stream at the preconfigured path.
        /// </summary>
        public void Load()
        {
            this.Load(this.Path, this.Formatter);
        }

        /// <summary>
        /// Loads the data using the preconfigured formatter over the file stream at the provided path.
        /// </summary>
        /// <param name="path">The path to load the file from.</param>
        public void Load(string path)
        {
            this.Load(path, this.Formatter);
        }

        /// <summary>
        /// Loads the data using the provided formatter over the file stream at the preconfigured path.
        /// </summary>
        /// <param name="formatter">The formatter to load the file data with.</param>
        public void Load(IFormatter formatter)
        {
            this.Load(this.Path, formatter);
        }

        /// <summary>
        /// Loads the data using the provided formatter over the file stream at the provided path.
        /// </summary>
        /// <param name="path">The path to load the file from.</param>
        /// <param name="formatter">The formatter to load the file data with.</param>
        public void Load(string path, IFormatter formatter)
        {
            // The catch runs before finally, so a stream that opened but failed to deserialize is
            // still open while the absorb handler runs, including any nested Load or Save it
            // starts.
            Stream stream = null;
            try
            {
                stream = this.OpenLoadStream(path);
                this.LoadData(formatter, stream);
            }
            catch (Exception ex)
            {
                // When absorbed, Value keeps its previous contents, because it is assigned only
                // after Deserialize returns.
                if (this.AbsorbException)
                    this.OnLoadExceptionAbsorbed(ex);
                else
                    throw;
            }
            finally
            {
                // On success LoadData has already closed the stream; closing a FileStream again
                // does nothing.
                this.HandleStreamClosure(stream);
            }
        }

        /// <summary>
        /// Loads the data using the provided formatter over the file stream at the provided path.
        /// </summary>
        /// <remarks>
        /// Use this method when the stream must remain under your direct control 
        /// and data can be deserialized directly into the persistent data object.
        /// </remarks>
        /// <param name="formatter">The formatter to load the file data with.</param>
        /// <param name="stream">The open stream to load the data from.</param>
        /// <param name="close">Whether the stream should be closed.</param>
        public void LoadData(IFormatter formatter, Stream stream, bool close = true)
        {
            // A result of another type throws InvalidCastException; like a formatter failure, it
            // leaves Value unchanged.
            this.Value = (T)formatter.Deserialize(stream);

            // Pass close as false to keep a caller-owned stream open.
            this.HandleStreamClosure(stream, close);
        }

        ///<summary>Opens the load stream.</summary>
        ///<param name="path">The path.</param>
        protected virtual Stream OpenLoadStream(string path)
        {
            // Override to read from other storage; a missing file throws here, and Load treats
            // that like any other failure.
            return File.OpenRead(path);
        }

        /// <summary>
        /// Invokes any <see cref="LoadExceptionAbsorbed"/> handlers.
        /// </summary>
        /// <param name="ex">The exception that occurred.</param>
        protected virtual void OnLoadExceptionAbsorbed(Exception ex)
        {
            if (this.LoadExceptionAbsorbed != null)
                this.LoadExceptionAbsorbed(ex);
        }

        /// <summary>
        /// Saves the data using the preconfigured formatter over the file stream at the preconfigured path.
        /// </summary>
        public void Save()
        {
            this.Save(this.Path, this.Formatter);
        }

        /// <summary>
        /// Saves the data using the preconfigured formatter over the file stream at the provided path.
        /// </summary>
        /// <param name="path">The path to save the file to.</param>
        public void Save(string path)
        {
            this.Save(path, this.Formatter);
        }

        /// <summary>
        /// Saves the data using the provided formatter over the file stream at the preconfigured path.
        /// </summary>
        /// <param name="formatter">The formatter to save the file data with.</param>
        public void Save(IFormatter formatter)
        {
            this.Save(this.Path, formatter);
        }

        /// <summary>
        /// Saves the data using the provided formatter over the file stream at the provided path.
        /// </summary>
        /// <param name="path">The path to save the file to.</param>
        /// <param name="formatter">The formatter to save the file data with.</param>
        public void Save(string path, IFormatter formatter)
        {
            Stream stream = null;
            try
            {
                stream = this.OpenSaveStream(path);
                this.SaveData(formatter, stream);
            }
            catch (Exception ex)
            {
                if (this.AbsorbException)
                    this.OnSaveExceptionAbsorbed(ex);
                else
                    throw;
            }
            finally
            {
                // On success SaveData has already closed the stream; this second close does
                // nothing.
                this.HandleStreamClosure(stream);
            }
        }

        /// <summary>
        /// Saves the data using the provided formatter and stream.
        /// </summary>
        /// <remarks>
        /// Use this method when the stream must remain under your direct control.
        ///</remarks>
        /// <param name="formatter">The formatter to save the file data with.</param>
        /// <param name="stream">The open stream to save the file data into.</param>
        /// <param name="close">Whether the stream should be closed.</param>
        public void SaveData(IFormatter formatter, Stream stream, bool close = true)
        {
            formatter.Serialize(stream, this.Value);

            this.HandleStreamClosure(stream, close);
        }

        ///<summary>Opens the save stream.</summary>
        ///<param name="path">The path.</param>
        protected virtual Stream OpenSaveStream(string path)
        {
            // File.Create truncates an existing file, so a Serialize failure loses the previous
            // data and leaves the file partial or empty.
            return File.Create(path);
        }

        /// <summary>
        /// Invokes any <see cref="SaveExceptionAbsorbed"/> handlers.
        /// </summary>
        /// <param name="ex">The exception that occurred.</param>
        protected virtual void OnSaveExceptionAbsorbed(Exception ex)
        {
            if (this.SaveExceptionAbsorbed != null)
                this.SaveExceptionAbsorbed(ex);
        }

        /// <summary>
        /// Handles the closure of the stream.
        /// </summary>
        /// <param name="stream">The stream to close.</param>
        /// <param name="close">Whether the stream should be closed.</param>
        protected virtual void HandleStreamClosure(Stream stream, bool close = true)
        {
            if (stream != null)
                if (close)
                    stream.Close();
        }

        /// <summary>
        /// Gets or sets the data value.
        /// </summary>
        public T Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the data file path. Specifies where <see cref="SaveData"/> and <see cref="LoadData"/> operations will IO from.
        /// </summary>
        public string Path
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the data file formatter. Specifies how <see cref="SaveData"/> and <see cref="LoadData"/> operations will IO with.
        /// </summary>
        public IFormatter Formatter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether <see cref="Load()"/> and <see cref="Save()"/> exceptions should be absorbed and hold them for later handling.
        /// </summary>
        public bool AbsorbException
        {
            // Covers every Load and Save overload, since they all end in the catch of Load(string,
            // IFormatter) or Save(string, IFormatter); LoadData and SaveData never absorb.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the handler to invoke when an exception is absorbed while loading data. This is not called by <see cref="Load(string, IFormatter)"/>.
        /// </summary>
        public Action<Exception> LoadExceptionAbsorbed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the handler to invoke when an exception is absorbed while saving data. This is not called by <see cref="Save(string, IFormatter)"/>.
        /// </summary>
        public Action<Exception> SaveExceptionAbsorbed
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Extensions of the <see cref="PersistentData{T}"/> class.
    /// </summary>
    public static class PersistentData
    {

        /// <summary>
        /// Wrap this object into a <see cref="PersistentData{T}"/> instance.
        /// </summary>
        /// <typeparam name="T">The data type.</typeparam>
        /// <param name="value">The data value.</param>
        /// <param name="path">The path to the data file.</param>
        /// <param name="formatter">The data file formatter.</param>
        /// <returns>The persistent data holding the value.</returns>
        public static PersistentData<T> MakePersistent<T>(this T value, string path = null, IFormatter formatter = null)
        {
            return new PersistentData<T>(path, formatter, value);
        }

        /// <summary>
        /// Creates a persistent data object with fallback paths that automatically handles loads and saves.
        /// </summary>
        /// <remarks>
        /// If a no exception-thrower persistent data path is provided it will be segmented from the provided load/save pipeline. 
        /// The only way to force a load on it is by setting the path directly beforehand via the  <see cref="PersistentData{T}.Path"/> 
        /// property or by not enabling exception-absorbing throughout its lifespan.
        /// </remarks>
        /// <param name="fallbackPaths">The file paths to attempt a load/save. Absolute or relative.</param>
        /// <param name="formatter">The formatter to load and save the data with.</param>
        /// <param name="noPersistedInitializer">A handler that initializes the data value when no persisted version can be loaded. Null does nothing.</param>
        /// <param name="fallbackPathsFailed">A handler to invoke when all file paths have been tried and none could be loaded from/saved to. Null does nothing.</param>
        public static PersistentData<T> CreateWithFallbackPaths<T>(IEnumerable<string> fallbackPaths,
            IFormatter formatter = null, Func<T> noPersistedInitializer = null, Action fallbackPathsFailed = null)
        {
            // An empty list passes this check but makes the first index below throw
            // ArgumentOutOfRangeException.
            ArgumentNull.IsNull(fallbackPaths, "fallbackPaths");

            // Copied once, so later changes to the source sequence do not affect the chain.
            var pathFallbackList = new List<string>(fallbackPaths);
            // Shared by both handlers as the index of the next path to try. Nothing loads here;
            // the caller starts the chain with Load().
            var pathIndex = 0;
            // Set once Value holds loaded or initialized data; counts absorbed load failures.
            var hasValue = false;
            var loadFailures = 0;

            var persistentData = new PersistentData<T>(EnsurePath(pathFallbackList[pathIndex++]), formatter);
            // Absorbing turns each failure into a call of the handlers below instead of a throw.
            persistentData.AbsorbException = true; //Noauto-throw
            persistentData.LoadExceptionAbsorbed = (ex) =>
            {
                // Each failed attempt re-enters this handler through the nested Load. Example with
                // paths A, B, C: A, B and C fail, the index reaches 3, so Value is initialized and
                // saved to A, leaving the index at 1.
                loadFailures++;
                if (pathIndex < pathFallbackList.Count)
                {
                    var failuresBefore = loadFailures;
                    TryLoad(persistentData, pathFallbackList[pathIndex++]);
                    if (loadFailures == failuresBefore)
                        hasValue = true;
                }
                else
                {
                    // Reset so the save starts at the first path. A later failed Load after Value
                    // was loaded or initialized keeps the in-memory Value and saves it.
                    pathIndex = 0;

                    // A null initializer leaves default(T).
                    if (!hasValue)
                        persistentData.Value = (noPersistedInitializer != null) ?
                                                noPersistedInitializer() : default(T);
                    hasValue = true;

                    // Saving the value at once leaves a file for the next run; if this
                    // fails, the save handler walks on from the second path.
                    TrySave(persistentData, pathFallbackList[pathIndex++]);
                }
            };
            persistentData.SaveExceptionAbsorbed = (ex) =>
            {
                // The save chain continues from the current index, not from the first path: after
                // a successful load from B, a failed Save() tries only C.
                if (pathIndex < pathFallbackList.Count)
                {
                    TrySave(persistentData, pathFallbackList[pathIndex++]);
                }
                else if (fallbackPathsFailed != null)
                {
                    // Once the list is used up, each later failed save calls this again without
                    // retrying any path.
                    fallbackPathsFailed();
                }
            };

            return persistentData;
        }

        private static void TryLoad<T>(PersistentData<T> data, string path)
        {
            // Path is updated before the attempt, so after a failure it names the last path tried.
            data.Path = EnsurePath(path);
            data.Load();
        }

        private static void TrySave<T>(PersistentData<T> data, string path)
        {
            data.Path = EnsurePath(path);
            data.Save();
        }

        private static string EnsurePath(string path)
        {
            try
            {
                // A path with no directory part makes this throw; that and any other failure is
                // swallowed, so problems surface only when the file is opened.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            }
            catch (Exception) { /*Silence*/ }

            return path;
        }

        /// <summary>
        /// Process-independent/pure-managed .NET version for the game resource folder.
        /// </summary>
        /// <param name="gameFolder">Normally the game folder. This folder will contain the resources.</param>
        public static string GetUserPreferencesPath(string gameFolder)
        {
            // Only builds the path; nothing is created here.
            return GetUserPreferencesPathWindows(gameFolder);
        }

        private static string GetUserPreferencesPathWindows(string gameFolder)
        {
            // Example: gameFolder "Quest" gives the user's Documents folder followed by \My
            // Games\Quest.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "My Games", gameFolder);
        }

        /// <summary>
        /// Process-independent/pure-managed .NET version for the game resource folder.
        /// </summary>
        /// <param name="gameFolder">Normally the game folder. This folder will contain the resources.</param>
        public static string GetApplicationDataPath(string gameFolder)
        {
            return GetApplicationDataPathWindows(gameFolder);
        }

        private static string GetApplicationDataPathWindows(string gameFolder)
        {
            // Example: gameFolder "Quest" gives the user's roaming AppData folder followed by
            // \Quest.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), gameFolder);
        }
    }
}
