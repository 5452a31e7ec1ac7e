/*
 * Runs a batch backup from the console. It creates a BackupAgent, subscribes handlers to the agent
 * and to its BackupState events, calls performBatch, and always disposes the agent. The handlers
 * write progress to Trace and use indent levels to nest states and operations under jobs. They
 * copy errors, warnings, job changes and state changes into the Windows event log under
 * Program.EVENT_APPLICATION_NAME.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using RalraLin.BackupAgent;
using RalraLin.BackupAgent.vss;
using RalraLin.BackupAgent.vss.Events;

namespace RalraLin.BackupAgent
{
	class BatchConsole
	{
		void agent_Error(object source, string message, params object[] args)
		{
			string eventMessage = String.Format("Vss agent error: [Source: {0}; Message: {1}]"
				, source
				, message
			);

			// args[0] is read without a length check, so callers must pass at least one argument,
			// and a non-null first argument must be an Exception or the cast throws.
			Exception except = (args[0] != null) ? (Exception) args[0] : null;

			Trace.Indent();
			Trace.WriteLine(eventMessage);

			if ( except != null )
			{
				Trace.WriteLine("Stack trace: ");
				// The stack trace is split on CR and LF with empty pieces dropped, so each frame
				// becomes its own trace line.
				foreach ( string line in except.StackTrace.Split(new char[]{'\r','\n'}, StringSplitOptions.RemoveEmptyEntries) )
				{
					Trace.WriteLine(line);
				}
			}

			Trace.Unindent();

			logEvent(EventLogEntryType.Error, eventMessage);
		}

		void agent_EstimatedTime(object source, double bytesPerSecond, double timeDifference, long fileSize)
		{
			// Bytes per second is truncated to a long before formatting.
			Trace.WriteLine(String.Format("\tCompleted in {0} @ {1}/sec", Util.getTimeString(timeDifference), Util.getSizeString((long)bytesPerSecond)));
		}

		void agent_VssWarning(object source, string message, params object[] args)
		{
			string eventMessage = String.Format("Vss agent warning: {0}", message);

			Trace.Indent();
			Trace.WriteLine(eventMessage);
			Trace.Unindent();

			logEvent(EventLogEntryType.Warning, eventMessage);
		}

		void BackupState_JobChanged(string previous, string changed)
		{
			string message = String.Format("Starting backup job: {0}", changed);

			// Unindent first closes the previous job's indentation; an empty job name only
			// unindents and logs nothing.
			Trace.Unindent();

			if ( changed.Length > 0 )
			{
				Trace.WriteLine(message);
				Trace.Indent();

				logEvent(EventLogEntryType.Information, message);
			}
		}

		void BackupState_JobDescriptionChanged(string previous, string changed)
		{
			string message = String.Format("Job description: {0}", changed);

			Trace.WriteLine(message);
			logEvent(EventLogEntryType.Information, message);
		}

		void BackupState_MaxOperationsChanged(int rangeValue, int maxRangeValue)
		{
		}

		void BackupState_MaxStatesChanged(int rangeValue, int maxRangeValue)
		{
		}

		void BackupState_OperationChanged(string previous, string changed)
		{
			Trace.WriteLine(changed);
		}

		void BackupState_StateChanged(string previous, string changed)
		{
			// Same pattern per state, so operation lines printed by BackupState_OperationChanged
			// appear one level deeper than their state.
			Trace.Unindent();
			if ( changed.Length > 0 )
			{
				Trace.WriteLine(changed);
				Trace.Indent();

				logEvent(EventLogEntryType.Information, changed);
			}
		}

		void logEvent(EventLogEntryType type, string message)
		{
			// The event source is created on first use, with the log category from Program, before
			// any entry is written.
			if ( !EventLog.SourceExists(Program.EVENT_APPLICATION_NAME) )
			{
				EventLog.CreateEventSource(Program.EVENT_APPLICATION_NAME, Program.EVENT_LOG_CATEGORY);
			}

			// Ids by entry type: Information 500, Error 501, FailureAudit 502, SuccessAudit 503,
			// Warning 504; any other type keeps 500.
			int eventId = 500;

			switch ( type )
			{
			case EventLogEntryType.Error:
				eventId = 501;
				break;
			case EventLogEntryType.Warning:
				eventId = 504;
				break;
			case EventLogEntryType.Information:
				eventId = 500;
				break;
			case EventLogEntryType.SuccessAudit:
				eventId = 503;
				break;
			case EventLogEntryType.FailureAudit:
				eventId = 502;
				break;
			}

			EventLog.WriteEntry(Program.EVENT_APPLICATION_NAME, message, type, eventId, 1);
		}

		public void runConsole()
		{
			BackupAgent agent = null;
			try
			{
				agent = new BackupAgent();

				setupListeners(agent);

				agent.performBatch();
			}
			catch ( Exception e )
			{
				// The placeholders are out of order on purpose: the exception type prints first,
				// then the message, then the stack trace.
				Trace.WriteLine(String.Format("Unexpected Exception: {2}:{0}\nStack Trace:\n{1}", e.Message, e.StackTrace, e.GetType()));
			}
			finally
			{
				// Runs after success or failure. If the constructor threw, agent is still null and
				// nothing is disposed.
				if ( agent != null )
				{
					agent.Dispose();
					agent = null;
				}
			}
		}

		/// <summary>
		/// Called before performBatch so that handlers see events raised from the start of the run.
		/// </summary>
		void setupListeners(BackupAgent agent)
		{
			agent.Error += new VssWarningHandler(agent_Error);
			agent.VssWarning += new VssWarningHandler(agent_VssWarning);

			agent.BackupState.JobChanged += new StringChangeNotification(BackupState_JobChanged);
			agent.BackupState.JobDescriptionChanged += new StringChangeNotification(BackupState_JobDescriptionChanged);
			agent.BackupState.MaxOperationsChanged += new RangeChangeNotification(BackupState_MaxOperationsChanged);
			agent.BackupState.MaxStatesChanged += new RangeChangeNotification(BackupState_MaxStatesChanged);
			agent.BackupState.OperationChanged += new StringChangeNotification(BackupState_OperationChanged);
			agent.BackupState.StateChanged += new StringChangeNotification(BackupState_StateChanged);

			agent.EstimatedTime += new EstimatedTimeHandler(agent_EstimatedTime);
		}
	}
}
