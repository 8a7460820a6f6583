/*
 * Starts the web program once per test collection and drives it over HTTP. The constructor seeds a
 * database through TestData first, then runs start.sh with the port and database file passed in
 * environment variables; Dispose runs the script again with stop. Seeded ids are kept by name so
 * tests can look up the organisations, users, teams, templates and resources they check. Browser
 * keeps cookies, never follows redirects, and posts back the anti-forgery token from the last page
 * it read. Page exposes a response's status, redirect target and body as bytes, text or tag-free
 * text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace SkillsRecord.Tests
{
	/// <summary>
	/// Test classes marked with the "Site" collection share one Site instance, created before their
	/// first test and disposed after their last.
	/// </summary>
	[CollectionDefinition( "Site" )]
	public class SiteCollection : ICollectionFixture<Site>
	{
	}

	/// <summary>
	/// The program started by start.sh on its own loopback port and its own database, filled here.
	/// </summary>
	public sealed class Site : IDisposable
	{
		/// <summary>
		/// Its File is handed to the program as SKILLSRECORD_DB, so the program reads exactly what
		/// Seed inserts.
		/// </summary>
		public readonly TestData Data = new TestData();
		/// <summary>
		/// Keeps the port within 20000–39999, derived from the test process id: id 12345 gives
		/// 32345, and id 45000 gives 25000.
		/// </summary>
		public readonly int Port = 20000 + Process.GetCurrentProcess().Id % 20000;
		/// <summary>
		/// Only rows passed through Add are recorded; the numbered paging users created in Seed are
		/// not.
		/// </summary>
		public readonly Dictionary<string, Guid> Ids = new Dictionary<string, Guid>();

		public Site()
		{
			// Seeding runs before the program starts, so the first request already sees the full
			// data set.
			Seed();
			Start( "" );
		}

		/// <summary>
		/// Throws KeyNotFoundException for a name that Seed never added.
		/// </summary>
		public Guid this[string name] { get { return Ids[name]; } }

		/// <summary>A browser signed in through the sign-in stand-in.</summary>
		public Browser SignIn( string userName )
		{
			var browser = new Browser( "http://127.0.0.1:" + Port );
			// The sign-in action answers a known user with a redirect and an unknown one with its
			// form, so Found here confirms the user exists.
			var response = browser.Post( "/Account/Login", "userName", userName, "returnUrl", "/SkillsRecord" );
			// The redirect is seen directly because Browser does not follow it, and the
			// authentication cookie stays in the browser's container.
			Assert.Equal( HttpStatusCode.Found, response.Status );
			return browser;
		}

		public void Dispose()
		{
			// Runs the same script with "stop" to end the program started in the constructor.
			Start( "stop" );
		}

		private void Start( string argument )
		{
			// Output is redirected so a failing script's text can become the assertion message.
			var start = new ProcessStartInfo( "bash", Path.Combine( TestData.Root, "start.sh" ) + " " + argument ) { UseShellExecute = false, RedirectStandardOutput = true };
			start.EnvironmentVariables["SKILLSRECORD_PORT"] = Port.ToString();
			start.EnvironmentVariables["SKILLSRECORD_DB"] = Data.File;
			using( var process = Process.Start( start ) )
			{
				// Reading all output before WaitForExit keeps the child from blocking on a full
				// pipe while this process waits for it to exit.
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				// Any non-zero exit fails the fixture, and with it every test in the collection.
				Assert.True( process.ExitCode == 0, output );
			}
		}

		/// <summary>
		/// Returns the id so a creation call can be wrapped inline and its result still used.
		/// </summary>
		private Guid Add( string name, Guid id )
		{
			Ids[name] = id;
			return id;
		}

		private void Exec( string sql, params object[] parameters )
		{
			Data.Exec( sql, parameters );
		}

		private void Seed()
		{
			// Builds a chain top, region, site, plus one unrelated organisation; each call
			// receives the ancestors of the new organisation.
			var top = Add( "Acme Group", Data.Org( "Acme Group" ) );
			var region = Add( "North Region", Data.Org( "North Region", top ) );
			var site = Add( "Leeds Site", Data.Org( "Leeds Site", region, top ) );
			var other = Add( "Other Ltd", Data.Org( "Other Ltd" ) );
			// Both settings are set to true on the region only, not on the top or the site.
			foreach( var setting in new[] { "CompetencyAssessments", "Training" } )
			{
				Exec( "INSERT INTO tbl_metaDataItems VALUES (@id, @type, @key, 'true')", "@id", region, "@type", TestData.OrganisationType, "@key", setting );
			}

			// An administrator at the top organisation, holding the passports access and employer
			// admin roles.
			Add( "admin", Data.User( "admin", "Adam", "Admin", top, "BR_SkillsPassportsAccess", "BR_EmployerAdmin" ) );
			var ann = Add( "ann", Data.User( "ann", "Ann", "Archer", site, "BR_MySkillsPassportAccess" ) );
			var bob = Add( "bob", Data.User( "bob", "Bob", "Baker", region, "BR_MySkillsPassportAccess" ) );
			var dan = Add( "dan", Data.User( "dan", "Dan", "Archer", site, "BR_MySkillsPassportAccess" ) );
			// Marks dan as Deleted through user metadata while his membership row stays in place.
			Exec( "INSERT INTO tbl_metaDataItems VALUES (@id, @type, 'Deleted', 'true')", "@id", dan, "@type", TestData.UserType );
			var lena = Add( "lena", Data.User( "lena", "Lena", "Lind", region, "BR_SkillsPassportsAccess", "BR_LineManager" ) );
			// Makes lena the line manager of ann.
			Exec( "INSERT INTO usr_lineManager VALUES (@m, @u)", "@m", lena, "@u", ann );
			var ina = Add( "ina", Data.User( "ina", "Ina", "Archer", site ) );
			// Leaves ina unapproved in the membership table.
			Exec( "UPDATE aspnet_Membership SET IsApproved = 0 WHERE UserId = @id", "@id", ina );
			Add( "olly", Data.User( "olly", "Olly", "Other", other ) );
			Add( "oscar", Data.User( "oscar", "Oscar", "Other", other, "BR_SkillsPassportsAccess" ) );
			// A user with no organisation at all.
			Add( "nobody", Data.User( "nobody", "No", "Body", null ) );
			// Creates eleven users at Other Ltd with zero-padded surnames, so text order matches
			// number order: Page02 sorts before Page10.
			for( var i = 1; i <= 11; i++ ) Data.User( "pat" + i, "Pat", "Page" + i.ToString( "00" ), other );
			foreach( var contractor in new[] { "carl", "nina" } )
			{
				// Contractors hold the individual role and no organisation; each is then linked to
				// the site as its lead organisation.
				var id = Add( contractor, Data.User( contractor, contractor == "carl" ? "Carl" : "Nina", "Archer", null, "BR_Individual", "BR_MySkillsPassportAccess" ) );
				Data.Link( site, TestData.OrganisationType, id, TestData.UserType, "LeadOrganisation" );
			}
			// The expiry is written as text in the same layout as the literal dates: carl's lies a
			// year ahead, nina's in the past.
			Exec( "INSERT INTO sub_subscription VALUES (@id, @expiry)", "@id", this["carl"], "@expiry", DateTime.Now.AddYears( 1 ).ToString( "yyyy-MM-dd HH:mm:ss" ) );
			Exec( "INSERT INTO sub_subscription VALUES (@id, '2020-01-01 00:00:00')", "@id", this["nina"] );
			// Cora, a second contractor of the open team Alpha, is read-only at the viewer's organisation
			var cora = Add( "cora", Data.User( "cora", "Cora", "Cole", null, "BR_Individual", "BR_MySkillsPassportAccess" ) );
			Data.Link( site, TestData.OrganisationType, cora, TestData.UserType, "LeadOrganisation" );
			Exec( "INSERT INTO sub_subscription VALUES (@id, @expiry); INSERT INTO acc_readOnlyUser VALUES (@org, @id)", "@id", cora, "@expiry", DateTime.Now.AddYears( 1 ).ToString( "yyyy-MM-dd HH:mm:ss" ), "@org", other );

			// Teams viewed by vic: Alpha shows its members, Beta keeps them anonymous.
			var vic = Add( "vic", Data.User( "vic", "Vic", "Viewer", other, "BR_TeamViewer" ) );
			// Alpha's viewer flags are all 1 and Beta's all 0. Alpha's members are ann and bob,
			// Beta's are lena and bob.
			foreach( var team in new[] { "Alpha", "Beta" } )
			{
				var id = Add( team, Guid.NewGuid() );
				var open = team == "Alpha" ? 1 : 0;
				Exec( "INSERT INTO tm_team (teamId, name, organisationId) VALUES (@id, @name, @org)", "@id", id, "@name", team, "@org", region );
				Exec( "INSERT INTO tm_viewer VALUES (@id, @vic, @open, @open, @open)", "@id", id, "@vic", vic, "@open", open );
				Exec( "INSERT INTO tm_teamMember VALUES (@id, @ann); INSERT INTO tm_teamMember VALUES (@id, @bob)", "@id", id, "@ann", open == 1 ? ann : lena, "@bob", bob );
			}
			// Alpha also gets both contractors as members.
			Exec( "INSERT INTO tm_teamMember VALUES (@id, @carl); INSERT INTO tm_teamMember VALUES (@id, @cora)", "@id", this["Alpha"], "@carl", this["carl"], "@cora", cora );
			// Gamma belongs to the site and has neither members nor a viewer.
			Exec( "INSERT INTO tm_team (teamId, name, organisationId) VALUES (@id, 'Gamma', @org)", "@id", Add( "Gamma", Guid.NewGuid() ), "@org", site );

			// Ann's profile
			Exec( @"INSERT INTO person VALUES (@p, 'Female', '1990-05-01 00:00:00', 'AB123456C');
INSERT INTO tbl_metaDataItems VALUES (@ann, @type, 'WorkplacePostcode', 'LS1 1AA');
INSERT INTO io_resource VALUES (@cv, 'cv.txt', 'text/plain', CAST('Ann CV' AS BLOB));
INSERT INTO tbl_metaDataItems VALUES (@ann, @type, 'Cv', @cv);
INSERT INTO jr_jobRole VALUES (@role, 'Engineer'); INSERT INTO jr_userJobRole VALUES (@ann, @role);
INSERT INTO hr_membershipHistory VALUES (@ann, @site, '2019-01-01 00:00:00', NULL);",
				"@p", Add( "person", Guid.NewGuid() ), "@ann", ann, "@type", TestData.UserType, "@cv", Add( "cv", Guid.NewGuid() ), "@role", Guid.NewGuid(), "@site", site );
			// Links the person row to ann, typed by the Individual class's assembly-qualified
			// name.
			Data.Link( this["person"], typeof( SYNEMEX.Person.Domain.Individual ).AssemblyQualifiedName, ann, TestData.UserType, "IndividualToIdentifiable" );

			// Ann's competency assessments: one submitted (with evidence), one in progress
			var framework = Add( "framework", Guid.NewGuid() );
			Exec( "INSERT INTO fm_frameworkTemplate VALUES (@id, 'Safety Framework')", "@id", framework );
			var safety = Guid.NewGuid();
			var communication = Guid.NewGuid();
			Exec( "INSERT INTO ct_category (categoryId, name) VALUES (@s, 'Safety'); INSERT INTO ct_category (categoryId, name) VALUES (@c, 'Communication')", "@s", safety, "@c", communication );
			// Each tuple is a competency name, its category and the score given to it.
			var scores = new[] { Tuple.Create( "Hazard awareness", safety, 4 ), Tuple.Create( "First aid", safety, 3 ), Tuple.Create( "Reporting", communication, 2 ) };
			// The submitted template must come first: only that pass creates the competencies and
			// their targets of 3. The draft pass runs a harmless SELECT instead, and its score
			// inserts then find the competencies by name.
			foreach( var template in new[] { "Safety Self Assessment", "Draft Assessment" } )
			{
				var submitted = template == "Safety Self Assessment";
				var templateId = Add( template, Guid.NewGuid() );
				var group = Guid.NewGuid();
				var assessment = Add( template + " response", Guid.NewGuid() );
				Exec( @"INSERT INTO ca_assessmentTemplate (assessmentTemplateId, name, updated, frameworkId, organisationId) VALUES (@t, @name, '2024-03-01 00:00:00', @f, @org);
INSERT INTO ca_assessmentGroup VALUES (@g, @t, @ann, @status);
INSERT INTO ca_assessment VALUES (@a, @g, '2024-03-02 00:00:00');",
					"@t", templateId, "@name", template, "@f", framework, "@org", region, "@g", group, "@ann", ann, "@status", submitted ? "Submitted" : "InProgress", "@a", assessment );
				foreach( var score in scores )
				{
					var competency = Guid.NewGuid();
					Exec( submitted ? "INSERT INTO fm_competency VALUES (@c, @f, @name, @cat, NULL, NULL); INSERT INTO fm_targetCriteria VALUES (@f, @c, 3)" : "SELECT 1", "@c", competency, "@f", framework, "@name", score.Item1, "@cat", score.Item2 );
					// Copies the competency id by looking it up by name. With scores 4, 3 and 2
					// against targets of 3, the submitted response has one score above target, one
					// on it and one below.
					Exec( "INSERT INTO ca_assessmentCompetency SELECT @a, competencyId, @score FROM fm_competency WHERE name = @name", "@a", assessment, "@score", score.Item3, "@name", score.Item1 );
				}
			}
			// An organisation's assessment of Ann's, submitted
			Exec( @"INSERT INTO ca_assessmentTemplate (assessmentTemplateId, name, updated, frameworkId, organisationId, templateType) VALUES (@t, 'Induction Review', '2024-04-01 00:00:00', @f, @org, 'Organisation');
INSERT INTO ca_assessmentGroup VALUES (@g, @t, @ann, 'Submitted'); INSERT INTO ca_assessment VALUES (@a, @g, '2024-04-02 00:00:00');",
				"@t", Guid.NewGuid(), "@f", framework, "@org", site, "@g", Guid.NewGuid(), "@ann", ann, "@a", Guid.NewGuid() );
			// Attaches a PDF evidence item to the submitted self assessment's response.
			Exec( @"INSERT INTO io_resource VALUES (@r, 'certificate.pdf', 'application/pdf', CAST('PDF-BYTES' AS BLOB));
INSERT INTO em_evidenceItem VALUES (@e, 'First aid certificate', @r);
INSERT INTO em_evidenceResponse VALUES (@er, @a, @e);",
				"@r", Add( "evidence", Guid.NewGuid() ), "@e", Guid.NewGuid(), "@er", Guid.NewGuid(), "@a", this["Safety Self Assessment response"] );

			// Ann's training records: six at her site (two pages of five), one elsewhere
			var records = new[] { "Asbestos", "Banksman", "Crane", "Driving", "Electrics", "Forklift" };
			// Index i gives month i + 1 as a single digit, so the loop holds at most nine records.
			// Even indexes are Course and odd ones Certificate; the first four are verified, so
			// Electrics and Forklift are not.
			for( var i = 0; i < records.Length; i++ )
			{
				Exec( @"INSERT INTO ev_evidenceRecord (evidenceRecordId, name, completedDate, recordType, recordCreatedDate, ownerId, isVerified, organisationId)
VALUES (@id, @name, @done, @type, @done, @ann, @verified, @org)", "@id", Guid.NewGuid(), "@name", records[i], "@done", "2023-0" + ( i + 1 ) + "-10 00:00:00",
					"@type", i % 2 == 0 ? "Course" : "Certificate", "@ann", ann, "@verified", i < 4 ? 1 : 0, "@org", site );
			}
			// This record is filed under Other Ltd, outside ann's organisation tree.
			Exec( @"INSERT INTO ev_evidenceRecord (evidenceRecordId, name, recordType, ownerId, organisationId) VALUES (@id, 'Elsewhere', 'Course', @ann, @org)", "@id", Guid.NewGuid(), "@ann", ann, "@org", other );

			// Courses: one of Leeds Site in two training categories, one of the top organisation
			var trainingCourses = Guid.NewGuid();
			var health = Guid.NewGuid();
			// Health is a child of Training Courses. Manual Handling belongs to the site and Fire
			// Safety to the top organisation.
			Exec( @"INSERT INTO ct_category (categoryId, name) VALUES (@tc, 'Training Courses'); INSERT INTO ct_category VALUES (@h, 'Health', @tc);
INSERT INTO cour_course (courseId, title, organisationId) VALUES (@c1, 'Manual Handling', @site); INSERT INTO cour_course (courseId, title, organisationId) VALUES (@c2, 'Fire Safety', @top);",
				"@tc", trainingCourses, "@h", health, "@c1", Add( "Manual Handling", Guid.NewGuid() ), "@site", site, "@c2", Guid.NewGuid(), "@top", top );
			// Links Manual Handling to both the child category and the Training Courses category
			// itself.
			foreach( var category in new[] { health, trainingCourses } )
				Data.Link( this["Manual Handling"], typeof( SYNEMEX.Courses.Domain.Course ).AssemblyQualifiedName, category, typeof( SYNEMEX.Categories.Domain.Category ).AssemblyQualifiedName, "CourseToCategory" );
		}
	}

	/// <summary>
	/// A cookie-keeping HTTP client that follows no redirects and posts forms with the anti-forgery token of the last page it read.
	/// </summary>
	public class Browser
	{
		private readonly HttpClient _client;
		/// <summary>
		/// Holds the token from the most recent page that carried one; it stays null until such a
		/// page is read.
		/// </summary>
		private string _token;

		public Browser( string address )
		{
			// The cookie container keeps the sign-in cookie between requests. Redirects are not
			// followed, so tests can inspect the status and Location.
			_client = new HttpClient( new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false } ) { BaseAddress = new Uri( address ), Timeout = TimeSpan.FromMinutes( 3 ) };
		}

		public Page Get( string path )
		{
			// Blocks on the task with Result, so each call is synchronous.
			return Read( _client.GetAsync( path ).Result );
		}

		/// <summary>Posts the fields given as name, value, name, value, ...; with the page's anti-forgery token.</summary>
		public Page Post( string path, params string[] fields )
		{
			var form = new List<KeyValuePair<string, string>>();
			// Reads the fields in name/value pairs; a trailing name without a value is dropped.
			for( var i = 0; i + 1 < fields.Length; i += 2 ) form.Add( new KeyValuePair<string, string>( fields[i], fields[i + 1] ) );
			// The token is added only after a page containing one has been read, for example after
			// an earlier Get of the form.
			if( _token != null ) form.Add( new KeyValuePair<string, string>( "__RequestVerificationToken", _token ) );
			return Read( _client.PostAsync( path, new FormUrlEncodedContent( form ) ).Result );
		}

		private Page Read( HttpResponseMessage response )
		{
			var page = new Page
			{
				Status = response.StatusCode,
				Location = response.Headers.Location == null ? null : response.Headers.Location.OriginalString,
				Bytes = response.Content.ReadAsByteArrayAsync().Result,
				ContentType = response.Content.Headers.ContentType == null ? null : response.Content.Headers.ContentType.MediaType
			};
			// The pattern depends on the name, type and value attributes appearing in that order.
			// A page without the token leaves the previous one in place.
			var token = Regex.Match( page.Body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"" );
			if( token.Success ) _token = token.Groups[1].Value;
			return page;
		}
	}

	public class Page
	{
		public HttpStatusCode Status;
		public string Location;
		public string ContentType;
		public byte[] Bytes;

		/// <summary>
		/// Always decodes the body as UTF-8, whatever the content type says.
		/// </summary>
		public string Body { get { return System.Text.Encoding.UTF8.GetString( Bytes ); } }

		/// <summary>The page's text without its tags, spaces collapsed.</summary>
		public string Text { get { return Regex.Replace( WebUtility.HtmlDecode( Regex.Replace( Body, "<[^>]+>", " " ) ), @"\s+", " " ); } }
	}
}
