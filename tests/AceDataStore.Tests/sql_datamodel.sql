-- The version rows of a SQL Server catalog or footprint database, the rest as in Access mode.
CREATE TABLE DataModel (ID INTEGER PRIMARY KEY AUTOINCREMENT, VERSION TEXT(32) COLLATE NOCASE, DESCRIPTION TEXT(255) COLLATE NOCASE,
  UPDATEDATE TEXT(64) COLLATE NOCASE);
INSERT INTO DataModel (VERSION, DESCRIPTION, UPDATEDATE) VALUES ('V21.0.0.1', 'Catalog Database', NULL), ('V21.0.0.1', 'Footprint Database', NULL);
