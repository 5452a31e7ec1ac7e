/*
 * Tracks backup progress as job name and description, a state counter with its range, an operation
 * counter within the current state, and the file being copied, and raises an event on each change.
 * Only the internal setters write these values. setJobName resets the state description and state
 * range. Each setStateDescription resets the operation range to 0/0, so operation counts start
 * again in every state. String events pass the old value, then the new one, and fire before the
 * field is updated; range events pass the value and maximum after clamping.
 */
namespace RalraLin.BackupAgent
{
	public delegate void StringChangeNotification(string previous, string changed);
	public delegate void RangeChangeNotification(int rangeValue, int maxRangeValue);

	public class BackupAgentStateInfo
	{
		public event StringChangeNotification CurrentFileChanged;
		public event StringChangeNotification JobChanged;
		public event StringChangeNotification JobDescriptionChanged;
		public event RangeChangeNotification MaxOperationsChanged;
		public event RangeChangeNotification MaxStatesChanged;
		public event StringChangeNotification OperationChanged;
		public event StringChangeNotification StateChanged;

		internal string currentDestinationFile;
		/// <summary>
		/// -1 means no operation has been counted yet; setOperationDescription turns any value
		/// below 1 into 1.
		/// </summary>
		internal int currentOperationCount = -1;
		internal string currentSourceFile;
		/// <summary>
		/// Stays -1 only until a state range is set, which forces it to at least 0.
		/// </summary>
		private int currentState = -1;
		private string jobDescription;
		private string jobName;
		internal int maxOperationCount = -1;
		private int maxStates = -1;
		private string operationDescription;
		private string stateDescription;

		internal BackupAgentStateInfo()
		{
		}

		internal void setCurrentFile(string source, string destination)
		{
			currentSourceFile = source;
			currentDestinationFile = destination;

			// Unlike the other string events, the two arguments are the source and destination
			// paths, not the previous and new value.
			if ( CurrentFileChanged != null ) { CurrentFileChanged(source, destination); }
		}

		internal void setJobDescription(string description)
		{
			// Raised before the assignment so handlers receive the old description as the previous
			// value.
			if ( JobDescriptionChanged != null ) { JobDescriptionChanged(jobDescription, description); }
			jobDescription = description;
		}

		internal void setJobName(string name)
		{
			if ( JobChanged != null ) { JobChanged(jobName, name); }
			jobName = name;

			//	we're going to be doing a new job
			//	state and operation counters
			//	should be reset
			setStateDescription("");
			// Order matters: setStateDescription("") runs while the old state range is still set,
			// so it may advance the old counter and raises StateChanged with an empty string; only
			// then is the range cleared to 0/0.
			setStateRange(0, 0);
		}

		internal void setOperationDescription(string description)
		{
			setOperationDescription(description, true);
		}

		/// <summary>
		/// Passing false changes the text and raises OperationChanged without touching the counter.
		/// </summary>
		internal void setOperationDescription(string description, bool incrementCount)
		{
			if ( incrementCount )
			{
				// Example: a count of -1 or 0 becomes 1, and 3 becomes 4, so the first described
				// operation is number 1.
				if ( currentOperationCount < 1 )
				{
					currentOperationCount = 1;
				}
				else
				{
					++currentOperationCount;
				}
			}

			if ( OperationChanged != null ) { OperationChanged(operationDescription, description); }
			operationDescription = description;
		}

		internal void setOperationRange(int operation, int maxOperation)
		{
			maxOperationCount = maxOperation;

			// A maximum of zero or less forces both values to 0 and discards the given operation;
			// for example (5, -2) gives 0/0.
			if ( maxOperationCount > 0 )
			{
				currentOperationCount = operation;
			}
			else
			{
				maxOperationCount = 0;
				currentOperationCount = 0;
			}

			if ( MaxOperationsChanged != null ) { MaxOperationsChanged(currentOperationCount, maxOperationCount); }
		}

		internal void setStateDescription(string description)
		{
			// The counter advances only while a positive range is set; after setStateRange(0, 3)
			// the first description makes it 1 and the next makes it 2. The below-zero branch
			// applies only if a negative state was given with a positive maximum.
			if ( maxStates > 0 )
			{
				if ( currentState < 0 )
				{
					currentState = 0;
				}
				else
				{
					++currentState;
				}
			}

			// Every new state clears the operation range and raises MaxOperationsChanged(0, 0).
			setOperationRange(0, 0);

			if ( StateChanged != null ) { StateChanged(stateDescription, description); }
			stateDescription = description;
		}

		internal void setStateRange(int state, int maxState)
		{
			maxStates = maxState;

			// Same clamping as setOperationRange: a non-positive maximum gives 0/0.
			if ( maxStates > 0 )
			{
				currentState = state;
			}
			else
			{
				maxStates = 0;
				currentState = 0;
			}

			if ( MaxStatesChanged != null ) { MaxStatesChanged(currentState, maxStates); }
		}

		public int CurrentOperationCount
		{
			get
			{
				return currentOperationCount;
			}
		}

		public int MaxOperationCount
		{
			get
			{
				return maxOperationCount;
			}
		}
	}
}
