using System;
using SYNEMEX.PDL.VisibilityRules.Domain;

namespace SkillsRecord.ViewModels
{
    /// <summary>
    /// A Visibility Rule Model showing a functioning, editable Visibility Rule displaying all the prettiness that the ConcreteRule class entails.
    /// </summary>
    public class VisibilityRuleViewModel
    {
        /// <summary>
        /// The visibility RuleId
        /// </summary>
        public Guid VisibilityRuleId { get; set; }

        /// <summary>
        /// The name of the rule, if set
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The component that this visibility rule is for, for getting the meaning of the expression
        /// </summary>
        public string Component { get; set; }

        /// <summary>
        /// The user that this rule is for
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Whether or not the rule is active in any way at all
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// The rule described by this visibiltity rule, the meat and bones of the expression.
        /// </summary>
        public ConcreteRule ConcreteRule { get; set; }
    }
}
