/*
 * Sets up the MVC application: one default route at startup, then the provider implementations the
 * controllers resolve through IoC. On each authenticated request, the principal is replaced by one
 * that carries the user's role names read from the database. OrganisationsForBravafen is
 * registered for two contracts.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using SYNEMEX.Library.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain;
using SYNEMEX.PDL.SkillsRecord.Domain.Contracts;
using SYNEMEX.PDL.SkillsRecord.Domain.OrganisationProviders;
using SYNEMEX.PDL.SkillsRecord.Domain.TeamProviders;
using SYNEMEX.PDL.TrainingManager.Domain;
using SYNEMEX.PDL.Users.Domain;

namespace SkillsRecord
{
    /// <summary>
    /// The application: its route, the providers that the controllers resolve, and the roles of the signed-in user.
    /// </summary>
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // With the defaults, "/" goes to SkillsRecord/Index and "/Teams" goes to Teams/Index;
            // id may be left out.
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "SkillsRecord", action = "Index", id = UrlParameter.Optional });
            RegisterProviders();
        }

        /// <summary>
        /// Registers the implementation of each provider that the controllers resolve.
        /// </summary>
        public static void RegisterProviders()
        {
            IoC.Register<ITeamsProvider, TeamsWithVisibilityRules>();
            IoC.Register<IOrganisationsProvider, OrganisationsForBravafen>();
            // The same class serves both the organisation and the contractor contracts.
            IoC.Register<IIndividualContractorsStrategy, OrganisationsForBravafen>();
            IoC.Register<ISkillsRecordUsersProvider, SkillsRecordUsersProvider>();
            IoC.Register<IContentSettingsProvider, ContentSettingsProvider>();
            IoC.Register<ISkillsRecordSubscriptionProvider, SkillsRecordSubscriptionProvider>();
            IoC.Register<IAccountProvider, AccountProvider>();
            IoC.Register<ITrainingCategoriesProvider, SqlTrainingCategoriesProvider>();
            IoC.Register<ITrainingCoursesProvider, SqlTrainingCoursesProvider>();
            IoC.Register<ITrainingRecordsProvider, SqlTrainingRecordsProvider>();
        }

        /// <summary>
        /// Gives the signed-in user's request a principal with the user's roles.
        /// </summary>
        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            // Anonymous requests keep their principal unchanged.
            if (Context.User != null && Context.User.Identity.IsAuthenticated)
            {
                User user = SYNEMEX.PDL.Users.Domain.User.GetByUserName(Context.User.Identity.Name);
                // A signed-in name with no matching user gets an empty role list, so role checks
                // fail rather than throw.
                Context.User = new GenericPrincipal(Context.User.Identity, user == null ? new string[0] : Roles.GetRolesForUser(user.Id.Value));
            }
        }
    }
}
