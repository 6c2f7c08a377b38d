/*
 * Holds one progress report: its kind, owner and text, plus a percentage that is either given or
 * worked out from item counts.
 */
using System;

namespace NorteTo.Helpers
{
	public class Feedback
	{
		/// <summary>
		/// Bevat de erroren en andere feedbacks
		/// </summary>
		public enum Actions
		{
			NewSection		= 0,
			IntermediateUpdate	= 1,
			FinishedSuccess	= 2,
			Error			= 3,
			FinishedErrors	= 4,
			Done			= 5,
			Report			= 6
		}
		public Feedback.Actions Action;
		public string Owner;
		public int Percentage;
		public string Text;
		public int CurrentItem;
		public int TotalItems;

		/// <summary>
		/// Passes -1 for both counts, so no percentage is derived here.
		/// </summary>
		public Feedback(Feedback.Actions Action, string Owner, int Percentage, string Text) : this(Action, Owner, Percentage, Text, -1, -1)
		{
		}

		/// <summary>
		/// Feedback object voor elk progress report
		/// </summary>
		public Feedback(Feedback.Actions Action, string Owner, int Percentage, string Text, int CurrentItem, int TotalItems)
		{
			this.Action = Action;
			this.Owner = Owner;
			this.Percentage = Percentage;
			this.Text = Text;
			this.CurrentItem = CurrentItem;
			this.TotalItems = TotalItems;

			//Het percentage berekenen
			if ((this.Percentage < -1) && (TotalItems > 0))
			{
				// Derived only when the percentage passed in is below -1 and the total is
				// positive. For example, 3 of 7 gives 42.86, which rounds to 43.
				float percentage = (float)CurrentItem / (float)TotalItems;
				percentage *= 100;

				this.Percentage = (int)Math.Round(percentage);
				if (this.Percentage < 0)
				{
					this.Percentage = 0;
				}
				if (this.Percentage > 100)
				{
					this.Percentage = 100;
				}
				// Rounding can reach 100 early: 199 of 200 is 99.5, which Math.Round takes to 100,
				// so it is held at 99 until the last item.
				if ((this.Percentage == 100) && (CurrentItem < TotalItems))
				{
					this.Percentage = 99;
				}
			}
		}
	}
}
