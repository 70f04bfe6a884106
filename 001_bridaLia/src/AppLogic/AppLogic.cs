/*
 * Gates part and blank loading, and turns external pipe requests into macro and file actions.
 * LoadObjectHandler reads the blanks and parts of the nesting scene's domain model. It checks a
 * configurable limit on uncalculated parts, then hands off to virtual step methods that a
 * factory-created subclass fills in. MacroHandler receives string and XML requests on pipe threads
 * and queues each with a wait object under a mutex. It drains that queue on a 500 ms WinForms
 * timer: short queries are answered at once, and other requests become macro commands, macro files
 * or open-file events, after which the blocked pipe thread is pulsed. MacroInterpreterLite
 * overrides the macro-file, part-loading and calculate commands.
 */
using Sylenix.Dental;
using bridaLia.DataBinding;
using fmIPC.PipeServer;
using fmUtilities;
using fmWPFBase.Process;
using Sylenix.AppBase;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using bridaLia.Controls;
using fmHyperDent.API;
using System.Collections.Generic;
using bridaLia.Commands;
using fmWPFBase;
using InfoBox;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Xml;

namespace bridaLia.AppLogic
{
	public partial class LoadObjectHandler
	{
		/// <summary>
		/// Factory for the singleton. If several handlers are subscribed, the delegate returns the
		/// value of the last one.
		/// </summary>
		public delegate LoadObjectHandler CreateLoadObjectHandler();
		public static event CreateLoadObjectHandler CreateLoadObject;

		/// <summary>
		/// Protected, so instances only come from subclasses, normally through the CreateLoadObject
		/// factory.
		/// </summary>
		protected LoadObjectHandler() { }

		private static LoadObjectHandler mInstance;
		public static LoadObjectHandler Instance
		{
			get
			{
				// The instance is created on the first read after a factory is subscribed and is
				// reused after that. Without a subscriber, Instance returns null.
				if (mInstance == null && CreateLoadObject != null)
					mInstance = CreateLoadObject();
				return mInstance;
			}
		}

		/// <summary>
		/// The setter is private, so this only changes through Clear_LastBlankLoaded and
		/// SetModel_LastBlankLoaded.
		/// </summary>
		public BlankModel BlankModelLastBlankLoaded{get;private set;}

		public void Clear_LastBlankLoaded()
		{
			BlankModelLastBlankLoaded = null;
		}
		public void SetModel_LastBlankLoaded( BlankModel  model )
		{
			BlankModelLastBlankLoaded = model;
		}

		/// <summary>
		/// SuggestBlank and LoadIntoBlank clear this when the load-part scene has no fixture.
		/// </summary>
		public BlankModel BlankModelUserFocused{get;private set;}
		
		public void Clear_BlankModelUserFocused()
		{
			BlankModelUserFocused = null;
		}

		public void SetModel_BlankModelUserFocused(BlankModel  model)
		{
			BlankModelUserFocused = model;
		}

		
		/// <summary>
		/// True as soon as any blank model holds a blank or at least one non-null part. False when
		/// there is no domain model. Example: models [empty, parts {null, p}] reach p and return
		/// true.
		/// </summary>
		public bool IsSomethingLoaded
		{
			get
			{
				DomainModel domain = ModelViewHandler
					.Instance?.NestingSceneView?.Model;
				if (domain != null)
				{
					for (uint i = 0; i < domain.CountBlankmodels(); i++)
					{
						BlankModel blankModel = domain.GetBlankmodelAt(i);
						if (blankModel != null)
						{
							if (blankModel.GetBlank() != null)
								return true;
							NestedPart[] nestedParts = blankModel.GetParts();
							if (nestedParts != null)
							{
								foreach (NestedPart part in nestedParts)
								{
									if (part != null)
										return true;
								}
							}
						}
					}
				}
				return false;
			}
		}
		
		/// <summary>
		/// True when some non-null blank model has no blank yet, meaning a free slot for another
		/// blank. Null models are skipped.
		/// </summary>
		public bool CanLoadMoreBlanks
		{
			get
			{
				DomainModel domain = ModelViewHandler
					.Instance?.NestingSceneView?.Model;
				if (domain == null)
					return false;
	
				for (uint i = 0; i < domain.CountBlankmodels(); i++)
				{
					BlankModel blankModel = domain.GetBlankmodelAt(i);
					if (blankModel != null && blankModel.GetBlank() == null)
						return true;
				}
				return false;
			}
		}
		/// <summary>
		/// True if any loaded blank's geometry is neither single-element nor prefab abutment.
		/// Models without a blank or geometry are skipped.
		/// </summary>
		public bool CanLoadIntoExistingBlanks()
		{
			DomainModel domain = ModelViewHandler
				.Instance?.NestingSceneView?.Model;
			if (domain == null)
				return false;
	
			for (uint i = 0; i < domain.CountBlankmodels(); i++)
			{
				BlankModel blankModel = domain.GetBlankmodelAt(i);
				BlankGeometry blankGeometry = blankModel?.GetBlank()?.Type?.Geom;
				if (blankGeometry != null)
				{
					if (!blankGeometry.IsSingleElementBlank &&
						!blankGeometry.IsPrefabAbutmentBlank)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Like the overload without a count, but a single-element or prefab abutment blank also
		/// counts, as long as it is empty and only one part is coming. Example: an empty
		/// single-element blank with count 1 returns true; with count 2 it is skipped.
		/// </summary>
		public bool CanLoadIntoExistingBlanks(int partsToBeLoadedCount)
		{
			DomainModel domain = ModelViewHandler
				.Instance?.NestingSceneView?.Model;
			if (domain == null)
				return false;
	
			for (uint i = 0; i < domain.CountBlankmodels(); i++)
			{
				BlankModel blankModel = domain.GetBlankmodelAt(i);
				if (blankModel != null)
				{
					BlankGeometry blankGeometry = blankModel.GetBlank()?.Type?.Geom;
					if (blankGeometry != null)
					{
						// A single-element or prefab blank is rejected if it already holds parts
						// or if more than one part is to be loaded.
						if (
								(
									blankGeometry.IsSingleElementBlank ||
									blankGeometry.IsPrefabAbutmentBlank
								) && 
								(
									( blankModel.GetParts() != null &&
									blankModel.GetParts().Length > 0
									) || partsToBeLoadedCount > 1
								)
						   )
						{
							// Rejected blanks do not end the search; the next model is checked.
							continue;
						}
						// Any other blank that has geometry accepts the load.
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Same single-element and prefab rule for one model, without a count. A null model, or one
		/// with no blank, returns false.
		/// </summary>
		public bool CanLoadIntoExistingBlank( BlankModel blankModel)
		{
			BlankGeometry blankGeometry = blankModel?.GetBlank()?.Type?.Geom;
			if (blankGeometry != null)
			{
				if (
						(
							blankGeometry.IsSingleElementBlank ||
							blankGeometry.IsPrefabAbutmentBlank
						) && 
						(
							blankModel.GetParts() != null &&
							blankModel.GetParts().Length > 0
						)
				   )
				{
					return false;
				}
				return true;
			}
			return false;
		}


		/// <summary>
		/// Enforces the uncalculated-part limit from the app settings, which defaults to off with a
		/// limit of 3. Only parts in blankModel without tool paths count; a null blankModel counts
		/// as zero. Example with limit 3, 2 uncalculated and 2 to load: 2&gt;3 fails, 2&gt;=3
		/// fails, then 2+2&gt;3 rejects with "1 additional".
		/// </summary>
		public bool CanLoad_CheckForPartCountLimit( BlankModel blankModel, int partsToBeLoadedCount, out string message)
		{
			message = string.Empty;
			object val = null;
			val = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("limitUncalculatedParts");
			// The cast unboxes, so the setting must be stored as a bool or the cast throws
			// InvalidCastException.
			bool limitUncalculatedParts = val != null ? (bool)val : false;
			val = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("limitUncalculatedPartsCount");
			int limitUncalculatedPartsCount = val != null ? (int)val : 3;


			if (limitUncalculatedParts)
			{
				List<NestedPart> listNestedParts = new List<NestedPart>();
				NestedPart[] nestedParts = blankModel?.GetParts();
				if( nestedParts != null )
				{
					foreach( NestedPart part in nestedParts)
					{
						if( part != null && !part.GetToolPathsExist())
							listNestedParts.Add( part);
					}
				}
				// A request that alone exceeds the limit is rejected whatever the blank holds.
				if( partsToBeLoadedCount > limitUncalculatedPartsCount )
				{
					LocString locStr = new LocString(
						"Form_CheckForPartCountLimit_OnlyXPartsCanBeLoaded", "Only [p1] part(s) can be loaded at the same time due to limitation.");
					locStr.InsertParameter("p1", limitUncalculatedPartsCount );
					message = locStr.GetString();
					return false;
				}
				// The blank is already at or over the limit, so nothing more may be added until
				// parts are calculated.
				if( listNestedParts.Count >= limitUncalculatedPartsCount )
				{
					LocString locStr = new LocString(
						"Form_CheckForPartCountLimit_PartLimitReached", "Part limit of [p1] has been reached. Please calculate nested parts first.");
					locStr.InsertParameter("p1", limitUncalculatedPartsCount );
					message = locStr.GetString();
					return false;
				}
				// The sum is too large; the message reports the remaining room, limit minus
				// current count.
				if( listNestedParts.Count+partsToBeLoadedCount > limitUncalculatedPartsCount)
				{
					LocString locStr = new LocString(
						"Form_CheckForPartCountLimit_OnlyXAdditionalParts", "Only [p1] additional part(s) can be loaded due to limitation.");
					locStr.InsertParameter("p1", limitUncalculatedPartsCount - listNestedParts.Count );
					message = locStr.GetString();
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// With enablePrepareForLoadingParts unset or true, prepare is always needed. With it
		/// false, prepare is needed only when some part is invalid.
		/// </summary>
		private bool IsPrepareNeededToLoadInBlank(bool allPartsValid)
		{
			object val = Sylenix.AppBase.Application.Instance
				?.AppSettings?.GetValue("enablePrepareForLoadingParts");
			bool enablePrepareForLoadingParts = val != null ? (bool)val : true;
			if( enablePrepareForLoadingParts)
				return true;
			return !allPartsValid;
		}

		/// <summary>
		/// A null list, an empty list and null entries all count as valid. The loop stops at the
		/// first part without metadata.
		/// </summary>
		public bool AllPartsValid( List<PartItem> partItems)
		{
			bool allPartsValid = true;
			if(partItems != null)
			{
				foreach(PartItem partItem in partItems)
				{
					if( partItem != null)
					{
						if( !partItem.HasMetaData)
						{
							allPartsValid = false;
							break;
						}
					}
				}
			}
			return allPartsValid;
		}

		/// <summary>
		/// Cancels the current step and then picks the next one. With partCount &lt;= 0, it goes
		/// straight to loading a blank with no limit check. Otherwise a limit violation shows a
		/// warning and stops, and a passing request goes to prepare or to loading directly.
		/// </summary>
		public void SuggestBlank( int partCount, bool allPartsValid, bool forcePrepare)
		{
			

			if( ModelViewHandler
			   .Instance.LoadPartSceneView?.Model?.GetFixture() == null)
				BlankModelUserFocused = null;
			// The panel is disposed on every exit from this block, including the early returns.
			using(new ProcessPanel(this.BaseControlContainer as System.Windows.FrameworkElement))
			{
				
				// Runs before the limit check, so a rejected request still cancels the current
				// step.
				CancelCurrentStep();

				if(partCount <= 0)
				{
					SetStep_LoadBlank();
					return;
				}

				string message = string.Empty;
				// Checks the limit against the blank model taken from the command context.
				if( !CanLoad_CheckForPartCountLimit(
					Globals.GetInstance()?.GetCommandContext()?.GetBlankModelFromContext(true),
					partCount, out message) )
				{
					InfoBox.CustomMessageBox.ShowMessageBox(
						message, 
						Globals.GetInstance().TranslatedAppName, 
						InformationBoxButtons.OK, 
							InformationBoxIcon.Warning);
					return;
				}

				if (forcePrepare || IsPrepareNeededToLoadInBlank(allPartsValid))
					SetStep_Prepare_LoadBlank();
				else
					SetStep_LoadBlank();
			}
		}
		/// <summary>
		/// Unlike SuggestBlank, this checks the limit before clearing the focused model and
		/// cancelling the step. A rejected request therefore leaves both as they were. There is
		/// also no zero-count shortcut.
		/// </summary>
		public void LoadIntoBlank( int partCount, bool allPartsValid, bool forcePrepare)
		{
			string message = string.Empty;
			if( !CanLoad_CheckForPartCountLimit(
				Globals.GetInstance()?.GetCommandContext()?.GetBlankModelFromContext(true),
				partCount, out message))
			{
				CustomMessageBox.ShowMessageBox(
					message, 
					Globals.GetInstance().TranslatedAppName, 
					InformationBoxButtons.OK, InformationBoxIcon.Warning);
				return;
			}

			if (ModelViewHandler
			   .Instance.LoadPartSceneView?.Model?.GetFixture() == null)
				BlankModelUserFocused = null;
			using (new ProcessPanel(this.BaseControlContainer as System.Windows.FrameworkElement))
			{
				CancelCurrentStep();

				if (forcePrepare || IsPrepareNeededToLoadInBlank(allPartsValid))
					SetStep_Prepare_LoadPartsIntoBlank();
				else
					SetStep_LoadPartsIntoBlank();
			}
		}

		/// <summary>
		/// Null when the main window is missing or is not a bridaLiaWindow.
		/// </summary>
		protected UIElement BaseControlContainer
		{
			get
			{
				bridaLiaWindow mainAppWindow =
					Globals.GetInstance()?.GetMainAppWindow()
						as bridaLiaWindow;
				return mainAppWindow?.GetBaseControlContainer();
			}
		}

		/// <summary>
		/// Empty hooks. SuggestBlank and LoadIntoBlank only do something through a subclass that
		/// overrides them.
		/// </summary>
		protected virtual void CancelCurrentStep(){}
		protected virtual void SetStep_Prepare_LoadBlank(){}
		protected virtual void SetStep_Prepare_LoadPartsIntoBlank(){}
		protected virtual void SetStep_LoadBlank(){}
		protected virtual void SetStep_LoadPartsIntoBlank(){}

	}


	#region Type: MacroHandler
	//////////////////////////////////////////////////////////////////////
	// type: MacroHandler
	//////////////////////////////////////////////////////////////////////
	public class MacroHandler : System.IDisposable
	{
		#region Member variables
		/// <summary>
		/// Lazily created by GetInstance, not through a factory.
		/// </summary>
		private static MacroHandler instance;
		/// <summary>
		/// The interpreter of the running macro. While it is set, ticks resume it instead of
		/// starting new work. MacroEnded clears it.
		/// </summary>
		private MacroInterpreterLite macroInterpreter;
		/// <summary>
		/// A WinForms timer, so Tick runs on the UI thread's message loop. The queued work
		/// therefore runs there, not on pipe threads.
		/// </summary>
		private System.Windows.Forms.Timer mTimer;

		// Server Request Management
		private System.Threading.Mutex SrvRequestsMtx;
		/// <summary>
		/// Parallel queues: SrvSyncs[i] is the wait object of SrvRequests[i]. Both are only added
		/// to or removed from together while SrvRequestsMtx is held.
		/// </summary>
		private System.Collections.Generic.List<string> SrvRequests;
		private System.Collections.Generic.List<fmHyperDent.RequestResult> SrvSyncs;
		/// <summary>
		/// The wait object of the request being handled now. It is pulsed when done or handed to
		/// the interpreter.
		/// </summary>
		private fmHyperDent.RequestResult mResultSync;
		#endregion

		#region Singleton MacroHandler Methods
		//////////////////////////////////////////////////////////////////////
		// Method: GetInstance
		//////////////////////////////////////////////////////////////////////
		public static MacroHandler GetInstance()
		{
			if (instance == null)
				instance = new MacroHandler();
			return instance;
		}
		#endregion

		/// <summary>
		/// Holds either a file path or XML command text starting with "&lt;", and is consumed by
		/// the next tick.
		/// </summary>
		private string mLoadFile = "";
		/// <summary>
		/// Polled every tick; when the file exists its path is queued into mLoadFile.
		/// </summary>
		private string mCheckMacrofile = "";

		//////////////////////////////////////////////////////////////////////
		// Constructor
		//////////////////////////////////////////////////////////////////////
		protected MacroHandler()
		{
			// suspend macro execution according to background process        
			WaitForProcess.BackgroundProcessChangedEvent += new WaitForProcess.BackgroundProcessChangedHandler(OnBackgroundProcessChanged);
		}

		#region Accessors
		//////////////////////////////////////////////////////////////////////
		// Accessor: PipeManager for server management
		//////////////////////////////////////////////////////////////////////
		private fmIPC.PipeServer.PipeManager _PipeManager;
		/// <summary>
		/// Null before InitializePipeManager and after ShutDownPipeManager.
		/// </summary>
		public fmIPC.PipeServer.PipeManager PipeManager
		{
			get { return _PipeManager; }
		}

		//////////////////////////////////////////////////////////////////////
		// Accessor: to inject a file that should be loaded and executed
		//////////////////////////////////////////////////////////////////////
		public string LoadFile
		{
			get { return mLoadFile; }
			set { mLoadFile = value; }
		}
		/// <summary>The file to load as a list; null when there is none.</summary>
		public System.Collections.Generic.List<string> LoadFiles => string.IsNullOrEmpty(mLoadFile) ? null : new System.Collections.Generic.List<string> { mLoadFile };

		//////////////////////////////////////////////////////////////////////
		// Accessor: to inject a the macrofile that is read by the SrvDlg
		//////////////////////////////////////////////////////////////////////
		public string CheckMacrofile
		{
			get { return mCheckMacrofile; }
			set { mCheckMacrofile = value; }
		}
		#endregion

		#region Public Event Declaration
		//////////////////////////////////////////////////////////////////////
		// Event declaration: CommandEnded
		//////////////////////////////////////////////////////////////////////
		public event CommandEndedHandler CommandEnded;

		//////////////////////////////////////////////////////////////////////
		// Event declaration: ShowWindow
		//////////////////////////////////////////////////////////////////////
		public event ShowWindowHandler ShowWindow;

		//////////////////////////////////////////////////////////////////////
		// Event declaration: OpenModel
		//////////////////////////////////////////////////////////////////////
		public event OpenModelHandler OpenModel;

		//////////////////////////////////////////////////////////////////////
		// Event declaration: OpenObject
		//////////////////////////////////////////////////////////////////////
		public event OpenObjectHandler OpenObject;
		#endregion

		//////////////////////////////////////////////////////////////////////
		// Method: InitializePipeManager
		//////////////////////////////////////////////////////////////////////
		public void InitializePipeManager()
		{
			try
			{
				// Created already owned, so pipe handlers wait on it until the subscriptions are
				// in place and it is released.
				SrvRequestsMtx = new System.Threading.Mutex(true);
				// The process id goes into the pipe name, so each running process gets its own
				// pipe.
				int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
				string pipeName = pid.ToString();
				_PipeManager = new fmIPC.PipeServer.PipeManager(@"hyperDENT Practicelab" + pipeName + "_srv");
				_PipeManager.Initialize();
				_PipeManager.HandleServerStringRequest += new fmIPC.PipeServer.PipeManager.HandleServerStringRequestDelegate(PipeManager_HandleServerStringRequest);
				_PipeManager.HandleServerXMLRequest += new fmIPC.PipeServer.PipeManager.HandleServerXMLRequestDelegate(PipeManager_HandleServerXMLRequest);
				SrvRequestsMtx.ReleaseMutex();
			}
			catch (System.Exception)
			{
			}

			// Started whatever happened in the try block.
			mTimer = new System.Windows.Forms.Timer();
			mTimer.Tick += new System.EventHandler(this.macroTimer_Tick);
			mTimer.Interval = 500;
			mTimer.Start();
		}
		//////////////////////////////////////////////////////////////////////
		// Method: PipeShutDown
		//////////////////////////////////////////////////////////////////////
		public void ShutDownPipeManager()
		{
			try
			{
				SrvRequestsMtx = new System.Threading.Mutex(true);
				// Removing a newly built delegate works because delegates compare equal by target
				// and method.
				_PipeManager.HandleServerStringRequest -= new fmIPC.PipeServer.PipeManager.HandleServerStringRequestDelegate(PipeManager_HandleServerStringRequest);
				_PipeManager.HandleServerXMLRequest -= new fmIPC.PipeServer.PipeManager.HandleServerXMLRequestDelegate(PipeManager_HandleServerXMLRequest);
				_PipeManager.Dispose();
				_PipeManager = null;
				SrvRequestsMtx.ReleaseMutex();
			}
			catch (System.Exception)
			{
			}
		}
		//////////////////////////////////////////////////////////////////////
		// Method: IsMacroPending
		//////////////////////////////////////////////////////////////////////
		public bool IsMacroPending
		{
			// True when either path names an existing file. XML command text in LoadFile does not
			// count, because File.Exists returns false for it.
			get
			{
				if (!string.IsNullOrEmpty(LoadFile) && System.IO.File.Exists(LoadFile))
					return true;
				if (!string.IsNullOrEmpty(CheckMacrofile) && System.IO.File.Exists(CheckMacrofile))
					return true;
				return false;
			}
		}

		//////////////////////////////////////////////////////////////////////
		// Method: macroTimer_Tick
		//////////////////////////////////////////////////////////////////////
		bool mTickProcessed = false;
		/// <summary>
		/// Runs one step of request processing. Answers a query at the head of the queue, or
		/// resumes the running interpreter. Otherwise it dequeues one request and runs it as an XML
		/// command, a macro file, or a model or object open. mTickProcessed stops a nested tick on
		/// the same thread from re-entering while one is in progress.
		/// </summary>
		private void macroTimer_Tick(object myObject, System.EventArgs myEventArgs)
		{
			if (mTickProcessed)
				return;

			try
			{
				mTickProcessed = true;
				// A suspended interpreter blocks everything, including the query answers below.
				if (macroInterpreter != null && macroInterpreter.IsSuspended)
					return;

				if (SrvRequestsMtx.WaitOne(1000))
				{
					try
					{
						if (SrvRequests != null && SrvRequests.Count > 0)
						{
							// The head is only peeked. It is removed here only if it matches a
							// query tag; otherwise the second pass takes it.
							string req = SrvRequests[0];
							fmHyperDent.RequestResult sync = SrvSyncs[0];

							if (req.StartsWith("<showwindow>"))
							{
								SrvRequests.RemoveAt(0);
								SrvSyncs.RemoveAt(0);
								// 12 is the length of "<showwindow>", so
								// "<showwindow>true</showwindow>" leaves "true</showwindow>",
								// which starts with "true".
								string value = req.Substring(12);
								// When hyperDENT.cl returns false, the reply is "false" and
								// ShowWindow is not raised.
								if (!hyperDENT.cl(@"hyperDENTGUI"))
									sync.String = @"false";
								else
								{
									if (ShowWindow != null)
										ShowWindow(value.ToLowerInvariant().StartsWith("true"));
									sync.String = @"true";
								}
								// Monitor.PulseAll requires the lock. It wakes the pipe thread
								// blocked in Monitor.Wait on this sync, which then replies with
								// sync.String.
								lock (sync)
								{
									Monitor.PulseAll(sync);
								}
								return;
							}
							// No closing ">" in the prefix, so self-closing forms such as
							// "<canshowwindow/>" also match.
							if (req.StartsWith("<canshowwindow"))
							{
								SrvRequests.RemoveAt(0);
								SrvSyncs.RemoveAt(0);
								bool result = hyperDENT.cl(@"hyperDENTGUI");
								sync.String = result ? @"true" : @"false";
								lock (sync)
								{
									Monitor.PulseAll(sync);
								}
								return;
							}
							if (req.StartsWith("<setsystemlocked>"))
							{
								SrvRequests.RemoveAt(0);
								SrvSyncs.RemoveAt(0);
								// 17 is the length of "<setsystemlocked>". The lock is set only
								// when the remaining text starts with "true", compared
								// case-insensitively.
								bool locked = req.Substring(17).ToLowerInvariant().StartsWith("true");
								sync.String = Globals.GetInstance().GetCommandContext().SetSystemLock(locked) ? @"true" : @"false";
								lock (sync)
								{
									Monitor.PulseAll(sync);
								}
								return;
							}
							if (req.StartsWith("<issystemlocked"))
							{
								SrvRequests.RemoveAt(0);
								SrvSyncs.RemoveAt(0);
								sync.String = Globals.GetInstance().GetCommandContext().IsSystemLockPresent() ? @"true" : @"false";
								lock (sync)
								{
									Monitor.PulseAll(sync);
								}
								return;
							}
							if (req.StartsWith("<getappname"))
							{
								SrvRequests.RemoveAt(0);
								SrvSyncs.RemoveAt(0);
								sync.String = AppGlobals.Instance().AppName();
								lock (sync)
								{
									Monitor.PulseAll(sync);
								}
								return;
							}
							if (req.StartsWith("<getappversion"))
							{
								SrvRequests.RemoveAt(0);
								SrvSyncs.RemoveAt(0);
								sync.String = AppGlobals.Instance().AppVersion();
								lock (sync)
								{
									Monitor.PulseAll(sync);
								}
								return;
							}
						}
					}
					finally
					{
						// Released on every path, including the returns inside the try.
						SrvRequestsMtx.ReleaseMutex();
					}
				}

				// While an interpreter exists, queued non-query requests stay queued until
				// MacroEnded clears it.
				if (macroInterpreter != null)
				{
					macroInterpreter.ContinueExecution = true;
					macroInterpreter.Resume();
					return;
				}

				// check for server requests
				if (SrvRequestsMtx.WaitOne(1000))
				{
					try
					{
						if (SrvRequests != null && SrvRequests.Count > 0)
						{
							string req = SrvRequests[0];
							fmHyperDent.RequestResult sync = SrvSyncs[0];
							SrvRequests.RemoveAt(0);
							SrvSyncs.RemoveAt(0);

							mLoadFile = req;
							mResultSync = sync;
						}
					}
					finally
					{
						SrvRequestsMtx.ReleaseMutex();
					}
				}

				// Null when the main window does not implement the window interface; it is still
				// passed on as is.
				fmHyperDent.IHyperDentWindow hdWnd = Globals.GetInstance().GetMainAppWindow() as fmHyperDent.IHyperDentWindow;
				// Text starting with "<" is treated as an XML command. On a parse error, node
				// stays null, an error is broadcast, and node is passed to SetCommand anyway.
				if (mLoadFile != null && mLoadFile.StartsWith("<"))
				{
					XmlNode node = null;
					try
					{
						XmlDocument xmlDoc = new XmlDocument();
						// With no resolver, external resources referenced by the text are not
						// fetched.
						xmlDoc.XmlResolver = null;
						xmlDoc.Load(new System.IO.StringReader(mLoadFile));

						node = xmlDoc.FirstChild;
					}
					catch (Exception e)
					{
						TextMessage m = new TextMessage();
						m.Text = "Invalid command \"" + mLoadFile + "\"\n" + e.Message;
						m.Severity = MsgSeverity.error;
						PipeManager.SendBroadcastMessage(m.ToXML());
					}
					macroInterpreter = new MacroInterpreterLite();
					if (macroInterpreter == null)
						return;
					// The path is compared case-insensitively with the check macro file to decide
					// whether the file is deleted after it runs.
					macroInterpreter.DeleteMacrofileAfterExec = StringUtil.EqualsNonCaseSensitive(mLoadFile, mCheckMacrofile);
					// The interpreter now owns signalling the requester; the handler drops its own
					// reference below.
					macroInterpreter.ResultSync = mResultSync;
					macroInterpreter.SetCommand(node, hdWnd);
					mResultSync = null;
					mLoadFile = null;
				}
				else if (mLoadFile != null && System.IO.File.Exists(mLoadFile))
				{
					// Extensions are compared case-insensitively, so ".HDMACRO" also runs as a
					// macro.
					string extension = System.IO.Path.GetExtension(mLoadFile);
					if (StringUtil.EqualsNonCaseSensitive(extension, @".hdmacro"))
					{
						macroInterpreter = new MacroInterpreterLite();
						if (macroInterpreter == null)
							return;
						macroInterpreter.DeleteMacrofileAfterExec = StringUtil.EqualsNonCaseSensitive(mLoadFile, mCheckMacrofile);
						macroInterpreter.ResultSync = mResultSync;
						macroInterpreter.Load(mLoadFile, hdWnd);
					}
					else if (
						StringUtil.EqualsNonCaseSensitive(extension, ".hdproj") ||
						StringUtil.EqualsNonCaseSensitive(extension, ".hdprojz") ||
						StringUtil.EqualsNonCaseSensitive(extension, ".hforder")
						)
					{
						if (OpenModel != null)
							OpenModel(mLoadFile);
					}
					else
					{
						if (OpenObject != null)
							OpenObject(mLoadFile, System.IO.Path.GetFileNameWithoutExtension(mLoadFile));
					}

					// Macro files leave their sync with the interpreter. For opened models and
					// objects, the requester is released after the synchronous event handlers have
					// returned.
					if (!StringUtil.EqualsNonCaseSensitive(extension, @".hdmacro") && mResultSync != null)
						lock (mResultSync) { Monitor.PulseAll(mResultSync); }
					mResultSync = null;
					mLoadFile = null;
				}
				else if (mResultSync != null)
				{
					string oldFile = mLoadFile;
					lock (mResultSync)
					{
						Monitor.PulseAll(mResultSync);
					}
					mResultSync = null;
					mLoadFile = null;

					TextMessage m = new TextMessage();
					m.Text = "Invalid macro \"" + oldFile + "\"";
					m.Severity = MsgSeverity.error;
					PipeManager.SendBroadcastMessage(m.ToXML());
					if (CommandEnded != null)
						CommandEnded(null);
				}

				// File.Exists returns false for null or empty paths, so with no check file set
				// nothing is queued here.
				if (System.IO.File.Exists(mCheckMacrofile))
					mLoadFile = mCheckMacrofile;
			}
			finally
			{
				// Cleared in finally, so the re-entry guard resets on every return and on
				// exceptions.
				mTickProcessed = false;
			}
		}

		//////////////////////////////////////////////////////////////////////
		// Method: MacroEnded
		//////////////////////////////////////////////////////////////////////
		public void MacroEnded()
		{
			// The interpreter is dropped only when it has no pending commands and
			// ContinueExecution is true. Otherwise later ticks keep resuming it.
			if (CommandEnded != null)
				CommandEnded(null);
			if (macroInterpreter != null && !macroInterpreter.CommandsPending && macroInterpreter.ContinueExecution)
				this.macroInterpreter = null;
		}

		//////////////////////////////////////////////////////////////////////
		// Method: PipeManager_HandleServerXMLRequest
		//////////////////////////////////////////////////////////////////////
		private string PipeManager_HandleServerXMLRequest(XmlNode request)
		{
			// Runs on a pipe thread. It queues the request with a new wait object and blocks until
			// the timer pulses it, then replies "<rv>" + String + "</rv>". The sync lock is taken
			// before the mutex is released. Because the timer must lock sync to pulse, the pulse
			// cannot come before Monitor.Wait, which releases the lock.
			new Logger("fmHyperDent.fmHyperDentForm.PipeManager_HandleServerXMLRequest").Log_Trace("PipeManager_HandleServerRequest: request got: \"" + request.OuterXml + "\"", "fmHyperDentForm.cs", 398, "fmHyperDent.fmHyperDentForm.PipeManager_HandleServerXMLRequest()");
			if (SrvRequestsMtx.WaitOne(1000))
			{
				if (SrvRequests == null)
				{
					SrvRequests = new System.Collections.Generic.List<string>(10);
					SrvSyncs = new System.Collections.Generic.List<fmHyperDent.RequestResult>(10);
				}

				SrvRequests.Add(request.OuterXml);
				fmHyperDent.RequestResult sync = new fmHyperDent.RequestResult();
				lock (sync)
				{
					SrvSyncs.Add(sync);
					SrvRequestsMtx.ReleaseMutex();
					Monitor.Wait(sync);
					return @"<rv>" + sync.String + @"</rv>";
				}
			}
			// The mutex was not acquired within 1 s, so nothing was queued.
			return "0";
		}

		//////////////////////////////////////////////////////////////////////
		// Method: PipeManager_HandleServerStringRequest
		//////////////////////////////////////////////////////////////////////
		private string PipeManager_HandleServerStringRequest(string request)
		{
			// Same handshake as the XML handler, but the raw string is queued.
			new Logger("fmHyperDent.fmHyperDentForm.PipeManager_HandleServerStringRequest").Log_Trace("PipeManager_HandleServerRequest: request got: \"" + request + "\"", "fmHyperDentForm.cs", 425, "fmHyperDent.fmHyperDentForm.PipeManager_HandleServerStringRequest()");
			if (SrvRequestsMtx.WaitOne(1000))
			{
				if (SrvRequests == null)
				{
					SrvRequests = new System.Collections.Generic.List<string>(10);
					SrvSyncs = new System.Collections.Generic.List<fmHyperDent.RequestResult>(10);
				}

				SrvRequests.Add(request);
				fmHyperDent.RequestResult sync = new fmHyperDent.RequestResult();
				lock (sync)
				{
					SrvSyncs.Add(sync);
					SrvRequestsMtx.ReleaseMutex();
					Monitor.Wait(sync);
					return @"<rv>" + sync.String + @"</rv>";
				}
			}
			return "0";
		}

		#region Background process handling
		//////////////////////////////////////////////////////////////////////
		// Method: OnBackgroundProcessChanged
		//////////////////////////////////////////////////////////////////////
		private void OnBackgroundProcessChanged(WaitForProcess.BackgroundProcess status)
		{
			// While a background process runs, the timer is unhooked and stopped and the
			// interpreter suspended. Waiting for user action hooks the timer back up. Other
			// statuses change nothing.
			if (status == WaitForProcess.BackgroundProcess.running)
			{
				if (this.mTimer != null)
				{
					mTimer.Tick -= new System.EventHandler(macroTimer_Tick);
					mTimer.Stop();
				}
				if (macroInterpreter != null)
					macroInterpreter.SuspendExecution();
			}
			else if (status == WaitForProcess.BackgroundProcess.waitingForUserAction)
			{
				if (this.mTimer != null)
				{
					mTimer.Tick += new System.EventHandler(macroTimer_Tick);
					mTimer.Start();
				}
				if (macroInterpreter != null)
					macroInterpreter.ResumeExecution();
			}
		}
		#endregion

		#region Member functions
		//////////////////////////////////////////////////////////////////////
		// Methods: Fire_OpenModel & Fire_OpenObject
		//////////////////////////////////////////////////////////////////////
		public void Fire_OpenModel(string file)
		{
			// Lets interpreter code raise OpenModel and OpenObject from outside this class.
			if (OpenModel != null)
				OpenModel(file);
		}
		public void Fire_OpenObject(string file, string name)
		{
			if (OpenObject != null)
				OpenObject(file, name);
		}
		//////////////////////////////////////////////////////////////////////
		// Method: Destroy
		//////////////////////////////////////////////////////////////////////
		public void Destroy()
		{
			// Same as Dispose.
			Dispose();
		}
		#endregion

		//////////////////////////////////////////////////////////////////////
		// Method: Destructor
		//////////////////////////////////////////////////////////////////////
		~MacroHandler()
		{
			// The finalizer path passes false, so only the flag is set.
			Dispose(false);
		}

		#region Implementation of System.IDisposable
		//////////////////////////////////////////////////////////////////////
		// Method: Dispose
		//////////////////////////////////////////////////////////////////////
		//===========================================================================
		public virtual void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		//===========================================================================
		protected virtual void Dispose(bool disposing)
		{
			// A second call does nothing. The pipe manager is not disposed here;
			// ShutDownPipeManager does that.
			if (!disposed)
			{
				if (disposing)
				{
					WaitForProcess.BackgroundProcessChangedEvent -= new WaitForProcess.BackgroundProcessChangedHandler(OnBackgroundProcessChanged);

					if (this._PipeManager != null)
					{
						_PipeManager.HandleServerStringRequest -= new fmIPC.PipeServer.PipeManager.HandleServerStringRequestDelegate(PipeManager_HandleServerStringRequest);
						_PipeManager.HandleServerXMLRequest -= new fmIPC.PipeServer.PipeManager.HandleServerXMLRequestDelegate(PipeManager_HandleServerXMLRequest);
					}
					if (this.mTimer != null)
					{
						mTimer.Tick -= new System.EventHandler(this.macroTimer_Tick);
					}
				}
				disposed = true;
			}
		}
		#endregion
		private bool disposed;

	}
	#endregion

	#region Type: MacroInterpreterLite
	//////////////////////////////////////////////////////////////////////
	// type: MacroInterpreterLite
	//////////////////////////////////////////////////////////////////////
	public class MacroInterpreterLite : fmHyperDent.MacroInterpreter
	{
		//////////////////////////////////////////////////////////////////////
		// Method: Execute
		//////////////////////////////////////////////////////////////////////
		public override void Execute(XmlNode node, fmHyperDent.IHyperDentWindow hdWnd)
		{
			// Delegates directly to the base interpreter.
			base.Execute(node, hdWnd);
		}

		//////////////////////////////////////////////////////////////////////
		// Method: ExecMacrofile
		//////////////////////////////////////////////////////////////////////
		public override void ExecMacrofile(XmlNode cmdnode, fmHyperDent.IHyperDentWindow hdWnd)
		{
			// Runs the file named by the first child element called "file". The sub-interpreter
			// loads and resumes it, and any exception is swallowed. Without such a child, a null
			// path is passed to Load.
			string file = null;
			try
			{
				foreach (XmlNode node in cmdnode.ChildNodes)
				{
					if (StringUtil.EqualsNonCaseSensitive(node.Name, "file"))
					{
						file = node.InnerText;
						break;
					}
				}
				this.SubInterpreter = new MacroInterpreterLite();
				SubInterpreter.Load(file, hdWnd);
				SubInterpreter.Resume();
			}
			catch (Exception)
			{
			}
		}

		//////////////////////////////////////////////////////////////////////
		// Method: LoadParts
		//////////////////////////////////////////////////////////////////////
		public override void LoadParts(XmlNode cmdnode, fmHyperDent.IHyperDentWindow hdWnd)
		{

			// Opens every "file" or "filename" child through MacroHandler's OpenObject, using the
			// file name without its extension as the name.
			string file = null;
			try
			{
				foreach (XmlNode node in cmdnode.ChildNodes)
				{
					// Reset for each child, so non-file children do not reopen the previous path.
					file = null;
					if (StringUtil.EqualsNonCaseSensitive(node.Name, "file") ||
						StringUtil.EqualsNonCaseSensitive(node.Name, "filename"))
						file = node.InnerText;

					if (file != null)
					{
						try
						{
							string targetFile = string.Empty;
							// If the path resolves as a shortcut, its target is opened instead;
							// otherwise the path is used as given.
							if (FileSystemUtil.ResolveShortcutFile(file, ref targetFile))
							{
								file = targetFile;
							}
							// Per-file exceptions are caught here, so the remaining files are
							// still opened.
							MacroHandler.GetInstance()?.Fire_OpenObject(file, System.IO.Path.GetFileNameWithoutExtension(file));
						}
						catch (Exception)
						{
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		//////////////////////////////////////////////////////////////////////
		// Method: Calculate
		//////////////////////////////////////////////////////////////////////
		public override void Calculate(XmlNode cmdnode, fmHyperDent.IHyperDentWindow hdWnd)
		{
			// Runs tool-path calculation synchronously. A pending ResultSync is wrapped in a
			// PulseResultSink, so the command's result signals the waiting requester.
			bridaLia.Commands.RunCalculateToolpaths calcCmd =
				new bridaLia.Commands.RunCalculateToolpaths();
			calcCmd.RunSynchron = true;
			if (this.ResultSync != null)
			{
				calcCmd.CommandResultSink = new fmHyperDent.PulseResultSink(this.ResultSync);
				// Monitor.Exit requires this thread to already hold ResultSync's lock; otherwise
				// it throws SynchronizationLockException.
				System.Threading.Monitor.Exit(this.ResultSync);
				this.ResultSync = null;
			}
			// Set before CommandExe, so it is already true while the synchronous command runs.
			this.mResumeAfterCalculationEnd = true;
			hdWnd.CommandExe(calcCmd);
		}

	}
	#endregion

}
