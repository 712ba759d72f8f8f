using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace C1.MisaVia
{
	/// <summary>
	/// Maps one object property to a field of the bound data source.
	/// </summary>
	public class MappingInfo
	{
		/// <summary>
		/// Gets or sets the data source field name; empty when not mapped.
		/// </summary>
		public string MappingName { get; set; }

		public bool IsMapped
		{
			get { return !String.IsNullOrEmpty(MappingName); }
		}
	}

	/// <summary>
	/// The field mappings of a storage.
	/// </summary>
	public class MappingCollection
	{
		private readonly MappingInfo _id = new MappingInfo();
		private readonly MappingInfo _index = new MappingInfo();

		public MappingInfo IdMapping
		{
			get { return _id; }
		}

		public MappingInfo IndexMapping
		{
			get { return _index; }
		}
	}

	/// <summary>
	/// A list of stored objects, found by Id or by data source Index.
	/// </summary>
	public class MappingCollectionBase<T> : BindingList<T>
		where T : BasePersistableObject
	{
		public bool Contains(Guid id)
		{
			return this[id] != null;
		}

		/// <summary>
		/// Gets the object with the Id; null if there is none.
		/// </summary>
		public T this[Guid id]
		{
			get
			{
				foreach (T item in this)
				{
					if (item.Id == id)
						return item;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns whether an object has the data source Index.
		/// </summary>
		public bool Contains(int index)
		{
			return FindByIndex(index) != null;
		}

		public T FindByIndex(int index)
		{
			foreach (T item in this)
			{
				if (item.Index == index)
					return item;
			}
			return null;
		}
	}

	public class CategoryCollection : MappingCollectionBase<Category>
	{
	}

	public class LabelCollection : MappingCollectionBase<Label>
	{
	}

	public class ResourceCollection : MappingCollectionBase<Resource>
	{
	}

	public class ContactCollection : MappingCollectionBase<Contact>
	{
	}

	public class StatusCollection : MappingCollectionBase<Status>
	{
		/// <summary>
		/// Gets the first status of the type; null if there is none.
		/// </summary>
		public Status this[StatusTypeEnum type]
		{
			get
			{
				foreach (Status s in this)
				{
					if (s.StatusType == type)
						return s;
				}
				return null;
			}
		}
	}

	/// <summary>
	/// The appointments of a storage; adding sets ParentCollection, removing clears it.
	/// </summary>
	public class AppointmentCollection : MappingCollectionBase<Appointment>
	{
		protected override void InsertItem(int index, Appointment item)
		{
			item.ParentCollection = this;
			item.AcceptChanges();
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			this[index].ParentCollection = null;
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (Appointment a in this)
				a.ParentCollection = null;
			base.ClearItems();
		}
	}

	/// <summary>
	/// Holds one kind of stored objects and their mappings.
	/// </summary>
	public class BaseStorage<T, TC>
		where T : BasePersistableObject
		where TC : MappingCollectionBase<T>, new()
	{
		private readonly TC _objects = new TC();
		private readonly MappingCollection _mappings = new MappingCollection();

		public TC Objects
		{
			get { return _objects; }
		}

		public MappingCollection Mappings
		{
			get { return _mappings; }
		}
	}

	public class CategoryStorage : BaseStorage<Category, CategoryCollection>
	{
		public CategoryCollection Categories
		{
			get { return Objects; }
		}
	}

	public class LabelStorage : BaseStorage<Label, LabelCollection>
	{
		public LabelCollection Labels
		{
			get { return Objects; }
		}
	}

	public class ResourceStorage : BaseStorage<Resource, ResourceCollection>
	{
		public ResourceCollection Resources
		{
			get { return Objects; }
		}
	}

	public class StatusStorage : BaseStorage<Status, StatusCollection>
	{
		public StatusCollection Statuses
		{
			get { return Objects; }
		}
	}

	public class ContactStorage : BaseStorage<Contact, ContactCollection>
	{
		public ContactCollection Contacts
		{
			get { return Objects; }
		}
	}

	public class AppointmentStorage : BaseStorage<Appointment, AppointmentCollection>
	{
		public AppointmentCollection Appointments
		{
			get { return Objects; }
		}
	}

	/// <summary>
	/// All the data of a schedule: appointments and the objects they refer to.
	/// </summary>
	public class MisaViaStorage
	{
		private readonly CalendarInfo _info;
		private readonly AppointmentStorage _appointments = new AppointmentStorage();
		private readonly CategoryStorage _categories = new CategoryStorage();
		private readonly LabelStorage _labels = new LabelStorage();
		private readonly ResourceStorage _resources = new ResourceStorage();
		private readonly StatusStorage _statuses = new StatusStorage();
		private readonly ContactStorage _contacts = new ContactStorage();
		private readonly ContactStorage _owners = new ContactStorage();

		public MisaViaStorage()
			: this(new CalendarInfo())
		{
		}

		internal MisaViaStorage(CalendarInfo info)
		{
			_info = info;
			StatusCollection s = _statuses.Statuses;
			s.Add(new Status(StatusTypeEnum.Free, Color.White, "Free"));
			s.Add(new Status(StatusTypeEnum.Tentative, Color.FromArgb(128, 128, 255), "Tentative"));
			s.Add(new Status(StatusTypeEnum.Busy, Color.FromArgb(0, 0, 255), "Busy"));
			s.Add(new Status(StatusTypeEnum.OutOfOffice, Color.FromArgb(128, 0, 128), "Out of Office"));
			LabelCollection l = _labels.Labels;
			l.Add(new Label(Color.White, "None", "None"));
			l.Add(new Label(Color.FromArgb(255, 148, 132), "Important", "Important"));
			l.Add(new Label(Color.FromArgb(132, 156, 231), "Business", "Business"));
			l.Add(new Label(Color.FromArgb(165, 223, 115), "Personal", "Personal"));
		}

		/// <summary>
		/// Gets the calendar settings the schedule uses.
		/// </summary>
		public CalendarInfo Info
		{
			get { return _info; }
		}

		public AppointmentStorage AppointmentStorage
		{
			get { return _appointments; }
		}

		public CategoryStorage CategoryStorage
		{
			get { return _categories; }
		}

		public LabelStorage LabelStorage
		{
			get { return _labels; }
		}

		public ResourceStorage ResourceStorage
		{
			get { return _resources; }
		}

		public StatusStorage StatusStorage
		{
			get { return _statuses; }
		}

		public ContactStorage ContactStorage
		{
			get { return _contacts; }
		}

		/// <summary>
		/// Gets the contacts that own appointments.
		/// </summary>
		public ContactStorage OwnerStorage
		{
			get { return _owners; }
		}

		/// <summary>
		/// Returns the appointments that overlap start..end: the single ones, and the occurrences
		/// and exceptions of the recurring ones in place of their masters.
		/// </summary>
		public List<Appointment> GetAppointments(DateTime start, DateTime end)
		{
			List<Appointment> list = new List<Appointment>();
			foreach (Appointment a in _appointments.Appointments)
			{
				if (a.IsRecurring)
					list.AddRange(a.GetRecurrencePattern().GetOccurrences(start, end, _info));
				else if (a.Overlaps(start, end))
					list.Add(a);
			}
			list.Sort((x, y) => x.Start.CompareTo(y.Start));
			return list;
		}

		/// <summary>
		/// Links the exceptions and removed occurrences of the recurring appointments to their
		/// masters, and tells the views the appointments changed.
		/// </summary>
		internal void UpdateModifications()
		{
			foreach (Appointment a in _appointments.Appointments)
			{
				if (!a.IsRecurring)
					continue;
				RecurrencePattern p = a.GetRecurrencePattern();
				foreach (Appointment e in p.Exceptions)
					e.ParentRecurrence = a;
				foreach (Appointment e in p.RemovedOccurrences)
					e.ParentRecurrence = a;
			}
			_appointments.Appointments.ResetBindings();
		}

		/// <summary>
		/// Writes all appointments to a file.
		/// </summary>
		public void Export(string fileName, FileFormatEnum format)
		{
			GetSerializer(format).SaveToFile(fileName);
		}

		/// <summary>
		/// Reads appointments from a file into the storage.
		/// </summary>
		public void Import(string fileName, FileFormatEnum format)
		{
			GetSerializer(format).LoadFromFile(fileName);
		}

		private AppointmentSerializer GetSerializer(FileFormatEnum format)
		{
			if (format != FileFormatEnum.iCal)
				throw new NotSupportedException(format.ToString());
			return new VCalendarSerializer(this);
		}
	}
}
