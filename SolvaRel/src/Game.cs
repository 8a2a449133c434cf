/*
 * Hosts the game as a single live instance that builds and registers its services in the
 * constructor and drives each frame through a task scheduler. Update and Draw wrap the root
 * component's call in the scheduler's begin and end hooks. Recording and replay share the input
 * system: replaying takes the input task out of the scheduler and runs the replay system in its
 * place. Resolution and window-mode changes reach the screen manager before the public events. A
 * nested runner lets an outside loop call the protected lifecycle steps in the right order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SolvaRel.Assets;
using SolvaRel.Diagnostics;
using SolvaRel.Diagnostics.Events;
using SolvaRel.Diagnostics.Profiling;
using SolvaRel.Framework;
using SolvaRel.Graphics;
using SolvaRel.Input;
using SolvaRel.Tasking;
using SolvaRel.Utility;
using SolvaRel.Utility.Maths;
using SolvaRel.Utility.Xml;
using SolvaRel.Widgets;

namespace SolvaRel
{
	public class Game : Microsoft.Xna.Framework.Game, IResolutionChangeHandler
	{
		public const string DefaultRootDirectory = "Assets";
		public const string DefaultReplayFile = "Replay.xml";

		public static Game Instance
		{
			get;
			private set;
		}

		public Game()
		{
			// Only one instance may exist at a time; Dispose clears Instance so a later Game can
			// be built.
			Throw.InvalidOperation.If(Instance != null, "A Game instance is still alive!");
			Instance = this;

			// Starts with a null value so others can hold the wrapper before the first frame;
			// Update and Draw fill it and EndRun resets it to null.
			GameTime = new Wrapper<GameTime>(null);
			GraphicsDeviceManager = new GraphicsDeviceManager(this);
			
			// Initialize all game services
			Services.AddService<AssetRepository>(AssetRepository = new AssetRepository(DefaultRootDirectory));
			Services.AddService<GameLoopTaskScheduler>(GameLoopTasks = new GameLoopTaskScheduler());
			Services.AddService<InputSystem>(InputSystem = new InputSystem());
			// Registered under the interface, while the property exposes the concrete type.
			Services.AddService<IRandomNumberService>(RandomNumberService = new RandomNumberService());
			Services.AddService<ScreenManager>(ScreenManager = new ScreenManager());
			
			// Initialize the record and replay system
			RecordSystem = new RecordSystem(InputSystem);
			// Record and replay are built on the same InputSystem that the scheduler runs as a
			// loop task.
			ReplaySystem = new ReplaySystem(InputSystem);

            // Setup persistent data
            RecordingData = new PersistentData<EventStrip>(DefaultReplayFile, new BinaryFormatter { Binder = new KnownTypesSerializationBinder(typeof(Game).Assembly) }, RecordSystem.RootEvent);

			// Setup root components
			RootUpdateable = ScreenManager;
			// StartReplaying removes this task and StopReplaying adds it back, so live input and
			// replay never run as tasks together.
			GameLoopTasks.Add(InputSystem);
			GameLoopTasks.Add(Sound.AudioSystem.AudioSystemLoopTask.Instance);
		}

		/// <summary>
		/// Blocks until the game stops, then disposes it, so the instance can't be reused
		/// afterwards. Returns the exception raised during the replay, or null if there was none.
		/// </summary>
		public Exception RunReplay(string filename, GameRunner runner = null)
		{
			// Load the recording
			LoadReplay(filename);

			// Start replaying
			StartReplaying();

			// Register the replay finish callback
			Action finished = ReplaySystem.Finished = () =>
			{
				// Asks the current process's main window to close, which stops the game once the
				// replay has finished.
				var process = Process.GetCurrentProcess();
				if (process != null)
				{
					// Stop the game
					process.CloseMainWindow();
				}
				else
				{
					throw new SystemException("Could not find current process and close window host appropriately!");
				}
			};

			// Register the replay exception callback
			Exception capturedException = null;
			// On a captured exception the game is first asked to close, then the exception is kept
			// for the return value.
			ReplaySystem.ExceptionCaptured = (Exception ex) =>
			{
				// Stop the curren process
				finished();

				// Store exception
				capturedException = ex;
			};

			// Run the game
			if (runner != null)
			{
				// Run the game and store the exception that occured
				Exception rex = runner.Run(this);
				// An exception returned by the runner replaces any exception captured by the
				// replay callback.
				if (rex != null)
				{
					capturedException = rex;
				}
			}
			else
			{
				// Run the game
				Run();
			}

			// Game ended
			Dispose(true);

			return capturedException;
		}

		protected override void LoadContent()
		{
			// The sprite batch needs the graphics device, so it is built here rather than in the
			// constructor.
			base.LoadContent();

			// Load batch and assing components
			Services.AddService<SpriteBatch>(SpriteBatch = CreateSpriteBatch());
			SpriteBatchComponent = new SpriteBatchComponent(ScreenManager);
			Layer = new LayerComponent(Services.GetService<IGraphicsDeviceService>(), SpriteBatchComponent);
			// The draw root is the layer built around ScreenManager, while the update root is
			// ScreenManager itself.
			RootDrawable = Layer;
		}

		/// <summary>
		/// Override to supply a different sprite batch; it is registered as a service either way.
		/// </summary>
		protected virtual SpriteBatch CreateSpriteBatch()
		{
			return new SpriteBatch(GraphicsDevice);
		}

		public void ChangeResolution(int width, int height)
		{
			// The old size is read before applying so the change event fires only on a real
			// difference, e.g. 800x600 to 1024x768 fires, 800x600 to 800x600 doesn't.
			Size oldResolution = ViewportResolution;
			ChangeBackBufferSize(width, height);
			GraphicsDeviceManager.ApplyChanges();
			OnResolutionChangedInternal(oldResolution);
		}

		/// <summary>
		/// Raises the resolution check first and then the window-mode event, which fires only if
		/// the mode actually changed.
		/// </summary>
		public void ChangeResolution(int width, int height, WindowMode windowMode)
		{
			Size oldResolution = ViewportResolution;
			WindowMode oldWindowMode = WindowMode;
			ChangeBackBufferSize(width, height);
			ApplyWindowMode(windowMode);
			OnResolutionChangedInternal(oldResolution);
			
			if (oldWindowMode != WindowMode)
			{
				OnWindowModeChanged(oldWindowMode, WindowMode);
			}
		}

		public void ChangeWindowMode(WindowMode windowMode)
		{
			WindowMode oldWindowMode = WindowMode;
			ApplyWindowMode(windowMode);
			
			if (oldWindowMode != WindowMode)
			{
				OnWindowModeChanged(oldWindowMode, WindowMode);
			}
		}

		/// <summary>
		/// Only sets the preferred sizes; nothing changes until the caller applies them.
		/// </summary>
		private void ChangeBackBufferSize(int width, int height)
		{
			GraphicsDeviceManager.PreferredBackBufferWidth = width;
			GraphicsDeviceManager.PreferredBackBufferHeight = height;
		}

		private void OnResolutionChangedInternal(Size oldResolution)
		{
			Size newResolution = ViewportResolution;
			if (oldResolution != newResolution)
			{
				OnResolutionChanged(oldResolution, newResolution);
			}
		}

		/// <summary>
		/// Unlike ChangeWindowMode, this always raises the window-mode event, even if the toggle
		/// gives back the same mode. Returns whether the new mode is a fullscreen one.
		/// </summary>
		public bool ToggleFullScreen(bool preferBorderless = false)
		{
			WindowMode oldWindowMode = WindowMode;
			ApplyWindowMode(WindowModeExtensions.ToggleFullscreen(WindowMode, preferBorderless));
			OnWindowModeChanged(oldWindowMode, WindowMode);
			return WindowModeExtensions.IsFullscreenMode(WindowMode);
		}

		private void ApplyWindowMode(WindowMode windowMode)
		{
			// Stored before Apply runs so Apply and later reads see the new mode.
			WindowMode = windowMode;
			WindowModeExtensions.Apply(WindowMode, this);
		}

		protected override void BeginRun()
		{
			base.BeginRun();
			GameLoopTasks.BeginLoop();
		}

		protected override void Update(GameTime gameTime)
		{
			// Set before the scheduler hooks so loop tasks see this frame's time.
			GameTime.Value = gameTime;
			GameLoopTasks.BeginUpdate(gameTime);
			RootUpdateable.Update(gameTime);
			GameLoopTasks.EndUpdate(gameTime);
		}
		
		protected override void Draw(GameTime gameTime)
		{
			GameTime.Value = gameTime;
			GameLoopTasks.BeginDraw(gameTime);
			RootDrawable.Draw(gameTime);
			GameLoopTasks.EndDraw(gameTime);
		}

		protected override void OnActivated(object sender, EventArgs args)
		{
			// The scheduler hears of activation before the base class raises its event;
			// deactivation follows the same order.
			GameLoopTasks.Activated();
			base.OnActivated(sender, args);
		}

		protected override void OnDeactivated(object sender, EventArgs args)
		{
			GameLoopTasks.Deactivated();
			base.OnDeactivated(sender, args);
		}
		
		protected override void EndRun()
		{
			// Mirrors BeginRun in reverse: the base class ends first, then the time is cleared and
			// the scheduler's loop ends.
			base.EndRun();
			GameTime.Value = null;
			GameLoopTasks.EndLoop();
		}

		protected override void UnloadContent()
		{
			base.UnloadContent();
			AssetRepository.Unload();
		}

		/// <summary>
		/// Searches the update tree first and the draw tree only when nothing was found there.
		/// </summary>
		public Component Find(string name)
		{
			Component res = RootUpdateable.Find(name);
			if (res == null)
			{
				res = RootDrawable.Find(name);
			}
			return res;
		}
		
		/// <summary>
		/// Collects matches from both roots, update tree first; duplicates are not filtered here.
		/// </summary>
		public void Find(string name, ICollection<Component> components)
		{
			RootUpdateable.Find(name, components);
			RootDrawable.Find(name, components);
		}

		public Component Traverse<T>(Component.HierarchyTraverseFunction<Component, T> traverseFunction, T argument = default(T))
		{
			// Traversal starts at depth 0 on each root, and the draw tree is tried only if the
			// update tree yields nothing.
			Component res = RootUpdateable.Traverse(traverseFunction, argument, 0);
			if (res == null)
			{
				res = RootDrawable.Traverse(traverseFunction, argument, 0);
			}
			return res;
		}

		protected override void OnExiting(object sender, ExitingEventArgs args)
		{
			// Clear sound for smoother fade out
			Sound.AudioSystem.RootCategory.Clear();
			base.OnExiting(sender, args);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// ScreenManager and Layer are disposed directly; a custom root is disposed only if
				// it replaced them, so no object is disposed twice here.
				Sound.AudioSystem.RootCategory.Clear();
				ScreenManager.Dispose();
				Layer.Dispose();
				if (!ReferenceEquals(RootUpdateable, ScreenManager))
				{
					RootUpdateable.Dispose();
				}
				if (!ReferenceEquals(RootDrawable, Layer))
				{
					RootDrawable.Dispose();
				}
			}

			base.Dispose(disposing);

			if (disposing)
			{
				// The asset repository is disposed only after the base class has finished
				// disposing.
				AssetRepository.Dispose();
			}

			// Clears the singleton only when it still points at this object.
			if (Instance == this)
			{
				Instance = null;
			}
		}
		#region RecordReplay
		public void StartRecording()
		{
			// AddUnique keeps repeated StartRecording calls from adding the task twice.
			GameLoopTasks.AddUnique(RecordSystem);
			RecordSystem.Start();
		}

		public void StopRecording()
		{
			RecordSystem.Stop();
			GameLoopTasks.Remove(RecordSystem);
		}
		
		public void SaveRecording(string filename = DefaultReplayFile)
		{
			// The extension picks the format: ".xml" writes tab-indented UTF-8 XML, and anything
			// else goes to the binary formatter in RecordingData.
			if (Path.GetExtension(filename).ToLowerConditional() == ".xml")
			{
				var settings = new XmlWriterSettings();
				settings.Encoding = System.Text.Encoding.UTF8;
				settings.Indent = true;
				settings.IndentChars = "\t";
				using (XmlWriter xmlWriter = XmlWriter.Create(filename, settings))
				{
					// Wrap a relative event around the root event
					RelativeEvent relativeEvent = new RelativeEvent(0, RecordSystem.RootEvent);
					// Write the data
					XmlSerializerCache.Instance.Get<RelativeEvent>().Serialize(xmlWriter, relativeEvent);
				}
			}
			else
			{
				RecordingData.Save(filename);
			}
		}

		public void LoadReplay(string filename = DefaultReplayFile)
		{
			// The file is read in the same format that SaveRecording picks from the extension.
			if (Path.GetExtension(filename).ToLowerConditional() == ".xml")
			{
				using (XmlReader xmlReader = XmlReaderExtension.CreateIgnoreCommentsAndWhitespace(filename))
				{
					RelativeEvent relativeEvent = (RelativeEvent)XmlSerializerCache.Instance.Get<RelativeEvent>().Deserialize(xmlReader);
					// Set the root event of the replay
					ReplaySystem.RootEvent = relativeEvent;
				}
			}
			else
			{
				RecordingData.Load(filename, RecordingData.Formatter);
				ReplaySystem.RootEvent = RecordingData.Value;
				// RecordingData is pointed back at the live recording's root, so a later binary
				// save writes the recording and not the replay just loaded.
				RecordingData.Value = RecordSystem.RootEvent;
			}
		}

		public void StartReplaying()
		{
			GameLoopTasks.AddUnique(ReplaySystem);
			// Live input is taken out of the loop so only the replay system runs while replaying.
			GameLoopTasks.Remove(InputSystem);
			ReplaySystem.Start();
		}

		public void StopReplaying()
		{
			ReplaySystem.Stop();
			GameLoopTasks.Remove(ReplaySystem);
			GameLoopTasks.AddUnique(InputSystem);
		}
		#endregion

		#region Profiling
		/// <summary>
		/// Returns the new state: true when profiling was just turned on. Turning it off drops the
		/// task, and the next toggle builds a fresh one.
		/// </summary>
		public bool ToggleProfiling()
		{
			if (ProfilerTask == null)
			{
				ProfilerTask = new ProfilerTask();

				ProfilerRenderComponent profilerRenderComponent = CreateProfilerRenderComponent();
				// ProfilerTask must already be set here because CreateProfilerRenderComponent
				// reads its Profiles.
				ProfilerTask.ProfilerRenderComponent = profilerRenderComponent;

				GameLoopTasks.AddUnique(ProfilerTask);

				return true;
			}
			else
			{
				GameLoopTasks.Remove(ProfilerTask);
				ProfilerTask = null;
				return false;
			}
		}

		protected virtual ProfilerRenderComponent CreateProfilerRenderComponent()
		{
			ProfilerAppearance profilerTaskAppearance = ProfilerAppearance.CreateDefaultProfilerTaskAppearance(null);
			return new ProfilerRenderComponent(Services.GetService<IGraphicsDeviceService>(), profilerTaskAppearance, ProfilerTask.Profiles);
		}
		#endregion

		#region IResolutionChangeHandler impl
		public virtual void OnResolutionChanged(Size oldResolution, Size newResolution)
		{
			// The screen manager is told before outside subscribers to ResolutionChanged.
			ScreenManager.OnResolutionChanged(oldResolution, newResolution);
			var handler = ResolutionChanged;
			if (handler != null)
			{
				handler(oldResolution, newResolution);
			}
		}

		public virtual void OnWindowModeChanged(WindowMode oldWindowMode, WindowMode newWindowMode)
		{
			ScreenManager.OnWindowModeChanged(oldWindowMode, newWindowMode);
			var handler = WindowModeChanged;
			if (handler != null)
			{
				handler(oldWindowMode, newWindowMode);
			}
		}
		#endregion

        public Wrapper<GameTime> GameTime
        {
            get;
            private set;
        }
		
        public GraphicsDeviceManager GraphicsDeviceManager
		{
			get;
			private set;
		}
		
		public virtual Rectangle ClientBounds
		{
			get
			{
				return Window.ClientBounds;
			}
		}
		
		public virtual Microsoft.Xna.Framework.Graphics.Viewport Viewport
		{
			get
			{
				return GraphicsDevice.Viewport;
			}
		}

		/// <summary>
		/// Built from the device viewport, not from the preferred back-buffer sizes.
		/// </summary>
		public Size ViewportResolution
		{
			get
			{
				Microsoft.Xna.Framework.Graphics.Viewport viewport = Viewport;
				return new Size(viewport.Width, viewport.Height);
			}
		}
		
		public event Action<Size, Size> ResolutionChanged;
		
		public WindowMode WindowMode
		{
			get;
			private set;
		}
		
		public event Action<WindowMode, WindowMode> WindowModeChanged;
		#region Services
		public AssetRepository AssetRepository
		{
			get;
			private set;
		}
		
		public GameLoopTaskScheduler GameLoopTasks
		{
			get;
			private set;
		}

		public InputSystem InputSystem
		{
			get;
			private set;
		}
		
		public RandomNumberService RandomNumberService
		{
			get;
			private set;
		}
		
		public RecordSystem RecordSystem
		{
			get;
			private set;
		}
		
		public ReplaySystem ReplaySystem
		{
			get;
			private set;
		}

		public PersistentData<EventStrip> RecordingData
		{
			get;
			private set;
		}

		public ProfilerTask ProfilerTask
		{
			get;
			private set;
		}

		public SpriteBatch SpriteBatch
		{
			get;
			private set;
		}
		#endregion

		#region Components
		public ScreenManager ScreenManager
		{
			get;
			private set;
		}
		
		public LayerComponent Layer
		{
			get;
			private set;
		}
		
		public SpriteBatchComponent SpriteBatchComponent
		{
			get;
			private set;
		}
		#endregion

		#region Root Components
		Component rootUpdateable;
		public Component RootUpdateable
		{
			get
			{
				return rootUpdateable;
			}
			set
			{
				// Rejects a component that is not update-able; a null value fails when Updateable
				// is read.
				Throw.Argument.If(!value.Updateable, "The root update-able component must be update-able!");
				rootUpdateable = value;
			}
		}

		Component rootDrawable;
		public Component RootDrawable
		{
			get
			{
				return rootDrawable;
			}
			set
			{
				// Same check for the draw root: the component must report itself as drawable.
				Throw.Argument.If(!value.Drawable, "The root drawable component must be drawable!");
				rootDrawable = value;
			}
		}
		#endregion

		#region GameRunner
		/// <summary>
		/// Lets an outside loop drive the game. Call BeginRun once, then Update and Draw for each
		/// frame, then EndRun. BeginRun also registers the runner as a service before Initialize.
		/// </summary>
		public abstract class GameRunner
		{
			public abstract Exception Run(Game game);
			public abstract void ToggleFullscreen();
			
			protected void BeginRun(Game game)
			{
				game.Services.AddService<GameRunner>(this);
				game.Initialize();
				game.BeginRun();
			}
			
			protected void Update(Game game, GameTime gameTime)
			{
				game.Update(gameTime);
			}

			protected void Draw(Game game, GameTime gameTime)
			{
				// BeginDraw's result is ignored, so Draw and EndDraw always run.
				game.BeginDraw();
				game.Draw(gameTime);
				game.EndDraw();
			}
			
			protected void EndRun(Game game)
			{
				game.EndRun();
			}
		}
		#endregion
	}
}
