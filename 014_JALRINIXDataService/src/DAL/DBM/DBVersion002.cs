namespace JALRINIX.DataService.DAL.DBM
{
    /// <summary>
    /// Prozeduren des ClientAliveSystems (angemeldete Programme, Scanner und Update-Sperren) und
    /// der Scan-Warteschlange TemporaryScan.
    /// </summary>
    public class DBVersion002 : DBVersionBase, IDBVersionInit
    {
        public void InitTriggers()
        {
        }

        public void InitViews()
        {
        }

        public void InitTables()
        {
        }

        public void InitProcs()
        {
        }

        public void InitUpgrade()
        {
            // Meldet ein Programm an und liefert seine Zeile; mit @KillOther werden frühere
            // Anmeldungen desselben Knotens entfernt.
            AddProc("spClientAliveSystem_GetId", @"
CREATE PROCEDURE spClientAliveSystem_GetId(@ThreadId NVARCHAR(50), @Node NVARCHAR(25), @KillOther BIT, @Scan BIT)
AS
BEGIN
  IF @KillOther = 1
    DELETE FROM ClientAliveSystem WHERE Node = @Node
  INSERT INTO ClientAliveSystem(ThreadId, Node, ClientName, Scan, Started, LastAlive)
  VALUES(@ThreadId, @Node, @Node, @Scan, GETDATE(), GETDATE())
  SELECT ClientAliveSystemId, ClientName, Node
    FROM ClientAliveSystem
   WHERE ThreadId = @ThreadId
END");

            // Liefert immer eine Zeile: die Id, solange die Anmeldung besteht, sonst NULL.
            AddProc("spClientAliveSystem_Alive", @"
CREATE PROCEDURE spClientAliveSystem_Alive(@ClientAliveSystemId BIGINT)
AS
BEGIN
  UPDATE ClientAliveSystem SET LastAlive = GETDATE() WHERE ClientAliveSystemId = @ClientAliveSystemId
  SELECT (SELECT ClientAliveSystemId FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId) AS ClientAliveSystemId
END");

            // Meldet ab; die gerade bearbeiteten Scans gehen an die Warteschlange zurück.
            AddProc("spClientAliveSystem_Die", @"
CREATE PROCEDURE spClientAliveSystem_Die(@ClientAliveSystemId BIGINT)
AS
BEGIN
  UPDATE TemporaryScan SET ClientAliveSystemId = NULL WHERE ClientAliveSystemId = @ClientAliveSystemId
  DELETE FROM ClientAliveSystem WHERE ClientAliveSystemId = @ClientAliveSystemId
  UPDATE TemporaryScanChangeset SET Changeset = Changeset + 1, Zeilen = (SELECT COUNT(*) FROM TemporaryScan)
END");

            // Entfernt Anmeldungen ohne Lebenszeichen seit fünf Minuten. Deren Scans gehen an die
            // Warteschlange zurück; mit @DeleteScans = 1 werden die nicht abgeschlossenen Scans
            // abgemeldeter Programme gelöscht.
            AddProc("spClientAliveSystem_CleanupThreads", @"
CREATE PROCEDURE spClientAliveSystem_CleanupThreads(@DeleteScans BIT)
AS
BEGIN
  DELETE FROM ClientAliveSystem WHERE LastAlive < DATEADD(minute, -5, GETDATE())
  IF @DeleteScans = 1
    DELETE FROM TemporaryScan
     WHERE ClientAliveSystemId IS NOT NULL
       AND ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem)
  ELSE
    UPDATE TemporaryScan SET ClientAliveSystemId = NULL
     WHERE ClientAliveSystemId IS NOT NULL
       AND ClientAliveSystemId NOT IN (SELECT ClientAliveSystemId FROM ClientAliveSystem)
  UPDATE TemporaryScanChangeset SET Changeset = Changeset + 1, Zeilen = (SELECT COUNT(*) FROM TemporaryScan)
END");

            // Gibt die Update-Sperren (Knoten <Node>_UPD_<Prozess>) frei; '%' gibt alle frei.
            AddProc("spClientAliveSystem_DeleteDBUpdLock", @"
CREATE PROCEDURE spClientAliveSystem_DeleteDBUpdLock(@Node NVARCHAR(25))
AS
BEGIN
  DELETE FROM ClientAliveSystem WHERE Node LIKE @Node + '_UPD_%'
END");

            AddProc("spInsTemporaryScan", @"
CREATE PROCEDURE spInsTemporaryScan(@SortOrderId INT, @QueueId INT, @ClientAliveSystemId BIGINT, @Typ NVARCHAR(10), @ImageBytes VARBINARY(MAX), @ImageBytesLowRes VARBINARY(MAX), @ImageBytesHighRes VARBINARY(MAX), @SVNr NVARCHAR(50), @RezeptNr NVARCHAR(50), @SGVignetteNr NVARCHAR(50), @NAR NVARCHAR(50), @HERNAR NVARCHAR(50), @Rotation INT)
AS
BEGIN
  INSERT INTO TemporaryScan(SortOrderId, QueueId, ClientAliveSystemId, Typ, ImageBytes, ImageBytesLowRes, ImageBytesHighRes, SVNr, RezeptNr, SGVignetteNr, NAR, HERNAR, Rotation)
  VALUES(@SortOrderId, @QueueId, @ClientAliveSystemId, @Typ, @ImageBytes, @ImageBytesLowRes, @ImageBytesHighRes, @SVNr, @RezeptNr, @SGVignetteNr, @NAR, @HERNAR, @Rotation)
  UPDATE TemporaryScanChangeset SET Changeset = Changeset + 1, Zeilen = (SELECT COUNT(*) FROM TemporaryScan)
  SELECT MAX(TemporaryScanId) AS TemporaryScanId FROM TemporaryScan
END");

            // Liefert 1, wenn der Scan danach von diesem Programm bearbeitet wird, sonst 0.
            AddProc("spClientAliveSystem_MarkTemporaryScanWithThread", @"
CREATE PROCEDURE spClientAliveSystem_MarkTemporaryScanWithThread(@ClientAliveSystemId BIGINT, @TemporaryScanId INT)
AS
BEGIN
  UPDATE TemporaryScan SET ClientAliveSystemId = @ClientAliveSystemId
   WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL
  UPDATE TemporaryScanChangeset SET Changeset = Changeset + 1, Zeilen = (SELECT COUNT(*) FROM TemporaryScan)
  SELECT COUNT(*) FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId
END");

            // Liefert 1, wenn der Scan danach wieder frei in der Warteschlange steht, sonst 0.
            AddProc("spClientAliveSystem_GiveBackTemporaryScanWithThread", @"
CREATE PROCEDURE spClientAliveSystem_GiveBackTemporaryScanWithThread(@ClientAliveSystemId BIGINT, @TemporaryScanId INT, @SortOrderId INT)
AS
BEGIN
  UPDATE TemporaryScan SET ClientAliveSystemId = NULL, SortOrderId = @SortOrderId
   WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId
  UPDATE TemporaryScanChangeset SET Changeset = Changeset + 1, Zeilen = (SELECT COUNT(*) FROM TemporaryScan)
  SELECT COUNT(*) FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId IS NULL
END");

            AddProc("spClientAliveSystem_DeleteTemporaryScanWithThread", @"
CREATE PROCEDURE spClientAliveSystem_DeleteTemporaryScanWithThread(@ClientAliveSystemId BIGINT, @TemporaryScanId INT)
AS
BEGIN
  DELETE FROM TemporaryScan WHERE TemporaryScanId = @TemporaryScanId AND ClientAliveSystemId = @ClientAliveSystemId
  UPDATE TemporaryScanChangeset SET Changeset = Changeset + 1, Zeilen = (SELECT COUNT(*) FROM TemporaryScan)
END");

            PostUpgradeUpdateDBVersion();
        }

        private void AddProc(string name, string create)
        {
            lstCreates.Add(new DBDefinition
            {
                Name = name,
                CommandDrop = "IF EXISTS(SELECT * FROM sys.procedures WHERE name = '" + name + "')\r\n  DROP PROCEDURE " + name + "\r\n",
                CommandCreate = create.Trim() + "\r\n",
            });
        }
    }
}
