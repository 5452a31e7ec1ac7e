/*
 * Holds one backup job's settings: an enabled flag, a name, a list of source paths and a type
 * string. The type is kept as text. BackupType and getBackupType map it to BACKUP_TYPE by its
 * position in SUPPORTED_BACKUP_TYPES, and any string not in that array maps to UNKNOWN.
 */
using System;
using System.Collections.Generic;

namespace RalraLin.BackupAgent
{
	public class BackupJob
	{
		#region JDF_SUPPORTED_BACKUP_TYPES

		/// <summary>
		/// The position of each entry must equal the numeric value of its enum member, because
		/// lookups cast the index straight to BACKUP_TYPE.
		/// </summary>
		static string[] SUPPORTED_BACKUP_TYPES = new string[] {
			BACKUP_TYPE.Directory.ToString(),
			BACKUP_TYPE.Microsoft_Exchange.ToString(),
			BACKUP_TYPE.Microsoft_SQL_Server.ToString(),
			BACKUP_TYPE.MSDE.ToString(),
			BACKUP_TYPE.Bare_Metal_Recovery.ToString(),
			BACKUP_TYPE.System_State.ToString(),
			BACKUP_TYPE.Microsoft_SharePoint_Services.ToString()
		};

		#endregion

		private bool enabled = true;
		private string name = "";
		private List<string> sourcePath = new List<string>();
		private string type = "";

		#region JDF_SUPPORTED_BACKUP_TYPES

		/**
		 * <summary>Gets the named BACKUP_TYPE enumerator</summary>
		 * <param name="backupType">The String version of the BACKUP_TYPE</param>
		 **/
		public static BACKUP_TYPE getBackupType(string backupType)
		{
			BACKUP_TYPE retVal = BACKUP_TYPE.UNKNOWN;

			// The match is case-sensitive. A null or unlisted name stays UNKNOWN, and the entries
			// are distinct names, so at most one index can match.
			for ( int i = 0; i < SUPPORTED_BACKUP_TYPES.Length; i++ )
			{
				if ( SUPPORTED_BACKUP_TYPES[i].Equals(backupType) )
				{
					retVal = (BACKUP_TYPE)i;
				}
			}

			return retVal;
		}

		#endregion

		#region properties

		public BACKUP_TYPE BackupType
		{
			get
			{
				BACKUP_TYPE retVal = BACKUP_TYPE.UNKNOWN;

				for ( int i = 0; i < SUPPORTED_BACKUP_TYPES.Length; i++ )
				{
					if ( SUPPORTED_BACKUP_TYPES[i].Equals(this.type) )
					{
						// An empty or unlisted type string falls through to UNKNOWN.
						return (BACKUP_TYPE)i;
					}
				}

				return retVal;
			}
			set
			{
				if ( value == BACKUP_TYPE.UNKNOWN )
				{
					this.type = "";
				}
				else
				{
					// Values outside the array other than UNKNOWN leave the type string unchanged.
					if ( (int)value >= 0 && (int)value < SUPPORTED_BACKUP_TYPES.Length )
					{
						this.type = SUPPORTED_BACKUP_TYPES[(int)value];
					}
				}
			}
		}

		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				this.enabled = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public List<string> Sources
		{
			get
			{
				return this.sourcePath;
			}
			set
			{
				// Null clears the existing list in place instead of storing null, so Sources never
				// returns null. A non-null list is stored by reference, so the caller's later
				// changes show here.
				if ( value == null )
				{
					this.sourcePath.Clear();
				}
				else
				{
					this.sourcePath = value;
				}
			}
		}

		public string Type
		{
			get
			{
				return this.type;
			}
			set
			{
				// Accepts any string, unlike BackupType; an unlisted string reads back as UNKNOWN
				// through BackupType.
				this.type = value;
			}
		}

		#endregion
	}
}
