/*
 * Data shapes for training status pages: a status row (label, completion date, description,
 * completed flag) with job-role and personal variants. There is also a container holding the user
 * id, API strings, the selected course and course lists, and a pagination state that records which
 * kind of training it pages.
 */
using System;
using SYNEMEX.Categories.Domain;
using System.Collections.Generic;
using SkillsRecord.Models;

namespace SkillsRecord.ViewModels.TrainingStatus
{
    public class TrainingStatusViewModel
    {
        public string label { get; set; }
        public DateTime DateCompleted { get; set; }
        public string Description { get; set; }
        public bool Completed { get; set; }
    }

    /// <summary>
    /// Adds the job role name to the shared status fields.
    /// </summary>
    public class JobRoleTrainingStatusViewModel : TrainingStatusViewModel
    {
        public string JobRoleName { get; set; }
    }

    /// <summary>
    /// Adds nothing; the separate type alone tells personal rows apart from job-role rows.
    /// </summary>
    public class PersonalTrainingStatusViewModel : TrainingStatusViewModel
    {
    }

    public class TrainingStatusesViewModel
    {
        public Guid UserId { get; set; }
        public string GetJobRoleTrainingStatusApi { get; set; }
        public string GetPersonalTrainingStatusApi { get; set; }
        public string CreatePersonalTrainingStatusApi { get; set; }
        public Guid SelectedCourse { get; set; }
        public IEnumerable<Category> CourseCategories { get; set; }
        public IEnumerable<BasicCourse> AvailableCourses { get; set; }
    }

    public class TrainingStatusPaginationViewModel
    {
        /// <summary>
        /// Records whether a pagination state belongs to the job-role list or the personal list.
        /// </summary>
        public enum Type
        {
            JobRole,
            Personal
        }

        public int TotalTraining { get; set; }
        public int NumPages { get; set; }
        public int SelectedPage { get; set; }
        public Type TrainingType { get; set; }
    }
}
