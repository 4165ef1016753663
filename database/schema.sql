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

-- Correspondence
CREATE TABLE Crm.MessageTypes (MessageTypeID int2 PRIMARY KEY, Description text NOT NULL);
INSERT INTO Crm.MessageTypes VALUES (1, 'Email'), (2, 'Sms');
CREATE TABLE Crm.MessageTemplates (
  MessageTemplateID serial PRIMARY KEY, Description text, Subject text, Message text, RecipientSqlScript text,
  DatasetSqlScript text, IsSystemTemplate bool NOT NULL DEFAULT false, IsCancelled bool NOT NULL DEFAULT false);
CREATE TABLE Crm.Messages (
  MessageID bigserial PRIMARY KEY, MessageTypeID int2 NOT NULL REFERENCES Crm.MessageTypes, EntityID int4, ItemID int8,
  Sender text, Recipients text, CC text, BCC text, Subject text, Message text, IsHtml bool NOT NULL DEFAULT false,
  SentDate timestamp, Retries int4 NOT NULL DEFAULT 0, IsCancelled bool NOT NULL DEFAULT false,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate(),
  UpdatedByID int8 NOT NULL REFERENCES Security.Users, UpdatedDate timestamp NOT NULL DEFAULT getdate());
CREATE TABLE Crm.MessageAttachments (
  MessageAttachmentID bigserial PRIMARY KEY, MessageID int8 NOT NULL REFERENCES Crm.Messages, ContentBLOB bytea,
  MimeType text, Size int8, Name text, Ext text,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate());

-- The new message's ID (sent from the user's address), or -1 when the user is not known.
CREATE FUNCTION Crm.Pr_MessageCreate(EntityID int4, ItemID int8, MessageTypeID int2, Recipients text, CC text, BCC text,
    Subject text, Message text, IsHtml bool, MessageByUserName text) RETURNS int8 LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(MessageByUserName); vID int8;
BEGIN
  IF vUserID IS NULL THEN RETURN -1; END IF;
  INSERT INTO Crm.Messages (MessageTypeID, EntityID, ItemID, Sender, Recipients, CC, BCC, Subject, Message, IsHtml, CreatedByID, UpdatedByID)
  SELECT $3, $1, $2, u.Email, $4, $5, $6, $7, $8, $9, vUserID, vUserID FROM Security.Users u WHERE u.UserID = vUserID RETURNING Messages.MessageID INTO vID;
  RETURN vID;
END $$;

CREATE FUNCTION Crm.Pr_MessageUpdate(MessageID int8, Recipients text, CC text, BCC text, Subject text, Message text,
    MessageByUserName text) RETURNS bool LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(MessageByUserName);
BEGIN
  IF vUserID IS NULL THEN RETURN false; END IF;
  UPDATE Crm.Messages m SET Recipients = $2, CC = $3, BCC = $4, Subject = $5, Message = $6, UpdatedByID = vUserID, UpdatedDate = getdate()
  WHERE m.MessageID = $1 AND NOT m.IsCancelled;
  RETURN FOUND;
END $$;

CREATE FUNCTION Crm.Pr_MessageDelete(MessageID int8, MessageByUserName text) RETURNS bool LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(MessageByUserName);
BEGIN
  IF vUserID IS NULL THEN RETURN false; END IF;
  UPDATE Crm.Messages m SET IsCancelled = true, UpdatedByID = vUserID, UpdatedDate = getdate()
  WHERE m.MessageID = $1 AND NOT m.IsCancelled;
  RETURN FOUND;
END $$;

CREATE FUNCTION Crm.Pr_MessageCreateAttachment(MessageID int8, CreatedByID int8, ContentBLOB bytea, MimeType text,
    Size int8, Name text, Ext text) RETURNS void LANGUAGE sql AS
  'INSERT INTO Crm.MessageAttachments (MessageID, CreatedByID, ContentBLOB, MimeType, Size, Name, Ext) VALUES ($1, $2, $3, $4, $5, $6, $7)';

-- Notifications
CREATE TABLE Crm.NotificationCategories (
  NotificationCategoryID int2 PRIMARY KEY, Description text, CssClass text, IsCancelled bool NOT NULL DEFAULT false);
INSERT INTO Crm.NotificationCategories VALUES (1, 'Information', 'info', false), (2, 'Warning', 'warning', false), (3, 'Error', 'error', false);
CREATE TABLE Crm.Notifications (
  NotificationID bigserial PRIMARY KEY, NotificationCategoryID int2 NOT NULL REFERENCES Crm.NotificationCategories,
  UserID int8 NOT NULL REFERENCES Security.Users, EntityID int4, ItemID int8, Notification text,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate(),
  ReadByID int8 REFERENCES Security.Users, ReadDate timestamp);
CREATE VIEW Crm.Vw_Notifications AS
  SELECT n.NotificationID, n.NotificationCategoryID, n.UserID, n.EntityID, n.ItemID, n.Notification, n.CreatedDate,
         n.CreatedByID, n.ReadByID, n.ReadDate, c.Description AS NotificationCategory, c.CssClass
  FROM Crm.Notifications n JOIN Crm.NotificationCategories c ON c.NotificationCategoryID = n.NotificationCategoryID;

-- The new notification's ID, or -1 when the creating user is not known.
CREATE FUNCTION Crm.Pr_NotificationCreate(UserID int8, EntityID int4, ItemID int8, NotificationCategoryID int2,
    Notification text, NotificationCreatedByUserName text) RETURNS int8 LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(NotificationCreatedByUserName); vID int8;
BEGIN
  IF vUserID IS NULL THEN RETURN -1; END IF;
  INSERT INTO Crm.Notifications (UserID, EntityID, ItemID, NotificationCategoryID, Notification, CreatedByID)
  VALUES ($1, $2, $3, $4, $5, vUserID) RETURNING Notifications.NotificationID INTO vID;
  RETURN vID;
END $$;

-- The notification's ID once marked read, or null when it or the user is not known.
CREATE FUNCTION Crm.Pr_NotificationMarkAsRead(NotificationID int8, NotificationReadByUserName text)
RETURNS int8 LANGUAGE sql AS $$
  UPDATE Crm.Notifications n SET ReadByID = Security.Fn_GetUserID($2), ReadDate = getdate()
  WHERE n.NotificationID = $1 AND Security.Fn_GetUserID($2) IS NOT NULL RETURNING n.NotificationID
$$;

-- A null filter matches every row; UnreadOnly leaves out the read ones.
CREATE FUNCTION Crm.Pr_NotificationSearch(UserID int8, EntityID int4, ItemID int8, UnreadOnly bool)
RETURNS SETOF Crm.Vw_Notifications LANGUAGE sql STABLE AS $$
  SELECT * FROM Crm.Vw_Notifications n
  WHERE ($1 IS NULL OR n.UserID = $1) AND ($2 IS NULL OR n.EntityID = $2) AND ($3 IS NULL OR n.ItemID = $3)
    AND (NOT coalesce($4, false) OR n.ReadDate IS NULL)
  ORDER BY n.CreatedDate DESC, n.NotificationID DESC
$$;

-- Performance
CREATE TABLE Security.UserRoles (UserRoleID int2 PRIMARY KEY, Description text NOT NULL);
INSERT INTO Security.UserRoles VALUES (1, 'Administrators'), (2, 'Agents'), (3, 'Supervisors');
CREATE TABLE Security.UserRoleMembers (
  UserID int8 NOT NULL REFERENCES Security.Users, UserRoleID int2 NOT NULL REFERENCES Security.UserRoles,
  PRIMARY KEY (UserID, UserRoleID));
CREATE TABLE System.PerformanceMeasures (PerformanceMeasureID int8 PRIMARY KEY, Description text NOT NULL);
INSERT INTO System.PerformanceMeasures VALUES (1, 'Documents Uploaded'), (2, 'Queries Resolved'), (3, 'Messages Sent');
CREATE TABLE System.PerformanceHistory (
  PerformanceHistoryID bigserial PRIMARY KEY, PerformanceMeasureID int8 NOT NULL REFERENCES System.PerformanceMeasures,
  UserID int8 NOT NULL REFERENCES Security.Users, EntityID int4, ItemID int8,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate());

CREATE FUNCTION System.Pr_PerformanceHistoryCreate(PerformanceMeasureID int8, UserID int8, EntityID int4, ItemID int8,
    CreatedByID int8) RETURNS void LANGUAGE sql AS
  'INSERT INTO System.PerformanceHistory (PerformanceMeasureID, UserID, EntityID, ItemID, CreatedByID) VALUES ($1, $2, $3, $4, $5)';

-- Counts per user and measure within the dates (inclusive, by day), and per Year, Month or Day
-- as GroupBy names them; a user or role below 1 means all.
CREATE FUNCTION System.Pr_PerformanceStatisticsGet(UserID int8, RoleID int8, GroupBy text, DateFrom timestamp, DateTo timestamp)
RETURNS TABLE (KnownAs text, Year int4, Month int4, Day int4, Measure text, Total int8) LANGUAGE sql STABLE AS $$
  SELECT u.KnownAs,
         CASE WHEN lower($3) IN ('year', 'month', 'day') THEN CAST(date_part('year', h.CreatedDate) AS int4) END,
         CASE WHEN lower($3) IN ('month', 'day') THEN CAST(date_part('month', h.CreatedDate) AS int4) END,
         CASE WHEN lower($3) = 'day' THEN CAST(date_part('day', h.CreatedDate) AS int4) END,
         m.Description, count(*)
  FROM System.PerformanceHistory h JOIN Security.Users u ON u.UserID = h.UserID
  JOIN System.PerformanceMeasures m ON m.PerformanceMeasureID = h.PerformanceMeasureID
  WHERE CAST(h.CreatedDate AS date) BETWEEN CAST($4 AS date) AND CAST($5 AS date)
    AND (coalesce($1, 0) < 1 OR h.UserID = $1)
    AND (coalesce($2, 0) < 1 OR h.UserID IN (SELECT r.UserID FROM Security.UserRoleMembers r WHERE r.UserRoleID = $2))
  GROUP BY 1, 2, 3, 4, 5 ORDER BY 1, 2, 3, 4, 5
$$;

-- Queries
CREATE TABLE Crm.QueryTypes (
  QueryTypeID int2 PRIMARY KEY, Description text NOT NULL, DefaultAssignedToUserRoleID int2 NOT NULL,
  DefaultEscalatedToUserRoleID int2 NOT NULL, MessageTemplateID int4 NOT NULL DEFAULT 0, CustomPostScript text,
  IsCancelled bool NOT NULL DEFAULT false);
INSERT INTO Crm.QueryTypes VALUES (1, 'General', 2, 3, 0, NULL, false), (2, 'Complaint', 2, 3, 0, NULL, false), (3, 'Retired', 2, 3, 0, NULL, true);
CREATE TABLE Crm.QueryStatus (QueryStatusID int2 PRIMARY KEY, Description text NOT NULL, IsCancelled bool NOT NULL DEFAULT false);
INSERT INTO Crm.QueryStatus VALUES (1, 'In Progress', false), (2, 'Resolved', false), (3, 'Cancelled', false), (4, 'Completed', false);
CREATE TABLE Crm.QuerySources (QuerySourceID int2 PRIMARY KEY, Description text NOT NULL, IsCancelled bool NOT NULL DEFAULT false);
INSERT INTO Crm.QuerySources VALUES (1, 'Email', false), (2, 'Phone', false), (3, 'Fax', true);
CREATE TABLE Crm.Queries (
  QueryID bigserial PRIMARY KEY, QueryReference text, QueryTypeID int2 NOT NULL REFERENCES Crm.QueryTypes,
  QueryStatusID int2 NOT NULL REFERENCES Crm.QueryStatus, QuerySourceID int2 NOT NULL REFERENCES Crm.QuerySources,
  EntityID int2 NOT NULL, ItemID int8 NOT NULL, AssignedToUserRoleID int2 NOT NULL, AssignedToUserID int8 REFERENCES Security.Users,
  AssignedToUserDate timestamp, CompletedByID int8 REFERENCES Security.Users, CompletedDate timestamp, Description text,
  ResponseEmailAddresses text, ResponseContactNumbers text, LatestComment text,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate(),
  UpdatedByID int8 NOT NULL REFERENCES Security.Users, UpdatedDate timestamp NOT NULL DEFAULT getdate());
CREATE VIEW Crm.Vw_Queries AS
  SELECT q.QueryID, q.QueryReference, q.QueryTypeID, t.Description AS QueryType, q.QueryStatusID, s.Description AS QueryStatus,
         q.QuerySourceID, o.Description AS QuerySource, q.EntityID, q.ItemID, q.AssignedToUserRoleID, q.AssignedToUserID,
         q.AssignedToUserDate, q.CompletedByID, q.CompletedDate, q.Description, q.ResponseEmailAddresses,
         q.ResponseContactNumbers, q.LatestComment, q.CreatedByID, q.CreatedDate
  FROM Crm.Queries q JOIN Crm.QueryTypes t ON t.QueryTypeID = q.QueryTypeID
  JOIN Crm.QueryStatus s ON s.QueryStatusID = q.QueryStatusID JOIN Crm.QuerySources o ON o.QuerySourceID = q.QuerySourceID;

-- The new query's ID (In Progress, with a reference made from it), or -1 when the user is not known.
CREATE FUNCTION Crm.Pr_QueryCreate(QueryTypeID int2, QuerySourceID int2, EntityID int4, ItemID int8, AssignedToUserRoleID int2,
    AssignedToUserID int8, AssignedToUserDate timestamp, Description text, ResponseEmailAddresses text,
    ResponseContactNumbers text, QueryByUserName text) RETURNS int8 LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(QueryByUserName); vID int8;
BEGIN
  IF vUserID IS NULL THEN RETURN -1; END IF;
  INSERT INTO Crm.Queries (QueryTypeID, QueryStatusID, QuerySourceID, EntityID, ItemID, AssignedToUserRoleID, AssignedToUserID,
      AssignedToUserDate, Description, ResponseEmailAddresses, ResponseContactNumbers, CreatedByID, UpdatedByID)
  VALUES ($1, 1, $2, $3, $4, $5, $6, $7, $8, $9, $10, vUserID, vUserID) RETURNING Queries.QueryID INTO vID;
  UPDATE Crm.Queries q SET QueryReference = 'Q' || lpad(CAST(vID AS text), 7, '0') WHERE q.QueryID = vID;
  RETURN vID;
END $$;

CREATE FUNCTION Crm.Pr_QueryUpdate(QueryID int8, QueryTypeID int2, QuerySourceID int2, AssignedToUserRoleID int2,
    AssignedToUserID int8, AssignedToUserDate timestamp, Description text, ResponseEmailAddresses text,
    ResponseContactNumbers text, QueryByUserName text) RETURNS bool LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(QueryByUserName);
BEGIN
  IF vUserID IS NULL THEN RETURN false; END IF;
  UPDATE Crm.Queries q SET QueryTypeID = $2, QuerySourceID = $3, AssignedToUserRoleID = coalesce($4, q.AssignedToUserRoleID),
      AssignedToUserID = $5, AssignedToUserDate = $6, Description = $7, ResponseEmailAddresses = $8,
      ResponseContactNumbers = $9, UpdatedByID = vUserID, UpdatedDate = getdate()
  WHERE q.QueryID = $1;
  RETURN FOUND;
END $$;

-- Resolved and Completed record who completed the query and when.
CREATE FUNCTION Crm.Pr_QueryUpdateStatus(QueryID int8, QueryStatusID int2, QueryByUserName text) RETURNS bool LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(QueryByUserName);
BEGIN
  IF vUserID IS NULL THEN RETURN false; END IF;
  UPDATE Crm.Queries q SET QueryStatusID = $2, UpdatedByID = vUserID, UpdatedDate = getdate(),
      CompletedByID = CASE WHEN $2 IN (2, 4) THEN vUserID END, CompletedDate = CASE WHEN $2 IN (2, 4) THEN getdate() END
  WHERE q.QueryID = $1;
  RETURN FOUND;
END $$;

-- Cancels the query (status 3).
CREATE FUNCTION Crm.Pr_QueryDelete(QueryID int8, QueryByUserName text) RETURNS bool LANGUAGE sql AS $$
  SELECT Crm.Pr_QueryUpdateStatus($1, CAST(3 AS int2), $2)
$$;

-- The status, role and user filters come as text: null or empty means no filter.
CREATE FUNCTION Crm.Pr_QuerySearch(EntityID int8, ItemID int8, QueryStatusID text, AssignedToUserRoleID text, AssignedToUserID text)
RETURNS SETOF Crm.Vw_Queries LANGUAGE sql STABLE AS $$
  SELECT * FROM Crm.Vw_Queries q
  WHERE q.EntityID = $1 AND q.ItemID = $2
    AND (coalesce($3, '') = '' OR q.QueryStatusID = CAST($3 AS int2))
    AND (coalesce($4, '') = '' OR q.AssignedToUserRoleID = CAST($4 AS int2))
    AND (coalesce($5, '') = '' OR q.AssignedToUserID = CAST($5 AS int8))
  ORDER BY q.CreatedDate, q.QueryID
$$;

-- Security
CREATE VIEW Security.Vw_Users AS
  SELECT UserID, UserStatusID, LastName, FirstName, FullName, KnownAs, Email FROM Security.Users;
CREATE FUNCTION Security.Pr_GetUserFingerprintTemplates()
RETURNS TABLE (UserID int8, KnownAs text, Email text, FingerPrintTemplate bytea) LANGUAGE sql STABLE AS $$
  SELECT u.UserID, u.KnownAs, u.Email, u.FingerprintTemplate FROM Security.Users u
  WHERE u.FingerprintTemplate IS NOT NULL AND u.UserStatusID = 1 ORDER BY u.UserID
$$;

-- Admin: the system log, written by triggers on the tables below
CREATE TABLE Audit.SystemLog (
  SystemLogID bigserial PRIMARY KEY, TableName text NOT NULL, TableKey int8 NOT NULL, TableOperation text NOT NULL,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate());
-- Records the table, the row's key (the column named by the trigger's argument), the operation and
-- the user who last changed the row.
CREATE FUNCTION Audit.Tr_SystemLog() RETURNS trigger LANGUAGE plpgsql AS $$
DECLARE vRow jsonb := CASE WHEN TG_OP = 'DELETE' THEN to_jsonb(OLD) ELSE to_jsonb(NEW) END;
BEGIN
  INSERT INTO Audit.SystemLog (TableName, TableKey, TableOperation, CreatedByID)
  VALUES (TG_TABLE_SCHEMA || '.' || TG_TABLE_NAME, CAST(vRow ->> TG_ARGV[0] AS int8), TG_OP, CAST(vRow ->> 'updatedbyid' AS int8));
  RETURN NULL;
END $$;
CREATE TRIGGER Tr_SystemLog AFTER INSERT OR UPDATE OR DELETE ON Crm.Comments FOR EACH ROW EXECUTE FUNCTION Audit.Tr_SystemLog('commentid');
CREATE TRIGGER Tr_SystemLog AFTER INSERT OR UPDATE OR DELETE ON Crm.Messages FOR EACH ROW EXECUTE FUNCTION Audit.Tr_SystemLog('messageid');
CREATE TRIGGER Tr_SystemLog AFTER INSERT OR UPDATE OR DELETE ON Crm.Queries FOR EACH ROW EXECUTE FUNCTION Audit.Tr_SystemLog('queryid');

-- IDs below 1 and null flags or dates leave that filter open.
CREATE FUNCTION Audit.Pr_AuditHistorySearch(SourceID int2, ActionID int2, EntityID int4, ItemID int8, IsCritical bool,
    IsException bool, CreatedByID int8, StartDate timestamp, EndDate timestamp)
RETURNS TABLE (HistoryID int8, SourceID int2, Source text, ActionID int2, Action text, Description text, IsCritical bool,
    IsException bool, EntityID int4, ItemID int8, CreatedByID int8, AuditUser text, AuditDate timestamp) LANGUAGE sql STABLE AS $$
  SELECT a.HistoryID, a.SourceID, a.Source, a.ActionID, a.Action, a.Description, a.IsCritical, a.IsException, a.EntityID,
         a.ItemID, a.CreatedByID, a.AuditUser, a.AuditDate
  FROM Audit.Vw_Audits a
  WHERE (coalesce($1, 0) < 1 OR a.SourceID = $1) AND (coalesce($2, 0) < 1 OR a.ActionID = $2)
    AND (coalesce($3, 0) < 1 OR a.EntityID = $3) AND (coalesce($4, 0) < 1 OR a.ItemID = $4)
    AND ($5 IS NULL OR a.IsCritical = $5) AND ($6 IS NULL OR a.IsException = $6)
    AND (coalesce($7, 0) < 1 OR a.CreatedByID = $7)
    AND ($8 IS NULL OR a.AuditDate >= $8) AND ($9 IS NULL OR a.AuditDate <= $9)
  ORDER BY a.AuditDate, a.HistoryID
$$;

-- Each null filter is open; table name and operation compare without case.
CREATE FUNCTION Audit.Pr_AuditSystemLogSearch(TableName text, TableKey int8, TableOperation text, CreatedByID int8,
    StartDate timestamp, EndDate timestamp)
RETURNS TABLE (SystemLogID int8, TableName text, TableKey int8, TableOperation text, CreatedByID int8, CreatedBy text,
    CreatedDate timestamp) LANGUAGE sql STABLE AS $$
  SELECT l.SystemLogID, l.TableName, l.TableKey, l.TableOperation, l.CreatedByID, u.KnownAs, l.CreatedDate
  FROM Audit.SystemLog l JOIN Security.Users u ON u.UserID = l.CreatedByID
  WHERE ($1 IS NULL OR lower(l.TableName) = lower($1)) AND ($2 IS NULL OR l.TableKey = $2)
    AND ($3 IS NULL OR lower(l.TableOperation) = lower($3)) AND ($4 IS NULL OR l.CreatedByID = $4)
    AND ($5 IS NULL OR l.CreatedDate >= $5) AND ($6 IS NULL OR l.CreatedDate <= $6)
  ORDER BY l.SystemLogID
$$;

-- Admin: CRM searches and template testers
-- A null entity or item, flag or empty text leaves that filter open; sender and recipients match
-- any part; the dates bound the creation date.
CREATE FUNCTION Crm.Pr_MessageSearch(EntityID int4, ItemID int8, Sender text, Recipients text, IsHtml bool,
    StartDate timestamp, EndDate timestamp)
RETURNS TABLE (MessageID int8, MessageTypeID int2, EntityID int4, ItemID int8, Sender text, Recipients text, CC text,
    BCC text, Subject text, Message1 text, IsHtml bool, SentDate timestamp, Retries int4, IsCancelled bool,
    CreatedByID int8, CreatedDate timestamp, UpdatedByID int8, UpdatedDate timestamp, KnownAs text) LANGUAGE sql STABLE AS $$
  SELECT m.MessageID, m.MessageTypeID, m.EntityID, m.ItemID, m.Sender, m.Recipients, m.CC, m.BCC, m.Subject, m.Message,
         m.IsHtml, m.SentDate, m.Retries, m.IsCancelled, m.CreatedByID, m.CreatedDate, m.UpdatedByID, m.UpdatedDate, u.KnownAs
  FROM Crm.Messages m JOIN Security.Users u ON u.UserID = m.CreatedByID
  WHERE ($1 IS NULL OR m.EntityID = $1) AND ($2 IS NULL OR m.ItemID = $2)
    AND (coalesce($3, '') = '' OR strpos(lower(m.Sender), lower($3)) > 0)
    AND (coalesce($4, '') = '' OR strpos(lower(m.Recipients), lower($4)) > 0)
    AND ($5 IS NULL OR m.IsHtml = $5) AND ($6 IS NULL OR m.CreatedDate >= $6) AND ($7 IS NULL OR m.CreatedDate <= $7)
  ORDER BY m.MessageID DESC
$$;

-- The template with each [[Column]] in its subject and message replaced by that column of the
-- first row of its dataset script, which runs as given with $1 = EntityID and $2 = ItemID.
CREATE FUNCTION Crm.Pr_MessageTemplateTester(EntityID int2, ItemID int8, MessageTemplateID int8)
RETURNS SETOF Crm.MessageTemplates LANGUAGE plpgsql AS $$
DECLARE vTemplate Crm.MessageTemplates; vRow json; vField record;
BEGIN
  SELECT * INTO vTemplate FROM Crm.MessageTemplates t WHERE t.MessageTemplateID = $3;
  IF NOT FOUND THEN RETURN; END IF;
  IF coalesce(vTemplate.DatasetSqlScript, '') <> '' THEN
    EXECUTE 'SELECT row_to_json(d) FROM (' || vTemplate.DatasetSqlScript || ') d LIMIT 1' INTO vRow USING $1, $2;
    -- As on SQL Server, a placeholder matches its column whatever the case; the value goes in as held.
    FOR vField IN SELECT '\[\[' || regexp_replace(key, '\W', '\\\&', 'g') || '\]\]' AS key,
        replace(coalesce(value, ''), '\', '\\') AS value FROM json_each_text(vRow) LOOP
      vTemplate.Subject := regexp_replace(vTemplate.Subject, vField.key, vField.value, 'gi');
      vTemplate.Message := regexp_replace(vTemplate.Message, vField.key, vField.value, 'gi');
    END LOOP;
  END IF;
  RETURN NEXT vTemplate;
END $$;

-- One row per row of the template's recipient script (run as given): its first column as the
-- recipients, with the template's subject and message.
CREATE FUNCTION Crm.Pr_MessageTemplateSqlTester(MessageTemplateID int8)
RETURNS TABLE (MessageTemplateSqlTesterID int8, Recipients text, Subject text, Message text) LANGUAGE plpgsql AS $$
DECLARE vTemplate Crm.MessageTemplates; vRow json; vCount int8 := 0;
BEGIN
  SELECT * INTO vTemplate FROM Crm.MessageTemplates t WHERE t.MessageTemplateID = $1;
  IF NOT FOUND OR coalesce(vTemplate.RecipientSqlScript, '') = '' THEN RETURN; END IF;
  FOR vRow IN EXECUTE 'SELECT row_to_json(r) FROM (' || vTemplate.RecipientSqlScript || ') r' LOOP
    vCount := vCount + 1;
    MessageTemplateSqlTesterID := vCount;
    Recipients := (SELECT value FROM json_each_text(vRow) LIMIT 1);
    Subject := vTemplate.Subject;
    Message := vTemplate.Message;
    RETURN NEXT;
  END LOOP;
END $$;

-- Forms: checklists
CREATE TABLE Form.CaptureFields (CaptureFieldID int2 PRIMARY KEY, Description text NOT NULL, IsCancelled bool NOT NULL DEFAULT false);
INSERT INTO Form.CaptureFields VALUES (1, 'Text', false), (2, 'Yes/No', false), (3, 'Number', false), (4, 'Date', false),
  (5, 'Date and time', false), (6, 'Signature', true);
CREATE TABLE Form.ChecklistTemplateStatuses (ChecklistTemplateStatusID int2 PRIMARY KEY, Description text NOT NULL, IsCancelled bool NOT NULL DEFAULT false);
INSERT INTO Form.ChecklistTemplateStatuses VALUES (1, 'Pending', false), (2, 'Active', false), (3, 'InActive', false), (4, 'Cancelled', false);
CREATE TABLE Form.ChecklistTemplates (
  ChecklistTemplateID bigserial PRIMARY KEY, EntityID int4 NOT NULL, ItemID int8 NOT NULL,
  ChecklistTemplateStatusID int2 NOT NULL REFERENCES Form.ChecklistTemplateStatuses, ChecklistTitle text,
  Version int2 NOT NULL DEFAULT 1, IsCancelled bool NOT NULL DEFAULT false);
CREATE TABLE Form.ChecklistTemplateQuestions (
  ChecklistTemplateQuestionID bigserial PRIMARY KEY, ChecklistTemplateID int8 NOT NULL REFERENCES Form.ChecklistTemplates,
  CaptureFieldID int2 NOT NULL REFERENCES Form.CaptureFields, Question text, CommentLabel text, RelatedLinks text,
  OrderBy int8 NOT NULL DEFAULT 0, IsCancelled bool NOT NULL DEFAULT false, DataSourceName text, DataSourceCriteria text);
CREATE TABLE Form.ChecklistResults (
  ChecklistResultID bigserial PRIMARY KEY, EntityID int4 NOT NULL, ItemID int8 NOT NULL,
  ChecklistTemplateQuestionID int8 NOT NULL REFERENCES Form.ChecklistTemplateQuestions, Result text, Comments text,
  UpdatedByID int8 NOT NULL REFERENCES Security.Users, UpdatedDate timestamp NOT NULL DEFAULT getdate(),
  CONSTRAINT UQ_ChecklistResults UNIQUE (EntityID, ItemID, ChecklistTemplateQuestionID));

-- Inserts the answer, or updates the one for the same entity, item and question; gives the
-- result's ID, or -1 when the user is not known.
CREATE FUNCTION Form.Pr_ChecklistResultUpsert(EntityID int4, ItemID int8, ChecklistTemplateQuestionID int8, Result text,
    Comments text, ChecklistResultByUserName text) RETURNS int8 LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(ChecklistResultByUserName); vID int8;
BEGIN
  IF vUserID IS NULL THEN RETURN -1; END IF;
  INSERT INTO Form.ChecklistResults AS r (EntityID, ItemID, ChecklistTemplateQuestionID, Result, Comments, UpdatedByID)
  VALUES ($1, $2, $3, $4, $5, vUserID)
  ON CONFLICT ON CONSTRAINT UQ_ChecklistResults
  DO UPDATE SET Result = EXCLUDED.Result, Comments = EXCLUDED.Comments, UpdatedByID = vUserID, UpdatedDate = getdate()
  RETURNING r.ChecklistResultID INTO vID;
  RETURN vID;
END $$;

-- Forms: hyperlinks
CREATE TABLE Form.HyperLinks (
  HyperLinkID bigserial PRIMARY KEY, EntityID int4 NOT NULL, ItemID int8 NOT NULL, Title text, Description text, Url text,
  ThumbnailUrl text, OpenInNewWindow bool NOT NULL DEFAULT false, OrderBy int4 NOT NULL DEFAULT 0,
  IsCancelled bool NOT NULL DEFAULT false,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate(),
  UpdatedByID int8 NOT NULL REFERENCES Security.Users, UpdatedDate timestamp NOT NULL DEFAULT getdate());

-- The new link's ID (placed after the item's other links), or -1 when the user is not known.
CREATE FUNCTION Form.Pr_HyperLinkCreate(EntityID int4, ItemID int8, Title text, Description text, Url text,
    ThumbnailUrl text, OpenInNewWindow bool, HyperLinkByUserName text) RETURNS int8 LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(HyperLinkByUserName); vID int8;
BEGIN
  IF vUserID IS NULL THEN RETURN -1; END IF;
  INSERT INTO Form.HyperLinks (EntityID, ItemID, Title, Description, Url, ThumbnailUrl, OpenInNewWindow, OrderBy, CreatedByID, UpdatedByID)
  SELECT $1, $2, $3, $4, $5, $6, $7, coalesce(max(h.OrderBy), 0) + 1, vUserID, vUserID
  FROM Form.HyperLinks h WHERE h.EntityID = $1 AND h.ItemID = $2
  RETURNING HyperLinks.HyperLinkID INTO vID;
  RETURN vID;
END $$;

CREATE FUNCTION Form.Pr_HyperLinkUpdate(HyperLinkID int8, Title text, Description text, Url text, ThumbnailUrl text,
    OpenInNewWindow bool, HyperLinkByUserName text) RETURNS bool LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(HyperLinkByUserName);
BEGIN
  IF vUserID IS NULL THEN RETURN false; END IF;
  UPDATE Form.HyperLinks h SET Title = $2, Description = $3, Url = $4, ThumbnailUrl = $5, OpenInNewWindow = $6,
      UpdatedByID = vUserID, UpdatedDate = getdate()
  WHERE h.HyperLinkID = $1 AND NOT h.IsCancelled;
  RETURN FOUND;
END $$;

CREATE FUNCTION Form.Pr_HyperLinkDelete(HyperLinkID int8, HyperLinkByUserName text) RETURNS bool LANGUAGE plpgsql AS $$
DECLARE vUserID int8 := Security.Fn_GetUserID(HyperLinkByUserName);
BEGIN
  IF vUserID IS NULL THEN RETURN false; END IF;
  UPDATE Form.HyperLinks h SET IsCancelled = true, UpdatedByID = vUserID, UpdatedDate = getdate()
  WHERE h.HyperLinkID = $1 AND NOT h.IsCancelled;
  RETURN FOUND;
END $$;

-- Forms: form templates
CREATE TABLE Form.Forms (
  FormID bigserial PRIMARY KEY, Title text, WorkflowID int8, EntityID int8, IsCancelled bool NOT NULL DEFAULT false,
  IsBaseFieldsOnly bool NOT NULL DEFAULT false);
CREATE TABLE Form.FormTags (
  FormTagID bigserial PRIMARY KEY, FormID int8 NOT NULL REFERENCES Form.Forms, Title text, Description text,
  IsCancelled bool NOT NULL DEFAULT false, FormTagTypeID int2, ReviewRequiredByRoleID int2);
CREATE TABLE Form.FormTemplates (
  FormTemplateID bigserial PRIMARY KEY, FormID int8 NOT NULL REFERENCES Form.Forms, FormTemplateStatusID int2 NOT NULL,
  Version int2 NOT NULL DEFAULT 1,
  CreatedByID int8 NOT NULL DEFAULT 1 REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate(),
  UpdatedByID int8 NOT NULL DEFAULT 1 REFERENCES Security.Users, UpdatedDate timestamp NOT NULL DEFAULT getdate());
CREATE TABLE Form.FormTemplateSections (
  FormTemplateSectionID bigserial PRIMARY KEY, FormTemplateID int8 REFERENCES Form.FormTemplates, Title text,
  Description text, Abbreviation text, OrderBy int2 NOT NULL DEFAULT 0, IsCancelled bool NOT NULL DEFAULT false,
  IsEnabled text, IsCollapsed text, IsHidden text);
CREATE TABLE Form.FormTemplateSectionFields (
  FormTemplateSectionFieldID bigserial PRIMARY KEY, FormTemplateSectionID int8 NOT NULL REFERENCES Form.FormTemplateSections,
  CaptureFieldID int2 NOT NULL REFERENCES Form.CaptureFields, FieldLabel text, FieldName text, FieldLocation text,
  FieldToolTip text, FieldDefault text, GroupName text, DisplayType text, OrderBy int8 NOT NULL DEFAULT 0,
  DataSourceName text, DataSourceCriteria text, IsRequired text, ValidationRules text, IsVisible text, IsEnabled text,
  IsCancelled bool NOT NULL DEFAULT false, IncludeOnSearchView bool NOT NULL DEFAULT false, DataSourcePrimaryKey text,
  IncludeInPerformanceStatistics bool NOT NULL DEFAULT false, FieldErrorToolTip text);
CREATE TABLE Form.FormTemplateDocuments (
  FormTemplateDocumentID bigserial PRIMARY KEY, FormTemplateID int8 NOT NULL REFERENCES Form.FormTemplates,
  DocumentTypeID int2 NOT NULL, OrderBy int2 NOT NULL DEFAULT 0, IsCancelled bool NOT NULL DEFAULT false,
  IsAvailableForUploadSql text, IsRequiredSql text, IsRequiredWeb text);
CREATE TABLE Form.FormTemplateDocumentChecks (
  FormTemplateDocumentCheckID bigserial PRIMARY KEY, FormTemplateDocumentID int8 NOT NULL REFERENCES Form.FormTemplateDocuments,
  Title text, RelatedFormTemplateSectionID int8, IsRequired text, RelatedFormTemplateSectionFieldIDs text,
  ContinueVerificationOnFailure bool, OrderBy int8 NOT NULL DEFAULT 0);

-- Documents
INSERT INTO System.Settings (Name, Value) VALUES
  ('ExcelExportDefaultSheetName', 'Export'), ('ExcelExportDefaultColumnValue', '20'), ('ExcelExportRowHeight', '15'),
  ('ExcelExportHeaderFG', 'FFFFFFFF'), ('ExcelExportHeaderBG', 'FF1F4E78'), ('ExcelExportHeaderFontHeight', '11'),
  ('ExcelExportHeaderFontStyle', 'Calibri'), ('ExcelExportCellFG', 'FF000000'), ('ExcelExportRowBG', 'FFFFFFFF'),
  ('ExcelExportRowAlt', 'FFDDEBF7'), ('ExcelExportRowBottomBorder', 'FFBFBFBF'), ('ExcelExportRowFontHeight', '10'),
  ('ExcelExportRowFontStyle', 'Calibri');
CREATE TABLE Doc.DocumentMimeTypes (
  DocumentMimeTypeID int2 PRIMARY KEY, MimeType text NOT NULL UNIQUE, IconFileName text, IsCancelled bool NOT NULL DEFAULT false);
INSERT INTO Doc.DocumentMimeTypes VALUES (1, 'application/octet-stream', 'file.png', false), (2, 'text/plain', 'txt.png', false),
  (3, 'application/pdf', 'pdf.png', false),
  (4, 'application/vnd.openxmlformats-officedocument.wordprocessingml.document', 'docx.png', false),
  (5, 'application/vnd.openxmlformats-officedocument.spreadsheetml.sheet', 'xlsx.png', false), (6, 'image/png', 'png.png', false);
CREATE TABLE Doc.DocumentStoreTypes (DocumentStoreTypeID int2 PRIMARY KEY, Description text NOT NULL);
INSERT INTO Doc.DocumentStoreTypes VALUES (1, 'SharePoint 2010'), (2, 'SQL');
CREATE TABLE Doc.AuthTypes (AuthTypeID int2 PRIMARY KEY, Title text NOT NULL);
INSERT INTO Doc.AuthTypes VALUES (1, 'Anonymous'), (2, 'Network Credential');
-- Each kind of record that documents attach to, with the table or view that holds its data.
CREATE TABLE Doc.DocumentEntities (
  EntityID int4 PRIMARY KEY, EntityName text NOT NULL, EntityTableName text, EntityKey text, EntityViewName text,
  FolderPrefix text NOT NULL, IsCancelled bool NOT NULL DEFAULT false, EntityDataTableName text);
CREATE TABLE Doc.DocumentTypes (
  DocumentTypeID int2 PRIMARY KEY, Description text NOT NULL, EntityID int4, IsCancelled bool NOT NULL DEFAULT false,
  IsDocumentTemplate bool NOT NULL DEFAULT false, IsDocumentTitleEditable bool NOT NULL DEFAULT false);
CREATE TABLE Doc.DocumentStoreLocations (
  DocumentStoreLocationID bigserial PRIMARY KEY, DocumentStoreTypeID int2 NOT NULL REFERENCES Doc.DocumentStoreTypes,
  Title text, ConnectionString text, AuthTypeID int2 NOT NULL REFERENCES Doc.AuthTypes, AuthDomain text, AuthUser text,
  AuthPassword text, IsCancelled bool NOT NULL DEFAULT false,
  CreatedByID int8 NOT NULL DEFAULT 1 REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate(),
  UpdatedByID int8 NOT NULL DEFAULT 1 REFERENCES Security.Users, UpdatedDate timestamp NOT NULL DEFAULT getdate());
CREATE TABLE Doc.Documents (
  DocumentID bigserial PRIMARY KEY, DocumentTypeID int2 NOT NULL REFERENCES Doc.DocumentTypes, EntityID int4 NOT NULL,
  ItemID int8 NOT NULL, Title text, Description text, DocumentMimeTypeID int2 NOT NULL REFERENCES Doc.DocumentMimeTypes,
  DocumentStoreLocationID int8 NOT NULL REFERENCES Doc.DocumentStoreLocations, IsCancelled bool NOT NULL DEFAULT false,
  CreatedByID int8 NOT NULL REFERENCES Security.Users, CreatedDate timestamp NOT NULL DEFAULT getdate(),
  UpdatedByID int8 NOT NULL REFERENCES Security.Users, UpdatedDate timestamp NOT NULL DEFAULT getdate());
CREATE TABLE Doc.DocumentStores (
  DocumentStoreID bigserial PRIMARY KEY, DocumentID int8 NOT NULL REFERENCES Doc.Documents, Version int2 NOT NULL DEFAULT 1,
  ContentBLOB bytea, MimeType text, Size int8 NOT NULL DEFAULT 0, Name text, Ext text);

-- Copies each listed document (a comma-separated list of IDs) and its stored content to the
-- target entity and item. Gives '1', or the reason nothing was copied.
CREATE FUNCTION Doc.Pr_DocumentCopyMany(DocumentIDs text, ItemID int8, EntityID int4, CopiedByUserID int8)
RETURNS text LANGUAGE plpgsql AS $$
DECLARE vIDs int8[]; vSource Doc.Documents; vNewID int8;
BEGIN
  BEGIN
    vIDs := CAST(string_to_array(replace($1, ' ', ''), ',') AS int8[]);
  EXCEPTION WHEN invalid_text_representation THEN
    RETURN 'The document list ' || coalesce($1, '') || ' is not a list of IDs.';
  END;
  IF coalesce(array_length(vIDs, 1), 0) = 0 THEN RETURN 'No documents to copy.'; END IF;
  IF (SELECT count(*) FROM Doc.Documents d WHERE d.DocumentID = ANY (vIDs) AND NOT d.IsCancelled) <> array_length(vIDs, 1) THEN
    RETURN 'One or more documents do not exist.';
  END IF;
  FOR vSource IN SELECT * FROM Doc.Documents d WHERE d.DocumentID = ANY (vIDs) ORDER BY d.DocumentID LOOP
    INSERT INTO Doc.Documents (DocumentTypeID, EntityID, ItemID, Title, Description, DocumentMimeTypeID, DocumentStoreLocationID, CreatedByID, UpdatedByID)
    VALUES (vSource.DocumentTypeID, $3, $2, vSource.Title, vSource.Description, vSource.DocumentMimeTypeID, vSource.DocumentStoreLocationID, $4, $4)
    RETURNING Documents.DocumentID INTO vNewID;
    INSERT INTO Doc.DocumentStores (DocumentID, Version, ContentBLOB, MimeType, Size, Name, Ext)
    SELECT vNewID, s.Version, s.ContentBLOB, s.MimeType, s.Size, s.Name, s.Ext FROM Doc.DocumentStores s WHERE s.DocumentID = vSource.DocumentID;
  END LOOP;
  RETURN '1';
END $$;

-- The item's row as <Data><column>value</column>...</Data>, read from the entity's data table
-- (or its view, or its table) by its key column; the item ID goes in as a parameter.
CREATE FUNCTION Doc.Pr_DocumentTemplateDataGet(EntityID int4, ItemID int8) RETURNS text LANGUAGE plpgsql AS $$
DECLARE vEntity Doc.DocumentEntities; vRow json;
BEGIN
  SELECT * INTO vEntity FROM Doc.DocumentEntities e WHERE e.EntityID = $1;
  IF NOT FOUND THEN RETURN NULL; END IF;
  EXECUTE 'SELECT row_to_json(t) FROM ' || coalesce(vEntity.EntityDataTableName, vEntity.EntityViewName, vEntity.EntityTableName) ||
          ' t WHERE ' || vEntity.EntityKey || ' = $1' INTO vRow USING $2;
  IF vRow IS NULL THEN RETURN NULL; END IF;
  RETURN '<Data>' || (SELECT string_agg('<' || f.key || '>' ||
           replace(replace(replace(coalesce(f.value, ''), '&', '&amp;'), '<', '&lt;'), '>', '&gt;') || '</' || f.key || '>', '')
         FROM json_each_text(vRow) f) || '</Data>';
END $$;
