-- The HL7 export rows that SolraNix's ExportHl7Messages reads (SolraNix.Export.cs), in the service's
-- database: GetPatTrackAndUpdateStopRow(n) returns up to n rows not yet exported, oldest first;
-- UpdateExportedHL7Messages(n) marks the same rows exported.
CREATE TABLE IF NOT EXISTS pattrack (
  Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  TimeIn DATETIME NOT NULL,
  TimeOut DATETIME NOT NULL,
  InMethod VARCHAR(64) NULL,
  OutMethod VARCHAR(64) NULL,
  OutTimeStart DATETIME NULL,
  TripDuration VARCHAR(32) NULL,
  InUserID VARCHAR(64) NULL,
  OutTechID VARCHAR(64) NULL,
  OutTimeEnd DATETIME NULL,
  HL7messageType VARCHAR(16) NULL,
  PtId VARCHAR(64) NULL,
  TransId VARCHAR(64) NULL,
  HL7Message TEXT NULL,
  Exported TINYINT(1) NOT NULL DEFAULT 0
);

DROP PROCEDURE IF EXISTS GetPatTrackAndUpdateStopRow;
DROP PROCEDURE IF EXISTS UpdateExportedHL7Messages;
DELIMITER //
CREATE PROCEDURE GetPatTrackAndUpdateStopRow(IN maxRows INT)
BEGIN
  SELECT TimeIn, TimeOut, InMethod, OutMethod, OutTimeStart, TripDuration, InUserID, OutTechID, OutTimeEnd,
         HL7messageType, PtId, TransId, HL7Message
  FROM pattrack WHERE Exported = 0 ORDER BY Id LIMIT maxRows;
END //
CREATE PROCEDURE UpdateExportedHL7Messages(IN maxRows INT)
BEGIN
  UPDATE pattrack SET Exported = 1 WHERE Exported = 0 ORDER BY Id LIMIT maxRows;
END //
DELIMITER ;
