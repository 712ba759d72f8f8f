using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace C1.MisaVia
{
	/// <summary>
	/// A scheduled appointment; a recurring one (a master) holds a RecurrencePattern.
	/// </summary>
	public class Appointment : BasePersistableObject
	{
		private DateTime _start;
		private TimeSpan _duration;
		private bool _allDay;
		private string _subject = "";
		private string _body = "";
		private string _location = "";
		private bool _private;
		private ImportanceEnum _importance = ImportanceEnum.Normal;
		private Label _label;
		private Status _busyStatus;
		private Contact _owner;
		private string _customData;
		private string _appointmentType;
		private object _tag;
		private bool _reminderSet;
		private TimeSpan _reminderTime = TimeSpan.FromMinutes(15);
		private Reminder _reminder;
		private readonly List<Category> _categories = new List<Category>();
		private readonly List<Resource> _resources = new List<Resource>();
		private readonly List<Contact> _links = new List<Contact>();
		private RecurrencePattern _pattern;
		// values before the open edit; CancelEdit restores them
		private Appointment _saved;
		// raw iCalendar recurrence data of an appointment read from a file
		internal RecurrenceInfo outlookShare;

		/// <summary>
		/// Creates an appointment at the current hour, 30 minutes long.
		/// </summary>
		public Appointment()
		{
			_start = DateTime.Today.AddHours(DateTime.Now.Hour);
			_duration = TimeSpan.FromMinutes(30);
		}

		#region ** time

		/// <summary>
		/// Gets or sets the start; setting it keeps the Duration.
		/// </summary>
		public DateTime Start
		{
			get { return _start; }
			set { Set(ref _start, value, "Start"); }
		}

		/// <summary>
		/// Gets or sets the end; setting it keeps the Start.
		/// </summary>
		public DateTime End
		{
			get { return _start + _duration; }
			set { Duration = value - _start; }
		}

		public TimeSpan Duration
		{
			get { return _duration; }
			set { Set(ref _duration, value, "Duration"); }
		}

		/// <summary>
		/// Gets or sets whether the appointment takes whole days; true moves Start and End to midnight.
		/// </summary>
		public bool AllDayEvent
		{
			get { return _allDay; }
			set
			{
				if (_allDay == value)
					return;
				OnChanging();
				_allDay = value;
				if (value)
				{
					DateTime end = End;
					_start = _start.Date;
					if (end.TimeOfDay != TimeSpan.Zero)
						end = end.Date.AddDays(1);
					if (end < _start.AddDays(1))
						end = _start.AddDays(1);
					_duration = end - _start;
				}
				OnChanged("AllDayEvent");
			}
		}

		/// <summary>
		/// Gets whether the appointment is all-day or lasts a day or more.
		/// </summary>
		public bool IsAllDayOrMultiDay
		{
			get { return _allDay || _duration >= TimeSpan.FromDays(1); }
		}

		internal void SetStartEnd(DateTime start)
		{
			_start = start;
		}

		internal void SetDuration(TimeSpan duration)
		{
			_duration = duration;
		}

		#endregion

		#region ** data

		public string Subject
		{
			get { return _subject; }
			set { Set(ref _subject, value, "Subject"); }
		}

		public string Body
		{
			get { return _body; }
			set { Set(ref _body, value, "Body"); }
		}

		public string Location
		{
			get { return _location; }
			set { Set(ref _location, value, "Location"); }
		}

		public bool Private
		{
			get { return _private; }
			set { Set(ref _private, value, "Private"); }
		}

		public ImportanceEnum Importance
		{
			get { return _importance; }
			set { Set(ref _importance, value, "Importance"); }
		}

		public Label Label
		{
			get { return _label; }
			set { Set(ref _label, value, "Label"); }
		}

		public Status BusyStatus
		{
			get { return _busyStatus; }
			set { Set(ref _busyStatus, value, "BusyStatus"); }
		}

		public Contact Owner
		{
			get { return _owner; }
			set { Set(ref _owner, value, "Owner"); }
		}

		public string CustomData
		{
			get { return _customData; }
			set { Set(ref _customData, value, "CustomData"); }
		}

		public string AppointmentType
		{
			get { return _appointmentType; }
			set { Set(ref _appointmentType, value, "AppointmentType"); }
		}

		public object Tag
		{
			get { return _tag; }
			set { Set(ref _tag, value, "Tag"); }
		}

		public List<Category> Categories
		{
			get { return _categories; }
		}

		public List<Resource> Resources
		{
			get { return _resources; }
		}

		/// <summary>
		/// Gets the linked contacts.
		/// </summary>
		public List<Contact> Links
		{
			get { return _links; }
		}

		/// <summary>
		/// Gets or sets whether a reminder is set.
		/// </summary>
		public bool ReminderSet
		{
			get { return _reminderSet; }
			set { Set(ref _reminderSet, value, "ReminderSet"); }
		}

		/// <summary>
		/// Gets or sets how long before the start the reminder is due.
		/// </summary>
		public TimeSpan ReminderTimeBeforeStart
		{
			get { return _reminderTime; }
			set { Set(ref _reminderTime, value, "ReminderTimeBeforeStart"); }
		}

		/// <summary>
		/// Gets the reminder; null when none is set.
		/// </summary>
		public Reminder Reminder
		{
			get
			{
				if (!_reminderSet)
					return null;
				return _reminder ?? (_reminder = new Reminder());
			}
		}

		internal void UpdateFollowingReminder()
		{
			_reminder = _reminderSet ? new Reminder() : null;
		}

		#endregion

		#region ** recurrence and collection

		/// <summary>
		/// Gets the collection the appointment belongs to.
		/// </summary>
		public AppointmentCollection ParentCollection { get; internal set; }

		/// <summary>
		/// Gets whether the appointment is the master of a recurring series.
		/// </summary>
		public bool IsRecurring
		{
			get { return _pattern != null; }
		}

		public RecurrenceStateEnum RecurrenceState { get; internal set; }

		/// <summary>
		/// Gets the master of an occurrence, exception or removed occurrence.
		/// </summary>
		public Appointment ParentRecurrence { get; internal set; }

		/// <summary>
		/// Gets the recurrence pattern, making the appointment a recurring master if it is not.
		/// </summary>
		public RecurrencePattern GetRecurrencePattern()
		{
			if (_pattern == null)
			{
				_pattern = new RecurrencePattern(this);
				RecurrenceState = RecurrenceStateEnum.Master;
			}
			return _pattern;
		}

		/// <summary>
		/// Copies the data and the recurrence of source; copyId also copies Id and Index.
		/// </summary>
		public void CopyFrom(Appointment source, bool copyId)
		{
			OnChanging();
			CopyData(source);
			if (copyId)
			{
				SetId(source.Id);
				Index = source.Index;
			}
			_pattern = null;
			if (source._pattern != null)
				GetRecurrencePattern().CopyFrom(source._pattern);
			else if (RecurrenceState == RecurrenceStateEnum.Master)
				RecurrenceState = RecurrenceStateEnum.NotRecurring;
			OnChanged("");
		}

		/// <summary>
		/// Returns a detached, non-recurring copy with a new Id.
		/// </summary>
		public Appointment Clone()
		{
			Appointment a = new Appointment();
			a.CopyData(this);
			return a;
		}

		private void CopyData(Appointment s)
		{
			_start = s._start;
			_duration = s._duration;
			_allDay = s._allDay;
			_subject = s._subject;
			_body = s._body;
			_location = s._location;
			_private = s._private;
			_importance = s._importance;
			_label = s._label;
			_busyStatus = s._busyStatus;
			_owner = s._owner;
			_customData = s._customData;
			_appointmentType = s._appointmentType;
			_tag = s._tag;
			_reminderSet = s._reminderSet;
			_reminderTime = s._reminderTime;
			_reminder = null;
			_categories.Clear();
			_categories.AddRange(s._categories);
			_resources.Clear();
			_resources.AddRange(s._resources);
			_links.Clear();
			_links.AddRange(s._links);
		}

		/// <summary>
		/// True when the appointment overlaps start..end, or starts at start.
		/// </summary>
		internal bool Overlaps(DateTime start, DateTime end)
		{
			return Start < end && End > start || Start == start;
		}

		// an occurrence of this master on the given start
		internal Appointment CreateOccurrence(DateTime start)
		{
			Appointment a = Clone();
			a._start = start;
			a.ParentRecurrence = this;
			a.RecurrenceState = RecurrenceStateEnum.Occurrence;
			return a;
		}

		/// <summary>
		/// Prepares an appointment taken from another collection to join a new one as a new item.
		/// </summary>
		internal void Create()
		{
			SetId(Guid.NewGuid());
			Index = -1;
		}

		#endregion

		#region ** editing

		/// <summary>
		/// Gets the start pointer time of a drag; MinValue when not set.
		/// </summary>
		internal DateTime DragStartValue { get; set; }

		/// <summary>
		/// Gets the Start saved when the open BeginEdit began.
		/// </summary>
		internal DateTime LastAcceptedStart
		{
			get { return IsEditing && _saved != null ? _saved._start : _start; }
		}

		internal TimeSpan LastAcceptedDuration
		{
			get { return IsEditing && _saved != null ? _saved._duration : _duration; }
		}

		// a change outside BeginEdit opens an edit implicitly, so CancelEdit can undo it
		protected override void OnChanging()
		{
			if (_saved == null)
				_saved = Clone();
		}

		public override void BeginEdit()
		{
			if (!IsEditing)
				_saved = Clone();
			base.BeginEdit();
		}

		/// <summary>
		/// Commits the changes made since the edit began.
		/// </summary>
		public override void EndEdit()
		{
			DateTime original = LastAcceptedStart;
			_saved = null;
			DragStartValue = DateTime.MinValue;
			CloseEdit();
			// A changed occurrence becomes an exception of its series, in place of the one on its original date.
			if (RecurrenceState == RecurrenceStateEnum.Occurrence && ParentRecurrence != null)
			{
				outlookShare = new RecurrenceInfo();
				outlookShare.recurrenceOriginalDate = original;
				RecurrenceState = RecurrenceStateEnum.Exception;
				ParentRecurrence.GetRecurrencePattern().Exceptions.Add(this);
			}
			OnChanged("");
			if (ParentRecurrence != null)
				ParentRecurrence.OnChanged("");
		}

		/// <summary>
		/// Restores the values saved when the edit began.
		/// </summary>
		public void CancelEdit()
		{
			if (_saved != null)
				CopyData(_saved);
			_saved = null;
			DragStartValue = DateTime.MinValue;
			CloseEdit();
			OnChanged("");
		}

		internal void AcceptChanges()
		{
			if (!IsEditing)
				_saved = null;
		}

		#endregion
	}

	/// <summary>
	/// The reminder of an appointment, due a lead time before its start.
	/// </summary>
	public class Reminder
	{
		internal Reminder()
		{
		}
	}

	/// <summary>
	/// Event data naming an appointment.
	/// </summary>
	public class AppointmentEventArgs : EventArgs
	{
		public AppointmentEventArgs(Appointment appointment)
		{
			Appointment = appointment;
		}

		public Appointment Appointment { get; private set; }
	}

	/// <summary>
	/// Cancelable event data naming an appointment.
	/// </summary>
	public class CancelAppointmentEventArgs : CancelEventArgs
	{
		public CancelAppointmentEventArgs(Appointment appointment)
		{
			Appointment = appointment;
		}

		public Appointment Appointment { get; private set; }
	}
}
