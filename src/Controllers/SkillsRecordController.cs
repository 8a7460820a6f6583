/*
 * Serves the skills record pages of an MVC site: a search over the people the signed-in user may
 * see, the detail view of one person's record, a single assessment response, adding a person to
 * teams, evidence file downloads and an AJAX result count. Index and the SearchResults post share
 * the page count through TempData. Details and MySkillsRecord build the record through Setup-style
 * steps in a fixed order: visibility flags, content settings, record data, paging, then training
 * status. Visibility flags are set by reflection on properties named after the team rule names,
 * either all true or from team viewer rules. Downloads and assessment responses reuse the Details
 * path to decide what the signed-in user may reach.
 */
namespace SkillsRecord.Controllers {
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Reflection;
    using System.Web.Mvc;
    using Antlr.Runtime.Misc;
    using SYNEMEX.Categories.Domain;
    using SYNEMEX.Courses.Domain;
    using SYNEMEX.Database.DAO.Components.Teams.Models;
    using SYNEMEX.Evidence.Domain;
    using SYNEMEX.PDL.InputOutput.Domain;
    using SYNEMEX.PDL.Organisations.Domain;
    using SYNEMEX.PDL.SkillsRecord.Dao;
    using SYNEMEX.PDL.SkillsRecord.Domain.Metadata;
    using SYNEMEX.PDL.SkillsRecord.Domain.VisibilityRulesProviders;
    using SYNEMEX.PDL.TrainingManager.Domain;
    using SYNEMEX.PDL.Users.Domain;
    using SYNEMEX.HistoryRecords;
    using Newtonsoft.Json;
    using MoreLinq;
    using SkillsRecord.Models;
    using SkillsRecord.ViewModels;
    using SkillsRecord.ViewModels.CompetencyAssessments;
    using SkillsRecord.ViewModels.SearchResults;
    using SkillsRecord.ViewModels.TrainingStatus;
    using TeamsProvider = SYNEMEX.PDL.SkillsRecord.Domain.TeamProviders.TeamsWithVisibilityRules;
    using TrainingManager.ViewModels;
    using SYNEMEX.Database.DAO.Components.Teams;

    [Authorize]
    public class SkillsRecordController : BaseController
    {
        /// <summary>
        /// Falls back to "competence" only when the app setting is absent; Details hands the value
        /// to the view as the default tab.
        /// </summary>
        protected string DefaultTabConfigured = System.Configuration.ConfigurationManager.AppSettings["Config.Button.Teams"] ?? "competence";
        /// <summary>
        /// False when the key is missing. Convert.ToBoolean accepts only "True" or "False" in any
        /// letter case, so other text throws FormatException when the controller is constructed.
        /// </summary>
        protected bool TeamsConfigured = ConfigurationManager.AppSettings["Config.Button.Teams"] != null && Convert.ToBoolean(ConfigurationManager.AppSettings["Config.Button.Teams"]);
        /// <summary>
        /// Gates both SetUpRequirementsTab and SetupTrainingStatus. It is parsed with the same
        /// rules as TeamsConfigured, so a missing key means disabled.
        /// </summary>
        protected bool TrainingRequirementsEnabled = ConfigurationManager.AppSettings["JobRole.AllowTrainingRequirements"] != null && Convert.ToBoolean(ConfigurationManager.AppSettings["JobRole.AllowTrainingRequirements"]);
        /// <summary>
        /// These three endpoint settings are passed as they stand to the training status view model
        /// and are null when the key is missing.
        /// </summary>
        protected string PersonalTrainingRequirementsApi = ConfigurationManager.AppSettings["JobRole.PersonalTrainingRequirementsApi"];
        protected string JobRoleTrainingRequirementsApi = ConfigurationManager.AppSettings["JobRole.JobRoleTrainingRequirementsApi"];
        protected string CreatePersonalTrainingRequirementsApi = ConfigurationManager.AppSettings["JobRole.CreatePersonalTrainingRequirementsApi"];

        /// <summary>
        /// Accumulator that GetParents appends to and returns, so every GetParents call on this
        /// controller instance adds to the same list.
        /// </summary>
        private List<Organisation> _parentOrgs = new List<Organisation>();


        public ActionResult Index(int? page, bool teamsSearch = false)
        {
            // TempData holds a message set by a redirecting action, such as Details refusing
            // access. It is copied to ViewData so this view can show it.
            object errorMsg = TempData["ErrorMessage"];
            if (errorMsg != null)
            {
                ViewData["ErrorMessage"] = errorMsg;
            }
            ViewBag.TeamsEnabled = TeamsConfigured;

            User user = SYNEMEX.PDL.Users.Domain.User.GetByUserName(this.User.Identity.Name);

            // Only searchers and team viewers get the search page; everyone else is sent to their
            // own record through Details.
            if (User.IsInRole(AllowedRoleForSearching) || User.IsInRole(TeamViewerRole))
            {
                SearchViewModel searchViewModel = new SearchViewModel
                    {
                        CurrentUser = user,
                    };
                bool showTeams = teamsSearch;
                // Internal users doing a normal search pick from their organisation and its
                // children. External viewers, or anyone who asked for a team search, pick from the
                // teams they view instead.
                if (!UserIsExternalViewerOnly(user) && !teamsSearch)
                {
                    searchViewModel.OrganisationsForUser =
                        OrganisationsProvider.GetOrganisationAndChildrenForUser(user);
                    searchViewModel.SetOrganisationsSelectList();
                }
                else
                {
                    // External Viewer w/ Team Only
                    searchViewModel.TeamsForUser = TeamsProvider.GetTeamsForViewerUser(user);
                    // An empty selected team stands for "no team chosen" when the provider returns
                    // no team list.
                    if (searchViewModel.TeamsForUser == null)
                    {
                        searchViewModel.SelectedTeam = "";
                    }
                    showTeams = true;
                }

                SearchResultsViewModel viewModel = new SearchResultsViewModel
                {
                    SearchViewModel = searchViewModel,
                };
                // Both people kinds are ticked on first load; the SearchResults post copies back
                // whatever the form sent.
                searchViewModel.SearchContractors = searchViewModel.SearchEmployees = true;
                viewModel.TeamsSearch = showTeams;
                // A missing page, or one of zero or below, leaves PageNumber null. Resetting the
                // local page to 1 has no later effect in this method.
                if (page != null && page > 0)
                {
                    viewModel.PageNumber = page;
                }
                else
                {
                    viewModel.PageNumber = null;
                    page = 1;
                }
                int totalPages = 0;
                // TempData["TotalPages"] is written by the SearchResults post, so a paging link
                // that comes back here with a page number still knows the page count; without it
                // the count shows 0.
                if (TempData["TotalPages"] != null)
                {
                    totalPages = Convert.ToInt16(TempData["TotalPages"]);
                }
                ViewData["TotalPages"] = totalPages;
                viewModel.SearchViewModel.SelectedDataFieldType = SearchViewModel.DataFieldValue.All;
                return View(viewModel);
            }
            return RedirectToAction("Details", new { id = user.Id });
        }

        public ActionResult SearchResults()
        {
            // A GET on this URL only sends the browser back to Index; search runs only through the
            // posted form.
            ViewBag.TeamsEnabled = TeamsConfigured;
            return RedirectToAction("Index");
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SearchResults(SearchResultsViewModel viewModel)
        {
            ViewData["TeamsEnabled"] = TeamsConfigured;
            // The flag is computed once and used twice: to force the teams view, and to hide the
            // add-to-team button for external viewers.
            bool userIsExternalViewer = UserIsExternalViewerOnly(viewModel.CurrentAdminUser);
            if (userIsExternalViewer || viewModel.TeamsSearch)
            {
                ViewBag.TeamsView = true;

                // External Viewers will only have teams
                viewModel.SearchViewModel.TeamsForUser = TeamsProvider.GetTeamsForViewerUser(viewModel.SearchViewModel.CurrentUser);
                ViewBag.ShowAddToTeamButton = !userIsExternalViewer;
            }
            var results = GetSearchResultsViewModel(viewModel);
            // Stored in TempData as well so the next GET of Index, for example a paging link,
            // still has the count.
            TempData["TotalPages"] = ViewData["TotalPages"] = results.TotalPages;
            // Clamps a page past the end. For example, page 7 with 4 pages becomes page 4; with 0
            // pages it becomes 0.
            if (results.PageNumber > results.TotalPages)
            {
                results.PageNumber = results.TotalPages;
            }

            results.Searched = true;
            results.SearchViewModel.SearchEmployees = viewModel.SearchViewModel.SearchEmployees;
            results.SearchViewModel.SearchContractors = viewModel.SearchViewModel.SearchContractors;

            return View("Index", results);
        }

        public ActionResult Details(String id = "", bool teams = false, int page = 1, bool evidenceBookPaginationTriggered = false)
        {
            ViewBag.DefaultTab = DefaultTabConfigured;
            // An empty id means the caller wants their own record, so the request falls through to
            // MySkillsRecord.
            if (!String.IsNullOrEmpty(id))
            {
                SkillsRecordResultsViewModel viewModel = new SkillsRecordResultsViewModel();

                // A non-GUID id throws FormatException here, before any access check.
                Guid userId = new Guid(id);

                bool isAnIndividualContractor = OrganisationsProvider.UserIsAnIndividualContractor(userId);

                // Individual contractors without a valid subscription are refused before any
                // record data is loaded; the error message is shown by Index.
                if (isAnIndividualContractor && !ContractorHasValidSubscription(userId))
                {
                    TempData["ErrorMessage"] = "That Individual Contractor does not have a valid subscription and cannot be accessed";
                    return RedirectToAction("Index");
                }

                // This second model, not the empty one built above, is the one shaped by
                // SetupInitialFilters and Setup and then rendered.
                SkillsRecordResultsViewModel rvm = new SkillsRecordResultsViewModel
                {
                    TeamView = teams,
                    IsIndividualContractor = isAnIndividualContractor
                };
                ViewBag.TeamsView = teams;

                ViewBag.EvidenceBookPage = page;
                ViewBag.EvidenceBookPaginationTriggered = evidenceBookPaginationTriggered;

                User user = SYNEMEX.PDL.Users.Domain.User.GetById(userId);
                if (user != null)
                {
                    // Records of inactive accounts are not shown; the browser goes to the site
                    // root instead of getting an error.
                    if (!AccountProvider.UsersAccountIsActive(user))
                    {
                        return Redirect("/");
                    }

                    rvm = SetupInitialFilters(rvm);

                    // The admin's organisation membership is worked out once and used both by
                    // Setup, to pick the visibility rules, and by MayViewRecord, to grant access.
                    bool userBelongsToAdminsOrg = UserBelongsToAdminsOrg(user, viewModel.CurrentAdminUser);

                    viewModel = Setup(rvm, user, userBelongsToAdminsOrg);

                    // Training Requirements Tab
                    SetUpRequirementsTab(viewModel);

                    // The record is rendered only when one of the grants in MayViewRecord holds;
                    // otherwise Index shows a permission message.
                    if (MayViewRecord(viewModel, userBelongsToAdminsOrg))
                    {
                        ViewBag.Heading = Localisable.SkillsRecord_Term;
                        return View(rvm);
                    }
                    TempData["ErrorMessage"] = "Sorry, You do not have permission to access that Skills Passport";
                    return RedirectToAction("Index");
                }
                return Redirect("/");
            }
            // An empty id is handled by MySkillsRecord.
            return RedirectToAction("MySkillsRecord");
        }

        private bool MayViewRecord(SkillsRecordResultsViewModel viewModel, bool userBelongsToAdminsOrg)
        {
            // Access is granted if any one of these holds: same organisation as the admin, team
            // view, own record, lead organisation of a contractor, or a read-only contractor view.
            return userBelongsToAdminsOrg || viewModel.TeamView || viewModel.BelongsToCurrentUser || viewModel.UserViewModel.OrgIsLeadOrg || viewModel.UserViewModel.IsReadOnly;
        }

        private SkillsRecordResultsViewModel CheckContentSettingsStatuses(SkillsRecordResultsViewModel viewModel)
        {
            // Both flags can only be lowered here: a section stays visible only if the visibility
            // step allowed it and the content settings for that metadata value show it.
            bool userHasAssessments = DisplayContent(viewModel, MetaValues.CompetencyAssessments) && viewModel.CanViewAssessments;
            bool userHasTraining = DisplayContent(viewModel, MetaValues.Training) && viewModel.CanViewTraining;

            viewModel = SetHasAssessmentsAndTraining(viewModel, userHasAssessments, userHasTraining);

            return viewModel;
        }

        private SkillsRecordResultsViewModel SetHasAssessmentsAndTraining(SkillsRecordResultsViewModel viewModel, bool hasAssessments, bool hasTraining)
        {
            viewModel.CanViewAssessments = hasAssessments;
            viewModel.CanViewTraining = hasTraining;
            return viewModel;
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Details(SkillsRecordResultsViewModel viewModel)
        {
            // The target person comes from the posted UserViewModel; the rest of the posted model,
            // such as its filters and paging, is passed into Setup.
            Guid id = viewModel.UserViewModel.Id;
            User user = SYNEMEX.PDL.Users.Domain.User.GetById(id);
            SkillsRecordResultsViewModel rvm = new SkillsRecordResultsViewModel();

            bool userBelongsToAdminsOrg = UserBelongsToAdminsOrg(user, rvm.CurrentAdminUser);

            // Setup gets the posted model, so its filter and page selections shape the rebuilt
            // record.
            rvm = Setup(viewModel, user, userBelongsToAdminsOrg);

            // Training Requirements Tab
            SetUpRequirementsTab(rvm);

            if (MayViewRecord(rvm, userBelongsToAdminsOrg))
            {
                return View("Details", rvm);
            }
            TempData["ErrorMessage"] = "Sorry, You do not have permission to access that Skills Passport";
            return RedirectToAction("Index");
        }

        private void SetUpRequirementsTab(SkillsRecordResultsViewModel skillsRecordResultsViewModel)
        {
            // When training requirements are disabled the view model is left as it is, and the tab
            // stays off unless something else enabled it.
            if (TrainingRequirementsEnabled)
            {
                Guid userId = skillsRecordResultsViewModel.UserViewModel.Id;

                skillsRecordResultsViewModel.EnableTrainingStatuses = true;

                TrainingStatusesViewModel trainingStatusesViewModel =
                new SkillsRecord.ViewModels.TrainingStatus.TrainingStatusesViewModel
                {
                    UserId = userId,
                    GetPersonalTrainingStatusApi = this.PersonalTrainingRequirementsApi,
                    GetJobRoleTrainingStatusApi = this.JobRoleTrainingRequirementsApi,
                    CreatePersonalTrainingStatusApi = this.CreatePersonalTrainingRequirementsApi,
                    AvailableCourses = GetAvailableBasicCoursesForUser(userId),
                    CourseCategories = GetCourseCategories()
                };

                skillsRecordResultsViewModel.TrainingStatusesViewModel = trainingStatusesViewModel;
            }
        }

        private SkillsRecordResultsViewModel Setup(SkillsRecordResultsViewModel viewModel, User user, bool userBelongsToAdminsOrg)
        {
            // Nothing is set up without a current admin user; the model then returns unchanged and
            // MayViewRecord decides on what it already holds.
            User adminUser = viewModel.CurrentAdminUser;
            Organisation usersOrganisation = viewModel.Organisation;

            Guid userId = user.Id.GetValueOrDefault();
            if (adminUser != null)
            {
                // A UserViewModel already posted back is kept as it is; only a missing one is
                // built here with the CV and contractor flag.
                if (viewModel.UserViewModel == null)
                {
                    viewModel.UserViewModel = new UserViewModel
                        {
                            Id = userId,
                            IsAnIndividualContractor = viewModel.IsIndividualContractor,
                            Cv = UsersProvider.GetCvForUser(user)
                        };
                }
                SetViewModelDataFromUser(viewModel, user);

                // Marks the record as the viewer's own, which on its own is enough for
                // MayViewRecord.
                viewModel.BelongsToCurrentUser = viewModel.CurrentAdminUser.Id.Equals(user.Id);

                bool userIsContractor = viewModel.UserViewModel.IsAnIndividualContractor;

                // Contractors get lead organisation and read-only flags, and both sections are
                // switched on here, because content settings are skipped for them below.
                if (userIsContractor)
                {
                    if (usersOrganisation != null)
                    {
                        // The contractor's organisation counts as the lead one when it is the
                        // organisation currently selected in the view model.
                        viewModel.UserViewModel.OrgIsLeadOrg = viewModel.SelectedOrganisationAsId.Equals(
                            usersOrganisation.Id);
                    }

                    viewModel = SetHasAssessmentsAndTraining(viewModel, true, true);

                    viewModel.UserViewModel.JobTitle = UsersProvider.GetContractorJobTitle(user);
                    viewModel.UserViewModel.IsReadOnly = ContractorIsReadonlyForOrg(user, usersOrganisation);
                }

                // When none of these holds, the visibility flags are left untouched, and
                // MayViewRecord will usually refuse the record anyway.
                if (userBelongsToAdminsOrg || viewModel.UserViewModel.OrgIsLeadOrg || viewModel.TeamView || userIsContractor)
                {
                    // If the user is viewing someone elses skills passport or it's a SP viewing their own passport, check Team Based Visibility
                    bool applyVisibilityRules = viewModel.TeamView || !userIsContractor;
                    viewModel = SetVisibilitySettingsIfRequired(viewModel, applyVisibilityRules, user, adminUser,
                                                                userBelongsToAdminsOrg);
                }

                if (!userIsContractor)
                {
                    // Set content setting statuses
                    viewModel = CheckContentSettingsStatuses(viewModel);
                }

                // Runs after the visibility and content flags so the record data can follow them;
                // TotalPages is only known after this call.
                viewModel = SetupSkillsRecordResultsViewModel(viewModel, user);

                // Same clamp as in search: page 9 of 5 becomes page 5.
                if (viewModel.PageNumber > viewModel.TotalPages)
                {
                    viewModel.PageNumber = viewModel.TotalPages;
                }

                viewModel.TrainingCategories = CategoryProvider.GetTrainingCourseCategories();

                // Read-only contractor views and team views never show the evidence book.
                bool display = !viewModel.UserViewModel.IsReadOnly && !viewModel.TeamView;

                viewModel = DisplayEvidenceBook(viewModel, display);
                SetupTrainingStatus(viewModel);
            }

            return viewModel;
        }

        private void SetupTrainingStatus(SkillsRecordResultsViewModel viewModel)
        {
            // Sets a minimal training status model without the create API or course lists;
            // SetUpRequirementsTab may later replace it.
            if (TrainingRequirementsEnabled)
            {
                viewModel.EnableTrainingStatuses = true;
                TrainingStatusesViewModel trainingStatusesViewModel = new TrainingStatusesViewModel
                {
                    UserId = viewModel.Id ?? Guid.Empty,
                    GetPersonalTrainingStatusApi = this.PersonalTrainingRequirementsApi,
                    GetJobRoleTrainingStatusApi = this.JobRoleTrainingRequirementsApi
                };
            
                viewModel.TrainingStatusesViewModel = trainingStatusesViewModel;
            }
        }


        public ActionResult MySkillsRecord(bool evidenceBookPaginationTriggered = false)
        {
            SkillsRecordResultsViewModel viewModel = new SkillsRecordResultsViewModel();

            User user = SYNEMEX.PDL.Users.Domain.User.GetByUserName(this.User.Identity.Name);
            if (user == null)
            {
                // An unknown user name and an inactive account both lead to the site root.
                return Redirect("/");
            }
            if (!AccountProvider.UsersAccountIsActive(user))
            {
                return Redirect("/");
            }

            viewModel = SetupInitialFilters(viewModel);

            // Own records are never filtered by team rules; all three sections are visible.
            viewModel = SetVisibilityFullAccess(viewModel);

            viewModel.DisplayEvidenceBook = true;

            if (user.Id != null && user.Id.HasValue)
            {
                Guid id = user.Id.GetValueOrDefault();
                viewModel.Id = id;
                if (viewModel.UserViewModel == null)
                {
                    viewModel.UserViewModel = new UserViewModel
                        {
                            Id = id,
                            IsAnIndividualContractor = false,
                            Cv = UsersProvider.GetCvForUser(user),
                            JobTitle = UsersProvider.GetContractorJobTitle(user)
                        };
                }

                SetViewModelDataFromUser(viewModel, user);

                viewModel.BelongsToCurrentUser = viewModel.CurrentAdminUser.Id.Equals(id);

                viewModel.Organisation = OrganisationsProvider.GetUsersOrganisation(user);
                viewModel.UserOrganisation = viewModel.Organisation;

                // Contractors skip content settings and get both sections; others keep only what
                // their content settings allow.
                if (!viewModel.UserViewModel.IsAnIndividualContractor)
                {
                    // Set content setting statuses
                    viewModel = CheckContentSettingsStatuses(viewModel);
                }
                else
                {
                    viewModel = SetHasAssessmentsAndTraining(viewModel, true, true);
                }

                // Built after the flags above so the record reflects them, then the requirements
                // tab is added on top.
                viewModel = SetupSkillsRecordResultsViewModel(viewModel, user);

                // Training Requirements Tab
                SetUpRequirementsTab(viewModel);
            }

            ViewBag.EvidenceBookPaginationTriggered = evidenceBookPaginationTriggered;
            ViewBag.Heading = Localisable.SkillsRecord_MySkillsRecord;

            viewModel.TrainingCategories = CategoryProvider.GetTrainingCourseCategories();

            // Shares the Details view; only the heading and the flags set here differ.
            return View("Details", viewModel);
        }



        public SkillsRecordResultsViewModel SetVisibilitySettingsIfRequired(SkillsRecordResultsViewModel viewModel,
                                                                            bool applyVisibilityRules, User user,
                                                                            User adminUser, bool userBelongsToAdminsOrg)
        {
            // With rules applied, team viewer rules are used when the admin is an external viewer
            // only or is outside the person's organisation. Otherwise, and whenever rules are not
            // applied, all sections are visible.
            if (applyVisibilityRules)
            {
                if (UserIsExternalViewerOnly(adminUser) || !userBelongsToAdminsOrg)
                {
                    viewModel = SetVisibilityRules(viewModel);
                }
                else
                {
                    viewModel = SetVisibilityFullAccess(viewModel);
                }
            }
            else
            {
                viewModel = SetVisibilityFullAccess(viewModel);
            }

            return viewModel;
        }

        public SkillsRecordResultsViewModel DisplayEvidenceBook(SkillsRecordResultsViewModel viewModel, bool display)
        {
            viewModel.DisplayEvidenceBook = display;

            return viewModel;
        }

        public ActionResult AssessmentResponse(Guid assessmentId, Guid userId, SkillsRecordResultsViewModel.OrderByType orderByType, int pageNumber, bool teams = false)
        {
            // Reuses the Details or own-record path as the access check, so anyone who could not
            // open the record is sent to Index.
            if (VisibleRecord(userId, teams) == null)
            {
                return RedirectToAction("Index");
            }
            SkillsRecordResultsViewModel rvm = new SkillsRecordResultsViewModel();

            rvm.PageNumber = pageNumber;

            User user = SYNEMEX.PDL.Users.Domain.User.GetById(userId);

            // The record is rebuilt without Setup, so the visibility, content and record steps are
            // repeated here in the same order.
            rvm.UserViewModel = new UserViewModel { Id = userId, IsAnIndividualContractor = OrganisationsProvider.UserIsAnIndividualContractor(userId) };
            rvm.UserOrganisation = OrganisationsProvider.GetUsersOrganisation(user);

            bool userBelongsToAdminsOrg = UserBelongsToAdminsOrg(userId, rvm.CurrentAdminUser);
            // Same rule as Setup: rules apply in team view or for employees, and contractors
            // outside team view get full access.
            rvm = SetVisibilitySettingsIfRequired(rvm, teams || !rvm.UserViewModel.IsAnIndividualContractor, user, rvm.CurrentAdminUser, userBelongsToAdminsOrg);
            if (!rvm.UserViewModel.IsAnIndividualContractor)
            {
                rvm = CheckContentSettingsStatuses(rvm);
            }

            rvm = SetupSkillsRecordResultsViewModel(rvm, user);

            // Keeps only the requested assessment from the list built above.
            rvm.AssessmentViewModels = GetSpecifiedAssessmentFromAssessmentView(rvm.AssessmentViewModels.ToList(), assessmentId);

            rvm.SelectedOrderByType = orderByType;


            // Rendered with a stripped-down layout instead of the normal page layout.
            return View("CompetencyAssessments/AssessmentResponse", "_BlankNo_HeadLogoToolbar", rvm);
        }


        [HttpPost]
        public ActionResult AssessmentResponse(SkillsRecordResultsViewModel viewModel)
        {
            // Echoes the posted model straight back into the same view without reloading or
            // checking anything.
            return View("CompetencyAssessments/AssessmentResponse", "_BlankNo_HeadLogoToolbar", viewModel);
        }

        public ActionResult Create()
        {

            return View();
        }

        [HttpPost]
        public ActionResult Create(FormCollection collection)
        {

            return View();
        }

        public ActionResult Edit(int id)
        {

            return View();
        }

        [HttpPost]
        public ActionResult Edit(FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        public ActionResult Delete(int id)
        {
            return View();
        }

        [HttpPost]
        public ActionResult Delete(int id, FormCollection collection)
        {
            try
            {
                return RedirectToAction("Index");
            }
            catch
            {
                return View();
            }
        }

        protected AddToTeamViewModel GetAddToTeamViewModel(Guid userId)
        {
            AddToTeamViewModel availableTeamsViewModel = new AddToTeamViewModel();
            // User           
            User user = UsersProvider.GetById(userId);
            User currentUser = UsersProvider.GetCurrentUser();

            if (user != null && currentUser != null)
            {
                // User Org
                Organisation userOrg = GetOrganisation(user);

                // Users Org
                Organisation selectedUserOrg = GetOrganisation(currentUser);

                // For individual contractors the teams come from their lead organisation instead
                // of their own organisation.
                if (IndividualsProvider.UserIsAnIndividualContractor(user))
                {
                    userOrg = IndividualsProvider.GetLeadOrganisationForUser(user);
                }

                // If either organisation cannot be found, the model is returned with only what its
                // constructor set, and the GET action then treats it as having no teams.
                if (userOrg != null && selectedUserOrg != null)
                {
                    availableTeamsViewModel.UserId = userId;
                    availableTeamsViewModel.Username = user.UserName;
                    availableTeamsViewModel.UserFullName = user.FullName;
                    availableTeamsViewModel.AvailableTeams =
                        TeamsProvider.GetTeamsForOrganisation(userOrg.Id.GetValueOrDefault());

                    // If not the current users org
                    if (userOrg.Id != selectedUserOrg.Id)
                    {
                        // Get Parents
                        List<Organisation> parentOrgs = OrganisationsProvider.GetParentOrgsForOrg(userOrg, selectedUserOrg);

                        // Loop through parents and add teams
                        foreach (Organisation parentOrg in parentOrgs)
                        {
                            availableTeamsViewModel.AvailableTeams.AddRange(TeamsProvider.GetTeamsForOrganisation(parentOrg.Id.GetValueOrDefault()));
                        }
                    }

                    // Used by the GET action to warn when every available team is already taken.
                    availableTeamsViewModel.TeamsAlreadyAssigned = GetTeamsUserIsAlreadyAssignedTo(userId);

                    if (availableTeamsViewModel.AvailableTeams != null)
                    {
                        // The individual pool team is never offered, and duplicates from parent
                        // organisations are dropped by TeamId, keeping the first.
                        availableTeamsViewModel.AvailableTeams = TeamsProvider.RemoveIndividualPoolTeam(availableTeamsViewModel.AvailableTeams);

                        // Remove duplicates
                        IEnumerable<Team> distinctTeams = availableTeamsViewModel.AvailableTeams.DistinctBy(team => team.TeamId);
                        availableTeamsViewModel.AvailableTeams = distinctTeams.ToList();

                        availableTeamsViewModel.AvailableTeamsAsSelectList =
                            (availableTeamsViewModel.AvailableTeams.Select(
                                x => new SelectListItem { Text = x.Name, Value = x.TeamId.ToString() })).ToList();
                    }
                }
            }

            return availableTeamsViewModel;
        }

        public ActionResult AddToTeam(Guid userId)
        {
            // Available Teams
            AddToTeamViewModel availableTeamsViewModel = GetAddToTeamViewModel(userId);

            if (availableTeamsViewModel.AvailableTeams != null)
            {
                if (availableTeamsViewModel.TeamsAlreadyAssigned != null)
                {
                    // Warns when the assigned count equals the available count, or exceeds it
                    // while some teams are available. For example, 3 assigned and 3 available
                    // warns, 2 of 3 does not, and 0 of 0 also warns.
                    if ((availableTeamsViewModel.AvailableTeams.Count > 0 &&
                         availableTeamsViewModel.TeamsAlreadyAssigned.Count > availableTeamsViewModel.AvailableTeams.Count)
                        || availableTeamsViewModel.TeamsAlreadyAssigned.Count.Equals(availableTeamsViewModel.AvailableTeams.Count))
                    {
                        ViewBag.NotificationStatus = "warning";
                        ViewBag.NotificationMessage = "This user has already been assigned to all of their available teams";
                    }
                }
            }
            else
            {
                ViewBag.NotificationStatus = "warning";
                ViewBag.NotificationMessage = "There are no teams available for this user";
            }

            return View(availableTeamsViewModel);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AddToTeam(AddToTeamViewModel viewModel)
        {
            // Only searchers or team viewers who are not external-viewer-only may add people to
            // teams.
            if (!(User.IsInRole(AllowedRoleForSearching) || User.IsInRole(TeamViewerRole)) || UserIsExternalViewerOnly(SYNEMEX.PDL.Users.Domain.User.GetByUserName(this.User.Identity.Name)))
            {
                TempData["ErrorMessage"] = "Sorry, You do not have permission to add users to teams";
                return RedirectToAction("Index");
            }
            // Add teams
            if (viewModel.SelectedTeamIds != null)
            {
                try
                {
                    // Teams are added one at a time. The first failure stops the loop and its
                    // exception message is shown.
                    foreach (Guid teamId in viewModel.SelectedTeamIds)
                    {
                        // Add member to a team
                        TeamsProvider.AddUserToTeam(viewModel.UserId, teamId);
                    }

                    ViewBag.NotificationStatus = "success";
                    ViewBag.NotificationMessage = "Added user to the selected teams";
                }
                catch (Exception ex)
                {
                    ViewBag.NotificationStatus = "error";
                    ViewBag.NotificationMessage = "There was a problem adding the user to the selected teams: " +
                                                  ex.Message;
                }

                // Available Teams
                AddToTeamViewModel availableTeamsViewModel = GetAddToTeamViewModel(viewModel.UserId);

                return View(availableTeamsViewModel);
            }
            ViewBag.NotificationStatus = "warning";
            ViewBag.NotificationMessage = "Please select at least one team before submitting";

            AddToTeamViewModel selectedTeamsViewModel = GetAddToTeamViewModel(viewModel.UserId);
            return View(selectedTeamsViewModel);
        }

        protected List<Team> GetTeamsUserIsAlreadyAssignedTo(Guid userId)
        {
            List<Team> foundTeams = TeamsProvider.GetTeamsForRecordUser(userId);
            return foundTeams;
        }

        public void DownloadEvidenceFile(Guid resourceId, Guid userId, bool teams = false)
        {
            // An empty resource id or a record that does not link to the resource writes nothing
            // to the response.
            if (resourceId != Guid.Empty && RecordShowsResource(resourceId, userId, teams))
            {
                Resource evidenceResource = Resource.GetById(resourceId);
                DownloadFileByResource(evidenceResource);
            }
        }
        
        /// <summary>
        /// The person's record as the signed-in user is shown it: their own record, or what Details shows; null where Details refuses it.
        /// </summary>
        private SkillsRecordResultsViewModel VisibleRecord(Guid userId, bool teams)
        {
            User currentUser = SYNEMEX.PDL.Users.Domain.User.GetByUserName(this.User.Identity.Name);
            // The own-record page is used when the id is the signed-in user's, otherwise Details
            // with the same team flag. Any redirect result, such as a refusal, yields null.
            ViewResult record = (currentUser != null && userId.Equals(currentUser.Id) ? MySkillsRecord() : Details(userId.ToString(), teams)) as ViewResult;
            return record == null ? null : record.Model as SkillsRecordResultsViewModel;
        }

        /// <summary>
        /// Whether the person's record, as the signed-in user is shown it, links to the resource: the CV of the profile, or evidence of any of its assessments.
        /// </summary>
        protected override bool RecordShowsResource(Guid resourceId, Guid userId, bool teams)
        {
            // Raised to its largest value before the record is built so that the assessments
            // scanned below are not cut short by that setting.
            NumCompetencyRecordsToDisplay = int.MaxValue;
            SkillsRecordResultsViewModel record = VisibleRecord(userId, teams);
            // The CV counts only when profiles are visible, and assessment evidence only when
            // assessments are visible. A null record grants nothing.
            return record != null
                   && ((record.Profiles && record.UserViewModel.Cv != null && resourceId.Equals(record.UserViewModel.Cv.Id))
                       || (record.CanViewAssessments && record.AssessmentViewModels.Any(assessment => assessment.EvidenceItems != null && assessment.EvidenceItems.Any(item => resourceId.Equals(item.ResourceId)))));
        }

        private SkillsRecordResultsViewModel SetVisibilityRules(SkillsRecordResultsViewModel viewModel)
        {
            User user = viewModel.CurrentAdminUser;
            if (user != null)
            {
                List<Viewer> viewers = TeamsProvider.GetViewersByUser(user);
                List<Team> matchingTeams = TeamsProvider.GetTeamsThatViewersAndRecordUserBelongTo(
                    viewModel.UserViewModel.Id, viewers);

                // Set whenever team rules are applied, even for an internal admin outside the
                // person's organisation.
                viewModel.UserIsExternalViewer = true;

                // Each section is decided separately from the teams that the viewers and the
                // person share.
                SetVisibilityProperty(viewModel, VisibilityRulesForTeams.RuleName.Competence, VisibilityRulesForTeams.RuleName.Competence.ToString(), matchingTeams, viewers);
                SetVisibilityProperty(viewModel,VisibilityRulesForTeams.RuleName.Training,VisibilityRulesForTeams.RuleName.Training.ToString(), matchingTeams, viewers);
                SetVisibilityProperty(viewModel, VisibilityRulesForTeams.RuleName.Profiles, VisibilityRulesForTeams.RuleName.Profiles.ToString(), matchingTeams, viewers);
            }
            return viewModel;
        }

        private void SetVisibilityProperty(SkillsRecordResultsViewModel viewModel, VisibilityRulesForTeams.RuleName ruleNameEnum, string propertyName, List<Team> matchingTeams, List<Viewer> viewers)
        {
            User user = viewModel.CurrentAdminUser;
            if (user != null)
            {
                // An admin user without an Id leaves the property at its current value.
                if (user.Id.HasValue)
                {
                    bool result = TeamsProvider.GetOverallVisibilityForUserAsViewer(viewModel.UserViewModel.Id, user,
                                                                                     ruleNameEnum, matchingTeams, viewers);
                    SetVisibilityProperty(viewModel, propertyName, result);
                }
            }
        }

        private void SetVisibilityProperty(SkillsRecordResultsViewModel viewModel, string propertyName, bool value)
        {
            // The property name must match a public property of the view model exactly.
            // GetProperty returns null for a missing name, and SetValue then throws.
            PropertyInfo property = viewModel.GetType().GetProperty(propertyName);
            property.SetValue(viewModel, value, null);
        }

        private SkillsRecordResultsViewModel SetVisibilityFullAccess(SkillsRecordResultsViewModel viewModel)
        {
            SetVisibilityProperty(viewModel, VisibilityRulesForTeams.RuleName.Competence.ToString(), true);
            SetVisibilityProperty(viewModel, VisibilityRulesForTeams.RuleName.Training.ToString(), true);
            SetVisibilityProperty(viewModel, VisibilityRulesForTeams.RuleName.Profiles.ToString(), true);

            return viewModel;
        }

        private void SetVisibilityNoAccess(SkillsRecordResultsViewModel viewModel)
        {
            SetVisibilityProperty(viewModel, VisibilityRulesForTeams.RuleName.Competence.ToString(), false);
            SetVisibilityProperty(viewModel, VisibilityRulesForTeams.RuleName.Training.ToString(), false);
            SetVisibilityProperty(viewModel, VisibilityRulesForTeams.RuleName.Profiles.ToString(), false);
        }

        private SkillsRecordResultsViewModel SetupInitialFilters(SkillsRecordResultsViewModel viewModel)
        {
            // A fresh training records filter is set on every load: ordered by title, ascending,
            // with sort value "All".
            viewModel.TrainingRecordsResultsViewModel = new TrainingRecordsResultsViewModel
                {
                    SelectedOrderTrainingRecordsByValue = TrainingRecordsResultsViewModel.OrderTrainingRecordsByValue.title,
                    SelectedSortTrainingRecordsBy = "All",
                    SelectedSortTrainingRecordsDirectionValue = TrainingRecordsResultsViewModel.SortTrainingRecordsDirectionValue.ascending
                };

            return viewModel;
        }

        protected List<BasicCourse> GetAvailableBasicCoursesForUser(Guid userId)
        {
           
            // Maps each course to one category name. DistinctBy keeps the first link found for a
            // course, so a course linked to two categories shows only the first one's name.
            Dictionary<Guid, string> dictCourseToCategory = GetCourseToCategories().DistinctBy(category => category.CourseId).ToDictionary(category => category.CourseId, category => category.CategoryName);

            List<Course> coursesForOrganisation = TrainingCoursesProvider.GetCoursesForUsersOrganisation(userId);

            // when we check through the courses, we'll check if they're in a known category only
            List<BasicCourse> basicCourses 
                = coursesForOrganisation
                    .Where(course => dictCourseToCategory.ContainsKey(course.Id.GetValueOrDefault()))
                    .Select(course => new BasicCourse() {
                        Id = course.Id.ToString(), 
                        label = course.Title,
                        Category = dictCourseToCategory[course.Id.GetValueOrDefault()]
                        }
                    )
                    .OrderBy(arg => arg.label)
                    .ToList();

            // get hierarchy for the user to get all parent orgs and resultant courses
            List<Organisation> parentOrganisations = GetParentOrganisations(userId);
            // Parent organisation courses are appended after that block, sorted on their own and
            // with no category. The result is two sorted runs, for example B, D from the own
            // organisation, then A, C from the parents.
            basicCourses.AddRange(
                TrainingCoursesProvider.GetCoursesForOrganisation(parentOrganisations)
                                       .Select(course => new BasicCourse {Id = course.Id.ToString(), label = course.Title})
                                       .OrderBy(arg => arg.label)
                                       .ToList()
                );
            return basicCourses;
        }

        protected IEnumerable<CourseToCategoryLink> GetCourseToCategories()
        {
            List<CourseToCategoryLink> categoryLinks = new List<CourseToCategoryLink>();

            using (SkillsRecordContext context = new SkillsRecordContext())
            {
                // Runs raw SQL on the context's connection, opening it only if it is not already
                // open. The connection is disposed with the context.
                System.Data.Common.DbCommand command = context.Database.Connection.CreateCommand();
                command.Connection = context.Database.Connection;
                if (command.Connection.State != System.Data.ConnectionState.Open)
                {
                    command.Connection.Open();
                }
                command.CommandText = @"
SELECT     cour_course.courseId, cour_course.title, ct_category.categoryId, ct_category.name
FROM         tbl_relationshipLinks INNER JOIN
                      cour_course ON tbl_relationshipLinks.sourceObjectID = cour_course.courseId INNER JOIN
                      ct_category ON tbl_relationshipLinks.targetObjectID = ct_category.categoryId
WHERE     (tbl_relationshipLinks.linkName LIKE 'CourseToCategory')
";
                using (command)
                using (var courseCategoryLinks = command.ExecuteReader())
                {
                    // Columns are read by position: course id, course title, category id, category
                    // name. The ids are parsed from text, so a value that is not a GUID throws.
                    while (courseCategoryLinks.Read())
                    {
                        categoryLinks.Add(
                            new CourseToCategoryLink {
                                                         CourseId = new Guid(courseCategoryLinks[0].ToString()),
                                                         CourseName = courseCategoryLinks[1].ToString(),
                                                         CategoryId = new Guid(courseCategoryLinks[2].ToString()),
                                                         CategoryName = courseCategoryLinks[3].ToString()
                                                     }
                        );
                    }
                }
            }
            return categoryLinks;
        }

        protected IEnumerable<Category> GetCourseCategories()
        {
            CategoriesProvider categoriesProvider = new CategoriesProvider();
            // Categories come from the system category named "Training Courses".
            SystemCategory myCategories = categoriesProvider.GetSystemCategory("Training Courses");
            IEnumerable<Category> categories = myCategories.Categories;
            return categories;
        }

        protected List<Organisation> GetParentOrganisations(Guid userId)
        {
            Organisation userOrg = Organisation.GetFirstOrganisationForUser(userId);

            return GetParentOrganisations(userOrg);
        }

        protected List<Organisation> GetParentOrganisations(Organisation organisation)
        {

            // A person without an organisation gets null instead of an empty list.
            if (organisation == null)
            {
                return null;
            }

            return GetParents(organisation, organisation.GetTopLevelParent<Organisation>().Id.GetValueOrDefault()).ToList();
        }

        public List<Organisation> GetParents(Guid organisation, Guid topLevelOrgId)
        {
            return GetParents(Organisation.GetById(organisation), topLevelOrgId);
        }

        public List<Organisation> GetParents(Organisation organisation, Guid topLevelOrgId)
        {

            // Walks up Parent links until the top-level id is reached, adding each parent. For
            // example, from C with parent B and top A, it adds B and then A. The starting
            // organisation is never added, and starting at the top adds nothing.
            while (organisation.Id.GetValueOrDefault() != topLevelOrgId)
            {
                organisation = organisation.Parent;
                _parentOrgs.Add(organisation);
            }

            return _parentOrgs;
        }

        public ActionResult AjaxSearch(string term, string dataField, string organisation, string team, bool getChildOrgs, bool teamsSearch, bool searchEmployees, bool searchContractors)
        {
            string myJson = string.Empty;

            SearchResultsViewModel viewModel = new SearchResultsViewModel
                {
                    SearchViewModel =
                        new SearchViewModel
                        {
                            SelectedOrganisation = organisation,
                            SearchTerm = term,
                            SelectedDataFieldType = SearchViewModel.GetDataFieldValueByName(dataField),
                            GetChildOrgs = getChildOrgs,
                            SelectedTeam = team,
                            SearchEmployees = searchEmployees,
                            SearchContractors = searchContractors
                        }
                };

            // Choosing a team makes the search a team search even if the flag was false.
            if (teamsSearch || !String.IsNullOrEmpty(team))
            {
                viewModel.TeamsSearch = true;
                // Only team viewers get their viewed teams filled in; other team searches rely on
                // the selected team alone.
                bool isExternalViewer = User.IsInRole(TeamViewerRole);
                if (isExternalViewer)
                {
                    viewModel.SearchViewModel.TeamsForUser =
                        TeamsProvider.GetTeamsForViewerUser(viewModel.SearchViewModel.CurrentUser);
                }
            }
            
            SearchResultsViewModel searchResultsViewModel = SetupSearchResults(viewModel);

            // No user list counts as zero results.
            int results = searchResultsViewModel.UserViewModels != null ? searchResultsViewModel.TotalResults : 0;

            // The object text is built by hand and then handed to Json as a string, so the
            // response body is a JSON string holding that text, and a client parses it twice to
            // read "result".
            myJson = "{";
            myJson += "\"result\" : " + results;
            myJson += "}";

            return Json(myJson, JsonRequestBehavior.AllowGet);
        }
    }
}
