using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using C1.Framework;
using C1.MisaVia;

namespace C1.Win.MisaVia
{
	public enum ScheduleViewEnum
	{
		DayView,
		WorkWeekView,
		WeekView,
		MonthView,
		TimeLineView
	}

	public enum WeekViewStyleEnum
	{
		Office2007,
		Office2003
	}

	public enum TimeLineStyleEnum
	{
		TimeSlots,
		Days
	}

	/// <summary>
	/// Text of the month view's week tabs: month and day range, short date range or week number.
	/// </summary>
	public enum WeekTabFormat
	{
		MonthAndWeekDay,
		DateRange,
		WeekNumber
	}

	/// <summary>
	/// One group of a schedule: the appointments of a contact, resource or category (all when Owner is null).
	/// </summary>
	public class ScheduleGroupItem
	{
		internal ScheduleGroupItem(MisaVia scheduler, BaseObject owner)
		{
			Scheduler = scheduler;
			Owner = owner;
		}

		public MisaVia Scheduler { get; private set; }

		public BaseObject Owner { get; private set; }

		public string Text
		{
			get { return Owner == null ? "" : Owner.Text; }
		}

		public Color Color
		{
			get { return Owner == null ? Color.Empty : Owner.Color; }
		}

		/// <summary>
		/// Gets or sets whether this is the schedule's selected group.
		/// </summary>
		public bool IsSelected
		{
			get { return Scheduler.SelectedGroupItem == this; }
			set
			{
				if (value)
					Scheduler.SelectedGroupItem = this;
				else if (IsSelected)
					Scheduler.SelectedGroupItem = null;
			}
		}

		/// <summary>
		/// Gets whether the appointment belongs to the group.
		/// </summary>
		internal bool Contains(Appointment a)
		{
			if (Owner == null)
				return true;
			switch (Scheduler.GroupBy)
			{
				case "Owner": return a.Owner == Owner;
				case "Contacts": return a.Links.Contains(Owner as Contact);
				case "Resources": return a.Resources.Contains(Owner as Resource);
				default: return a.Categories.Contains(Owner as Category);
			}
		}

		/// <summary>
		/// Makes the appointment belong to the group.
		/// </summary>
		internal void AddTo(Appointment a)
		{
			if (Owner == null || Contains(a))
				return;
			switch (Scheduler.GroupBy)
			{
				case "Owner": a.Owner = (Contact)Owner; break;
				case "Contacts": a.Links.Add((Contact)Owner); break;
				case "Resources": a.Resources.Add((Resource)Owner); break;
				default: a.Categories.Add((Category)Owner); break;
			}
		}

		/// <summary>
		/// Takes the appointment out of the group.
		/// </summary>
		internal void RemoveFrom(Appointment a)
		{
			switch (Scheduler.GroupBy)
			{
				case "Owner": if (a.Owner == Owner) a.Owner = null; break;
				case "Contacts": a.Links.Remove(Owner as Contact); break;
				case "Resources": a.Resources.Remove(Owner as Resource); break;
				default: a.Categories.Remove(Owner as Category); break;
			}
		}
	}

	public class ScheduleGroupItemCollection : Collection<ScheduleGroupItem>
	{
	}

	public class SelectionChangedEventArgs : EventArgs
	{
		public SelectionChangedEventArgs(IList<DateTime> selection)
		{
			Selection = new List<DateTime>(selection).ToArray();
		}

		public DateTime[] Selection { get; private set; }
	}

	/// <summary>
	/// Lets a handler change whether a slot is work time and its background.
	/// </summary>
	public class BeforeTimeFormatEventArgs : EventArgs
	{
		public BeforeTimeFormatEventArgs(ScheduleGroupItem group, DateTime start, TimeSpan duration, bool workTime)
		{
			Group = group;
			Start = start;
			Duration = duration;
			WorkTime = workTime;
			Background = Color.Empty;
		}

		public ScheduleGroupItem Group { get; private set; }

		public DateTime Start { get; private set; }

		public TimeSpan Duration { get; private set; }

		public bool WorkTime { get; set; }

		/// <summary>
		/// Gets or sets the slot's back colour; Empty keeps the style's.
		/// </summary>
		public Color Background { get; set; }
	}

	/// <summary>
	/// Lets a handler change the style and the markup of a group header.
	/// </summary>
	public class BeforeGroupHeaderFormatEventArgs : EventArgs
	{
		public BeforeGroupHeaderFormatEventArgs(ScheduleGroupItem group, Style style, GroupTabStyle tabStyle)
		{
			Group = group;
			Style = style;
			TabStyle = tabStyle;
			Html = group == null ? "" : System.Net.WebUtility.HtmlEncode(group.Text);
		}

		public ScheduleGroupItem Group { get; private set; }

		public GroupTabStyle TabStyle { get; private set; }

		public Style Style { get; set; }

		public string Html { get; set; }
	}
}
