using System.Collections.Generic;
using NorteTo.Helpers;
using NorteTo.Interfaces;

namespace NorteTo.Tests
{
	/// <summary>
	/// Keeps what a sync reports, as the shop tab and the log do.
	/// </summary>
	public class Feedbacks : IFeedbackHandler
	{
		public readonly List<Feedback> All = new List<Feedback>();
		public bool AbortNow;

		public void Update(Feedback feedback)
		{
			All.Add(feedback);
		}

		public bool Abort()
		{
			return AbortNow;
		}

		public List<string> Texts(Feedback.Actions action)
		{
			var texts = new List<string>();
			foreach (Feedback f in All)
				if (f.Action == action) texts.Add(f.Text);
			return texts;
		}
	}
}
