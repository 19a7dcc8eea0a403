/*
 * Wraps the Unity user-reporting client so the game can collect and send one bug report at a time.
 * The constructor configures the client and creates a persistent GameObject hosting a coroutine
 * component, which `Tick` restarts with the updater every frame. `BeginBugReport` creates the
 * report asynchronously, and the setters write straight into it, so they must wait until the
 * returned Async completes. Custom fields and attachments are buffered in dictionaries and copied
 * into the report only at submit time. `EndBugReport` either discards the report or submits it,
 * and both paths clear the report and attachments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using Zenject;
using System.Linq;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Client;
using Unity.Cloud.UserReporting.Plugin;
using Fennelia.BugReporter;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.Menu.BugReporting
{
	/// <summary>
	/// This class handles the general operations of bug reporting. i.e Start report, End report, create screenshot... etc.
	/// It composites itself with a <see cref="UnityUserReportingUpdater"/> to capture screenshot during the bug reporting.
	/// It handles the configuration of communication between unity user reporting and unity cloud bug reports.
	/// </summary>
	public class BugReporter : IBugReporter, IInitializable, ITickable, IDisposable
	{
		public enum AttachmentType
		{
			PlainText,
			GZipFile,
			Json
		}

		public Action OnReportAboutToEnd { get; set; }

		/// <summary>
		/// True only after the `CreateUserReport` callback in `BeginBugReport` has stored the
		/// report, and false again once it is cancelled or its send callback has run.
		/// </summary>
		public bool IsCurrentlyReporting => _currentReport != null;

		public Texture2D Screenshot
		{
			get
			{
				// Null when no report exists or its thumbnail has no data; a new texture is built
				// on every read.
				string base64ImageString = _currentReport?.Thumbnail.DataBase64;
				if( !string.IsNullOrEmpty( base64ImageString ) )
				{
					// `LoadImage` resizes this 1x1 placeholder to the decoded image's real size.
					var bugReportScreenshotAsTexture2D = new Texture2D( 1, 1 );
					_ = bugReportScreenshotAsTexture2D.LoadImage( Convert.FromBase64String( base64ImageString ) );
					return bugReportScreenshotAsTexture2D;
				}

				return null;
			}
			set
			{
				string screenshotAsBase64 = Convert.ToBase64String( value.EncodeToPNG() );
				// The thumbnail is read into a local, changed and written back, so the report
				// keeps the new data even if the property hands out a copy.
				var thumbnail = _currentReport.Thumbnail;
				thumbnail.DataBase64 = screenshotAsBase64;
				_currentReport.Thumbnail = thumbnail;
				// The thumbnail becomes the report's only screenshot, in line with
				// `MaximumScreenshotCount = 1` in the constructor.
				_currentReport.Screenshots.Clear();
				_currentReport.Screenshots.Add( thumbnail );
			}
		}

		private readonly IAsyncTaskProcessor _taskProcessor;
		private const string DescriptionKey = "Description";
		private UnityUserReportingUpdater _unityBugReportingUpdater;
		private BugReporterCoroutiner _coroutiner;

		private string _lastKnownStackTrace;
		private UserReport _currentReport;
		/// <summary>
		/// Custom name/value pairs, upserted by key; cleared at the start of each report, not at
		/// its end.
		/// </summary>
		private Dictionary<string, string> _reportFields = new();
		/// <summary>
		/// Attachments keyed by file name, so adding the same name twice keeps only the later one;
		/// cleared when a report ends.
		/// </summary>
		private Dictionary<string, UserReportAttachment> _attachments = new();

		[Inject]
		public BugReporter( IAsyncTaskProcessor taskProcessor, byte[][] buildSettings )
		{
			_taskProcessor = taskProcessor;

			var coroutinerContainer = new GameObject( "BugReporter Updater" );
			// Kept across scene loads so the coroutine component outlives the scene that created
			// the reporter.
			UnityEngine.Object.DontDestroyOnLoad( coroutinerContainer );
			_coroutiner = coroutinerContainer.AddComponent<BugReporterCoroutiner>();

			UnityUserReporting.Configure( new UserReportingClientConfiguration()
			{
				MaximumEventCount = 50,
				MaximumMeasureCount = 100,
				FramesPerMeasure = 30,
				MaximumScreenshotCount = 1
			}, buildSettings );
			_unityBugReportingUpdater = new UnityUserReportingUpdater();
		}

		public void Initialize()
		{
			if( Application.isPlaying && UnityEngine.Object.FindObjectOfType<EventSystem>() == null )
			{
				var eventSystemCreation = new GameObject( "EventSystem" );
				_ = eventSystemCreation.AddComponent<EventSystem>();
				_ = eventSystemCreation.AddComponent<InputSystemUIInputModule>();
			}

			// Turned off on the shared client once the DI container initializes this reporter.
			UnityUserReporting.CurrentClient.IsSelfReporting = false;
		}

		public void Tick()
		{
			// The updater is reset and handed back to the coroutine component once per tick, so
			// the capture work it does restarts every frame.
			_unityBugReportingUpdater.Reset();
			_coroutiner.BeginCoroutine( _unityBugReportingUpdater );
		}

		public void Dispose()
		{
			// Makes repeated `Dispose` calls do nothing.
			if( _coroutiner == null )
			{
				return;
			}

			UnityEngine.Object.Destroy( _coroutiner.gameObject );
			_coroutiner = null;
		}

		public Async BeginBugReport()
		{
			var returnAsync = new Async();

			_reportFields.Clear();
			// Requests a 1280x720 screenshot before the report is created; the empty callback
			// means the screenshot is used only through the client.
			UnityUserReporting.CurrentClient.TakeScreenshot( 1280, 720, ( UserReportScreenshot s ) => { } );

			UnityUserReporting.CurrentClient.CreateUserReport( ( UserReport br ) =>
			 {
			// Store basic build information in the report.
			_currentReport = br;
				 _currentReport.GameVersion = Application.version;

			returnAsync.Complete();
			 } );

			return returnAsync;
		}

		public void SetTitle( string title )
		{
			_currentReport.Summary = title;
		}

		public string GetTitle()
		{
			return _currentReport.Summary;
		}

		public void SetExpectedResult( string expectedResult )
		{
			_currentReport.ExpectedResult = expectedResult;
		}

		public void SetActualResult( string actualResult )
		{
			_currentReport.ActualResult = actualResult;
		}

		public void SetOccurrence( BugReportOccurrence occurrence )
		{
			_currentReport.Occurrence = occurrence;
		}

		public void SetReportStrength( BugReportStrength strength )
		{
			_currentReport.ReportStrength = strength;
		}

		public void SetSeverity( BugReportSeverity severity )
		{
			_currentReport.Severity = severity;
		}

		public void SetGitBranch( string gitBranch )
		{
			_currentReport.GitBranchName = gitBranch;
		}

		public void SetBetaName( string betaName )
		{
			_currentReport.BetaName = betaName;
		}

		public void SetContactEmail( string contactEmail )
		{
			_currentReport.ContactEmail = contactEmail;
		}

		public void SetStoreFront( string storeFront )
		{
			_currentReport.StoreFront = storeFront;
		}

		public void SetLanguage( string language )
		{
			_currentReport.Language = language;
		}

		public void SetNotesAndReproductionSteps( string description )
		{
			_currentReport.NotesAndReproductionSteps = description;
		}

		public void SetExceptionStackTrace( string stackTrace )
		{
			_lastKnownStackTrace = stackTrace;
		}

		public string GetExceptionStackTrace()
		{
			return _lastKnownStackTrace;
		}
		/// <summary>
		/// Overwrites an existing key, so the last value set for a name is the one sent.
		/// </summary>
		public void SetReportField( string key, string value )
		{
			if( _reportFields.ContainsKey( key ) )
			{
				_reportFields[ key ] = value;
			}
			else
			{
				_reportFields.Add( key, value );
			}
		}

		public void AddAttachment( string fileName, AttachmentType type, byte[] content )
		{
			// Maps the attachment type to a MIME type; any value outside the three named cases
			// falls back to plain text.
			string mimeType = null;
			switch( type )
			{
				case AttachmentType.PlainText:
					mimeType = "text/plain";
					break;
				case AttachmentType.Json:
					mimeType = "application/json";
					break;
				case AttachmentType.GZipFile:
					mimeType = "application/gzip";
					break;
				default:
					mimeType = "text/plain";
					break;
			}

			var attachment = new UserReportAttachment( fileName, mimeType, content );
			if( _attachments.ContainsKey( fileName ) )
			{
				_attachments[ fileName ] = attachment;
			}
			else
			{
				_attachments.Add( fileName, attachment );
			}
		}

		public Async< EndBugReportPayload > EndBugReport( bool didCancel )
		{
			if( didCancel )
			{
				_currentReport = null;
				_attachments.Clear();
				// Cancelling completes at once with `Success` false and `DidCancel` true, and
				// nothing is sent.
				return Async.MakePrecompleted( new EndBugReportPayload()
				{
					Success = false,
					DidCancel = true,
					ErrorMessage = null,
				} );
			}

			// The stack trace is kept outside the report so it can be set before the report
			// exists; it is copied in only here.
			_currentReport.ExceptionStackTrace = _lastKnownStackTrace;
			// Runs before fields and attachments are copied in `SubmitBugReport`, so handlers can
			// still call `SetReportField` or `AddAttachment` and have them included.
			OnReportAboutToEnd?.Invoke();

			var returnAsync = new Async< EndBugReportPayload >();
			SubmitBugReport( returnAsync );
			return returnAsync;
		}

		private void SubmitBugReport( Async< EndBugReportPayload > returnAsync )
		{
			// Buffered fields are appended to the report's own field list.
			foreach( var keyValuePair in _reportFields )
			{
				var namedValue = new UserReportNamedValue();
				namedValue.Name = keyValuePair.Key;
				namedValue.Value = keyValuePair.Value;
				_currentReport.Fields.Add( namedValue );
			}

			foreach( var keyValuePair in _attachments )
			{
				_currentReport.Attachments.Add( keyValuePair.Value );
			}

			UnityUserReporting.CurrentClient.SendUserReport( _currentReport, ( bool success, UserReport sentReport ) =>
			 {
				// Stays empty on success.
				string errorMessage = string.Empty;
				if (!success)
				{
					// On failure, the message is built from the client's warning and error events
					// with duplicates removed, one per line; e.g. events "Timeout", "Timeout",
					// "403" give "Timeout\n403\n".
					var distinctHappenedErrorEvents = UnityUserReporting.CurrentClient.Events
					   .Where(x => x.Level == UserReportEventLevel.Warning || x.Level == UserReportEventLevel.Error)
					   .Select(x => x.Message).Distinct();

					foreach (var errorMessageEvent in distinctHappenedErrorEvents)
					{
						errorMessage += $"{errorMessageEvent}\n";
					}
				}

				// Cleared only after the send finishes, so `IsCurrentlyReporting` stays true while
				// the upload is in progress.
				_currentReport = null;
				_attachments.Clear();
				returnAsync.Complete(new EndBugReportPayload()
				{
					Success = success,
					DidCancel = false,
					ErrorMessage = errorMessage,
				});
			}, taskProcessor: _taskProcessor );
		}
	}
}
