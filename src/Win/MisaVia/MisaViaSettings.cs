/*
 * Holds the behaviour options for a MisaVia control as a designer-visible component. Each property
 * only reads or writes its own private backing field, with no validation and no change
 * notification. The constructor fills in the starting values through those properties. The type
 * converter lets the whole object appear as an expandable nested entry in a property grid.
 */
using System;
using System.ComponentModel;
using C1.Win.MisaVia.Localization;
using C1.MisaVia;

namespace C1.Win.MisaVia
{
	/// <summary>
	/// Represents a collection of settings for MisaVia control.
	/// </summary>
	[ToolboxItem(false)]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[DesignTimeVisible(false)]
	public class MisaViaSettings : System.ComponentModel.Component
	{
		private bool allowContactsEditing;
		private bool allowContactsMultiSelection;
		private bool allowResourcesEditing;
		private bool allowResourcesMultiSelection;
		private bool allowCategoriesEditing;
		private bool allowCategoriesMultiSelection;
		private TimeSpan firstVisibleTime;
		private bool autoScrollToFirstAppointment;
		private TimeSpan reminderTimeBeforeStart;
		private bool setReminder;
        private FileFormatEnum defaultFileFormat;

		/// <summary>
		/// The values assigned here must stay equal to the DefaultValue attributes on the matching
		/// properties. The designer compares against those attributes to decide what to serialize
		/// and what Reset restores. If the two drift apart, an untouched setting would be written
		/// out or reset to a different value.
		/// </summary>
		public MisaViaSettings()
		{
			AllowContactsEditing = true;
			AllowContactsMultiSelection = true;
			AllowResourcesEditing = true;
			AllowResourcesMultiSelection = true;
			AllowCategoriesEditing = true;
			AllowCategoriesMultiSelection = true;

			// TimeSpan.FromMinutes(0) is TimeSpan.Zero, which is the value the "0:00:00" string in
			// the attribute parses to.
			FirstVisibleTime = TimeSpan.FromMinutes(0);
			AutoScrollToFirstAppointment = false;
			// Fifteen minutes corresponds to the "0:15:00" attribute string, read as
			// hours:minutes:seconds.
			ReminderTimeBeforeStart = TimeSpan.FromMinutes(15);
			SetReminder = true;

            DefaultFileFormat = FileFormatEnum.XML;
		}
		
		[C1Category("Behavior"), C1Description("AllowContactsEditing", "Determines whether end-user has permission to edit Contacts.")]
		[DefaultValue(true)]
		public bool AllowContactsEditing
		{
			get
			{
				return allowContactsEditing;
			}
			set
			{
				allowContactsEditing = value;
			}
		}

		[C1Category("Behavior"), C1Description("AllowContactsMultiSelection", "Determines whether multiple Contact objects might be assigned to the single Appointment object.")]
		[DefaultValue(true)]
		public bool AllowContactsMultiSelection
		{
			get
			{
				return allowContactsMultiSelection;
			}
			set
			{
				allowContactsMultiSelection = value;
			}
		}

		[C1Category("Behavior"), C1Description("AllowResourcesEditing", "Determines whether end-user has permission to edit Resources.")]
		[DefaultValue(true)]
		public bool AllowResourcesEditing
		{
			get
			{
				return allowResourcesEditing;
			}
			set
			{
				allowResourcesEditing = value;
			}
		}

		[C1Category("Behavior"), C1Description("AllowResourcesMultiSelection", "Determines whether multiple Resource objects might be assigned to the single Appointment object.")]
		[DefaultValue(true)]
		public bool AllowResourcesMultiSelection
		{
			get
			{
				return allowResourcesMultiSelection;
			}
			set
			{
				allowResourcesMultiSelection = value;
			}
		}

		[C1Category("Behavior"), C1Description("AllowCategoriesEditing", "Determines whether end-user has permission to edit Categories.")]
		[DefaultValue(true)]
		public bool AllowCategoriesEditing
		{
			get
			{
				return allowCategoriesEditing;
			}
			set
			{
				allowCategoriesEditing = value;
			}
		}

		[C1Category("Behavior"), C1Description("AllowCategoriesMultiSelection", "Determines whether multiple Category objects might be assigned to the single Appointment object.")]
		[DefaultValue(true)]
		public bool AllowCategoriesMultiSelection
		{
			get
			{
				return allowCategoriesMultiSelection;
			}
			set
			{
				allowCategoriesMultiSelection = value;
			}
		}

		[C1Category("Behavior"), C1Description("FirstVisibleTime", "The first visible time.")]
		[DefaultValue(typeof(TimeSpan), "0:00:00")]
		public TimeSpan FirstVisibleTime
		{
			get
			{
				return firstVisibleTime;
			}
			// Any TimeSpan is stored as given; negative values or values past one day are not
			// rejected here.
			set
			{
				firstVisibleTime = value;
			}
		}

		[C1Category("Behavior"), C1Description("AutoScrollToFirstAppointment", "Determines whether control scrolls itself to the first appointment in a view.")]
		[DefaultValue(false)]
		public bool AutoScrollToFirstAppointment
		{
			get
			{
				return autoScrollToFirstAppointment;
			}
			set
			{
				autoScrollToFirstAppointment = value;
			}
		}

		[C1Category("Behavior"), C1Description("SetReminder", "Determines whether reminder should be set for the newly created appointments.")]
		[DefaultValue(true)]
		public bool SetReminder
		{
			get
			{
				return setReminder;
			}
			// Only the flag is stored; ReminderTimeBeforeStart keeps its own value whether this is
			// true or false.
			set
			{
				setReminder = value;
			}
		}

		[C1Category("Behavior"), C1Description("ReminderTimeBeforeStart", "The default value for the Appointment.ReminderTimeBeforeStart property.")]
		[DefaultValue(typeof(TimeSpan), "0:15:00")]
		public TimeSpan ReminderTimeBeforeStart
		{
			get
			{
				return reminderTimeBeforeStart;
			}
			// Stored without range checks and independently of SetReminder, so a value set while
			// reminders are off is still kept.
			set
			{
				reminderTimeBeforeStart = value;
			}
		}

        [C1Category("Behavior"), C1Description("DefaultFileFormat", "The default file format for import and export operations.")]
        [DefaultValue(typeof(FileFormatEnum), "XML")]
        public FileFormatEnum DefaultFileFormat
        {
            get
            {
                return defaultFileFormat;
            }
            // The setter accepts any FileFormatEnum value, including a numeric value with no named
            // member, because enum assignment does not check it.
            set
            {
                defaultFileFormat = value;
            }
        }
    }
}
