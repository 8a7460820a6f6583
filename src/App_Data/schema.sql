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
CREATE TABLE fm_frameworkTemplate (frameworkId TEXT PRIMARY KEY, name TEXT NOT NULL);
CREATE TABLE fm_competency (competencyId TEXT PRIMARY KEY, frameworkId TEXT NOT NULL, name TEXT NOT NULL, categoryId TEXT, parentId TEXT, description TEXT);
CREATE TABLE fm_targetCriteria (frameworkId TEXT NOT NULL, competencyId TEXT NOT NULL, target INTEGER NOT NULL, PRIMARY KEY (frameworkId, competencyId));
CREATE TABLE ca_assessmentTemplate (assessmentTemplateId TEXT PRIMARY KEY, name TEXT NOT NULL, updated DATETIME, frameworkId TEXT, organisationId TEXT NOT NULL,
  disciplineExpert INTEGER NOT NULL DEFAULT 0, jointReview INTEGER NOT NULL DEFAULT 0, reviewer INTEGER NOT NULL DEFAULT 0, templateType TEXT NOT NULL DEFAULT 'Personal');
CREATE TABLE ca_assessmentGroup (assessmentGroupId TEXT PRIMARY KEY, assessmentTemplateId TEXT NOT NULL, userId TEXT NOT NULL, status TEXT NOT NULL DEFAULT 'InProgress');
CREATE TABLE ca_assessment (assessmentId TEXT PRIMARY KEY, assessmentGroupId TEXT NOT NULL, lastDateUpdated DATETIME);
CREATE TABLE ca_assessmentCompetency (assessmentId TEXT NOT NULL, competencyId TEXT NOT NULL, score INTEGER, PRIMARY KEY (assessmentId, competencyId));
CREATE TABLE ca_assessmentCriteria (score INTEGER PRIMARY KEY, label TEXT NOT NULL);
CREATE TABLE ct_category (categoryId TEXT PRIMARY KEY, name TEXT NOT NULL, parentId TEXT);
CREATE TABLE cour_course (courseId TEXT PRIMARY KEY, title TEXT NOT NULL, description TEXT, expiryPeriodUnit TEXT, expiryPeriodValue INTEGER, organisationId TEXT NOT NULL);
CREATE TABLE ev_evidenceRecord (evidenceRecordId TEXT PRIMARY KEY, name TEXT NOT NULL, completedDate DATETIME, recordType TEXT NOT NULL, recordCreatedDate DATETIME, source TEXT,
  ownerId TEXT NOT NULL, createdByUserId TEXT, expiryDate DATETIME, description TEXT, externalIdentifier TEXT, isAccredited INTEGER NOT NULL DEFAULT 0,
  isActive INTEGER NOT NULL DEFAULT 1, isVerified INTEGER NOT NULL DEFAULT 0, organisationId TEXT NOT NULL);
CREATE INDEX ix_evidenceRecord_owner ON ev_evidenceRecord (ownerId);
CREATE TABLE em_evidenceItem (evidenceItemId TEXT PRIMARY KEY, name TEXT, resourceId TEXT);
CREATE TABLE em_evidenceResponse (evidenceResponseId TEXT PRIMARY KEY, objectId TEXT NOT NULL, evidenceId TEXT NOT NULL);
-- (end of competency assessments ... training records)



-- Teams, visibility rules, subscriptions, accounts
CREATE TABLE tm_team (teamId TEXT PRIMARY KEY, name TEXT NOT NULL, organisationId TEXT, ownerUserId TEXT, individualPool INTEGER NOT NULL DEFAULT 0, summaryViewsOnly INTEGER NOT NULL DEFAULT 0);
CREATE TABLE tm_teamMember (teamId TEXT NOT NULL, userId TEXT NOT NULL, PRIMARY KEY (teamId, userId));
CREATE TABLE tm_viewer (teamId TEXT NOT NULL, userId TEXT NOT NULL, competence INTEGER NOT NULL DEFAULT 0, training INTEGER NOT NULL DEFAULT 0, profiles INTEGER NOT NULL DEFAULT 0, PRIMARY KEY (teamId, userId));
CREATE TABLE usr_lineManager (managerId TEXT NOT NULL, userId TEXT NOT NULL, PRIMARY KEY (managerId, userId));
CREATE TABLE sub_subscription (userId TEXT NOT NULL, expiry DATETIME NOT NULL);
CREATE TABLE acc_readOnlyUser (organisationId TEXT NOT NULL, userId TEXT NOT NULL, PRIMARY KEY (organisationId, userId));
-- (end of teams ... accounts)
