using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SYNEMEX.Database.DAO.Components.Teams.Models;
using SYNEMEX.HistoryRecords.Domain;
using SYNEMEX.Library.Domain;
using SYNEMEX.Person.Domain;
using SYNEMEX.PDL.InputOutput.Domain;
using SYNEMEX.PDL.Organisations.Domain;
using SYNEMEX.PDL.Users.Domain;
using SYNEMEX.PDL.VisibilityRules.Domain;

namespace SkillsRecord.ViewModels
{
    public class UserViewModel : BaseViewModel
    {
        /// <summary>
        /// Typical Constructor
        /// </summary>
        public UserViewModel()
        {

        }
        #region Public Properties
        /// <summary>
        /// Internal id of the user
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The user object for this view model, derived from the Id param
        /// </summary>
        public User User => Id.Equals(Guid.Empty) ? User.GetByUserName(HttpContext.Current.User.Identity.Name) : User.GetById(Id);

        /// <summary>
        /// The first name of the user
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// The last name of the user
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Null means not overridden. Once read, the joined name is cached, so later changes to
        /// FirstName or LastName are not reflected.
        /// </summary>
        private string _fullName;

        /// <summary>
        /// The full name of the user, overridable
        /// </summary>
        public string FullName
        {
            // With both parts null this yields a single space, never null.
            get { return _fullName ?? (_fullName = FirstName + " " + LastName); }
            set { _fullName = value; }
        }

        /// <summary>
        /// The name of their employer
        /// </summary>
        public string Employer { get; set; }

        /// <summary>
        /// The id of their employer
        /// </summary>
        public string EmployerId { get; set; }

        /// <summary>
        /// The individual that this user identifies.
        /// </summary>
        public Individual Individual
        {
            get
            {
                var manyIndividuals = Individual.GetIndividualForIdentifiable(User);
                if (manyIndividuals.Any())
                {
                    // Only the first match is used; any further individuals linked to the same
                    // user are ignored.
                    return manyIndividuals[0];
                }
                // Null when no individual is linked, so Gender and other callers must allow for a
                // missing individual.
                return null;
            }
        }

        private Sex? _gender;

        /// <summary>
        /// The gender enum of the person this user describes.
        /// </summary>
        public Sex Gender
        {
            get
            {
                // The gender is looked up once and cached. A value assigned through the setter
                // always wins over the stored individual.
                if (!_gender.HasValue)
                    _gender = Individual?.Gender ?? Sex.NotKnown;
                return _gender.Value;
            }
            set { _gender = value; }
        }

        /// <summary>
        /// The location of the user's opted chosen avatar from the default avatars included in the Avatars folder,
        /// </summary>
        public string AvatarPath { get; set; }

        /// <summary>
        /// The user's work that they've done for different organisations
        /// </summary>
        public List<HistoryObject> HistoryRecords
        {
            get
            {
                // The User property runs a fresh lookup on every access, so this getter can query
                // several times per call.
                if (User != null)
                {
                    // Any failure while loading history is swallowed. The caller sees null, the
                    // same as when no history exists.
                    try
                    {
                        var memberHistory = HistoryRecord.GetMemberHistory(User);
                        // Records are built only when the user has an id, since each carries it as
                        // MemberId.
                        if (memberHistory != null && User.Id.HasValue)
                        {
                            return memberHistory
                            .Select(historyRecord => new HistoryObject()
                            {
                                MemberId = User.Id.Value,
                                StartDate = historyRecord.StartDate,
                                EndDate = historyRecord.EndDate,
                                Organisation = historyRecord.Group as Organisation
                            }).ToList();
                        }
                    }
                    catch { } //no history available for user
                }
                return null;
            }
        }

        /// <summary>
        /// Whether the account is the anonymous account.
        /// </summary>
        public bool IsAnonymous { get; set; }

        /// <summary>
        /// The teams that the user describes is a member of.
        /// </summary>
        public List<Team> Teams { get; set; }

        /// <summary>
        /// Whether the user is an individual contractor, if so some things will be un-editable and read only.
        /// </summary>
        public bool IsAnIndividualContractor { get; set; }

        private Guid _leadOrgId;

        /// <summary>
        /// The unique id of the organisation that this user belongs to
        /// </summary>
        public Guid LeadOrganisationId
        {
            get { return _leadOrgId; }
            set
            {
                _leadOrgId = value;
                // Clearing the cached organisation makes the next read of LeadOrganisation load
                // the one matching the new id.
                _leadOrganisation = null;
            }
        }

        private Organisation _leadOrganisation;

        /// <summary>
        /// The organisation that this user belongs to
        /// </summary>
        public Organisation LeadOrganisation
        {
            // Loaded on first read and cached until the id changes. An unset id is still passed to
            // the lookup as Guid.Empty.
            get { return _leadOrganisation ?? (_leadOrganisation = Organisation.GetById(_leadOrgId)); }
            set
            {
                _leadOrganisation = value;
                // Assigning null leaves the old id in place, so the next read reloads that
                // organisation by its id.
                if (_leadOrganisation != null)
                {
                    // An organisation with no id sets the id to Guid.Empty.
                    _leadOrgId = _leadOrganisation.Id.GetValueOrDefault();
                }
            }
        }
        /// <summary>
        /// Whether the user's account is read only or not
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Whether the organisation in context is the lead organisation for the person
        /// </summary>
        public bool OrgIsLeadOrg { get; set; }

        /// <summary>
        /// The resource that is the user's CV
        /// </summary>
        public Resource Cv { get; set; }
        /// <summary>
        /// The Person's job title
        /// </summary>
        public string JobTitle { get; set; }
        #endregion
    }

    /// <summary>
    /// One span of membership in an organisation, as produced by UserViewModel.HistoryRecords.
    /// </summary>
    public class HistoryObject
    {

        public Guid MemberId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public Organisation Organisation { get; set; }
    }
}
