namespace RalraLin.BackupAgent
{
	/// <summary>
	/// The kinds of backup job. BackupJob casts an index of its name list to this enum, so the
	/// order of the values must follow that list; UNKNOWN comes last.
	/// </summary>
	public enum BACKUP_TYPE
	{
		Directory,
		Microsoft_Exchange,
		Microsoft_SQL_Server,
		MSDE,
		Bare_Metal_Recovery,
		System_State,
		Microsoft_SharePoint_Services,
		UNKNOWN
	}
}
