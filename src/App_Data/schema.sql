-- Skills Record schema (SQLite, through the SQL Server stand-in). Ids are TEXT holding lower-case GUIDs;
-- dates are TEXT 'yyyy-MM-dd HH:mm:ss'; flags are INTEGER 0/1.
-- Links between objects live in tbl_relationshipLinks; object types are the .NET assembly-qualified type names:
--   Parent (org -> parent org), TopLevelParent (org -> top org; the top org links to itself),
--   UserGroup (org -> user group), User (user group -> user), LeadOrganisation (org -> contractor user),
--   IndividualToIdentifiable (person -> user), CourseToCategory (course -> category).

-- Foundation: users, roles, organisations, people, metadata, resources, job roles, history
CREATE TABLE aspnet_Users (UserId TEXT PRIMARY KEY, UserName TEXT NOT NULL UNIQUE COLLATE NOCASE);
CREATE TABLE aspnet_Membership (UserId TEXT PRIMARY KEY, Email TEXT, CreateDate DATETIME, IsApproved INTEGER NOT NULL DEFAULT 1);
CREATE TABLE aspnet_Profile (UserId TEXT NOT NULL, PropertyName TEXT NOT NULL, PropertyValueString TEXT, PRIMARY KEY (UserId, PropertyName));
CREATE TABLE aspnet_Roles (RoleId TEXT PRIMARY KEY, RoleName TEXT NOT NULL UNIQUE);
CREATE TABLE aspnet_UsersInRoles (UserId TEXT NOT NULL, RoleId TEXT NOT NULL, PRIMARY KEY (UserId, RoleId));
CREATE TABLE tbl_organisations (id TEXT PRIMARY KEY, name TEXT NOT NULL, enabled INTEGER NOT NULL DEFAULT 1, terminated DATETIME);
CREATE TABLE tbl_userGroups (id TEXT PRIMARY KEY, name TEXT);
CREATE TABLE tbl_relationshipLinks (sourceObjectID TEXT NOT NULL, sourceObjectType TEXT NOT NULL, targetObjectID TEXT NOT NULL, targetObjectType TEXT NOT NULL, linkName TEXT NOT NULL);
CREATE INDEX ix_links_source ON tbl_relationshipLinks (sourceObjectID, linkName);
CREATE INDEX ix_links_target ON tbl_relationshipLinks (targetObjectID, linkName);
CREATE TABLE tbl_metaDataItems (objectId TEXT NOT NULL, objectType TEXT NOT NULL, metaKey TEXT NOT NULL, metaValue TEXT);
CREATE TABLE person (personId TEXT PRIMARY KEY, gender TEXT, dateOfBirth DATETIME, uniqueIdentifier TEXT);
CREATE TABLE io_resource (resourceId TEXT PRIMARY KEY, fileName TEXT, fileType TEXT, fileData BLOB);
CREATE TABLE jr_jobRole (jobRoleId TEXT PRIMARY KEY, name TEXT NOT NULL);
CREATE TABLE jr_userJobRole (userId TEXT PRIMARY KEY, jobRoleId TEXT NOT NULL);
CREATE TABLE hr_membershipHistory (memberId TEXT NOT NULL, groupId TEXT NOT NULL, startDate DATETIME, endDate DATETIME);

-- Competency assessments, frameworks, evidence, courses, categories, training records
-- (end of competency assessments ... training records)



-- Teams, visibility rules, subscriptions, accounts
CREATE TABLE tm_team (teamId TEXT PRIMARY KEY, name TEXT NOT NULL, organisationId TEXT, ownerUserId TEXT, individualPool INTEGER NOT NULL DEFAULT 0, summaryViewsOnly INTEGER NOT NULL DEFAULT 0);
CREATE TABLE tm_teamMember (teamId TEXT NOT NULL, userId TEXT NOT NULL, PRIMARY KEY (teamId, userId));
CREATE TABLE tm_viewer (teamId TEXT NOT NULL, userId TEXT NOT NULL, competence INTEGER NOT NULL DEFAULT 0, training INTEGER NOT NULL DEFAULT 0, profiles INTEGER NOT NULL DEFAULT 0, PRIMARY KEY (teamId, userId));
CREATE TABLE usr_lineManager (managerId TEXT NOT NULL, userId TEXT NOT NULL, PRIMARY KEY (managerId, userId));
CREATE TABLE sub_subscription (userId TEXT NOT NULL, expiry DATETIME NOT NULL);
CREATE TABLE acc_readOnlyUser (organisationId TEXT NOT NULL, userId TEXT NOT NULL, PRIMARY KEY (organisationId, userId));
-- (end of teams ... accounts)
