-- The PostgreSQL schema of the Lannera Afx database: every schema in one database. Names are
-- unquoted, so PostgreSQL keeps them lower-case; the models keep the SQL Server names and the
-- provider lower-cases them. Procedures are functions, called as SELECT * FROM schema.fn(...).
SET client_min_messages = warning;
CREATE SCHEMA Security;
CREATE SCHEMA Audit;
CREATE SCHEMA Crm;
CREATE SCHEMA Doc;
CREATE SCHEMA Form;
CREATE SCHEMA System;

CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT LOCALTIMESTAMP';

-- System settings
CREATE TABLE System.Settings (
  SettingID serial PRIMARY KEY, Name text NOT NULL UNIQUE, Value text);
CREATE FUNCTION System.Fn_GetSettingValue(SettingName text) RETURNS text LANGUAGE sql STABLE AS
  'SELECT Value FROM System.Settings WHERE Name = SettingName';

-- Users
CREATE TABLE Security.Users (
  UserID bigserial PRIMARY KEY, UserStatusID int2 NOT NULL DEFAULT 1, EntityID int4, ItemID text,
  LastName text, FirstName text, FullName text, KnownAs text, Email text, NTAccount text, Cell text,
  IsPasswordExpired bool NOT NULL DEFAULT false, PasswordDate timestamp NOT NULL DEFAULT getdate(),
  PasswordHash text, PasswordSalt text, PasswordChallenge text, PasswordQuestion text,
  PasswordAnswerHash text, PasswordAnswerSalt text, PasswordAnswerChallenge text, FingerprintTemplate bytea,
  CreatedByID int8 NOT NULL DEFAULT 1, CreatedDate timestamp NOT NULL DEFAULT getdate(),
  UpdatedByID int8 NOT NULL DEFAULT 1, UpdatedDate timestamp NOT NULL DEFAULT getdate());
INSERT INTO Security.Users (LastName, FirstName, FullName, KnownAs, NTAccount)
  VALUES ('System', 'System', 'System', 'System', 'system');

-- The ID of the user signed in under this name (compared without case), or null.
CREATE FUNCTION Security.Fn_GetUserID(UserName text) RETURNS int8 LANGUAGE sql STABLE AS
  'SELECT UserID FROM Security.Users WHERE lower(NTAccount) = lower(UserName) AND UserStatusID = 1';

-- Audits
CREATE TABLE Audit.Sources (SourceID int2 PRIMARY KEY, Name text NOT NULL UNIQUE, IsCancelled bool NOT NULL DEFAULT false);
CREATE TABLE Audit.Actions (ActionID int2 PRIMARY KEY, Name text NOT NULL UNIQUE, IsCancelled bool NOT NULL DEFAULT false);
INSERT INTO Audit.Sources VALUES (1, 'Application', false), (2, 'Database', false), (3, 'Service', false);
INSERT INTO Audit.Actions VALUES (1, 'Created', false), (2, 'Updated', false), (3, 'Deleted', false), (4, 'Viewed', false);
CREATE TABLE Audit.History (
  HistoryID bigserial PRIMARY KEY, SourceID int2 NOT NULL REFERENCES Audit.Sources, ActionID int2 NOT NULL REFERENCES Audit.Actions,
  Description text, IsCritical bool NOT NULL, IsException bool NOT NULL, EntityID int4, ItemID int8,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate());
CREATE VIEW Audit.Vw_Audits AS
  SELECT h.SourceID, h.ActionID, h.EntityID, h.ItemID, s.Name AS Source, a.Name AS Action, h.Description,
         h.IsCritical, h.IsException, h.HistoryID, u.KnownAs AS AuditUser, h.CreatedDate AS AuditDate, h.CreatedByID
  FROM Audit.History h JOIN Audit.Sources s ON s.SourceID = h.SourceID JOIN Audit.Actions a ON a.ActionID = h.ActionID
  JOIN Security.Users u ON u.UserID = h.CreatedByID;

-- Writes one audit entry; the source and action are given by name.
CREATE FUNCTION Audit.Pr_WriteEntryByID(UserID int8, Source text, Action text, Description text, IsCritical bool,
    IsException bool, EntityID int8, ItemID int8) RETURNS void LANGUAGE plpgsql AS $$
DECLARE vSourceID int2; vActionID int2;
BEGIN
  SELECT s.SourceID INTO vSourceID FROM Audit.Sources s WHERE s.Name = Source;
  SELECT a.ActionID INTO vActionID FROM Audit.Actions a WHERE a.Name = Action;
  IF vSourceID IS NULL OR vActionID IS NULL THEN
    RAISE EXCEPTION 'Unknown audit source % or action %', Source, Action;
  END IF;
  INSERT INTO Audit.History (SourceID, ActionID, Description, IsCritical, IsException, EntityID, ItemID, CreatedByID)
  VALUES (vSourceID, vActionID, Description, IsCritical, IsException, EntityID, ItemID, UserID);
END $$;

-- Comments
CREATE TABLE Crm.Comments (
  CommentID bigserial PRIMARY KEY, EntityID int4 NOT NULL, ItemID int8 NOT NULL, Comment text,
  IsCancelled bool NOT NULL DEFAULT false,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate(),
  UpdatedByID int8 NOT NULL REFERENCES Security.Users, UpdatedDate timestamp NOT NULL DEFAULT getdate());

-- The new comment's ID, or -1 when the user is not known.
CREATE FUNCTION Crm.Pr_CommentCreate(EntityID int4, ItemID int8, Comment text, CommentByUserName text)
RETURNS int8 LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(CommentByUserName); vID int8;
BEGIN
  IF vUserID IS NULL THEN RETURN -1; END IF;
  INSERT INTO Crm.Comments (EntityID, ItemID, Comment, CreatedByID, UpdatedByID)
  VALUES (EntityID, ItemID, Comment, vUserID, vUserID) RETURNING CommentID INTO vID;
  RETURN vID;
END $$;

-- True when a comment that is not cancelled was changed by a known user.
CREATE FUNCTION Crm.Pr_CommentUpdate(CommentID int8, Comment text, CommentByUserName text)
RETURNS bool LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(CommentByUserName);
BEGIN
  IF vUserID IS NULL THEN RETURN false; END IF;
  UPDATE Crm.Comments c SET Comment = Pr_CommentUpdate.Comment, UpdatedByID = vUserID, UpdatedDate = getdate()
  WHERE c.CommentID = Pr_CommentUpdate.CommentID AND NOT c.IsCancelled;
  RETURN FOUND;
END $$;

CREATE FUNCTION Crm.Pr_CommentDelete(CommentID int8, CommentByUserName text)
RETURNS bool LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(CommentByUserName);
BEGIN
  IF vUserID IS NULL THEN RETURN false; END IF;
  UPDATE Crm.Comments c SET IsCancelled = true, UpdatedByID = vUserID, UpdatedDate = getdate()
  WHERE c.CommentID = Pr_CommentDelete.CommentID AND NOT c.IsCancelled;
  RETURN FOUND;
END $$;
