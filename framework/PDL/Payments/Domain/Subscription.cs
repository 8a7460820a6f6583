using System;

namespace SYNEMEX.PDL.Payments.Domain
{
	/// <summary>
	/// A user's paid subscription (sub_subscription).
	/// </summary>
	public class Subscription
	{
		/// <summary>
		/// When the subscription ends.
		/// </summary>
		public DateTime Expiry { get; set; }
	}
}
