-- Installed by FrmMain.BackupToClien (through C_Data.ThucThi, which splits batches on CRLF GO CRLF,
-- so this file keeps CRLF line endings) in the chosen database before every call, and called by
-- 650_SmBackup. Backup_ToolDatabase backs the current database up to a file in the server's default
-- backup folder and returns that file as one row, column 0 varbinary(max), which the caller saves
-- on its own machine.
IF OBJECT_ID(N'dbo.Backup_ToolDatabase', N'P') IS NOT NULL
	DROP PROCEDURE dbo.Backup_ToolDatabase
GO
CREATE PROCEDURE dbo.Backup_ToolDatabase
AS
BEGIN
	SET NOCOUNT ON

	DECLARE @db sysname, @dir nvarchar(4000), @file nvarchar(4000), @sql nvarchar(max)
	SET @db = DB_NAME()

	-- The server's default backup folder, as the server's setup recorded it.
	EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer', N'BackupDirectory', @dir OUTPUT

	SET @file = @dir + CASE WHEN RIGHT(@dir, 1) = N'\' THEN N'' ELSE N'\' END + @db + N'_Backup_ToolDatabase.bak'

	-- WITH INIT: the file is reused on each call and must hold this backup only.
	BACKUP DATABASE @db TO DISK = @file WITH INIT

	-- OPENROWSET(BULK ...) takes only a literal path, so the statement is built with the path quoted.
	SET @sql = N'SELECT BulkColumn FROM OPENROWSET(BULK N''' + REPLACE(@file, N'''', N'''''') + N''', SINGLE_BLOB) AS b'
	EXEC (@sql)
END
